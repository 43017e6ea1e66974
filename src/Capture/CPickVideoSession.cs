/*
 * Runs a capture session that lets the user pick one captured video and shows it on a sticker
 * window. Init restores the saved window left, top and width, sets up the sticker list with the UI
 * window-creator callback, and starts the dispatcher timer. StopOperations reverses this and saves
 * the geometry. Stream callbacks keep _items and base.PerformanceInfo in step. A created stream is
 * added through PickNewItem and becomes the performance source. A destroyed or removed stream is
 * taken out, and the performance source falls back to the front item. Cleanup releases the native
 * sticker list once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using CaptureCore;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace Capture
{
    partial class CPickVideoSession : CCaptureSession, IPickVideoSession
    {
        static int MaxStalledTimeInSec = 30;

        /// <summary>
        /// Started at the end of Init and stopped first in StopOperations, so it only runs between
        /// those two calls.
        /// </summary>
        System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Set to null by Cleanup after the native cleanup, so a second Cleanup call skips the
        /// native release.
        /// </summary>
        unsafe PickVideoStickerListNative* _pStickerList = null;

        /// <summary>
        /// Holds the items this session tracks: PickNewItem adds to it, OnStreamDestroyed removes
        /// from it, and its front item becomes the fallback performance source.
        /// </summary>
        CaptureSessionItemCollection _items;

        unsafe IHighDpiProvider* m_pDpiProvider;

        public unsafe void Init()
        {
            // Geometry is overwritten only when settings were saved before; otherwise the base
            // defaults stay. Height is never stored or restored.
            if (SaveAllVideoSessionSettings_Exists())
            {
                base.Left = SaveAllVideoSessionSettings_getLeft();
                base.Top = SaveAllVideoSessionSettings_getTop();
                base.Width = SaveAllVideoSessionSettings_getWidth();
            }
            // The sticker list is set up before the timer starts.
            Init_PickVideoStickerList(_pStickerList, CaptureUICallbacks.PickVideoStickerWindowCreator);
            dispatcherTimer.Start();
        }
        
        public override void InitSystemStats()
		{
			// Stats are gathered only while the collection is empty, so a second call leaves an
			// already filled collection untouched.
			if (SystemStats.Count == 0)
				SystemStatsCollector.Instance.GetStats(SystemStats);
		}
		
        public override void StartOperations()
        {
        }

        public override unsafe void StopOperations()
        {            
            dispatcherTimer.Stop();
            // The timer is stopped first, then the sticker list is stopped, then the geometry is
            // saved.
            StopOperations_PickVideoStickerList(_pStickerList);
            SaveAllVideoSessionSettings_setLeft(base.Left);
            SaveAllVideoSessionSettings_setTop(base.Top);
            SaveAllVideoSessionSettings_setWidth(base.Width);
            // The exists flag is set last, after all three values are written, so the next Init
            // reads a complete set.
            SaveAllVideoSessionSettings_setExists(true);
        }

        public override unsafe void Cleanup()
        {            
            if(_pStickerList != null)
            {
                Cleanup_PickVideoStickerList(_pStickerList);
                _pStickerList = null;
            }
        }

		public override void OnStreamCreated(CapturedItem item)
		{                        
			base.OnStreamCreated(item);
			// The item is added before it is made the performance source, so the newest created
			// stream drives PerformanceInfo.
			PickNewItem(item);
            base.PerformanceInfo = item.CoreItem;
        }

        public override unsafe void OnStreamDestroyed(CapturedItem item)
		{
			base.OnStreamDestroyed(item);
            _items.Remove(item);
            // Reassigns the performance source only when the destroyed item was the current one.
            // For example, with items [A, B] and PerformanceInfo equal to A.CoreItem, destroying A
            // gives B.CoreItem; destroying the last item gives null.
            if (base.PerformanceInfo == item.CoreItem)
            {
                base.PerformanceInfo = _items.GetFront() != null ? _items.GetFront().CoreItem : null;
            }
            // The native sticker list is told about the destruction only after the managed
            // collection and the performance source are updated.
            HandleStreamDestroyed_PickVideoStickerList(_pStickerList, item);            
        }
        
        public override void OnStreamStarted(CapturedItem item)
		{
			base.OnStreamStarted(item);
		}

		public override void OnStreamFinished(CapturedItem item)
		{
			base.OnStreamFinished(item);			
		}

		public override void OnStreamStopped(CapturedItem item)
		{
			base.OnStreamStopped(item);			
		}

		public override void OnStreamRemoved(CapturedItem item)
		{
			base.OnStreamRemoved(item);
			// A removed stream also goes through the destroy path, so it leaves _items and may
			// move PerformanceInfo.
			OnStreamDestroyed(item);
		}

        protected void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateProperties();
        }

        protected void PickNewItem(CapturedItem item)
        {
            // Because && binds tighter than ||, this reads as "info is not null and (live section
            // or LiveStreaming source)". Such sessions keep a single item to download; any other
            // session appends.
            if ((CurrentSessionInfo != null) && (CurrentSessionInfo.HasGroupSection && CurrentSessionInfo.Section.Id.Equals("live") || CurrentSessionInfo.SiteSourceKey.Equals("LiveStreaming")))
            {
                _items.AddAndLeaveOnlyOneItemToDownload(item);
            }
            else
            {
                _items.Add(item);
            }
        }
    }
}
