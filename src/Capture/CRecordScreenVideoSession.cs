/*
 * Runs a capture session that records a screen area around a video. base.Item follows the stream
 * in progress: it is set when a stream starts and cleared when the stream finishes or stops.
 * sessionStarted resets the native record state before the base start logic runs. StopOperations
 * saves the window geometry only when auto-detect video is on, then cleans up the sticker and the
 * native session. Dispose follows the standard dispose pattern and calls ReleaseResources only on
 * an explicit dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using ManagedInterfaces;
using CaptureCore;
using BelsaTra.Utils;

namespace Capture
{               
    partial class CRecordScreenVideoSession : CCaptureSession, IRecordScreenVideoSession, IDisposable
    {
		unsafe RecordScreenVideoSessionNative* _pSessionNative;
        unsafe IScreenCapture* _pScreenCapture;
        RecordScreenVideoStickerManaged _sticker;
        /// <summary>
        /// Decides whether StopOperations stores the window geometry.
        /// </summary>
        bool _autoDetectVideo;
        unsafe IHighDpiProvider* m_pDpiProvider;
        unsafe CRecordingStallChecker* m_pStallChecker;

        public override void InitSystemStats()
		{
			if (SystemStats.Count == 0)
				SystemStatsCollector.Instance.GetStats(SystemStats);
		}

        public override void StartOperations()        
        {
        }

        public override unsafe void StopOperations()
        {           
            // The same SaveAllVideoSessionSettings store is used by the pick and save-all
            // sessions, so geometry saved here is what their Init restores.
            if(_autoDetectVideo)
            {
                SaveAllVideoSessionSettings_setLeft(base.Left);
                SaveAllVideoSessionSettings_setTop(base.Top);
                SaveAllVideoSessionSettings_setWidth(base.Width);
                SaveAllVideoSessionSettings_setExists(true);
            }
            // The managed sticker is cleaned before the native session it belongs to.
            _sticker.Cleanup();
            RecordScreenVideoSession_Cleanup(_pSessionNative);            
        }
        
        public override void OnStreamCreated(CapturedItem item)
		{
			base.OnStreamCreated(item);        
		}		

		public override void OnStreamDestroyed(CapturedItem item)
		{
			base.OnStreamDestroyed(item); 
        }

		public override void OnStreamStarted(CapturedItem item)
		{    
			base.OnStreamStarted(item);
            // base.Item points at the running stream until finish or stop clears it.
            base.Item = item;   
        }		

		public override void OnStreamFinished(CapturedItem item)
		{
			base.OnStreamFinished(item);
            base.Item = null;
        }
		
		public override void OnStreamStopped(CapturedItem item)
		{
			base.OnStreamStopped(item);
            base.Item = null;
        }

		public override void OnStreamRemoved(CapturedItem item)
		{
			base.OnStreamRemoved(item);
			// A removed stream is also handled as a destroyed one.
			OnStreamDestroyed(item);			
		}

		public override void OnStreamVideoWindowAttached(CapturedItem item, IntPtr videoHWnd)
		{
			base.OnStreamVideoWindowAttached(item, videoHWnd);			
        }

        override public void sessionStarted()
        {
            // The native record state is reset before base.sessionStarted runs.
            resetRecordScreenVideoSession();
            base.sessionStarted();
        }

        /// <summary>
        /// The bool is marshalled as one byte. Resources are released only when disposing is true;
        /// a false call does nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Keeps the finalizer from running after an explicit dispose.
            GC.SuppressFinalize(this);
        }
    }
}
