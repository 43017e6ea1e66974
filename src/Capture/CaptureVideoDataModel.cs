/*
 * Keeps the filtered list of captured video items and routes per-stream events to the video
 * session that owns each item. ApplyCurrentFilters rebuilds that list from the data model's
 * AllCapturedItems: it keeps items that pass the type and text filters, orders them by creation
 * time and, under the recent filter, trims them to the newest entries. Filter changes, new items
 * and several stream events trigger a rebuild. Download start and stop events become
 * UserDataEvents records that carry extra info such as job type and profile name. Site hints from
 * MetaWebEx are converted before being stored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using TormeraItems;
using ManagedConfig;
using ManagedInterfaces;
using TormeraComponents;
using BelsaTra.Utils;
using System.Windows.Threading;


namespace Capture
{
    internal partial class CaptureVideoDataModel : ICaptureVideoDataModel, IDisposable
    {
        public void StartOperationsAsync()
        {
           
            var scollector = SystemStatsCollector.Instance;
        }

        private CaptureDataModel _dataModel;

        protected void disposeManaged()
        {
            Dispose();
        }

        unsafe private global::ITormeraManager *_pTormeraManager;
		
        unsafe private global::ICaptureCore *m_pCaptureCore;

        /// <summary>
        /// Holds the last text passed to SetFilterText; each call compares against it, so the list
        /// is rebuilt only when the text actually changes.
        /// </summary>
        string currentVideoFilterText;

        private ITormeraAction passiveVideoAction;

        unsafe private global::CHighDpiDetector* m_pDpiDetector;

        CSaveAllVideoSession _saveAllVideoSession;
        CPickVideoSession _pickVideoSession;
        CRecordScreenVideoSession _recordScreenAutoVideoSession;
        CRecordScreenVideoSession _recordScreenManualVideoSession;

        /// <summary>
        /// Reset to false by OnSessionStarted each time a session starts.
        /// </summary>
        bool _tagpollingwarnAlreadySentForCurrentSession = false;

        /// <summary>
        /// The displayed result of ApplyCurrentFilters: each freshly built list is passed to
        /// AddRangeWithoutCleaning, and ClearAllItems empties it.
        /// </summary>
        private RangeObservableCollection<CapturedItem> filteredVideoItems;

        public override void setCurrentVideoFilter(EVideoFilterType value)
        {
            // Selecting the filter that is already active stores nothing, forwards nothing and
            // rebuilds nothing.
            if (CurrentVideoFilter != value)
            {                
                CurrentVideoFilter = value;

                SetCurrentVideoFilter(value);
                
                ApplyCurrentFilters();
            }

            // Keeps this object reachable until the method has finished.
            GC.KeepAlive(this);
        }

        public override void SetFilterText(string filterText)
        {
            // String.Compare orders null before any string and treats two nulls as equal, so
            // changing from null to "" counts as a change and triggers a rebuild.
            if (0 != String.Compare(currentVideoFilterText, filterText))
            {
                currentVideoFilterText = filterText;
                ApplyCurrentFilters();
            }
        }

        public override bool IsTVRecordingStarted
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                // Recording counts only when three things hold: the feature is started,
                // auto-download is on, and the session's SiteSourceKey equals the literal key
                // exactly.
                var isFeatureStarted = IsFeatureStarted && AutoDownloadVideo;
                CaptureSession currentSession = GetCaptureSession(CaptureSessionMethod.AdaptiveStreamingOnTVTab);
                // A missing session, or missing session info, returns false before the static flag
                // is written, so the flag keeps its previous value in that case.
                if (currentSession == null || currentSession.CurrentSessionInfo == null)
                    return false;
            
                var siteSourceKey = "AdaptiveStreamingOnTVTab";
                bool isTVAppSession = currentSession.CurrentSessionInfo.SiteSourceKey == siteSourceKey;
                bool isRecording = isFeatureStarted && isTVAppSession;
                // The getter has a side effect: every read that gets this far stores its result in
                // the static UserDataEvents flag.
                TormeraComponents.UserDataEvents.isRecordVideoEnabledInTVPrograms = isRecording;
                return isRecording;
            }
        }

        public override void OnSessionStarted(CaptureSessionMethod sessionType)
        {
            // The flag is cleared before the base handler runs.
            _tagpollingwarnAlreadySentForCurrentSession = false;
            base.OnSessionStarted(sessionType);
        }

        public void OnStreamDestroyed(CapturedItem item)
        {
            // Each stream handler looks up the owning session from the item; an item with no
            // session is ignored.
            VideoSession session = GetVideoSession(item);
            if (session != null)
            {
                session.OnStreamDestroyed(item);
            }
        }

        public void OnStreamStarted(CapturedItem item)
        {
            VideoSession session = GetVideoSession(item);
            if (session != null)
            {
                session.OnStreamStarted(item);
            }
        }

        public void OnStreamFinished(CapturedItem item)
        {
            // Under the running filter, a finished stream can change the result, so the list is
            // rebuilt on finish only while that filter is selected.
            if (CurrentVideoFilter == EVideoFilterType.EVideoFilterType_ShowRunning)
                ApplyCurrentFilters();

            VideoSession session = GetVideoSession(item);
            if (session != null)
            {
                session.OnStreamFinished(item);
            }
        }

        public void OnStreamStopped(CapturedItem item, [MarshalAs(UnmanagedType.I1)] bool failed)
        {
            if (CurrentVideoFilter == EVideoFilterType.EVideoFilterType_ShowRunning)
                ApplyCurrentFilters();

            VideoSession session = GetVideoSession(item);
            if (session != null)
            {
                session.OnStreamStopped(item);
            }
        }

        public void OnStreamRemoved(CapturedItem item)
        {
            VideoSession session = GetVideoSession(item);
            if (session != null)
            {
                session.OnStreamRemoved(item);
            }
        }

        public void OnStreamVideoWindowAttached(CapturedItem item, IntPtr videoHWnd)
        {
            VideoSession session = GetVideoSession(item);
            if (session != null)
            {
                session.OnStreamVideoWindowAttached(item, videoHWnd);
            }

        }

        public  void OnStreamVisibilityChanged(CapturedItem item)
        {
            // Unlike the finish and stop handlers, this rebuilds the list whatever filter is
            // selected.
            ApplyCurrentFilters();
        }

        private BrowserUrlMonitor _browserUrlMonitor;
        private VideoUrlListRecorder _urlListRecorder;

        private DisplayResolutionManagerManaged _displayResolutionManager;
        
        public void OnMetaWebExStarted(MetaWebEx.SiteHints captureSiteHints, MetaWebEx.SiteHints customSiteHints)
        {
            // Order: the feature is marked enabled, custom hints and then capture hints are
            // converted and stored, and only after that does setLastSelectedSession run.
            IsFeatureEnabled = true;
            SetCustomSiteHints(customSiteHints);
            SetSiteHints(captureSiteHints);
            setLastSelectedSession();
        }

        public void OnNewItem(CapturedItem item)
        {
            // While queued mode is started, an item that needs an adaptive streaming join is
            // switched to automatic recording and handed to the queue; every new item then causes
            // a rebuild.
            if (QueuedMode.IsStarted)
            {
                // The cast uses "as", so an item that is not a CaptureCoreTormeraItemBase gives
                // null and the next line throws.
                var captureCoreItem = item.TormeraItem as CaptureCore.CaptureCoreTormeraItemBase;

                if (captureCoreItem.NeedsAdaptiveStreamingJoin)
                {
                    item.RecordingMode = CaptureVideoRecordingMode.Auto;

                    QueuedMode.OnNewRecordingItem(item);
                }
            }

            ApplyCurrentFilters();
        }

        public void SetActionStatus([MarshalAs(UnmanagedType.I1)] bool isActive)
        {
            if (passiveVideoAction != null)
            {
                passiveVideoAction.setActionStatus(isActive);
            }
        }

        public override void ApplyCurrentFilters()
        {
            // A fresh collection is built and handed over in a single call, instead of editing the
            // displayed list one item at a time.
            ObservableCollection<CapturedItem> newFilteredItems = new ObservableCollection<CapturedItem>();
            
            foreach (var capturedItem in _dataModel.AllCapturedItems)
            {
                if (ItemMatchesVideoTypeAndTextFilters(capturedItem))
                {
                    // Each insert keeps ascending creation time, so index 0 always holds the
                    // oldest match.
                    Insert_OrderedByCreationTime(newFilteredItems, capturedItem);
                }
            }

            if (CurrentVideoFilter == EVideoFilterType.EVideoFilterType_ShowRecent)
            {
                // Trims the oldest entries from the front until MostRecentItemsCount remain: with
                // MostRecentItemsCount 5 and 8 matches, 5 items remain. A count of 0 empties the
                // list.
                while (newFilteredItems.Count > _dataModel.MostRecentItemsCount)
                {
                    newFilteredItems.RemoveAt(0);
                }
            }

            filteredVideoItems.AddRangeWithoutCleaning(newFilteredItems);
            CheckForItemsExisting();
        }

        public void ClearAllItems()
        {
            // Only the filtered view is cleared; AllCapturedItems in the data model is left
            // untouched.
            filteredVideoItems.Clear();
        }

        //-----------------------------------------------------------------------
        //
        // UDE
        //
        //-----------------------------------------------------------------------

        public void OnDownloadStarted(CapturedItem item)
        {
            Dictionary<string, string> extraInfo = new Dictionary<string, string>();

            string profileName = ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile;
            extraInfo["videoProfileName"] = profileName;

            string type = item.TormeraItem.CurrentJobType.ToString();
            extraInfo["PpqJobType"] = type;

            string sessionId = item.CoreItem.SessionId;
            // Records the download start, keyed by MetaWebId and session id, with the encoding
            // profile name and job type as extra info.
            UserDataEvents.SaveVideo_ItemRecord(item.CoreItem.MetaWebId, sessionId, extraInfo);
        }

        public void OnDownloadStopped(CapturedItem item, DownloadResult result)
        {
            UserDataEvents.SaveVideoResult saveVideoResult = Module1.DownloadResult_CaptureToUDE(result);
			UserDataEvents.SaveVideoItemTags captureTag = CaptureConverters.Tags_CaptureCoreToUDE(item.CoreItem.Tags);

			// This is the item's own FinishedItemStats dictionary, so the keys added below also
			// appear there; a null reference is replaced by a new empty dictionary.
			Dictionary<string, string> extraInfo = item.CoreItem.FinishedItemStats;

            if (extraInfo == null)
                extraInfo = new Dictionary<string, string>();

            string type = item.TormeraItem.CurrentJobType.ToString();
            extraInfo["PpqJobType"] = type;

            // bool.ToString stores "True" or "False".
            extraInfo["stoppedByUser"] = item.IsStoppedByUser.ToString();

            // The flag is cleared after it is recorded, so a later stop of the same item is
            // reported as user-stopped only if the flag is set again.
            item.IsStoppedByUser = false;

            UserDataEvents.SaveVideoCaptureMethod captureMethod = Module1.CaptureMethod_CaptureToUDE(item);

            // Session extras are added only for passive captures made while the selected method is
            // TV tab adaptive streaming or manual stream capture; a null SelectedCaptureSettings
            // skips them.
            if (captureMethod == UserDataEvents.SaveVideoCaptureMethod.Passive)
            {
                if (SelectedCaptureSettings != null && ((SelectedCaptureSettings.CaptureMethod == CaptureSessionMethod.AdaptiveStreamingOnTVTab) || (SelectedCaptureSettings.CaptureMethod == CaptureSessionMethod.ManualStreamCapture)))
                    UpdateUDESessionExtra(ref extraInfo);
            }

            UserDataEvents.SaveVideo_ItemStop(item.CoreItem.MetaWebId, item.CoreItem.SessionId, item.CoreItem.SiteHintSourceKey, saveVideoResult, captureTag, extraInfo);
            GC.KeepAlive(this);
        }

        //-----------------------------------------------------------------------
        //
        // MetaWebEx to Capture stuff
        //
        //-----------------------------------------------------------------------

        protected void SetSiteHints(MetaWebEx.SiteHints siteHints)
        {
            // Both hint setters convert through CaptureConverters.SiteHints_ToCaptureSiteHints;
            // capture hints are stored through SetCaptureSiteHints, and custom hints through the
            // base class setter.
            SetCaptureSiteHints(CaptureConverters.SiteHints_ToCaptureSiteHints(siteHints));
        }

        protected void SetCustomSiteHints(MetaWebEx.SiteHints siteHints)
        {
            base.SetCustomSiteHints(CaptureConverters.SiteHints_ToCaptureSiteHints(siteHints));
        }

        //-----------------------------------------------------------------------        

        protected void Insert_OrderedByCreationTime(ObservableCollection<CapturedItem> list, CapturedItem newItem)
        {
            // A linear scan stops at the first item created strictly later, so equal times go
            // after existing ones. Example: with times [1,3,3,5], a new item at 3 moves past 1, 3
            // and 3, stops at 5 and is inserted at index 3.
            int index = 0;
            foreach (CapturedItem item in list)
            {
                if (newItem.CoreItem.CreationTime < item.CoreItem.CreationTime)
                    break;
                ++index;
            }
            list.Insert(index, newItem);
        }

        /// <summary>
        ///  Releases the resources used by this object.
        /// </summary>
        /// <param name="disposing"></param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(
            [MarshalAs(UnmanagedType.I1)] bool disposing)
        {
            if (disposing)
            {
                // Call managed (C#) cleanup here

                managedCleanup();
            }
            else
            {        
                disposeManaged();
            }
        }

        /// <summary>
        /// Sealed, so derived classes cannot replace it; every explicit disposal goes through
        /// Dispose(true).
        /// </summary>
        public sealed override void Dispose() 
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
