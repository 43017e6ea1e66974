/*
 * Base of every capture session and its audio and video kinds. A model calls startCaptureSession
 * and stopCaptureSession, and each actual start gets a new id and fresh stats. The engine's stream
 * callbacks add and remove items or send a change notice for Items. CCaptureSession adds the
 * current item, performance info and a window place shared by all such sessions through static
 * fields.
 */
using System;
using System.Collections.Generic;
using CaptureCore;

namespace Capture
{
    /// <summary>
    /// A capture session: started and stopped by its model, it holds its streams, the streaming
    /// processes it captures from and the system stats of its run.
    /// </summary>
    abstract class CaptureSession : BindableObject
    {
        protected CaptureSession(CaptureDataModel dataModel)
        {
            DataModel = dataModel;
        }

        protected CaptureDataModel DataModel { get; }
        public string Id { get; private set; }
        public bool IsStarted { get; private set; }
        public CaptureSessionInfo CurrentSessionInfo { get; set; }
        public Dictionary<string, string> SystemStats { get; } = new Dictionary<string, string>();
        public CaptureSessionItemCollection Items { get; } = new CaptureSessionItemCollection();
        public List<StreamingProcessInfo> StreamingProcesses { get; } = new List<StreamingProcessInfo>();

        public abstract void InitSystemStats();

        /// <summary>
        /// Stopping operations ends the run but keeps the streams; Cleanup also clears them.
        /// </summary>
        public virtual void StopOperations() { stopCaptureSession(); }

        public virtual void Cleanup()
        {
            // The session stops before its streams are cleared.
            stopCaptureSession();
            Items.Clear();
        }

        public bool startCaptureSession(CaptureSessionInfo sessionInfo)
        {
            // The session info is replaced on every call, but only a session not yet running
            // starts, so a second call keeps the run's id and stats. The result is always true.
            CurrentSessionInfo = sessionInfo;
            if (!IsStarted) sessionStarted();
            return true;
        }

        public void stopCaptureSession()
        {
            // Stopping a stopped session does nothing, so StopOperations and Cleanup may both call
            // it.
            if (IsStarted) sessionFinished();
        }

        /// <summary>Each run of the session gets its own id and its stats.</summary>
        public virtual void sessionStarted()
        {
            // Stats are set up after IsStarted turns true and before the notice, so listeners see
            // the new run's id and stats together.
            Id = Guid.NewGuid().ToString();
            IsStarted = true;
            InitSystemStats();
            Notify("IsStarted");
        }

        public virtual void sessionFinished()
        {
            // Ending a run keeps its Id until the next start gives a new one.
            IsStarted = false;
            Notify("IsStarted");
        }

        /// <summary>
        /// Processes are kept in a plain list: one added twice appears twice, and removal takes out
        /// the first equal entry.
        /// </summary>
        public void OnStreamingProcessCreated(StreamingProcessInfo processInfo) { StreamingProcesses.Add(processInfo); }

        public void OnStreamingProcessDestroyed(StreamingProcessInfo processInfo) { StreamingProcesses.Remove(processInfo); }

        /// <summary>
        /// Only created and removed change Items; the other stream events just notify "Items", and
        /// an override that skips the base call loses that notice.
        /// </summary>
        public virtual void OnStreamCreated(CapturedItem item) { Items.Add(item); }
        public virtual void OnStreamRemoved(CapturedItem item) { Items.Remove(item); }
        public virtual void OnStreamDestroyed(CapturedItem item) { UpdateProperties(); }
        public virtual void OnStreamStarted(CapturedItem item) { UpdateProperties(); }
        public virtual void OnStreamFinished(CapturedItem item) { UpdateProperties(); }
        public virtual void OnStreamStopped(CapturedItem item) { UpdateProperties(); }
        public virtual void OnStreamVideoWindowAttached(CapturedItem item, IntPtr videoHWnd) { UpdateProperties(); }

        /// <summary>The state of the session's streams changed.</summary>
        protected void UpdateProperties() { Notify("Items"); }
    }

    abstract class AudioSession : CaptureSession
    {
        bool _isFeatureVisible;

        protected AudioSession(CaptureDataModel dataModel) : base(dataModel) { }

        public bool IsFeatureVisible
        {
            get { return _isFeatureVisible; }
            set
            {
                _isFeatureVisible = value;
                Notify("IsFeatureVisible");
            }
        }
    }

    abstract class InternetRecordingAudioSession : AudioSession
    {
        protected InternetRecordingAudioSession(CaptureDataModel dataModel) : base(dataModel) { }
    }

    abstract class SoundRecordingWithTaggingAudioSession : AudioSession
    {
        protected SoundRecordingWithTaggingAudioSession(CaptureDataModel dataModel) : base(dataModel) { }
    }

    abstract class SoundRecordingContinuoslyAudioSession : AudioSession
    {
        protected SoundRecordingContinuoslyAudioSession(CaptureDataModel dataModel) : base(dataModel) { }
    }

    abstract class VideoSession : CaptureSession
    {
        protected VideoSession(CaptureDataModel dataModel) : base(dataModel) { }

        public static bool SimulateVideoFailureOnPerformanceButton { get; set; }
    }

    /// <summary>
    /// A video session with a window place, the stream it shows performance for, and its current
    /// item.
    /// </summary>
    abstract class CCaptureSession : VideoSession
    {
        /// <summary>
        /// These are static, so one window place is shared by every CCaptureSession of the process.
        /// s_settingsExist stays false until set, so a reader that checks Exists first never takes
        /// the zero values.
        /// </summary>
        static bool s_settingsExist;
        static double s_left, s_top, s_width;
        CapturedItem _item;

        protected CCaptureSession(CaptureDataModel dataModel) : base(dataModel) { }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; }
        public ICaptureCoreItem PerformanceInfo { get; set; }

        public CapturedItem Item
        {
            get { return _item; }
            set
            {
                _item = value;
                Notify("Item");
            }
        }

        public abstract void StartOperations();

        public virtual bool startCaptureSessionFromTvTab(CaptureSessionInfo sessionInfo, bool playingInternally, TvSessionTags tags, bool runConfigurationWizard)
        {
            // Here the TV-tab variant just starts the session; playingInternally, the tags and the
            // wizard flag are left to overrides.
            return startCaptureSession(sessionInfo);
        }

        /// <summary>
        /// Removes the item from the session's streams at once.
        /// </summary>
        protected void DelayedRemoveItem(CapturedItem item) { Items.Remove(item); }

        // The window place of the video sessions, kept for the life of the process.
        protected static bool SaveAllVideoSessionSettings_Exists() { return s_settingsExist; }
        protected static double SaveAllVideoSessionSettings_getLeft() { return s_left; }
        protected static double SaveAllVideoSessionSettings_getTop() { return s_top; }
        protected static double SaveAllVideoSessionSettings_getWidth() { return s_width; }
        protected static void SaveAllVideoSessionSettings_setLeft(double value) { s_left = value; }
        protected static void SaveAllVideoSessionSettings_setTop(double value) { s_top = value; }
        protected static void SaveAllVideoSessionSettings_setWidth(double value) { s_width = value; }
        protected static void SaveAllVideoSessionSettings_setExists(bool value) { s_settingsExist = value; }
    }
}
