/*
 * Exercises video stickers that follow a captured stream's window: the managed pick sticker's
 * visibility, overlap, alert and header placement rules, the native entry points that keep a
 * window's stream list, and the record-screen sticker. Native stickers are reached through raw
 * pointers and fixed byte offsets, which Module1 turns back into managed objects, so every cast
 * here depends on that layout.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Capture;
using CaptureCore;
using Xunit;

public unsafe class StickerTests
{
    const CaptureSessionMethod Pick = CaptureSessionMethod.ManualStreamCapture;

    /// <summary>The engine shows the created stream in the window; gives the sticker that follows it.</summary>
    static PickVideoStickerNative* Attach(Started host, int id, IntPtr window)
    {
        // The stream must exist before its window is attached; after the attach event,
        // StickerOfWindow holds the native sticker under that window handle.
        host.Stream(l => l.OnStreamCreated(id));
        host.Stream(l => l.OnStreamVideoWindowAttached(id, window));
        return (PickVideoStickerNative*)Module1.StickerOfWindow[window];
    }

    /// <summary>
    /// The managed sticker is reached by shifting the native pointer 32 bytes to its managed root.
    /// </summary>
    static PickVideoStickerManaged Managed(PickVideoStickerNative* sticker) { return Module1.GetPickVideoStickerManaged((PickVideoStickerManagedRoot*)((byte*)sticker + 32)); }

    [Fact]
    public void PickedStreamInAVideoWindowGetsAStickerThatFollowsTheWindowAndTheStream()
    {
        var host = new Started();
        host.Report(Started.Item(1000, Pick));
        var window = (IntPtr)Module1.CreateWindow(100, 200, 740, 560);
        var sticker = Managed(Attach(host, 1000, window));
        var header = (PickVideoStickerHeader)sticker.Header;
        int moves = 0;
        sticker.LocationChanged += () => moves++;

        Assert.Same(host.Captured(1000), sticker.FrontItem);
        Assert.True(sticker.HasOneItem && sticker.IsVisible);
        // Moving the window to (50,60) puts the header at (53,57), 3 right of and 3 above the new
        // corner, and raises LocationChanged once.
        Module1.SetWindowPos((HWND__*)window, null, 50, 60, 0, 0, 1u);
        Assert.Equal(new[] { 53, 57, 1 }, new[] { header.Left, header.Top, moves });
        host.Stream(l => l.OnStreamDestroyed(1000));
        Assert.False(sticker.IsVisible || sticker.HasOneItem);
        Assert.Null(sticker.FrontItem);
    }

    [Fact]
    public void PickSessionListWorksThroughTheStickerEntryPoints()
    {
        var host = new Started();
        var session = host.Video.GetCaptureSession(Pick);
        host.Report(Started.Item(1010, Pick));
        // Only 1011 is put into a download, and it is the one that survives RemoveStalledStreams
        // below while 1010 is dropped.
        Started.Download(host.Report(Started.Item(1011, Pick)));
        var window = (IntPtr)Module1.CreateWindow(0, 0, 640, 360);
        var sticker = Attach(host, 1010, window);

        // A second stream attached to the same window reuses that window's native sticker instead
        // of getting a new one.
        Assert.True(sticker == Attach(host, 1011, window) && Module1.GetStickerWindowHandle(sticker) == (HWND__*)window);
        Assert.True(Module1.HasStream(sticker, host.Captured(1011)) && Module1.HasStream(sticker, host.Captured(1010)));
        Module1.RemoveStalledStreams(sticker, 0);
        // The session item list lies 24 bytes into the native sticker and is read back as managed
        // items.
        Assert.Same(host.Captured(1011), Assert.Single(Module1.GetSessionItems((SessionItemsRoot*)((byte*)sticker + 24))));
        session.StopOperations();
        Assert.False(Module1.HasStreams(sticker));
        int blocks = Module1.LiveBlocks;
        session.Cleanup();
        Assert.Equal(blocks - 4, Module1.LiveBlocks);
    }

    [Fact]
    public void StickerIsVisibleOnlyWhenAttachedNotAutoHiddenNotOverlappedAndWithItems()
    {
        var items = new CaptureSessionItemCollection();
        var sticker = new PickVideoStickerManaged(items, null);
        // Being attached alone does not show the sticker, because the item list is still empty.
        sticker.IsAttached = true;
        Assert.False(sticker.IsVisible);
        items.Add(new CapturedItem(Started.Item(1020, Pick), new CaptureCoreTormeraItemBase("t")));
        Assert.True(sticker.IsVisible && ((VideoStickerFrame)sticker.Frame).IsVisible);
        sticker.IsAutoHidden = true;
        Assert.False(sticker.IsVisible);
        // Setting IsAttached again, though it is already true, makes the sticker visible despite
        // the earlier auto-hide.
        sticker.IsAttached = true;
        Assert.True(sticker.IsVisible);
        sticker.IsOverlapped = true;
        Assert.False(sticker.IsVisible);
        sticker.IsOverlapped = false;
        sticker.IsAttached = false;
        Assert.False(sticker.IsVisible || ((VideoStickerFrame)sticker.Frame).IsVisible);
    }

    [Fact]
    public void ClosedStickerWindowRemovesTheFrontItemAndSavesAHookedCapture()
    {
        var host = new Started();
        var hooked = Started.Item(1030, Pick);
        // Only this item is marked as captured by video hooking, so only its state is finalized
        // when the window closes.
        hooked.IsVideoHookingCaptured = true;
        var hookedState = host.Report(hooked);
        var plainState = host.Report(Started.Item(1031, Pick));
        var window = (IntPtr)Module1.CreateWindow(0, 0, 640, 360);
        Attach(host, 1030, window);
        var sticker = Managed(Attach(host, 1031, window));

        // Closing the window removes the front item, which is the first attached stream 1030,
        // sends its hooked capture to finalizing and brings 1031 to the front.
        sticker.onVideoStickerWindowClosed();
        Assert.Equal(TormeraItems.ProcessingStateType.ProcessingStateFinalizing, hookedState.ProcessingState);
        Assert.Same(host.Captured(1031), sticker.FrontItem);
        sticker.onVideoStickerWindowClosed();
        Assert.NotEqual(TormeraItems.ProcessingStateType.ProcessingStateFinalizing, plainState.ProcessingState);
        Assert.Null(sticker.FrontItem);
    }

    [Fact]
    public void ActivityOverlapsFromTheSessionRectangleAndAlertsWhileTheFrontItemDownloads()
    {
        var state = new CaptureCoreTormeraItemBase("t");
        var items = new CaptureSessionItemCollection();
        var sticker = new PickVideoStickerManaged(items, null);
        // The session area spans 100 to 740 horizontally and 100 to 460 vertically at scale 1, and
        // this decides what an activity rectangle overlaps.
        sticker.Init(Module1.NewScreenCaptureArea(100, 100, 640, 360), 1.0, 1.0);
        items.Add(new CapturedItem(Started.Item(1040, Pick), state));
        sticker.IsAttached = true;
        Started.Download(state);

        // A 50 by 50 rectangle at the origin stays left of and above the area, so there is no
        // overlap, and the downloading front item raises the alert.
        sticker.UpdateActivity(new Rect(0, 0, 50, 50));
        Assert.True(sticker.IsAlert && sticker.IsVisible);
        // A 150 by 150 rectangle reaches into the area past (100,100), so the sticker counts as
        // overlapped and hides.
        sticker.UpdateActivity(new Rect(0, 0, 150, 150));
        Assert.True(sticker.IsOverlapped && !sticker.IsVisible);
        state.ActivityState = TormeraItems.ActivityStateType.ActivityStateStopped;
        sticker.UpdateActivity(new Rect(0, 0, 50, 50));
        Assert.False(sticker.IsAlert || sticker.IsOverlapped);
        sticker.IsAlert = true;
        items.Clear();
        // With the item list empty, UpdateActivity leaves the hand-set alert untouched.
        sticker.UpdateActivity(new Rect(0, 0, 50, 50));
        Assert.True(sticker.IsAlert);
    }

    [Fact]
    public void LockedHeaderShiftsByBorderAndMarginAboveTheScaledHeightAndRestoresItsPlace()
    {
        var sticker = new PickVideoStickerManaged(new CaptureSessionItemCollection(), null);
        sticker.Init(Module1.NewScreenCaptureArea(100, 200, 640, 360), 1.5, 1.0);
        var header = (PickVideoStickerHeader)sticker.Header;
        var changes = new List<string>();
        header.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
        header.Height = 20;

        // The area starts at (100,200) and the first scale is 1.5, so with a header height of 20
        // the locked place is (108,162): 8 right of the area's left, and 20 times 1.5 plus 8 above
        // its top.
        sticker.IsLocked = true;
        sticker.OnScreenCaptureAreaChanged();
        Assert.Equal(new[] { 108, 162 }, new[] { header.Left, header.Top });
        Assert.True(header.IsLocked && ((VideoStickerFrame)sticker.Frame).IsLocked);
        header.Minimize();
        header.Left = 0;
        header.Top = 0;
        header.RestorePosition();
        Assert.Equal(new[] { 108, 162 }, new[] { header.Left, header.Top });
        // The list holds only Left and Top pairs, from the area change, the two hand sets and the
        // restore, so setting Height, locking and Minimize raise no PropertyChanged on the header.
        Assert.Equal(new[] { "Left", "Top", "Left", "Top", "Left", "Top" }, changes);
    }

    [Fact]
    public void RecordScreenStickerFollowsItsAreaOnTheUIThreadAndGoesMinimalisticWhenLockedAlertingAndDetached()
    {
        var host = new Started();
        var sticker = ((CRecordScreenVideoSession)host.Video.GetCaptureSession(CaptureSessionMethod.RecordScreenManual)).Sticker;
        // The native sticker holds a pointer to its screen capture area 16 bytes in, and writing
        // through it below changes what the native side reads.
        var area = *(IScreenCaptureArea**)((byte*)sticker.NativeSticker + 16);
        int moves = 0;
        sticker.LocationChanged += () => moves++;
        ((PickVideoStickerHeader)sticker.FullFeaturedHeader).Height = 20;
        sticker.IsLocked = true;
        sticker.IsAlert = true;
        *area = new IScreenCaptureArea { Left = 40, Top = 10, Width = 640, Height = 360, IsFullscreen = 1 };

        // The area change is applied later on the UI thread: until Pump runs, the header is
        // unchanged and no move is counted.
        Module1.NotifyRecordStickerAreaChanged(sticker.NativeSticker);
        Assert.Same(sticker.FullFeaturedHeader, sticker.Header);
        Assert.Equal(0, moves);
        Started.Pump();
        // After the pump the sticker reports fullscreen and detached, and the minimalistic header
        // is locked as well.
        Assert.True(sticker.IsFullscreen && sticker.IsDetached && ((PickVideoStickerHeader)sticker.MinimalisticHeader).IsLocked);
        // Both headers are placed at 48, which is 8 right of the area's left of 40, and the
        // sticker moves once.
        Assert.Equal(new[] { 1, 48, 48 }, new[] { moves, ((PickVideoStickerHeader)sticker.FullFeaturedHeader).Left, ((PickVideoStickerHeader)sticker.MinimalisticHeader).Left });
        // Being locked, alerting and detached together selects the minimalistic header, and
        // unlocking brings back the full-featured one.
        Assert.Same(sticker.MinimalisticHeader, sticker.Header);
        sticker.IsLocked = false;
        Assert.Same(sticker.FullFeaturedHeader, sticker.Header);
        sticker.IsFullscreen = false;
        Assert.Equal(0, area->IsFullscreen);
    }
}
