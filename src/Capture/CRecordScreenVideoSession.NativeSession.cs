/*
 * Holds the native side of the record-screen session: a screen capture area, a natively allocated
 * session root and the sticker shown on that area. Init restores the saved window place when auto
 * detection is on, makes the native session once and sets up the sticker. Detection callbacks flip
 * IsVideoDetected and send a change notice. ReleaseResources frees the native session and disposes
 * the sticker.
 */
namespace Capture
{
    partial class CRecordScreenVideoSession
    {
        unsafe IScreenCaptureArea* _pCaptureArea;
        bool _isVideoDetected;

        public unsafe CRecordScreenVideoSession(CaptureDataModel dataModel, bool autoDetectVideo) : base(dataModel)
        {
            _autoDetectVideo = autoDetectVideo;
            _sticker = new RecordScreenVideoStickerManaged();
            // The capture area starts with all four values at zero.
            _pCaptureArea = Module1.NewScreenCaptureArea(0, 0, 0, 0);
        }

        public bool IsVideoDetected { get { return _isVideoDetected; } }

        public RecordScreenVideoStickerManaged Sticker { get { return _sticker; } }

        /// <summary>The native session, which reports the video it detects.</summary>
        public unsafe RecordScreenVideoSessionNative* NativeSession { get { return _pSessionNative; } }

        /// <summary>Takes back the saved window place (auto detection only), makes the native
        /// session and sets up the sticker on the capture area.</summary>
        public unsafe void Init()
        {
            if (_autoDetectVideo && SaveAllVideoSessionSettings_Exists())
            {
                base.Left = SaveAllVideoSessionSettings_getLeft();
                base.Top = SaveAllVideoSessionSettings_getTop();
                base.Width = SaveAllVideoSessionSettings_getWidth();
            }
            // The native session is allocated only while none is held, so a second Init reuses it
            // and sets up only the sticker again.
            if (_pSessionNative == null)
            {
                _pSessionNative = (RecordScreenVideoSessionNative*)Module1.NativeAlloc(16);
                // The root sits at offset 4 of the block, and RecordScreenVideoSession_Cleanup
                // frees it at that same offset.
                Module1.AssignRecordScreenVideoSession(Module1.InitRecordScreenVideoSessionRoot((RecordScreenVideoSessionRoot*)((byte*)_pSessionNative + 4)), this);
            }
            _sticker.Init(_pCaptureArea, 1.0, 1.0);
        }

        public void VideoDetectionStarted() { SetVideoDetected(true); }

        public void VideoDetectionEnded() { SetVideoDetected(false); }

        void SetVideoDetected(bool value)
        {
            _isVideoDetected = value;
            Notify("IsVideoDetected");
        }

        unsafe void RecordScreenVideoSession_Cleanup(RecordScreenVideoSessionNative* pSessionNative)
        {
            if (pSessionNative == null)
                return;
            Module1.FreeRecordScreenVideoSessionRoot((RecordScreenVideoSessionRoot*)((byte*)pSessionNative + 4));
            Module1.FreeMemory(pSessionNative);
            // The held pointer is cleared only when it is the one being freed, so the next Init
            // allocates a new session rather than using freed memory.
            if (pSessionNative == _pSessionNative)
                _pSessionNative = null;
        }

        void resetRecordScreenVideoSession()
        {
            Item = null;
            SetVideoDetected(false);
        }

        unsafe void ReleaseResources()
        {
            RecordScreenVideoSession_Cleanup(_pSessionNative);
            _sticker.Dispose();
        }
    }
}
