/*
 * Declares the callback signatures of the capture engine and handles them in the data model:
 * stream events name an item by its engine id, and item events carry the item or its tormera id.
 * Connect wires the model to the host kernel. It must run before MetaWebEx starts, since the model
 * picks up the site hints, the domain recognizer and the video services only from a later Started
 * event. New items go to the shared list and then to the audio or video model. Actions, deletes
 * and the cancel-or-finalize choice pass straight to the engine.
 */
using System;
using System.Collections.Generic;
using CaptureCore;
using ManagedInterfaces;
using MetaWebEx;

namespace Capture
{
    delegate void ItemTagsChangedDelegate(string tormeraId, ICaptureCoreItemTags tags);
    delegate void OnNewItemDelegate(CapturedItem item);
    delegate void OnRemoveItemDelegate(int id);
    delegate void AskUserToOpenBrowserDelegate(string url);
    delegate void OnStreamCreatedDelegate(int id);
    delegate void OnStreamDestroyedDelegate(int id);
    delegate void OnStreamStartedDelegate(int id);
    delegate void OnStreamFinishedDelegate(int id);
    delegate void OnStreamStoppedDelegate(int id, bool failed);
    delegate void OnStreamRemovedDelegate(int id);
    delegate void OnStreamVideoWindowAttachedDelegate(int id, IntPtr videoHWnd);
    delegate void OnStreamVisibilityChangedDelegate(int id);
    delegate void OnStreamingProcessCreatedDelegate(StreamingProcessInfo processInfo);
    delegate void OnStreamingProcessDestroyedDelegate(StreamingProcessInfo processInfo);
    delegate void UpdateStatusDelegate();

    internal partial class CaptureDataModel
    {
        bool streamRecorderOptimizedForAudiobooks;
        bool studioQualityRecordingEnabled;
        double recordingSpeedValue = 1.0;
        double videoRecordingSpeedValue = 1.0;

        /// <summary>The URL the user is asked to open in a browser.</summary>
        public string BrowserUrlToOpen { get; private set; }

        /// <summary>
        /// Joins the model to what the host owns: its kernel, the features validator, the actions,
        /// the capture engine (this model listens to it) and MetaWebEx; then starts operations.
        /// </summary>
        public void Connect(ITormeraKernel kernel)
        {
            _tormeraKernel = kernel;
            _featuresValidator = kernel.GetFeaturesValidator();
            // The validator is fetched before the audio model's Init, which stores and uses it.
            // Each model gets its actions by the names the host keeps them under.
            _audioDataModel.Init(_featuresValidator, kernel.GetAction("CapturePassiveAudio"), kernel.GetAction("CaptureActiveAudio"));
            _videoDataModel.Init(kernel.GetAction("CapturePassiveVideo"));
            captureCoreManaged = kernel.GetCaptureCoreManaged();
            // The model registers for item and stream events before operations start, so none
            // reported after Connect is missed.
            captureCoreManaged.AddListener(this);
            captureCoreManaged.AddStreamListener(this);
            MetaWebExEngine metaWebEx = kernel.GetMetaWebEx();
            // The lambda keeps metaWebEx, so the handler reads that engine's services when Started
            // fires.
            metaWebEx.Started += () => OnMetaWebExStarted(metaWebEx);
            _audioDataModel.StartOperations();
            _videoDataModel.StartOperations();
        }

        void OnMetaWebExStarted(MetaWebExEngine metaWebEx)
        {
            _domainRecognizer.Init(metaWebEx.DomainRecognizer);
            _videoDataModel.InitMetaWebExServices(metaWebEx.BrowsersUrlsMonitor, metaWebEx.UrlListRecorder, metaWebEx.DisplayResolutionManager);
            _audioDataModel.onMetaWebExStarted(metaWebEx.CaptureSiteHints);
            // The audio model gets only the capture site hints; the video model also gets the
            // custom ones.
            _videoDataModel.OnMetaWebExStarted(metaWebEx.CaptureSiteHints, metaWebEx.CustomSiteHints);
        }

        protected void OnNewItem(CapturedItem item)
        {
            // The item joins the shared list before its feature model sees it, so a model that
            // filters from that list includes it. IsVideo alone decides between audio and video.
            allCapturedItems.Add(item);
            if (item.CoreItem.IsVideo)
                _videoDataModel.OnNewItem(item);
            else
                _audioDataModel.OnNewItem(item);
            UpdateStatus();
        }

        /// <summary>The item takes the new tags, and its list is filtered again.</summary>
        protected void OnItemTagsChanged(string tormeraId, ICaptureCoreItemTags tags)
        {
            CapturedItem item = FindItem(tormeraId);
            // Tags for an unknown tormera id are dropped.
            if (item == null)
                return;
            item.CoreItem.Tags = tags;
            // Only the list of the item's own kind is filtered again, since the text filter may
            // now match differently.
            if (item.CoreItem.IsVideo)
                _videoDataModel.ApplyCurrentFilters();
            else
                _audioDataModel.ApplyCurrentFilters();
        }

        protected void OnAskUserToOpenBrowser(string url)
        {
            BrowserUrlToOpen = url;
            Notify("BrowserUrlToOpen");
        }

        protected void OnCaptureFeatureStateChange()
        {
            UpdateStatusAsync();
        }

        protected void StopAllDownloads()
        {
            captureCoreManaged.StopAllDownloads();
        }

        public bool DoActionForCaptureItem(CapturedItem item, CapturedItemAction action)
        {
            switch (action)
            {
                // Finalize and Cancel go to the engine and return its answer; any other action
                // returns false and leaves the engine alone.
                case CapturedItemAction.cap_act_Finalize:
                    return captureCoreManaged.FinalizeItem(item.CoreItem);
                case CapturedItemAction.cap_act_Cancel:
                    return captureCoreManaged.StopItem(item.CoreItem);
                default:
                    return false;
            }
        }

        /// <summary>Shows the native cancel-or-finalize dialog and gives the user's choice.</summary>
        protected unsafe CapturedItemAction AskForCancelOrFinalize(IntPtr parentHwnd)
        {
            CCancelorFinalizeRecordingDlg* dialog = Module1.NewCancelOrFinalizeDialog(parentHwnd);
            Module1.DoModal(dialog);
            // Cancel is checked first, so it wins if both report selected; with neither, the
            // result is cap_act_None. The dialog is freed only after both choices were read.
            CapturedItemAction action = Module1.IsCancelSelected(dialog) ? CapturedItemAction.cap_act_Cancel
                : Module1.IsFinalizeSelected(dialog) ? CapturedItemAction.cap_act_Finalize : CapturedItemAction.cap_act_None;
            Module1.FreeMemory(dialog);
            return action;
        }

        /// <summary>Returns true when every item was deleted from the engine.</summary>
        public virtual bool DeleteItems(bool isVideo, List<CapturedItem> items, bool deleteFromMop)
        {
            // An empty list returns false. The &= operator does not short-circuit, so every item
            // is tried even after a failure: with three items where the second fails, all three
            // calls run and the result is false.
            bool deleted = items.Count > 0;
            foreach (CapturedItem item in items)
                deleted &= captureCoreManaged.DeleteItem(item.CoreItem, deleteFromMop);
            return deleted;
        }

        public bool IsStreamRecorderHooking()
        {
            // Returns false while no engine is connected.
            return captureCoreManaged != null && captureCoreManaged.IsStreamRecorderHooking();
        }

        public bool IsStreamRecorderOptimizedForAudiobooks() { return streamRecorderOptimizedForAudiobooks; }
        public void SetStreamRecorderOptimizedForAudiobooks(bool value) { streamRecorderOptimizedForAudiobooks = value; }
        public bool IsStudioQualityRecordingEnabled() { return studioQualityRecordingEnabled; }
        public void SetStudioQualityRecordingEnabled(bool value) { studioQualityRecordingEnabled = value; }
        public void SetRecordingSpeedValue(double value) { recordingSpeedValue = value; }
        public void SetVideoRecordingSpeedValue(double value) { videoRecordingSpeedValue = value; }

        public RecordingSpeed GetRecordingSpeedValue()
        {
            // Each call wraps a new speed made from the stored value, which is 1.0 until set.
            return new RecordingSpeedManaged(new MetaWebEx.RecordingSpeed { AccurateSpeed = recordingSpeedValue });
        }

        public RecordingSpeed GetVideoRecordingSpeedValue()
        {
            return new RecordingSpeedManaged(new MetaWebEx.RecordingSpeed { AccurateSpeed = videoRecordingSpeedValue });
        }
    }
}
