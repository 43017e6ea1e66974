// Stand-in for the TormeraItems library: the state of an item that the engine records, which
// tells its listeners when it changes.
using System;
using System.Collections.Generic;

namespace TormeraItems
{
    public class ActivityNotifier
    {
        public interface IStateChangeListener
        {
            void OnActivityStateChanged();
            void OnProcessingStateChanged();
        }
    }

    public enum ActivityStateType { ActivityStateIdle, ActivityStateStarted, ActivityStateStopped }

    public enum ProcessingStateType
    {
        ProcessingStateNone, ProcessingStateDownloading, ProcessingStateFinalizing,
        ProcessingStateFinished, ProcessingStateFailed
    }

    public enum JobType { Record, Download }

    public class ManagedTormeraItemState
    {
        readonly List<ActivityNotifier.IStateChangeListener> _activityListeners = new List<ActivityNotifier.IStateChangeListener>();
        readonly List<ActivityNotifier.IStateChangeListener> _processingListeners = new List<ActivityNotifier.IStateChangeListener>();
        ActivityStateType _activityState;
        ProcessingStateType _processingState;

        public ManagedTormeraItemState(string tormeraId)
        {
            TormeraID = tormeraId;
            LastStateChange = DateTime.Now;
        }

        public string TormeraID { get; }
        public JobType CurrentJobType { get; set; }
        public DateTime LastStateChange { get; private set; }

        public ActivityStateType ActivityState
        {
            get { return _activityState; }
            set
            {
                if (_activityState == value) return;
                _activityState = value;
                Changed(_activityListeners, listener => listener.OnActivityStateChanged());
            }
        }

        public ProcessingStateType ProcessingState
        {
            get { return _processingState; }
            set
            {
                if (_processingState == value) return;
                _processingState = value;
                Changed(_processingListeners, listener => listener.OnProcessingStateChanged());
            }
        }

        void Changed(List<ActivityNotifier.IStateChangeListener> listeners, Action<ActivityNotifier.IStateChangeListener> tell)
        {
            LastStateChange = DateTime.Now;
            foreach (var listener in listeners.ToArray()) tell(listener);
        }

        public bool IsDownloading
        {
            get { return isRunning() && _processingState == ProcessingStateType.ProcessingStateDownloading; }
        }

        public bool isRunning()
        {
            return _activityState == ActivityStateType.ActivityStateStarted;
        }

        public bool isPastDownloading()
        {
            return _processingState > ProcessingStateType.ProcessingStateDownloading;
        }

        public void AddActivityChangeListener(ActivityNotifier.IStateChangeListener listener)
        {
            _activityListeners.Add(listener);
        }

        public void AddProcessingStateChangeListener(ActivityNotifier.IStateChangeListener listener)
        {
            _processingListeners.Add(listener);
        }
    }
}
