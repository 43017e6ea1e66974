// Stand-in for the CaptureCore engine library. The engine itself (hooking, stream capture) is
// not rebuilt: this holds the listeners the component registers, the items it was told of and
// their states, and lets the host or a test report items, state changes and stream events.
using System;
using System.Collections.Generic;
using Capture;
using ManagedInterfaces;
using TormeraItems;

namespace CaptureCore
{
    public interface ICaptureCoreItemTags
    {
        string Artist { get; }
        string Title { get; }
        string Album { get; }
        string Genre { get; }
        int Year { get; }
        int TrackNumber { get; }
        string MovieType { get; }
        string Series { get; }
        string Episode { get; }
        int SeasonNr { get; }
        int EpisodeNr { get; }
    }

    public class CaptureCoreItemTags : ICaptureCoreItemTags
    {
        public string Artist { get; set; }
        public string Title { get; set; }
        public string Album { get; set; }
        public string Genre { get; set; }
        public int Year { get; set; }
        public int TrackNumber { get; set; }
        public string MovieType { get; set; }
        public string Series { get; set; }
        public string Episode { get; set; }
        public int SeasonNr { get; set; }
        public int EpisodeNr { get; set; }
    }

    public interface ICaptureCoreItem
    {
        int MetaWebId { get; }
        bool IsVideo { get; }
        CaptureSessionMethod CaptureMethod { get; }
        string SessionId { get; set; }
        ICaptureCoreItemTags Tags { get; set; }
        event Action<ICaptureCoreItemTags> TagsChanged;
        Dictionary<string, string> NewItemStats { get; }
        Dictionary<string, string> FinishedItemStats { get; }
        string SiteHintSourceKey { get; }
        DateTime CreationTime { get; }
        string Domain { get; }
        bool IsVideoHookingCaptured { get; }
    }

    /// <summary>A stream the engine found.</summary>
    public class CaptureCoreItem : ICaptureCoreItem
    {
        ICaptureCoreItemTags _tags = new CaptureCoreItemTags();

        public int MetaWebId { get; set; }
        public bool IsVideo { get; set; }
        public CaptureSessionMethod CaptureMethod { get; set; }
        public string SessionId { get; set; }
        public Dictionary<string, string> NewItemStats { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> FinishedItemStats { get; } = new Dictionary<string, string>();
        public string SiteHintSourceKey { get; set; }
        public DateTime CreationTime { get; set; } = DateTime.Now;
        public string Domain { get; set; }
        public bool IsVideoHookingCaptured { get; set; }
        public event Action<ICaptureCoreItemTags> TagsChanged;

        public ICaptureCoreItemTags Tags
        {
            get { return _tags; }
            set
            {
                if (_tags == value) return;
                _tags = value;
                TagsChanged?.Invoke(value);
            }
        }
    }

    public class CaptureCoreTormeraItemBase : ManagedTormeraItemState
    {
        public CaptureCoreTormeraItemBase(string tormeraId) : base(tormeraId) { }

        public bool NeedsAdaptiveStreamingJoin { get; set; }
    }

    public class StreamingProcessInfo
    {
        public int ProcessId { get; set; }
        public string Name { get; set; }
    }

    public interface ICaptureCoreManagedListener
    {
        void OnNewDownloadItem(ICaptureCoreItem coreItem, ManagedTormeraItemState itemState);
        void OnNewDetectedItem(ICaptureCoreItem coreItem, ManagedTormeraItemState itemState);
        void OnRemoveDownloadItem(int id);
        void AskUserToOpenBrowser(string url);
        void OnCaptureLimitReached(EnumTormeraFeatures feature);
        void ItemTagsChanged(string tormeraId, ICaptureCoreItemTags tags);
    }

    public interface ICaptureCoreStreamListener
    {
        void OnStreamCreated(int id);
        void OnStreamDestroyed(int id);
        void OnStreamStarted(int id);
        void OnStreamFinished(int id);
        void OnStreamStopped(int id, bool failed);
        void OnStreamRemoved(int id);
        void OnStreamVideoWindowAttached(int id, IntPtr videoHWnd);
        void OnStreamVisibilityChanged(int id);
        void OnStreamingProcessCreated(StreamingProcessInfo processInfo);
        void OnStreamingProcessDestroyed(StreamingProcessInfo processInfo);
    }

    public interface ICaptureCoreManaged
    {
        void AddListener(ICaptureCoreManagedListener listener);
        void AddStreamListener(ICaptureCoreStreamListener listener);
        bool ManuallyEnforceNonHsdSystemDefaultPlaybackDevice();
        bool IsStreamRecorderHooking();
        bool FinalizeItem(ICaptureCoreItem item);
        bool StopItem(ICaptureCoreItem item);
        bool DeleteItem(ICaptureCoreItem item, bool deleteFromMop);
        void StopAllDownloads();
    }

    public class CaptureCoreManaged : ICaptureCoreManaged
    {
        readonly List<ICaptureCoreManagedListener> _listeners = new List<ICaptureCoreManagedListener>();
        readonly List<ICaptureCoreStreamListener> _streamListeners = new List<ICaptureCoreStreamListener>();
        readonly Dictionary<ICaptureCoreItem, ManagedTormeraItemState> _items = new Dictionary<ICaptureCoreItem, ManagedTormeraItemState>();

        /// <summary>Ids of the items deleted from the media organizer as well.</summary>
        public List<int> DeletedFromMop { get; } = new List<int>();
        public bool StreamRecorderHooking { get; set; }
        public bool NonHsdPlaybackDeviceEnforced { get; private set; }

        public void AddListener(ICaptureCoreManagedListener listener) { _listeners.Add(listener); }
        public void AddStreamListener(ICaptureCoreStreamListener listener) { _streamListeners.Add(listener); }

        public void ReportNewItem(ICaptureCoreItem item, ManagedTormeraItemState state)
        {
            _items[item] = state;
            Report(l => l.OnNewDownloadItem(item, state));
        }

        public void Report(Action<ICaptureCoreManagedListener> call)
        {
            foreach (var listener in _listeners.ToArray()) call(listener);
        }

        public void ReportStream(Action<ICaptureCoreStreamListener> call)
        {
            foreach (var listener in _streamListeners.ToArray()) call(listener);
        }

        public bool ManuallyEnforceNonHsdSystemDefaultPlaybackDevice()
        {
            NonHsdPlaybackDeviceEnforced = true;
            return true;
        }

        public bool IsStreamRecorderHooking() { return StreamRecorderHooking; }

        public bool FinalizeItem(ICaptureCoreItem item)
        {
            ManagedTormeraItemState state;
            if (!_items.TryGetValue(item, out state)) return false;
            state.ProcessingState = ProcessingStateType.ProcessingStateFinalizing;
            return true;
        }

        public bool StopItem(ICaptureCoreItem item)
        {
            ManagedTormeraItemState state;
            if (!_items.TryGetValue(item, out state)) return false;
            state.ActivityState = ActivityStateType.ActivityStateStopped;
            return true;
        }

        public bool DeleteItem(ICaptureCoreItem item, bool deleteFromMop)
        {
            if (!_items.Remove(item)) return false;
            if (deleteFromMop) DeletedFromMop.Add(item.MetaWebId);
            Report(l => l.OnRemoveDownloadItem(item.MetaWebId));
            return true;
        }

        public void StopAllDownloads()
        {
            foreach (var state in _items.Values)
                if (state.IsDownloading) state.ActivityState = ActivityStateType.ActivityStateStopped;
        }
    }
}
