/*
 * Runs a capture session that saves all captured videos. It removes ended streams from the session
 * only after a delay. Destroyed, stopped and finished items go into an ageing collection built
 * with a 3-second lifetime. That collection's ItemRemoved event calls base.DelayedRemoveItem. An
 * explicit stream removal takes the item out of the ageing collection directly. The pending items
 * are cleared on StopOperations and on sessionFinished. Window geometry is restored in Init and
 * saved in StopOperations through the shared settings store.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Windows;
using BelsaTra.Utils;
using ManagedInterfaces;
using CaptureCore;

namespace Capture
{
    class CSaveAllVideoSession : CCaptureSession, ISaveAllVideoSession
    {
        /// <summary>
        /// The lifetime in seconds handed to the ageing collection.
        /// </summary>
        static int DelayedRemovalTimeSec = 3;

        AgeingCapturedItemCollection _delayedRemovalItems;

        public CSaveAllVideoSession(CaptureDataModel dataModel) : base(dataModel)
        {
            _delayedRemovalItems = new AgeingCapturedItemCollection(DelayedRemovalTimeSec);
            // Subscribed in the constructor, before any stream callback can add items, so each
            // aged-out item reaches base.DelayedRemoveItem.
            _delayedRemovalItems.ItemRemoved += base.DelayedRemoveItem;
            
            _dataModel = dataModel;
        }
		
		CaptureDataModel _dataModel;

		[return: MarshalAs(UnmanagedType.U1)]
		override public Boolean startCaptureSessionFromTvTab(CaptureSessionInfo sessionInfo, Boolean playingInternally, TvSessionTags tags, Boolean runConfigurationWizard)
		{
			// Forwards the call unchanged; the return value is marshalled as a one-byte bool.
			return base.startCaptureSessionFromTvTab(sessionInfo, playingInternally, tags, runConfigurationWizard);
		}

		public void Init()
        {
            // Geometry is applied only when settings were saved; the height is not part of the
            // stored set.
            if (SaveAllVideoSessionSettings_Exists())
            {
                base.Left = SaveAllVideoSessionSettings_getLeft();
                base.Top = SaveAllVideoSessionSettings_getTop();
                base.Width = SaveAllVideoSessionSettings_getWidth();  
            }
        }

		public override void InitSystemStats()
		{
			if (SystemStats.Count == 0)
				SystemStatsCollector.Instance.GetStats(SystemStats);
		}

		public override void StartOperations()
        {
        }

        public override void StopOperations()
        {
            _delayedRemovalItems.Cleanup();
            SaveAllVideoSessionSettings_setLeft(base.Left);
            SaveAllVideoSessionSettings_setTop(base.Top);
            SaveAllVideoSessionSettings_setWidth(base.Width);
            // The exists flag is written after the three values.
            SaveAllVideoSessionSettings_setExists(true);
        }

        public override void sessionFinished()
        {
            // Pending delayed removals are dropped before the base finish logic runs.
            _delayedRemovalItems.Cleanup();
            base.sessionFinished();
        }

		public override void OnStreamDestroyed(CapturedItem item)
		{
			base.OnStreamDestroyed(item);
			// Ended streams stay visible for the delay before the ageing collection removes them.
			_delayedRemovalItems.Add(item);
		}

		public override void OnStreamStopped(CapturedItem item)
		{
			base.OnStreamStopped(item);
			_delayedRemovalItems.Add(item);
		}

		public override void OnStreamFinished(CapturedItem item)
		{
			base.OnStreamFinished(item);
			_delayedRemovalItems.Add(item);
		}

		public override void OnStreamRemoved(CapturedItem item)
		{
			base.OnStreamRemoved(item);
			// The removed item is taken out of the ageing collection so it is no longer waiting
			// there.
			_delayedRemovalItems.Remove(item);
		}
	}
}
