/*
 * Base classes of the audio and video feature models, plus two helper lists.
 * CaptureFeatureDataModel holds the feature state, the active session, the site hints and the
 * filtered items; it starts and stops the session of a method and counts running items. The audio
 * and video subclasses add their own settings, and each bindable setter sends a change notice by
 * property name. DownloadingQueue keeps the audio items being downloaded and can cancel them all
 * through the data model. QueuedRecordingMode collects recording items for queued mode.
 */
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;

namespace Capture
{
    /// <summary>
    /// What the audio and the video models share: the feature's state, its sessions, its site
    /// hints, its filtered items and its update.
    /// </summary>
    abstract class CaptureFeatureDataModel : BindableObject
    {
        FeatureState _featureState;
        bool _isFeatureEnabled;
        CbUpdate _cbUpdate;

        /// <summary>
        /// FilteredItems must be assigned before UpdateItemsStatus or CheckForItemsExisting run, as
        /// both read it.
        /// </summary>
        public RangeObservableCollection<CapturedItem> FilteredItems { get; set; }
        public bool IsFeatureStarted { get; set; }
        public CaptureSession ActiveSession { get; private set; }
        public Server_CaptureSessionsData CaptureSiteHints { get; private set; }
        public CaptureSessionMethod LastSelectedSessionMethod { get; set; }
        public CaptureSettings SelectedCaptureSettings { get; private set; }
        public int RunningItemsCount { get; private set; }

        public FeatureState FeatureState
        {
            get { return _featureState; }
            set
            {
                _featureState = value;
                Notify("FeatureState");
            }
        }

        public bool IsFeatureEnabled
        {
            get { return _isFeatureEnabled; }
            set
            {
                _isFeatureEnabled = value;
                Notify("IsFeatureEnabled");
            }
        }

        public CbUpdate CbUpdate
        {
            get { return _cbUpdate; }
            set
            {
                _cbUpdate = value;
                Notify("CbUpdate");
            }
        }

        public abstract CaptureSession GetCaptureSession(CaptureSessionMethod method);
        public abstract void ApplyCurrentFilters();
        public abstract void SetFilterText(string filterText);
        public abstract void StartOperations();
        public abstract void StopOperations();
        public abstract void Cleanup();
        public abstract void StopAll();

        public void SetCaptureSiteHints(Server_CaptureSessionsData siteHints)
        {
            CaptureSiteHints = siteHints;
            Notify("CaptureSiteHints");
        }

        /// <summary>The session of the method starts capturing, and the feature with it.</summary>
        public virtual void OnSessionStarted(CaptureSessionMethod sessionType)
        {
            // An unknown method gives no session, yet the feature is still marked started. The
            // session is started with its own CurrentSessionInfo, and one already running keeps
            // its run.
            ActiveSession = GetCaptureSession(sessionType);
            if (ActiveSession != null)
                ActiveSession.startCaptureSession(ActiveSession.CurrentSessionInfo);
            IsFeatureStarted = true;
            // Only a feature not yet started moves to idle; any other state stays as it was.
            if (FeatureState == FeatureState.fstNotStarted)
                FeatureState = FeatureState.fstIdle;
        }

        public void OnSessionFinished()
        {
            if (ActiveSession != null)
                ActiveSession.stopCaptureSession();
            // The feature always ends at not started, whether or not a session was active.
            ActiveSession = null;
            IsFeatureStarted = false;
            FeatureState = FeatureState.fstNotStarted;
        }

        /// <summary>Selects again the session method the user selected last, if any.</summary>
        public void setLastSelectedSession()
        {
            // CSM_All leaves no selected settings; any other method gets new settings that hold
            // only that method.
            SelectedCaptureSettings = LastSelectedSessionMethod == CaptureSessionMethod.CSM_All
                ? null : new CaptureSettings { CaptureMethod = LastSelectedSessionMethod };
            Notify("SelectedCaptureSettings");
        }

        public void UpdateItemsStatus()
        {
            // Counts only the filtered items whose tormera item reports running, not all captured
            // items.
            RunningItemsCount = FilteredItems.Count(item => item.TormeraItem.isRunning());
            Notify("RunningItemsCount");
        }
    }

    /// <summary>
    /// Audio side of the feature model: adds the audio sessions, the view and tag flags, and the
    /// download queue whose changes recount running items.
    /// </summary>
    abstract class ICaptureAudioDataModel : CaptureFeatureDataModel
    {
        bool _isNormalView;
        bool _isSessionTagsActive;

        protected ICaptureAudioDataModel(CaptureDataModel dataModel)
        {
            // The queue is made once, with the data model it cancels items through.
            DownloadingQueue = new DownloadingQueue(dataModel);
        }

        public SoundRecordingBase SoundRecording { get; set; }
        public CaptureOpenedSourceInfo OpenedSourcesInfo { get; set; }
        public InternetRecordingAudioSession InternetRecordingAudioSession { get; set; }
        public SoundRecordingWithTaggingAudioSession SoundRecordingWithTaggingAudioSession { get; set; }
        public SoundRecordingContinuoslyAudioSession SoundRecordingContinuoslyAudioSession { get; set; }
        public DownloadingQueue DownloadingQueue { get; }
        public bool IsSessionTagsEnabled { get; set; }
        public bool IsSessionTagsActive { get { return _isSessionTagsActive; } }

        public bool IsNormalView
        {
            get { return _isNormalView; }
            set
            {
                _isNormalView = value;
                Notify("IsNormalView");
            }
        }

        public abstract void setIsSessionTagsEnabled(bool value);
        public abstract LinkDescription GetLinkDescription(string url, ResolvingMode mode);

        public void setIsSessionTagsActive(bool value)
        {
            _isSessionTagsActive = value;
            Notify("IsSessionTagsActive");
        }

        protected void OnFileDownloadingStarted(CapturedItem item)
        {
            DownloadingQueue.Add(item);
            UpdateItemsStatus();
        }

        protected void OnFileDownloadingStopped(CapturedItem item, DownloadResult result)
        {
            // Removing an item that is not queued does nothing; the running count is recounted
            // either way.
            DownloadingQueue.Remove(item);
            UpdateItemsStatus();
        }

        protected void OnFileDownloadingStoppedAndRemoved()
        {
            ApplyCurrentFilters();
        }
    }

    /// <summary>
    /// Video side of the feature model: adds the filter, volume, queued recording, custom site
    /// hints and the HasItems flag.
    /// </summary>
    abstract class ICaptureVideoDataModel : CaptureFeatureDataModel
    {
        bool _hasItems;

        protected ICaptureVideoDataModel(CaptureDataModel dataModel) { }

        public EVideoFilterType CurrentVideoFilter { get; set; }
        public bool AutoDownloadVideo { get; set; }
        /// <summary>
        /// QueuedMode is one object for the model's whole lifetime.
        /// </summary>
        public QueuedRecordingMode QueuedMode { get; } = new QueuedRecordingMode();
        public Server_CaptureSessionsData CustomSiteHints { get; private set; }
        public VideoRecordingBase VideoRecording { get; set; }
        public int Volume { get; protected set; }
        public bool IsMuted { get; protected set; }
        public bool HasItems { get { return _hasItems; } }

        public abstract bool IsTVRecordingStarted { get; }
        public abstract void setCurrentVideoFilter(EVideoFilterType value);
        public abstract void UpdateVolume();

        public void SetCurrentVideoFilter(EVideoFilterType value)
        {
            Notify("CurrentVideoFilter");
        }

        public void SetCustomSiteHints(Server_CaptureSessionsData siteHints)
        {
            CustomSiteHints = siteHints;
            Notify("CustomSiteHints");
        }

        public void CheckForItemsExisting()
        {
            // HasItems follows the filtered list only, and changes only when this runs.
            _hasItems = FilteredItems.Count > 0;
            Notify("HasItems");
        }

        /// <summary>Adds the selected capture method and the site of the active session.</summary>
        public void UpdateUDESessionExtra(ref Dictionary<string, string> extraInfo)
        {
            // Needs SelectedCaptureSettings to be set; after setLastSelectedSession with CSM_All
            // it is null. Both keys are overwritten, and siteSourceKey is an empty string when
            // there is no active session or session info.
            extraInfo["captureMethod"] = SelectedCaptureSettings.CaptureMethod.ToString();
            CaptureSessionInfo info = ActiveSession == null ? null : ActiveSession.CurrentSessionInfo;
            extraInfo["siteSourceKey"] = info == null ? string.Empty : info.SiteSourceKey;
        }
    }

    /// <summary>The audio items being downloaded.</summary>
    class DownloadingQueue
    {
        readonly CaptureDataModel _dataModel;

        public DownloadingQueue(CaptureDataModel dataModel)
        {
            _dataModel = dataModel;
        }

        public List<CapturedItem> Items { get; } = new List<CapturedItem>();

        public void Add(CapturedItem item)
        {
            // An item already queued is not added twice.
            if (!Items.Contains(item)) Items.Add(item);
        }

        public void Remove(CapturedItem item) { Items.Remove(item); }

        public void StopAndCleanTheQueueDownloading()
        {
            // The loop runs over a copy, so cancelling may change Items without breaking the
            // iteration. The queue is then emptied whether or not each cancel succeeded.
            foreach (var item in Items.ToList())
                _dataModel.DoActionForCaptureItem(item, CapturedItemAction.cap_act_Cancel);
            Items.Clear();
        }
    }

    /// <summary>Queued recording: the items that need an adaptive-streaming join wait here.</summary>
    class QueuedRecordingMode
    {
        public bool IsStarted { get; private set; }
        public List<CapturedItem> Items { get; } = new List<CapturedItem>();

        public void Start() { IsStarted = true; }
        public void Stop() { IsStarted = false; }
        /// <summary>
        /// Items are added whether or not the mode is started, and nothing here removes them.
        /// </summary>
        public void OnNewRecordingItem(CapturedItem item) { Items.Add(item); }
    }
}
