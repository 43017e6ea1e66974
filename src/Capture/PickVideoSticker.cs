/*
 * Defines the bindable sticker objects drawn around a captured video. VideoSticker holds
 * visibility and alert state, copies them onto its VideoStickerFrame, and raises the change
 * events. RecordScreenVideoStickerManaged adds lock, detach and fullscreen state and two headers.
 * It serves the minimalistic header while it is locked, alerting and detached.
 * PickVideoStickerHeader keeps a header position with backup and restore, lock-dependent
 * adjustments and DPI scaling. PickVideoStickerManaged follows the session item collection and
 * recalculates its front item, single-item flag and visibility in NotifyAll whenever the attach,
 * auto-hide or overlap state changes. Init, which passes the capture area and scale factors, must
 * run before the frame or headers use them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace Capture
{
    class VideoSticker : BindableObject
    {               
        protected static int _borderThickness = 3;

        protected VideoStickerFrame _frame;
        /// <summary>
        /// Zero until a subclass Init reads it from GetFrame_SafetyMarginWhenLocked; the frame and
        /// headers receive it from there.
        /// </summary>
        protected int SafetyMarginWhenLocked;
        bool _isVisible;
        bool _isAlert;

        public VideoSticker()
        {
            _isVisible = true;
            _isAlert = false;
            SafetyMarginWhenLocked = 0;

            // BorderThickness is virtual, so an override runs here before the derived constructor
            // body.
            _frame = new VideoStickerFrame(BorderThickness);
        }

        virtual public bool IsVisible
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {         
                return _isVisible;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                // Notify and IsVisibleChanged fire only on a real change. The frame gets the value
                // on every set, so setting the same value still syncs the frame.
                if (_isVisible != value)
                {
                    _isVisible = value;
                    Notify("IsVisible");
                    raise_IsVisibleChanged(_isVisible);
                }
                _frame.IsVisible = _isVisible;
            }
        }

        public bool IsAlert
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return _isAlert;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                // No change notification is raised; only the frame is kept in step.
                _isAlert = value;
                _frame.IsAlert = _isAlert;
            }
        }

        virtual public IVideoStickerFrame Frame
        {
            get
            {
                return _frame;
            }
        }

        virtual public int BorderThickness
        {
            get
            {
                return 3;
            }
        }

        virtual public event IsVisibleChangedDelegate IsVisibleChanged;

        virtual public void raise_IsVisibleChanged([MarshalAs(UnmanagedType.I1)]bool isVisible)
        {
            // With no subscribers the call does nothing.
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(isVisible);
            }
        }

        virtual public event LocationChangedDelegate LocationChanged;

        virtual public void raise_LocationChanged()
        {
            if (LocationChanged != null)
            {
                LocationChanged();
            }
        }
    }

    partial class RecordScreenVideoStickerManaged : VideoSticker, IRecordScreenVideoSticker, IDisposable
    {
        unsafe protected RecordScreenVideoStickerNative* _pStickerNative;
        protected bool _isLocked;
        protected bool _isDetached;
        protected RecordScreenVideoStickerHeaderFullFeatured _headerFullFeatured;
        protected RecordScreenVideoStickerHeaderMinimalistic _headerMinimalistic;
        protected RecordScreenVideoArea _area;

        unsafe public void Init(IScreenCaptureArea* pScreenCaptureArea, double headerScaleFactor, double frameScaleFactor)
        {
            // The margin is read first because the frame and both headers receive it below.
            SafetyMarginWhenLocked = GetFrame_SafetyMarginWhenLocked();

            RecordScreenVideoStickerNative_Init(_pStickerNative, pScreenCaptureArea);

            _area.Init(pScreenCaptureArea);
            // The frame uses frameScaleFactor for both axes, and the headers use headerScaleFactor
            // for both axes.
            _frame.Init(pScreenCaptureArea, SafetyMarginWhenLocked, frameScaleFactor, frameScaleFactor);
            _headerFullFeatured.Init(pScreenCaptureArea, SafetyMarginWhenLocked, headerScaleFactor, headerScaleFactor);
            _headerMinimalistic.Init(pScreenCaptureArea, SafetyMarginWhenLocked, headerScaleFactor, headerScaleFactor);
        }

        unsafe public void Cleanup()
        {            
            RecordScreenVideoStickerNative_Cleanup(_pStickerNative);
        }

        virtual public bool IsLocked
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return _isLocked;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                // Lock state is passed to both headers and the frame, so whichever header Header
                // returns matches the frame.
                _isLocked = value;
                _headerFullFeatured.IsLocked = _isLocked;
                _headerMinimalistic.IsLocked = _isLocked;
                _frame.IsLocked = _isLocked;
            }
        }

        public bool IsDetached
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return _isDetached;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                // Set from the full-featured header in OnScreenCaptureAreaChangedImpl.
                _isDetached = value;
            }
        }

        virtual public bool IsFullscreen
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return _area.IsFullscreen;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                // Assigning the same value again returns early.
                if (_area.IsFullscreen == value) return;
                _area.IsFullscreen = value;
            }
        }

        virtual public IRecordScreenVideoArea Area
        {
            get
            {
                return _area;
            }
        }

        virtual public IVideoStickerHeader Header
        {
            get
            {
                IVideoStickerHeader header;
                // The header returned depends on IsMinimalistic, so it can switch whenever the
                // lock, alert or detach state changes.
                if (IsMinimalistic)
                    header = _headerMinimalistic;
                else
                    header = _headerFullFeatured;
                return header;
            }
        }

        virtual public IVideoStickerHeader FullFeaturedHeader
        {
            get
            {
                return _headerFullFeatured;
            }
        }

        virtual public IVideoStickerHeader MinimalisticHeader
        {
            get
            {
                return _headerMinimalistic;
            }
        }

        virtual public bool IsMinimalistic
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                // All three must hold. For example, locked and alerting but not detached gives
                // false, so the full-featured header is used.
                return _isLocked && IsAlert && _isDetached;
            }
        }

        unsafe public void OnScreenCaptureAreaChanged()
        {
            OnScreenCaptureAreaChangedDelegate del = delegate() { OnScreenCaptureAreaChangedImpl();};
            // Queues the update on the UI dispatcher at Normal priority and returns at once, so it
            // can be called from a non-UI thread.
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, del);                                    
        }

        protected void OnScreenCaptureAreaChangedImpl()
        {
            // The area is updated first, so the IsFullscreen notification reads the new value.
            // IsDetached is copied from the full-featured header only after that header has
            // updated, and LocationChanged comes last.
            _area.Update();
            Notify("IsFullscreen");
            _headerFullFeatured.OnScreenCaptureAreaChanged();
            _headerMinimalistic.OnScreenCaptureAreaChanged();
            IsDetached = _headerFullFeatured.IsDetached;
            raise_LocationChanged();
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Resources are released only on an explicit dispose.
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }


    partial class PickVideoStickerHeader : BindableObject, IVideoStickerHeader, IDisposable
    {
        unsafe protected IScreenCaptureArea* _pCaptureArea = null;
        protected int _borderThickness;
        protected int _safetyMarginWhenLocked;
        protected int _width;
        protected int _height; 
        protected int _left;
        protected int _top;
        /// <summary>
        /// Filled by Minimize and read back by RestorePosition.
        /// </summary>
        protected int _topBackup;
        protected int _leftBackup;
        protected bool _isLocked;
        protected int _leftAdjustment;
        protected int _topAdjustment;
        unsafe protected CHighDpiScaler* _scaler;

        public unsafe virtual void Init(IScreenCaptureArea* pCaptureArea, int safetyMarginWhenLocked, double xScaleFactor, double yScaleFactor)
        {
            _pCaptureArea = pCaptureArea;
            _safetyMarginWhenLocked = safetyMarginWhenLocked;
            HighDpiScaler_init(_scaler, xScaleFactor, yScaleFactor);
        }

        virtual public int Left
        {
            get
            {
                return _left;
            }
            set
            {
                // Notify fires only on a real change; Width and Height below never notify.
                if (_left != value)
                {
                    _left = value;
                    Notify("Left");
                }
            }
        }

        virtual public int Top
        {
            get
            {
                return _top;
            }
            set
            {
                if (_top != value)
                {
                    _top = value;
                    Notify("Top");
                }
            }
        }

        virtual public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        virtual public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        virtual public bool IsLocked
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return _isLocked;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                _isLocked = value;
            }
        }

        virtual public bool IsDetached
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                // This header never reports itself as detached.
                return false;
            }
        }

        unsafe virtual public int GetScaledY(int y)
        {
            return HighDpiScaler_getScaledY(_scaler, y);
        }

        unsafe virtual public int GetScaledBackY(int y)
        {
            return HighDpiScaler_getScaledBackY(_scaler, y);
        }

        virtual public void Minimize()
        {
            // Only records the position; the header is not moved.
            _topBackup = _top;
            _leftBackup = _left;
        }

        virtual public void RestorePosition()
        {
            // Writes the fields directly and notifies both coordinates, even when they did not
            // change.
            _top = _topBackup;
            _left = _leftBackup;
            Notify("Left");
            Notify("Top");
        }

        protected int GetLeftAdjustment()
        {
            // For example, with a border of 3 and a margin of 2, locked gives 5 and unlocked gives
            // 3. GetTopAdjustment below gives -5 and -3.
            return IsLocked ? _borderThickness + _safetyMarginWhenLocked : _borderThickness;
        }

        protected int GetTopAdjustment()
        {
            return IsLocked ? -_borderThickness - _safetyMarginWhenLocked : -_borderThickness;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    partial class PickVideoStickerManaged : VideoSticker, IPickVideoSticker
    {        
        unsafe IScreenCaptureArea* pCaptureArea;        

        PickVideoStickerHeader header;
        bool _isLocked = false;

        bool isOpen;
        bool hasAutoHide = true;
        bool isAutoHidden = false;
        bool isAttached = false;
        bool isOverlapped = false;
        CaptureSessionItemCollection items;
        bool hasOneItem = false;
        CapturedItem frontItem = null;
        ICapturedItemSaver itemSaver;
        
        /// <summary>
        /// The sticker tracks the session's item collection.
        /// </summary>
        unsafe public PickVideoStickerManaged(CaptureSessionItemCollection items, ICapturedItemSaver itemSaver)
        {
            this.items = items;
            this.itemSaver = itemSaver;                                    
            // Stays null until Init stores the capture area.
            pCaptureArea = null;            
            header = new PickVideoStickerHeader(BorderThickness);
            items.CollectionChanged += OnCollectionChanged;            
        }
        
        unsafe public void Init(IScreenCaptureArea* pScreenCaptureArea, double headerScaleFactor, double frameScaleFactor)
        {
            SafetyMarginWhenLocked = GetFrame_SafetyMarginWhenLocked();

            pCaptureArea = pScreenCaptureArea;            

            // The frame and header get the same margin and the scale factors for their part.
            _frame.Init(pScreenCaptureArea, SafetyMarginWhenLocked, frameScaleFactor, frameScaleFactor);
            header.Init(pScreenCaptureArea, SafetyMarginWhenLocked, headerScaleFactor, headerScaleFactor);
        }

        public void Cleanup()
        {            
        }

        virtual public bool IsLocked
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return _isLocked;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                _isLocked = value;
                // Lock state is passed to the header and the frame together.
                header.IsLocked = _isLocked;
                _frame.IsLocked = _isLocked;
            }
        }

        virtual public bool HasAutoHide
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return hasAutoHide;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                hasAutoHide = value;
            }
        }

        virtual public bool IsAutoHidden
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return isAutoHidden;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                isAutoHidden = value;
                // Each of these setters recalculates the derived state in NotifyAll.
                NotifyAll();
            }
        }

        virtual public bool IsAttached
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return isAttached;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                isAttached = value;
                // Attaching clears auto-hide so an attached sticker can be shown. Detaching leaves
                // the auto-hide flag as it is.
                if (isAttached)
                {
                    isAutoHidden = false;
                }
                NotifyAll();
            }
        }

        virtual public bool IsOverlapped
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return isOverlapped;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                isOverlapped = value;
                NotifyAll();
            }
        }

        virtual public void onVideoStickerWindowClosed()
        {
            CapturedItem front = FrontItem;
            if (front != null)
            {
                // For a hooked capture, the saver is told the window closed before the item is
                // removed.
                if (front.CoreItem.IsVideoHookingCaptured)
                {
                    ItemSaver.SetSaveVideoWindowClosed(front);                    
                }

                // Removing the front item changes the collection, and the sticker is subscribed to
                // those changes.
                items.Remove(front);
            }
        }

        virtual public bool HasOneItem
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return hasOneItem;
            }
            [param: MarshalAs(UnmanagedType.I1)]
            set
            {
                if (hasOneItem != value)
                {
                    hasOneItem = value;
                    Notify("HasOneItem");
                }
            }
        }

        virtual public CapturedItem FrontItem
        {
            get
            {
                return frontItem;
            }
            set
            {
                if (frontItem != value)
                {
                    frontItem = value;
                    Notify("FrontItem");
                }
            }
        }

        virtual public ICapturedItemSaver ItemSaver
        {
            get
            {
                return this.itemSaver;
            }
        }

        virtual public IVideoStickerHeader Header
        {
            get
            {
                return this.header;
            }
        }

        unsafe public void OnScreenCaptureAreaChanged()
        {
            header.OnScreenCaptureAreaChanged();            
            raise_LocationChanged();
        }

        public void UpdateActivity(ValueType sessionRect)
        {
            // Overlap is updated before alert.
            UpdateActivity_IsOverlapped(sessionRect);
            UpdateActivity_IsAlert();
        }

        protected void UpdateActivity_IsAlert()
        {
            // Without a front item, IsAlert keeps its last value.
            if(FrontItem != null)
            {
                IsAlert = FrontItem.TormeraItem.IsDownloading;
            }
        }

        protected void NotifyAll()
        {
            // The front item and single-item flag are refreshed before visibility. Visibility
            // needs attached, not auto-hidden, not overlapped and at least one item. For example,
            // an attached, unhidden, unoverlapped sticker with an empty collection is hidden.
            // Changing visibility raises IsVisibleChanged.
            FrontItem = items.GetFront();
            HasOneItem = items.HasOneItem();
            IsVisible = (IsAttached && !IsAutoHidden && !IsOverlapped && items.HasItems());  
        }
    }
}
