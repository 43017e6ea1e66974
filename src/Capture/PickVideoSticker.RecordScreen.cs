/*
 * Links managed sticker objects to native memory that they allocate themselves.
 * RecordScreenVideoStickerManaged owns a 24-byte native block holding its sticker root and a
 * pointer to the screen capture area, creates the area object and two headers, and releases all of
 * them in ReleaseResources. PickVideoStickerHeader keeps a native scaler for high-DPI heights and
 * positions itself over the capture area. RecordScreenVideoArea exposes the native area to
 * bindings, and PickVideoStickerManaged updates its bindings and its overlap flag from the area.
 */
using System.Collections.Specialized;
using System.Windows;

namespace Capture
{
    partial class RecordScreenVideoStickerManaged
    {
        public unsafe RecordScreenVideoStickerManaged()
        {
            _pStickerNative = (RecordScreenVideoStickerNative*)Module1.NativeAlloc(24);
            _area = new RecordScreenVideoArea();
            _headerFullFeatured = new RecordScreenVideoStickerHeaderFullFeatured(BorderThickness);
            _headerMinimalistic = new RecordScreenVideoStickerHeaderMinimalistic(BorderThickness);
        }

        int GetFrame_SafetyMarginWhenLocked()
        {
            return Module1.CCaptureAreaFrameLocked_GetSafetyMargin();
        }

        /// <summary>The native sticker holds this sticker's root and its capture area.</summary>
        unsafe void RecordScreenVideoStickerNative_Init(RecordScreenVideoStickerNative* pStickerNative, IScreenCaptureArea* pScreenCaptureArea)
        {
            // The root is set up at byte 8 of the block and tied to this managed sticker; the area
            // pointer is stored at byte 16.
            Module1.AssignRecordScreenVideoSticker(Module1.InitRecordScreenVideoStickerRoot((RecordScreenVideoStickerRoot*)((byte*)pStickerNative + 8)), this);
            *(IScreenCaptureArea**)((byte*)pStickerNative + 16) = pScreenCaptureArea;
        }

        unsafe void RecordScreenVideoStickerNative_Cleanup(RecordScreenVideoStickerNative* pStickerNative)
        {
            // A root whose first pointer-sized field is zero is treated as never set up and is not
            // freed.
            if (*(System.IntPtr*)((byte*)pStickerNative + 8) != System.IntPtr.Zero)
                Module1.FreeRecordScreenVideoStickerRoot((RecordScreenVideoStickerRoot*)((byte*)pStickerNative + 8));
        }

        unsafe void ReleaseResources()
        {
            // The root lives inside the block, so it is cleaned up before the block is freed; the
            // pointer is then set to null.
            RecordScreenVideoStickerNative_Cleanup(_pStickerNative);
            Module1.FreeMemory(_pStickerNative);
            _pStickerNative = null;
            _headerFullFeatured.Dispose();
            _headerMinimalistic.Dispose();
        }

        public unsafe RecordScreenVideoStickerNative* NativeSticker { get { return _pStickerNative; } }
    }

    partial class PickVideoStickerHeader
    {
        public unsafe PickVideoStickerHeader(int borderThickness)
        {
            _borderThickness = borderThickness;
            _scaler = (CHighDpiScaler*)Module1.NativeAlloc(sizeof(CHighDpiScaler));
            // Both factors start at 1.0, so heights stay unscaled until the factors change.
            HighDpiScaler_init(_scaler, 1.0, 1.0);
        }

        unsafe void HighDpiScaler_init(CHighDpiScaler* scaler, double xScaleFactor, double yScaleFactor)
        {
            scaler->XScale = xScaleFactor;
            scaler->YScale = yScaleFactor;
        }

        unsafe int HighDpiScaler_getScaledY(CHighDpiScaler* scaler, int y)
        {
            // Math.Round rounds halves to even: y 100 at YScale 1.5 gives 150, and y 3 gives 4.5,
            // which rounds to 4.
            return (int)System.Math.Round(y * scaler->YScale);
        }

        unsafe int HighDpiScaler_getScaledBackY(CHighDpiScaler* scaler, int y)
        {
            return (int)System.Math.Round(y / scaler->YScale);
        }

        /// <summary>The header sits on the top left corner of the capture area, shifted by the
        /// adjustments, its scaled height above the area.</summary>
        public unsafe void OnScreenCaptureAreaChanged()
        {
            if (_pCaptureArea == null)
                return;
            // The adjustments are recomputed on every call, before the position uses them.
            _leftAdjustment = GetLeftAdjustment();
            _topAdjustment = GetTopAdjustment();
            Left = _pCaptureArea->Left + _leftAdjustment;
            // With the area at Left 200, Top 300, GetScaledY(Height) returning 50 and zero
            // adjustments, the header lands at Left 200, Top 250.
            Top = _pCaptureArea->Top - GetScaledY(Height) + _topAdjustment;
        }

        unsafe void ReleaseResources()
        {
            Module1.FreeMemory(_scaler);
            _scaler = null;
        }
    }

    /// <summary>The full header of a screen recording sticker: detached when it would leave the
    /// top of the screen.</summary>
    class RecordScreenVideoStickerHeaderFullFeatured : PickVideoStickerHeader
    {
        public RecordScreenVideoStickerHeaderFullFeatured(int borderThickness) : base(borderThickness) { }

        /// <summary>
        /// For example, an area with Top 30 under a 50-pixel header puts Top at -20, so the header
        /// counts as detached.
        /// </summary>
        public override bool IsDetached { get { return Top < 0; } }
    }

    class RecordScreenVideoStickerHeaderMinimalistic : PickVideoStickerHeader
    {
        public RecordScreenVideoStickerHeaderMinimalistic(int borderThickness) : base(borderThickness) { }
    }

    /// <summary>The screen area being recorded.</summary>
    class RecordScreenVideoArea : BindableObject, IRecordScreenVideoArea
    {
        unsafe IScreenCaptureArea* _pCaptureArea;

        public unsafe void Init(IScreenCaptureArea* pCaptureArea)
        {
            _pCaptureArea = pCaptureArea;
        }

        public unsafe bool IsFullscreen
        {
            // A missing area reads as not fullscreen, but the setter and Bounds read the pointer
            // without a check, so Init must have given an area first.
            get { return _pCaptureArea != null && _pCaptureArea->IsFullscreen != 0; }
            set { _pCaptureArea->IsFullscreen = (byte)(value ? 1 : 0); }
        }

        public unsafe Rect Bounds
        {
            // Read from native memory on every get; Update only tells bindings to read it again.
            get { return new Rect(_pCaptureArea->Left, _pCaptureArea->Top, _pCaptureArea->Width, _pCaptureArea->Height); }
        }

        public void Update()
        {
            Notify("Bounds");
        }
    }

    partial class PickVideoStickerManaged
    {
        protected void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the collection, of any kind, refreshes every bound property.
            NotifyAll();
        }

        int GetFrame_SafetyMarginWhenLocked()
        {
            return Module1.CCaptureAreaFrameLocked_GetSafetyMargin();
        }

        /// <summary>Overlapped when the session's rectangle covers part of the capture area.</summary>
        protected unsafe void UpdateActivity_IsOverlapped(System.ValueType sessionRect)
        {
            // sessionRect must be a boxed System.Windows.Rect, or the unboxing throws
            // InvalidCastException; with no capture area, the sticker is never marked overlapped.
            bool overlapped = pCaptureArea != null && ((Rect)sessionRect).IntersectsWith(
                new Rect(pCaptureArea->Left, pCaptureArea->Top, pCaptureArea->Width, pCaptureArea->Height));
            IsOverlapped = overlapped;
        }
    }
}
