/*
 * Keeps the audio side of capture: an observable list of filtered audio items, plus stream
 * callbacks routed to the audio session that owns each item. The constructor creates three
 * recording sessions: internet recording, recording with tagging and continuous recording. Stop,
 * cleanup and stop-all calls are passed on to all three. New-item and download start/stop events
 * are also written to user data events with the item's session id, tags and stats. The text filter
 * matches title, artist or domain without regard to case, and changing the filter text runs the
 * filters again.
 */
using System;
using System.Collections.Generic;
using BelsaTra.Utils;
using TormeraComponents;
using System.Windows.Threading;
using CaptureCore;
using MetaWebEx;
using ManagedConfig;
using System.Runtime.ExceptionServices;

namespace Capture
{
    internal partial class CaptureAudioDataModel : ICaptureAudioDataModel, IDisposable
    {
        /// <summary>
        /// The shared capture data model that the constructor hands to each of the three sessions
        /// and to the sound recording object.
        /// </summary>
        private CaptureDataModel _dataModel;

        unsafe private ITormeraManager* _pTormeraManager = null;
        ManagedInterfaces.IFeaturesValidator _featuresValidator = null;

        unsafe private ICaptureCore* m_pCaptureCore = null;

        /// <summary>
        /// Backing list published as FilteredItems. ClearAllItems and ClearNotRunningAudioItems
        /// edit it directly, and StartOperations reads its count.
        /// </summary>
        RangeObservableCollection<CapturedItem> filteredAudioItems = null;

        SessionTags currentSessionTags = null;
        /// <summary>
        /// Starts as an empty string, so ItemMatchesTextFilters lets every item through until a
        /// filter is set.
        /// </summary>
        string currentAudioFilterText;

        /// <summary>
        /// Each session is stored twice: in a private field, which the stop and cleanup methods
        /// use, and in the matching public property.
        /// </summary>
        unsafe public CaptureAudioDataModel(CaptureDataModel dataModel)
            : base(dataModel)
        {
            _dataModel = dataModel;
            SoundRecording = new CSoundRecording(_dataModel);
            this.currentAudioFilterText = string.Empty;

            OpenedSourcesInfo = new CaptureOpenedSourceInfo();
            this._internetRecordingAudioSession = new CInternetRecordingAudioSession(dataModel);
            this.InternetRecordingAudioSession = this._internetRecordingAudioSession;

            this._soundRecordingWithTaggingAudioSession = new CSoundRecordingWithTaggingAudioSession(dataModel);
            this.SoundRecordingWithTaggingAudioSession = this._soundRecordingWithTaggingAudioSession;

            this._soundRecordingContinuoslyAudioSession = new CSoundRecordingContinuoslyAudioSession(dataModel);
            this.SoundRecordingContinuoslyAudioSession = this._soundRecordingContinuoslyAudioSession;

            this.filteredAudioItems = new RangeObservableCollection<CapturedItem>();

            this.FilteredItems = filteredAudioItems;
        }

        private void DisposeManaged()
        {
        }

        /// <summary>
        /// The public Dispose runs Dispose(true), which calls DisposeManaged, so this call does not
        /// come back into DisposeNative.
        /// </summary>
        private void DisposeNative()
        {
            Dispose();
        }

        /// <summary>
        /// Filters are applied first so the count below reflects the current filter text. With no
        /// matching items, IsNormalView keeps its previous value.
        /// </summary>
        public override void StartOperations()
        {
            this.ApplyCurrentFilters();

            if (this.filteredAudioItems.Count > 0)
                this.IsNormalView = true;
        }

        public void StartOperationsAsync()
        {
            SystemStatsCollector systemStatsCollector = SystemStatsCollector.Instance;
        }

        public override void StopOperations()
        {
            _internetRecordingAudioSession.StopOperations();
            _soundRecordingContinuoslyAudioSession.StopOperations();
            _soundRecordingWithTaggingAudioSession.StopOperations();
        }

        public override void Cleanup()
        {
            _internetRecordingAudioSession.Cleanup();
            _soundRecordingContinuoslyAudioSession.Cleanup();
            _soundRecordingWithTaggingAudioSession.Cleanup();
        }

        /// <summary>
        /// Stops the capture session of each of the three sessions, then stops and empties the
        /// download queue if one exists.
        /// </summary>
        public override void StopAll()
        {
            this._internetRecordingAudioSession.stopCaptureSession();
            this._soundRecordingContinuoslyAudioSession.stopCaptureSession();
            this._soundRecordingWithTaggingAudioSession.stopCaptureSession();
            if (DownloadingQueue != null)
                DownloadingQueue.StopAndCleanTheQueueDownloading();
        }

        public override void SetFilterText(string filterText)
        {
            // string.Compare is case-sensitive, so changing only the case, for example "Rock" to
            // "rock", still re-runs the filters. Setting the same text again does nothing.
            if (0 != string.Compare(this.currentAudioFilterText, filterText))
            {
                this.currentAudioFilterText = filterText;
                this.ApplyCurrentFilters();
            }
        }

        /// <summary>
        /// Turning tags off also deactivates them. Turning them on leaves the active state as it
        /// was.
        /// </summary>
        public override void setIsSessionTagsEnabled(bool value)
        {
            IsSessionTagsEnabled = value;

            if (value == false)
            {
                setIsSessionTagsActive(false);
            }
        }

        public override LinkDescription GetLinkDescription(string url, ResolvingMode mode)
        {
            List<LinkDescription> links = GetMultipleLinksDescription(url, mode);
            // Returns null when the lookup yields null or an empty list. Otherwise it returns the
            // first description and ignores the rest.
            return (links != null && links.Count > 0) ? links[0] : null;
        }

        // callbacks
        public void OnStreamCreated(CapturedItem item)
        {
            AudioSession audioSession = GetAudioSession(item);

            if (audioSession != null)
            {
                // The session id is stamped on the item before the session sees it, so the
                // new-item event below and later download events carry it. With no matching
                // session, SessionId keeps whatever value it already had.
                item.CoreItem.SessionId = audioSession.Id;
                audioSession.OnStreamCreated(item);
            }


            // This user data event is saved whether or not an owning session was found.
            TormeraComponents.UserDataEvents.SaveAudioCaptureMethod saveAudioCaptureMethod = this.GetSaveAudioCaptureMethod(item);
            TormeraComponents.UserDataEvents.SaveVideoItemTags saveVideoItemTags = CaptureConverters.Tags_CaptureCoreToUDE(item.CoreItem.Tags);
            Dictionary<string, string> rgInitialStats = item.CoreItem.NewItemStats;
            string sessionId = item.CoreItem.SessionId;
            TormeraComponents.UserDataEvents.SaveAudio_ItemNew(item.CoreItem.MetaWebId, sessionId, saveAudioCaptureMethod, saveVideoItemTags, rgInitialStats);
        }

        unsafe public void OnStreamDestroyed(CapturedItem item)
        {
            AudioSession audioSession = GetAudioSession(item);

            if (audioSession != null)
            {
                audioSession.OnStreamDestroyed(item);
            }
        }

        unsafe public void OnStreamStarted(CapturedItem item)
        {
            AudioSession audioSession = GetAudioSession(item);

            if (audioSession != null)
            {
                audioSession.OnStreamStarted(item);
            }
        }

        unsafe public void OnStreamFinished(CapturedItem item)
        {
            AudioSession audioSession = GetAudioSession(item);

            if (audioSession != null)
            {
                audioSession.OnStreamFinished(item);
            }
        }

        unsafe public void OnStreamStopped(CapturedItem item, bool failed)
        {
            AudioSession audioSession = GetAudioSession(item);

            if (audioSession != null)
            {
                audioSession.OnStreamStopped(item);
            }
        }

        unsafe public void OnStreamRemoved(CapturedItem item)
        {
            AudioSession audioSession = GetAudioSession(item);

            if (audioSession != null)
            {
                audioSession.OnStreamRemoved(item);
            }
        }

        unsafe public void OnStreamVideoWindowAttached(CapturedItem item, IntPtr videoHWnd)
        {
            AudioSession audioSession = GetAudioSession(item);

            if (audioSession != null)
            {
                audioSession.OnStreamVideoWindowAttached(item, videoHWnd);
            }
        }

        public void OnStreamVisibilityChanged(CapturedItem item)
        {
        }

        /// <summary>
        /// Process events carry no item, so they go to the currently active session, if any,
        /// instead of an owning session.
        /// </summary>
        public void OnStreamingProcessCreated(StreamingProcessInfo processInfo)
        {
            unsafe
            {
                CaptureSession activeSession = ActiveSession;

                if (activeSession != null)
                    activeSession.OnStreamingProcessCreated(processInfo);
            }
        }

        public void OnStreamingProcessDestroyed(StreamingProcessInfo processInfo)
        {
            unsafe
            {
                CaptureSession activeSession = ActiveSession;

                if (activeSession != null)
                    activeSession.OnStreamingProcessDestroyed(processInfo);
            }
        }

        /// <summary>
        /// Order matters: the feature is marked enabled and the site hints are converted and stored
        /// before the last selected session is restored.
        /// </summary>
        public void onMetaWebExStarted(SiteHints siteHints)
        {
            this.IsFeatureEnabled = true;
            SetSiteHints(siteHints);
            setLastSelectedSession();
        }

        public void OnNewItem(CapturedItem item)
        {
            ApplyCurrentFilters();
        }

        public void OnNewDetectedItem(CapturedItem item)
        {
            OnAudioItemDetected(item);
        }

        public void SetActionStatus(bool isActive)
        {
            if (null != passiveAudioAction)
            {
                passiveAudioAction.setActionStatus(isActive);
            }
        }

        public void SetActiveActionStatus(FeatureState featureState)
        {
            if (null != activeAudioAction)
            {
                // The active action is on while the feature runs; every other state turns it off.
                if (FeatureState.fstRunning == featureState)
                {
                    activeAudioAction.setActionStatus(true);
                }
                else
                {
                    activeAudioAction.setActionStatus(false);
                }
            }
        }

        public void OnLicenseChanged()
        {
            // Both local recording sessions take their visibility from the validator's answer for
            // the continuous recording feature, so _featuresValidator must be set before license
            // changes arrive.
            this._soundRecordingContinuoslyAudioSession.IsFeatureVisible = this._featuresValidator.isFeatureVisible(ManagedInterfaces.EnumTormeraFeatures.afiRecordContinously);
            this._soundRecordingWithTaggingAudioSession.IsFeatureVisible = this._featuresValidator.isFeatureVisible(ManagedInterfaces.EnumTormeraFeatures.afiRecordContinously);
        }

        public void ClearAllItems()
        {
            filteredAudioItems.Clear();
        }

        /// <summary>
        /// For each removable item, only the first filtered item with the same MetaWebId is
        /// removed. Example: filtered [A, B, A] with removable [A] becomes [B, A]. The break also
        /// ends the inner loop right after RemoveAt shifts the indexes.
        /// </summary>
        public void ClearNotRunningAudioItems(List<CapturedItem> removableItems)
        {
            for (int indexOfRemovableItems = 0; indexOfRemovableItems < removableItems.Count; indexOfRemovableItems++)
            {
                for (int indexOfFilteredAudioItems = 0; indexOfFilteredAudioItems < filteredAudioItems.Count; indexOfFilteredAudioItems++)
                {
                    if (filteredAudioItems[indexOfFilteredAudioItems].CoreItem.MetaWebId == removableItems[indexOfRemovableItems].CoreItem.MetaWebId)
                    {
                        filteredAudioItems.RemoveAt(indexOfFilteredAudioItems);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The current audio encoding profile name is recorded with the record event before the
        /// base download-started handling runs.
        /// </summary>
        public void OnDownloadStarted(CapturedItem item)
        {
            // Save DownloadStarted Event
            Dictionary<string, string> rgInitialStats = new Dictionary<string, string>();
            string audioProfile = EncodingProfilesConfig.Instance.AudioProfile;
            rgInitialStats["audioProfileName"] = audioProfile;
            string sessionId = item.CoreItem.SessionId;
            TormeraComponents.UserDataEvents.SaveAudio_ItemRecord(item.CoreItem.MetaWebId, sessionId, rgInitialStats);

            // Execute default code
            base.OnFileDownloadingStarted(item);
        }

        public void OnDownloadStopped(CapturedItem item, global::DownloadResult result)
        {
            // Save DownloadStopped Event
            TormeraComponents.UserDataEvents.SaveAudioResult saveAudioResult = global::Module1.AudioDownloadResult_CaptureToUDE(result);
            TormeraComponents.UserDataEvents.SaveVideoItemTags saveVideoItemTags = CaptureConverters.Tags_CaptureCoreToUDE(item.CoreItem.Tags);
            // Stats are updated before FinishedItemStats is read, so the stop event carries the
            // final values.
            UpdateItemStats(item);
            Dictionary<string, string> rgFinishedStats = item.CoreItem.FinishedItemStats;
            string rgsSiteHintSourceKey = item.CoreItem.SiteHintSourceKey;
            string sessionId = item.CoreItem.SessionId;
            TormeraComponents.UserDataEvents.SaveAudio_ItemStop(item.CoreItem.MetaWebId, sessionId, rgsSiteHintSourceKey, saveAudioResult, saveVideoItemTags, rgFinishedStats);

            // Execute default code
            base.OnFileDownloadingStopped(item, result);

            // Keeps this object reachable until the end of the method, after the base handler has
            // run.
            GC.KeepAlive(this);
        }

        public void OnDownloadStoppedAndRemoved()
        {
            base.OnFileDownloadingStoppedAndRemoved();
        }


        protected bool ItemMatchesAudioTypeAndTextFilters(CapturedItem item)
        {
            // Video items are rejected whatever the filter text is.
            if(true == item.CoreItem.IsVideo)
            {
                return false;
            }
            return this.ItemMatchesTextFilters(item.CoreItem);
        }

        protected bool ItemMatchesTextFilters(ICaptureCoreItem coreItem)
        {
            // A null or empty filter matches every item. Otherwise the item matches if any one of
            // title, artist or domain contains the text.
            if(true == string.IsNullOrEmpty(currentAudioFilterText))
            {
                return true;
            }
            else
            {
                return(this.StringMatchesTextFilters(coreItem.Tags.Title) || this.StringMatchesTextFilters(coreItem.Tags.Artist) || this.StringMatchesTextFilters(coreItem.Domain));
            }
        }

        protected bool StringMatchesTextFilters(string str)
        {
            // An empty or null field never matches a non-empty filter.
            if(true == string.IsNullOrEmpty(str))
            {
                return false;
            }
            else
            {
                // The search is a substring search in the current culture, ignoring case. For
                // example, filter "beat" matches the title "The Beatles".
                return -1 != str.IndexOf(currentAudioFilterText, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        protected void SetSiteHints(SiteHints siteHints)
        {
            SetCaptureSiteHints(CaptureConverters.SiteHints_ToCaptureSiteHints(siteHints));
        }

        /// <summary>
        /// Keeps an already sorted list ordered by creation time.
        /// </summary>
        protected void Insert_OrderedByCreationTime(List<CapturedItem> list, CapturedItem newItem)
        {
            int i = 0;
            CapturedItem item = null;
            for (i = 0; i < list.Count; i++)
            {
                item = list[i];
                // Strict less-than places the new item after existing items with the same time.
                // For times [1, 3, 3, 5], a new item at 3 goes in at index 3, after both 3s. An
                // empty list or a newest item lands at the end.
                if(newItem.CoreItem.CreationTime < item.CoreItem.CreationTime)
                {
                   break;
                }
            }
            list.Insert(i, newItem);
        }

        /// <summary>
        /// In .NET Framework this attribute lets corrupted-state exceptions be caught in this
        /// method. Passing true runs the managed cleanup, and passing false runs DisposeNative.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            unsafe
            {
                if (true == disposing)
                {
                    this.DisposeManaged();
                }
                else
                {
                    this.DisposeNative();
                }
            }
        }

        /// <summary>
        /// Sealed so subclasses change cleanup only through Dispose(bool). The finalizer is
        /// suppressed because cleanup has already run.
        /// </summary>
        public override sealed void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
