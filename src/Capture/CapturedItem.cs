/*
 * Wraps a captured core item together with its state object and turns state changes into download
 * start and stop events. CapturedItem registers itself as a listener on its state, and each
 * activity or processing change re-checks IsDownloading. An event is raised only when that flag
 * changes, and only while ShouldNotifyDownloadState is set. CaptureSessionItemCollection is an
 * observable item list with helpers for the front item and for pruning stalled items.
 * AgeingCapturedItemCollection times items out on a dispatcher timer and reports each one it
 * drops.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using CaptureCore;
using TormeraItems;

namespace Capture
{
    /// <summary>
    /// An item the engine captures: its core item, its state, and the download events it raises
    /// when that state starts or stops a download.
    /// </summary>
    public class CapturedItem : ActivityNotifier.IStateChangeListener
    {
        bool _wasDownloading;

        public CapturedItem(ICaptureCoreItem coreItem, ManagedTormeraItemState itemState)
        {
            CoreItem = coreItem;
            TormeraItem = itemState;
            // Because the flag starts from the current state, an item that is already downloading
            // when created raises no DownloadStarted.
            _wasDownloading = itemState.IsDownloading;
            itemState.AddActivityChangeListener(this);
            itemState.AddProcessingStateChangeListener(this);
            // Re-raised with this item as the first argument, so handlers know whose tags changed.
            coreItem.TagsChanged += tags => PPQTagsChanged?.Invoke(this, tags);
        }

        public ICaptureCoreItem CoreItem { get; }
        public ManagedTormeraItemState TormeraItem { get; }
        public bool IsStoppedByUser { get; set; }
        public bool ShouldNotifyDownloadState { get; set; }
        public CaptureVideoRecordingMode RecordingMode { get; set; }

        public event Action<CapturedItem> DownloadStarted;
        public event Action<CapturedItem, DownloadResult> DownloadStopped;
        public event Action<CapturedItem, ICaptureCoreItemTags> PPQTagsChanged;

        public bool isOfCaptureFeature(CaptureFeature feature)
        {
            switch (CoreItem.CaptureMethod)
            {
                case CaptureSessionMethod.cap_sessm_RecordInternetAudio: return feature == CaptureFeature.RecordInternetAudio;
                case CaptureSessionMethod.cap_sessm_SoundRecordingWithTagging:
                case CaptureSessionMethod.cap_sessm_SoundRecordingContinuosly: return feature == CaptureFeature.RecordSoundcard;
                case CaptureSessionMethod.RecordScreenAuto:
                case CaptureSessionMethod.RecordScreenManual: return feature == CaptureFeature.ScreenCapture;
                // Any other method is decided by IsVideo: an AdaptiveStreamingOnTVTab item with
                // IsVideo true belongs to RecordInternetVideo, and one with IsVideo false to
                // RecordInternetAudio.
                default: return feature == (CoreItem.IsVideo ? CaptureFeature.RecordInternetVideo : CaptureFeature.RecordInternetAudio);
            }
        }

        public void OnActivityStateChanged() { CheckDownloadState(); }

        public void OnProcessingStateChanged() { CheckDownloadState(); }

        void CheckDownloadState()
        {
            bool isDownloading = TormeraItem.IsDownloading;
            if (isDownloading == _wasDownloading) return;
            // The remembered flag is updated even while notifications are off, so turning
            // ShouldNotifyDownloadState on later does not replay an old change.
            _wasDownloading = isDownloading;
            if (!ShouldNotifyDownloadState) return;
            if (isDownloading)
            {
                DownloadStarted?.Invoke(this);
                return;
            }
            // A failed processing state comes first; otherwise, having passed the downloading
            // stage means Succeeded, and anything else is Stopped.
            DownloadResult result = TormeraItem.ProcessingState == ProcessingStateType.ProcessingStateFailed ? DownloadResult.Failed
                : TormeraItem.isPastDownloading() ? DownloadResult.Succeeded : DownloadResult.Stopped;
            DownloadStopped?.Invoke(this, result);
        }
    }

    /// <summary>The items of a session or a sticker, front first.</summary>
    public class CaptureSessionItemCollection : ObservableCollection<CapturedItem>
    {
        /// <summary>Removes the items that are not downloading and whose state has not changed for
        /// longer than the given time.</summary>
        public void RemoveAllStalledForLongerThan(int seconds)
        {
            DateTime limit = DateTime.Now.AddSeconds(-seconds);
            // With 30 seconds, an idle item whose last state change is 31 seconds old is removed,
            // while a downloading item stays however old it is; ToList takes a snapshot so Remove
            // does not alter the sequence being enumerated.
            foreach (var item in this.Where(i => !i.TormeraItem.IsDownloading && i.TormeraItem.LastStateChange < limit).ToList())
                Remove(item);
        }

        public bool Has(CapturedItem item) { return Contains(item); }
        public bool IsEmpty() { return Count == 0; }
        public bool HasOneItem() { return Count == 1; }
        public bool HasItems() { return Count > 0; }
        public CapturedItem GetFront() { return Count > 0 ? this[0] : null; }

        /// <summary>Adds the item as the only one left to download.</summary>
        public void AddAndLeaveOnlyOneItemToDownload(CapturedItem item)
        {
            // Clear raises a reset for bound views before the single Add.
            Clear();
            Add(item);
        }
    }

    /// <summary>Items that are removed once they have waited the given number of seconds.</summary>
    class AgeingCapturedItemCollection
    {
        readonly Dictionary<CapturedItem, DateTime> _added = new Dictionary<CapturedItem, DateTime>();
        readonly DispatcherTimer _timer = new DispatcherTimer();
        readonly int _seconds;

        public event Action<CapturedItem> ItemRemoved;

        public AgeingCapturedItemCollection(int seconds)
        {
            _seconds = seconds;
            // The check runs every 250 ms, so an item can leave up to a quarter second after its
            // time is up.
            _timer.Interval = TimeSpan.FromMilliseconds(250);
            _timer.Tick += (sender, e) => RemoveAged();
        }

        public void Add(CapturedItem item)
        {
            // A duplicate Add keeps the first timestamp, so adding an item again does not extend
            // its wait.
            if (_added.ContainsKey(item)) return;
            _added[item] = DateTime.Now;
            _timer.Start();
        }

        public void Remove(CapturedItem item)
        {
            // The timer keeps running; the next tick stops it if nothing is left.
            _added.Remove(item);
        }

        public void Cleanup()
        {
            // Items cleared here raise no ItemRemoved.
            _added.Clear();
            _timer.Stop();
        }

        void RemoveAged()
        {
            DateTime limit = DateTime.Now.AddSeconds(-_seconds);
            // With 5 seconds, an item added at time t is removed on the first tick at or after t +
            // 5 s; the keys are copied first so the dictionary can change inside the loop.
            foreach (var item in _added.Where(a => a.Value <= limit).Select(a => a.Key).ToList())
            {
                _added.Remove(item);
                ItemRemoved?.Invoke(item);
            }
            if (_added.Count == 0) _timer.Stop();
        }
    }
}
