/*
 * Connects the capture engine to the UI. Engine callbacks about items, streams and streaming
 * processes are posted to the UI dispatcher with BeginInvoke. There they are matched to a
 * CapturedItem by id and passed to either the audio or the video sub-model, chosen by the core
 * item's IsVideo flag. Item activity and processing changes all lead to UpdateStatus, which
 * refreshes item status in both sub-models and recomputes each feature's idle or running state
 * from the shared item list. User actions such as save and stop are applied item by item through
 * DoActionForCaptureItem.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.ServiceModel;
using System.Windows.Interop;

using ManagedInterfaces;
using CaptureCore;
using TormeraItems;

using BelsaTra.Utils;


namespace Capture
{
    internal partial class CaptureDataModel : ICaptureCoreManagedListener, ActivityNotifier.IStateChangeListener,
                                              ICaptureCoreStreamListener, IDisposable
    {
        /// <summary>
        /// Starts with all four feature states at fstNotStarted and with no kernel and no
        /// validator. The core pointer and captureCoreManaged keep their default values, so
        /// anything that needs them must wait until they are assigned elsewhere. Both sub-models
        /// receive this instance as their parent.
        /// </summary>
        public CaptureDataModel()
        {
            m_pTormeraManager = IntPtr.Zero;
            isOnProcessinChangedEventExecuting = false;
            _featuresValidator = null;
            _tormeraKernel = null;

            continuosSoundcardRecordingStarted = false;

            recordInternetVideoFeatureState = FeatureState.fstNotStarted;
            recordInternetAudioFeatureState = FeatureState.fstNotStarted;
            screenCaptureFeatureState = FeatureState.fstNotStarted;
            recordSoundcardFeatureState = FeatureState.fstNotStarted;

            allCapturedItems = new List<CapturedItem>();


            _audioDataModel = new CaptureAudioDataModel(this);
            _videoDataModel = new CaptureVideoDataModel(this);
            _domainRecognizer = new DomainRecognizerManaged();

            captureHelper = new CaptureHelperManaged();
        }

        /// <summary>
        /// With disposing true, only the two sub-models are cleaned up. The false path goes through
        /// FinalizeInstance, which calls the public Dispose and so ends up in the same cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
            else
            {
                FinalizeInstance();
            }
        }

        /// <summary>
        /// Suppresses finalization after the managed cleanup, so the false branch of Dispose(bool)
        /// is not reached through the finalizer once this has run.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void DisposeManagedResources()
        {

            _audioDataModel.Cleanup();
            _videoDataModel.Cleanup();

        }

        private void FinalizeInstance()
        {
            Dispose();
        }

        /// <summary>
        /// Starts the audio sub-model first and then the video one. Each call is asynchronous on
        /// its own side, so this returns before either has finished starting.
        /// </summary>
        public void StartOperationsAsync()
        {
            _audioDataModel.StartOperationsAsync();
            _videoDataModel.StartOperationsAsync();
        }

        /// <summary>
        /// Stops downloads before the sub-models are told to stop, so they see the downloads
        /// already stopped.
        /// </summary>
        public void StopAll()
        {
            StopAllDownloads();

            _audioDataModel.StopAll();
            _videoDataModel.StopAll();
        }

        public virtual ICaptureHelper CaptureHelper
        {
            get
            {
                return captureHelper;
            }

       }

        public virtual ICaptureAudioDataModel AudioDataModel
        {
            get
            {
                return _audioDataModel;
            }

        }

        public virtual ICaptureVideoDataModel VideoDataModel
        {
            get
            {
                return _videoDataModel;
            }

        }

        /// <summary>
        /// This is a fixed count of 10 and does not depend on how many items exist.
        /// </summary>
        public virtual int MostRecentItemsCount
        {
            get
            {
                return 10;
            }

        }

        public virtual IDomainRecognizer DomainRecognizer
        {
            get
            {
                return _domainRecognizer;
            }

        }

        public virtual IFeaturesValidator FeaturesValidator
        {
            get
            {
                return _featuresValidator;
            }

        }

        //called by PPQ, Songsearch
        //returns true if the item was actually deleted. path has been removed from MOP
        public virtual bool DeleteItem(bool isVideo, CapturedItem item, bool deleteFromMop)
        {
            // Wraps the single item in a one-element list so that single and bulk deletes share
            // the DeleteItems logic and its return value.
            List<CapturedItem> listOfItem = new List<CapturedItem>();

            listOfItem.Add(item);
            return DeleteItems(isVideo, listOfItem, deleteFromMop);
        }

        /// <summary>
        /// The action is fixed to finalize, so every item in the list is finalized, one at a time,
        /// in list order.
        /// </summary>
        public virtual void SaveItems(List<CapturedItem> items)
        {
            CapturedItemAction action;

            action = CapturedItemAction.cap_act_Finalize;

            if (CapturedItemAction.cap_act_None != action)
            {
                foreach (CapturedItem item in items)
                {
                    DoActionForCaptureItem(item, action);
                }
            }
        }

        public virtual void StopItems(List<CapturedItem> items)
        {
            CapturedItemAction action;
            action = CapturedItemAction.cap_act_None;

            // The main window's handle is used as the owner of the cancel-or-finalize prompt. A
            // single prompt covers the whole batch, so every item gets the same answer.
            IntPtr parentHwnd = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;

            action = AskForCancelOrFinalize(parentHwnd);

            // If the prompt returns None, no item is flagged or acted on.
            if (CapturedItemAction.cap_act_None != action)
            {
                foreach (CapturedItem item in items)
                {
                    item.IsStoppedByUser = true;
                    DoActionForCaptureItem(item, action);
                }
            }
        }

        //called by MediaOrganizer when the stream list is updated - to update the state of the singalong buttons (start all)
        public virtual bool AreAllItemsDownloading(List<CapturedItem> items)
        {
            bool res;

            // An empty list counts as not all downloading, so the caller gets false rather than
            // the vacuous true.
            if (items.Count == 0)
            {
                res = false;
            }
            else
            {
                res = true;

                // Stops at the first item that is not downloading. For example, with items
                // downloading, idle and downloading, the loop ends at the second item.
                foreach (CapturedItem item in items)
                {
                    if (!item.TormeraItem.IsDownloading)
                    {
                        res = false;
                        break;
                    }
                }
            }

            return res;
        }

        public void MarkAllStoppedByUser(CaptureFeature feature)
        {
            foreach (CapturedItem item in allCapturedItems)
            {
                // Only items of the given feature whose activity state is exactly Started are
                // flagged. Items in any other state keep their flag unchanged.
                if (item.isOfCaptureFeature(feature))
                {
                    if (item.TormeraItem.ActivityState == ActivityStateType.ActivityStateStarted)
                    {
                        item.IsStoppedByUser = true;
                    }
                }
            }
            // Keeps this instance reachable until the loop over its list has finished.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Unlike the overload that takes a feature, this one ignores the feature and flags any
        /// item that is downloading or past downloading.
        /// </summary>
        public void MarkAllStoppedByUser()
        {
            foreach (CapturedItem item in allCapturedItems)
            {
                if (item.TormeraItem.IsDownloading || item.TormeraItem.isPastDownloading())
                {
                    item.IsStoppedByUser = true;
                }
            }
        }

        /// <summary>
        /// Maps the item to its Tormera ID so that tag changes from PPQ items take the same
        /// UI-thread path as engine tag changes.
        /// </summary>
        public void PPQItemTagsChanged(CapturedItem item, ICaptureCoreItemTags tags)
        {
            ItemTagsChanged(item.TormeraItem.TormeraID, tags);
        }

        public void ItemTagsChanged(string tormeraId, ICaptureCoreItemTags tags)
        {
            ItemTagsChangedDelegate d = OnItemTagsChanged;

            // Posts OnItemTagsChanged to the UI thread without waiting, so the caller may be on
            // any thread.
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, tormeraId, tags);
        }

        public virtual FeatureState RecordInternetAudioFeatureState
        {
            set
            {
                // Does nothing when the value has not changed, so repeated sets cause no session
                // events or state-change notifications.
                if (recordInternetAudioFeatureState != value)
                {
                    recordInternetAudioFeatureState = value;
                    // Any state other than fstNotStarted counts as started, so a change from
                    // fstIdle to fstRunning keeps started true and does not start a new session.
                    bool started = (value != FeatureState.fstNotStarted);

                    // The session is started or finished only when the audio model's flag
                    // disagrees with the new value. This keeps OnSessionStarted and
                    // OnSessionFinished from being called twice in a row.
                    if (_audioDataModel.IsFeatureStarted != started)
                    {
                        if (started)
                        {
                            _audioDataModel.OnSessionStarted(CaptureSessionMethod.cap_sessm_RecordInternetAudio);
                        }
                        else
                        {
                            _audioDataModel.OnSessionFinished();
                        }
                    }

                    _audioDataModel.IsFeatureStarted = started;

                    OnCaptureFeatureStateChange();
                }

            }
        }

        public virtual bool ManuallyEnforceNonHsdSystemDefaultPlaybackDevice()
        {
            bool res = false;

            // Returns false while captureCoreManaged has not been assigned. The constructor leaves
            // it unassigned.
            if (null != captureCoreManaged)
            {
                res = captureCoreManaged.ManuallyEnforceNonHsdSystemDefaultPlaybackDevice();
            }
            
            return res;
        }

        public virtual ICOMediatorManaged GetMediatorManaged()
        {
            // Needs _tormeraKernel to be set. It is null after construction.
            return _tormeraKernel.GetMediatorManaged();
        }

        public virtual void OnNewDownloadItem(ICaptureCoreItem coreItem, ManagedTormeraItemState itemState)
        {
            // Registers this instance for the item's processing and activity changes, so each
            // change leads to UpdateStatusAsync.
            itemState.AddProcessingStateChangeListener(this);
            itemState.AddActivityChangeListener(this);


            CapturedItem item = new CapturedItem(coreItem, itemState);
            item.ShouldNotifyDownloadState = true;

            // The download start and stop events are wired to the sub-model that matches the
            // item's media type. This is fixed once, when the item is created.
            if (item.CoreItem.IsVideo)
            {
                item.DownloadStarted += _videoDataModel.OnDownloadStarted;
                item.DownloadStopped += _videoDataModel.OnDownloadStopped;
            }
            else
            {
                item.DownloadStarted += _audioDataModel.OnDownloadStarted;
                item.DownloadStopped += _audioDataModel.OnDownloadStopped;
            }
            item.PPQTagsChanged += PPQItemTagsChanged;

            OnNewItemDelegate d = OnNewItem;

            // OnNewItem runs later on the UI thread, so this returns before the item is handled.
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, item);
        }


        /// <summary>
        /// Unlike a download item, a detected item gets no listeners or event wiring. It is handed
        /// to the audio sub-model on the calling thread, with nothing posted to the dispatcher.
        /// </summary>
        public virtual void OnNewDetectedItem(ICaptureCoreItem coreItem, ManagedTormeraItemState itemState)
        {
            CapturedItem item = new CapturedItem(coreItem, itemState);

            OnNewAutoDetectedItem(item);
        }

        public virtual void OnRemoveDownloadItem(int id)
        {
            OnRemoveItemDelegate d = OnRemoveItem;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, id);
        }

        public virtual void AskUserToOpenBrowser(string url)
        {
            AskUserToOpenBrowserDelegate d = OnAskUserToOpenBrowser;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, url);
        }

        /// <summary>
        /// Passes the limit to the audio sub-model only, whatever the feature is.
        /// </summary>
        public virtual void OnCaptureLimitReached(EnumTormeraFeatures feature)
        {
            ((CaptureAudioDataModel)AudioDataModel).CaptureLimitReached(feature);
        }

        /// <summary>
        /// Activity and processing changes both lead to the same status refresh, which the guard
        /// flag may suppress while an update is already running.
        /// </summary>
        public virtual void OnActivityStateChanged()
        {
            UpdateStatusAsync();
        }

        public virtual void OnProcessingStateChanged()
        {
            UpdateStatusAsync();
        }

        public virtual bool SaveItem(CapturedItem stream)
        {
            return DoActionForCaptureItem(stream, CapturedItemAction.cap_act_Finalize);
        }

        public virtual void StopOrFinalizeItem(CapturedItem stream, IntPtr parentHwnd)
        {
            // The prompt is owned by the given window handle. It decides between canceling and
            // finalizing.
            CapturedItemAction action = AskForCancelOrFinalize(parentHwnd);

            // When the user dismisses the prompt, None comes back: the item is not touched and
            // not flagged as stopped by the user.
            if (CapturedItemAction.cap_act_None != action)
            {
                stream.IsStoppedByUser = true;
                DoActionForCaptureItem(stream, action);
            }
        }

        /// <summary>
        /// A linear search by Tormera ID that returns the first match, or null if nothing matches.
        /// </summary>
        public CapturedItem FindItem(string tormeraId)
        {
            foreach (CapturedItem item in allCapturedItems)
            {
                if (item.TormeraItem.TormeraID == tormeraId)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Engine events look items up by the core item's MetaWebId, not by the Tormera ID.
        /// </summary>
        public CapturedItem FindItem(int id)
        {
            foreach (CapturedItem item in allCapturedItems)
            {
                if (item.CoreItem.MetaWebId == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks the item up by its numeric engine id and returns null both when no item has that
        /// id and when the match is an audio item.
        /// </summary>
        public CapturedItem FindVideoItem(int id)
        {
            CapturedItem item = FindItem(id);
            if (null != item)
            {
                if (item.CoreItem.IsVideo)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike FindVideoItem, this looks the item up by Tormera ID. It returns null when nothing
        /// matches or when the match is a video item.
        /// </summary>
        public CapturedItem FindAudioItem(string tormeraId)
        {
            CapturedItem item = FindItem(tormeraId);
            if (null != item)
            {
                if (!item.CoreItem.IsVideo)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the live internal list, not a copy, so changes made by callers affect the
        /// lookups and the feature-state computation.
        /// </summary>
        public virtual List<CapturedItem> AllCapturedItems
        {
            get
            {
                return allCapturedItems;
            }

        }

        /// <summary>
        /// All of the following stream callbacks post their handler to the UI thread with
        /// BeginInvoke and return at once. The handlers then run in the order they were posted.
        /// </summary>
        public virtual void OnStreamCreated(int id)
        {
            OnStreamCreatedDelegate d = OnStreamCreatedImpl;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, id);
        }

        public virtual void OnStreamDestroyed(int id)
        {
            OnStreamDestroyedDelegate d = OnStreamDestroyedImpl;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, id);
        }

        public virtual void OnStreamStarted(int id)
        {
            OnStreamStartedDelegate d = OnStreamStartedImpl;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, id);
        }

        public virtual void OnStreamFinished(int id)
        {
            OnStreamFinishedDelegate d = OnStreamFinishedImpl;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, id);
        }

        public virtual void OnStreamStopped(int id, bool failed)
        {
            OnStreamStoppedDelegate d = OnStreamStoppedImpl;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, id, failed);
        }

        public virtual void OnStreamRemoved(int id)
        {
            OnStreamRemovedDelegate d = OnStreamRemovedImpl;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, id);
        }

        public virtual void OnStreamVideoWindowAttached(int id, IntPtr videoHWnd)
        {
            OnStreamVideoWindowAttachedDelegate d = OnStreamVideoWindowAttachedImpl;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, id, videoHWnd);
        }
     
        public virtual void OnStreamVisibilityChanged(int id)
        {
            OnStreamVisibilityChangedDelegate d = OnStreamVisibilityChangedImpl;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, id);
        }

        public virtual void OnStreamingProcessCreated(StreamingProcessInfo processInfo)
        {
            OnStreamingProcessCreatedDelegate d = OnStreamingProcessCreatedImpl;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, processInfo);
        }

        public virtual void OnStreamingProcessDestroyed(StreamingProcessInfo processInfo)
        {
            OnStreamingProcessDestroyedDelegate d = OnStreamingProcessDestroyedImpl;

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, d, processInfo);
        }

        /// <summary>
        /// A single CbUpdate instance is shared by both sub-models, so each of them sees the same
        /// update object.
        /// </summary>
        public void OnCbUpdateDownloaded(string version)
        {
            CbUpdate cbu = new CbUpdate(_tormeraKernel, version);

            _videoDataModel.CbUpdate = cbu;
            _audioDataModel.CbUpdate = cbu;
        }


        /// <summary>
        /// Posts at most one update per notification, and none while the flag shows an update is
        /// running. A notification that arrives during an update is dropped, not deferred.
        /// </summary>
        protected void UpdateStatusAsync()
        {
            UpdateStatusDelegate ud;

            if (false == isOnProcessinChangedEventExecuting)
            {
                ud = UpdateStatus;
                UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, ud);
            }
        }

        protected void UpdateStatus()
        {
            // The flag wraps both steps, so notifications raised by item status updates or feature
            // state updates do not post a second update.
            isOnProcessinChangedEventExecuting = true;
            UpdateStatusInfo();
            UpdateFeatureState();
            isOnProcessinChangedEventExecuting = false;
        }

        protected void UpdateStatusInfo()
        {
            _audioDataModel.UpdateItemsStatus();
            _videoDataModel.UpdateItemsStatus();
        }

        protected void UpdateFeatureState()
        {
            FeatureState audioFeatureState;
            FeatureState videoFeatureState;

            // When neither sub-model has a started feature, only the active action status is
            // reset, and the item list is not scanned.
            if (_audioDataModel.FeatureState == FeatureState.fstNotStarted && _videoDataModel.FeatureState == FeatureState.fstNotStarted)
            {
                //none of the capture-featurfes is running
                _audioDataModel.SetActiveActionStatus(FeatureState.fstNotStarted);
            }
            else
            {
                // Both features start as idle and become running only if the scan finds a running
                // item of that type that is not finalizing.
                audioFeatureState = FeatureState.fstIdle;
                videoFeatureState = FeatureState.fstIdle;

                foreach (CapturedItem item in allCapturedItems)
                {
                    //item active
                    if(item.TormeraItem.isRunning() && (item.TormeraItem.ProcessingState != ProcessingStateType.ProcessingStateFinalizing))
                    {
                        if (item.CoreItem.IsVideo)
                        {
                            videoFeatureState = FeatureState.fstRunning;
                        }
                        else
                        {
                            audioFeatureState = FeatureState.fstRunning;
                        }
                        // Once both types are known to be running, the rest of the list cannot
                        // change the result. For example, with a running video item first and a
                        // running audio item second, the scan ends after the second item.
                        if (videoFeatureState == FeatureState.fstRunning && audioFeatureState == FeatureState.fstRunning)
                        {
                            break;
                        }
                    }
                }

                // A sub-model whose feature was never started stays at fstNotStarted, even if its
                // items are running.
                if (FeatureState.fstNotStarted != _audioDataModel.FeatureState)
                {
                    _audioDataModel.FeatureState = audioFeatureState;
                }
                if (FeatureState.fstNotStarted != _videoDataModel.FeatureState)
                {
                    _videoDataModel.FeatureState = videoFeatureState;
                }

                // The active action status follows the audio result only. For example, with the
                // audio feature running and a running video item but no running audio item, this
                // receives fstIdle.
                _audioDataModel.SetActiveActionStatus(audioFeatureState);

            }
        }

        protected void OnNewAutoDetectedItem(CapturedItem item)
        {
            _audioDataModel.OnNewDetectedItem(item);
        }

        /// <summary>
        /// The engine may report a removal more than once, so an id that is not found is ignored.
        /// </summary>
        protected void OnRemoveItem(int id)
        {
            CapturedItem item = FindItem(id);
            if (null == item)
            {
                //has been already removed
                return;
            }
            allCapturedItems.Remove(item);

            // Both views re-filter after the removal because the shared list feeds both
            // sub-models.
            _videoDataModel.ApplyCurrentFilters();
            _audioDataModel.ApplyCurrentFilters();

            // Runs synchronously because this handler is already on the UI thread, and does not
            // check the guard flag.
            UpdateStatus();
        }

        /// <summary>
        /// An id with no matching item is ignored without notice. Otherwise the event goes to the
        /// sub-model that matches the item's type, and the other handlers below follow the same
        /// pattern.
        /// </summary>
        protected void OnStreamCreatedImpl(int id)
        {
            CapturedItem item = FindItem(id);
            if (null == item)
            {
                return;
            }

            if (item.CoreItem.IsVideo)
            {
                _videoDataModel.OnStreamCreated(item);
            }
            else
            {
                _audioDataModel.OnStreamCreated(item);
            }
        }

        protected void OnStreamDestroyedImpl(int id)
        {
            CapturedItem item = FindItem(id);
            if (null == item)
            {
                return;
            }

            if (item.CoreItem.IsVideo)
            {
                _videoDataModel.OnStreamDestroyed(item);
            }
            else
            {
                _audioDataModel.OnStreamDestroyed(item);
            }
        }

        protected void OnStreamStartedImpl(int id)
        {
            CapturedItem item = FindItem(id);
            if (null == item)
            {
                return;
            }

            if (item.CoreItem.IsVideo)
            {
                _videoDataModel.OnStreamStarted(item);
            }
            else
            {
                _audioDataModel.OnStreamStarted(item);
            }
        }

        protected void OnStreamFinishedImpl(int id)
        {
            CapturedItem item = FindItem(id);
            if (null == item)
            {
                return;
            }

            if (item.CoreItem.IsVideo)
            {
                _videoDataModel.OnStreamFinished(item);
            }
            else
            {
                _audioDataModel.OnStreamFinished(item);
            }
        }

        protected void OnStreamStoppedImpl(int id, bool failed)
        {
            CapturedItem item = FindItem(id);
            if (null == item)
            {
                return;
            }

            if (item.CoreItem.IsVideo)
            {
                _videoDataModel.OnStreamStopped(item, failed);
            }
            else
            {
                _audioDataModel.OnStreamStopped(item, failed);
            }
        }

        protected void OnStreamRemovedImpl(int id)
        {
            CapturedItem item = FindItem(id);
            if (null == item)
            {
                return;
            }

            if (item.CoreItem.IsVideo)
            {
                _videoDataModel.OnStreamRemoved(item);
            }
            else
            {
                _audioDataModel.OnStreamRemoved(item);
            }
        }
        /// <summary>
        /// The window handle is passed on even for audio items, so the audio sub-model receives it
        /// as well.
        /// </summary>
        protected void OnStreamVideoWindowAttachedImpl(int id, IntPtr videoHWnd)
        {
            CapturedItem item = FindItem(id);
            if (null == item)
            {
                return;
            }

            if (item.CoreItem.IsVideo)
            {
                _videoDataModel.OnStreamVideoWindowAttached(item, videoHWnd);
            }
            else
            {
                _audioDataModel.OnStreamVideoWindowAttached(item, videoHWnd);
            }
        }

        protected void OnStreamVisibilityChangedImpl(int id)
        {
            CapturedItem item = FindItem(id);
            if (null == item)
            {
                return;
            }

            if (item.CoreItem.IsVideo)
            {
                _videoDataModel.OnStreamVisibilityChanged(item);
            }
            else
            {
                _audioDataModel.OnStreamVisibilityChanged(item);
            }
        }

        /// <summary>
        /// Streaming process events are not tied to an item and go to the audio sub-model only.
        /// </summary>
        protected void OnStreamingProcessCreatedImpl(StreamingProcessInfo processInfo)
        {
            _audioDataModel.OnStreamingProcessCreated(processInfo);
        }

        protected void OnStreamingProcessDestroyedImpl(StreamingProcessInfo processInfo)
        {
            _audioDataModel.OnStreamingProcessDestroyed(processInfo);
        }
    }
}
