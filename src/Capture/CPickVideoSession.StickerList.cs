/*
 * Sets up the pick-video session's native sticker list and joins it to the session's stream
 * events. The constructor makes the list and a one-second timer whose ticks drop streams stalled
 * longer than MaxStalledTimeInSec. Picked items get a sticker that follows their video window. The
 * private helpers pass init, stop, destroy and stream removal through to the native list.
 */
using System;

namespace Capture
{
    partial class CPickVideoSession : ICapturedItemSaver
    {
        public unsafe CPickVideoSession(CaptureDataModel dataModel) : base(dataModel)
        {
            _items = new CaptureSessionItemCollection();
            _items.CollectionChanged += OnCollectionChanged;
            _pStickerList = Module1.NewPickVideoStickerList();
            // The timer is only set up here; ticks, and with them the stall check, happen once it
            // is started.
            dispatcherTimer.Interval = TimeSpan.FromSeconds(1);
            dispatcherTimer.Tick += (sender, e) => RemoveStalledStreams();
        }

        unsafe void RemoveStalledStreams()
        {
            // The check is skipped while the native list pointer is null.
            if (_pStickerList != null)
                Module1.PickVideoStickerList_RemoveStalledStreams(_pStickerList, MaxStalledTimeInSec);
        }

        /// <summary>The picked items, front first.</summary>
        public CaptureSessionItemCollection PickedItems { get { return _items; } }

        /// <summary>The sticker window of a hooked capture closed: what it captured is saved.</summary>
        public void SetSaveVideoWindowClosed(CapturedItem item)
        {
            DataModel.SaveItem(item);
        }

        /// <summary>A picked item shows in a video window: its sticker follows that window.</summary>
        public override unsafe void OnStreamVideoWindowAttached(CapturedItem item, IntPtr videoHWnd)
        {
            base.OnStreamVideoWindowAttached(item, videoHWnd);
            // The base call always runs, so the session sends its change notice; only items in the
            // picked collection get a sticker attached.
            if (_items.Has(item))
                Module1.PickVideoStickerList_AttachVideoWindow(_pStickerList, item, videoHWnd);
        }

        unsafe void Init_PickVideoStickerList(PickVideoStickerListNative* list, IPickVideoStickerWindowCreator creator)
        {
            Module1.PickVideoStickerList_Init(list, creator, this);
        }

        unsafe void StopOperations_PickVideoStickerList(PickVideoStickerListNative* list)
        {
            Module1.PickVideoStickerList_StopOperations(list);
        }

        unsafe void Cleanup_PickVideoStickerList(PickVideoStickerListNative* list)
        {
            Module1.PickVideoStickerList_Destroy(list);
        }

        unsafe void HandleStreamDestroyed_PickVideoStickerList(PickVideoStickerListNative* list, CapturedItem item)
        {
            Module1.PickVideoStickerList_RemoveStream(list, item);
        }
    }
}
