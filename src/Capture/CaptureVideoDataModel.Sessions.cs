/*
 * Builds the video side of the capture data model. It owns four capture sessions, one per video
 * capture method, and wrappers for the browser URL monitor, the URL list recorder and the display
 * resolution manager. GetCaptureSession routes a method to its session, and OnStreamCreated hands
 * new items to that session. The lifecycle calls StartOperations, StopOperations, Cleanup and
 * StopAll go to all four sessions in the same order.
 */
using System;
using System.Linq;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace Capture
{
    internal partial class CaptureVideoDataModel
    {
        public CaptureVideoDataModel(CaptureDataModel dataModel) : base(dataModel)
        {
            _dataModel = dataModel;
            filteredVideoItems = new RangeObservableCollection<CapturedItem>();
            // FilteredItems and filteredVideoItems are the same instance, so changes made through
            // the field reach whatever is bound to FilteredItems.
            FilteredItems = filteredVideoItems;
            VideoRecording = new CVideoRecording(dataModel);

            _saveAllVideoSession = new CSaveAllVideoSession(dataModel);
            _pickVideoSession = new CPickVideoSession(dataModel);
            // One class backs both screen sessions; the flag is true for the automatic session and
            // false for the manual one.
            _recordScreenAutoVideoSession = new CRecordScreenVideoSession(dataModel, true);
            _recordScreenManualVideoSession = new CRecordScreenVideoSession(dataModel, false);

            _browserUrlMonitor = new BrowserUrlMonitor();
            _urlListRecorder = new VideoUrlListRecorder();
            _displayResolutionManager = new DisplayResolutionManagerManaged();
        }

        public IBrowserUrlMonitor BrowserUrlMonitor { get { return _browserUrlMonitor; } }
        public IVideoUrlListRecorder UrlListRecorder { get { return _urlListRecorder; } }
        public IDisplayResolutionManager DisplayResolutionManager { get { return _displayResolutionManager; } }

        CCaptureSession[] Sessions
        {
            // Builds a new array on every read, always in this order, and every loop below uses
            // that order.
            get { return new CCaptureSession[] { _saveAllVideoSession, _pickVideoSession, _recordScreenAutoVideoSession, _recordScreenManualVideoSession }; }
        }

        public void Init(ITormeraAction passiveAction)
        {
            passiveVideoAction = passiveAction;
        }

        public void InitMetaWebExServices(MetaWebEx.IBrowsersUrlsMonitor browserUrlMonitor, MetaWebEx.IUrlListRecorder urlListRecorder, MetaWebEx.IDisplayResolutionManager displayResolutionManager)
        {
            // The wrappers already exist from the constructor; this only gives each one its native
            // service.
            _browserUrlMonitor.Init(browserUrlMonitor);
            _urlListRecorder.Init(urlListRecorder);
            _displayResolutionManager.Init(displayResolutionManager);
        }

        public override CaptureSession GetCaptureSession(CaptureSessionMethod method)
        {
            switch (method)
            {
                case CaptureSessionMethod.AdaptiveStreamingOnTVTab: return _saveAllVideoSession;
                case CaptureSessionMethod.ManualStreamCapture: return _pickVideoSession;
                case CaptureSessionMethod.RecordScreenAuto: return _recordScreenAutoVideoSession;
                case CaptureSessionMethod.RecordScreenManual: return _recordScreenManualVideoSession;
                // Audio methods and CSM_All have no video session, so callers get null.
                default: return null;
            }
        }

        /// <summary>The video session of the item's capture method.</summary>
        public VideoSession GetVideoSession(CapturedItem item)
        {
            // The as cast also gives null when the session is not a VideoSession.
            return GetCaptureSession(item.CoreItem.CaptureMethod) as VideoSession;
        }

        public void OnStreamCreated(CapturedItem item)
        {
            VideoSession session = GetVideoSession(item);
            if (session != null)
            {
                // The item is stamped with the session's Id before the session receives it; an
                // item whose method has no video session is left unchanged.
                item.CoreItem.SessionId = session.Id;
                session.OnStreamCreated(item);
            }
        }

        /// <summary>Video items only; the running filter keeps running items; the text matches the
        /// title, the artist or the domain, case-insensitively.</summary>
        protected bool ItemMatchesVideoTypeAndTextFilters(CapturedItem item)
        {
            if (!item.CoreItem.IsVideo)
                return false;
            if (CurrentVideoFilter == EVideoFilterType.EVideoFilterType_ShowRunning && !item.TormeraItem.isRunning())
                return false;
            if (string.IsNullOrEmpty(currentVideoFilterText))
                return true;
            // With filter text "news", an item whose Domain contains "News" matches even if its
            // title and artist are empty; null or empty fields are skipped.
            return new[] { item.CoreItem.Tags.Title, item.CoreItem.Tags.Artist, item.CoreItem.Domain }
                .Any(text => !string.IsNullOrEmpty(text) && text.IndexOf(currentVideoFilterText, StringComparison.CurrentCultureIgnoreCase) != -1);
        }

        /// <summary>Each session takes back its window place, then starts.</summary>
        public override void StartOperations()
        {
            // Every session is initialised before any of them starts.
            _saveAllVideoSession.Init();
            _pickVideoSession.Init();
            _recordScreenAutoVideoSession.Init();
            _recordScreenManualVideoSession.Init();
            foreach (CCaptureSession session in Sessions)
                session.StartOperations();
        }

        public override void StopOperations()
        {
            foreach (CCaptureSession session in Sessions)
                session.StopOperations();
        }

        public override void Cleanup()
        {
            foreach (CCaptureSession session in Sessions)
                session.Cleanup();
        }

        public override void StopAll()
        {
            foreach (CCaptureSession session in Sessions)
                session.stopCaptureSession();
        }

        /// <summary>Reads the volume and the mute state of the audio core.</summary>
        public override unsafe void UpdateVolume()
        {
            IAudioCore* audioCore = Module1.AudioCore;
            // With no audio core, nothing changes and no notification is raised.
            if (audioCore == null)
                return;
            Volume = audioCore->Volume;
            // The native mute flag is a number; any non-zero value counts as muted.
            IsMuted = audioCore->Muted != 0;
            Notify("Volume");
            Notify("IsMuted");
        }

        void managedCleanup()
        {
            // Only the two screen recording sessions are disposed here.
            _recordScreenAutoVideoSession.Dispose();
            _recordScreenManualVideoSession.Dispose();
        }
    }
}
