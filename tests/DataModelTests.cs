/*
 * Drives the data model through a Started host as the engine and the host's item buttons do.
 * Engine reports add, tag, detect and remove items, and stream events reach the audio or video
 * session of the item's capture method. Item state changes move the feature states and the
 * CaptureActiveAudio action, and the item actions save, finalize, stop, delete and mark items.
 * Removals, tag changes, browser requests and feature state passes take effect only after
 * Started.Pump, while host.Report, host.Stream and item state setters reach the lists, queue and
 * usage events at once. Usage events pile up in the static UserDataEvents.Events list across
 * tests, so every lookup filters by item id and each test uses ids of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Capture;
using CaptureCore;
using ManagedInterfaces;
using TormeraItems;
using Xunit;
using static TormeraComponents.UserDataEvents;

/// <summary>The data model as the start joins it: what the engine reports reaches it and its
/// audio and video models, and the item actions of the host's buttons.</summary>
public class DataModelTests
{
    /// <summary>
    /// Internet items belong to the audio model and ManualStreamCapture items to the video model,
    /// as the first test's lists show.
    /// </summary>
    const CaptureSessionMethod Internet = CaptureSessionMethod.cap_sessm_RecordInternetAudio;
    const CaptureSessionMethod Pick = CaptureSessionMethod.ManualStreamCapture;

    /// <summary>
    /// xUnit makes a new instance of the class for each test, so every test gets a fresh host. Only
    /// the static usage event list is shared between tests.
    /// </summary>
    readonly Started host = new Started();

    static List<string> EventsOf(int id)
    {
        // The (int) cast holds because every Save call in UserDataEvents passes the metaWebId
        // first. The names come back in the order they were saved.
        return Events.Where(e => (int)e.Values[0] == id).Select(e => e.Name).ToList();
    }

    /// <summary>Names of the properties the source tells of, in order.</summary>
    static List<string> Notified(System.ComponentModel.INotifyPropertyChanged source)
    {
        var names = new List<string>();
        // The handler stays attached for the source's lifetime, so later steps keep adding names,
        // and each test reads the list at the point it checks.
        source.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
        return names;
    }

    /// <summary>
    /// This is the action the host turns on while the audio feature is running.
    /// </summary>
    HostAction ActiveAudioAction { get { return host.Kernel.Actions["CaptureActiveAudio"]; } }

    // --- what the engine reports -------------------------------------------------------------

    [Fact]
    public void ReportedItemsReachTheListAndTheirModelsAndLeaveThem()
    {
        // A reported item's Tormera id is "t" followed by its number, as the lookups by "t400" and
        // "t401" below show.
        var audioState = host.Report(Started.Item(400, Internet, "Song"));
        var videoState = host.Report(Started.Item(401, Pick, "Clip"));
        CapturedItem audio = host.Captured(400), video = host.Captured(401);

        // AllCapturedItems keeps report order and holds both kinds of item, while each model's
        // list holds only its own kind.
        Assert.Equal(new[] { audio, video }, host.Model.AllCapturedItems);
        Assert.Same(audioState, audio.TormeraItem);
        Assert.Equal(new[] { audio }, host.Audio.FilteredItems);
        Assert.Equal(new[] { video }, host.Video.FilteredItems);
        Assert.Same(audio, host.Model.FindItem("t400"));
        // FindVideoItem looks up by MetaWebId and FindAudioItem by Tormera id. Each finds items of
        // its own model only, so the crossed lookups give null.
        Assert.Same(video, host.Model.FindVideoItem(401));
        Assert.Null(host.Model.FindVideoItem(400));
        Assert.Same(audio, host.Model.FindAudioItem("t400"));
        Assert.Null(host.Model.FindAudioItem("t401"));

        // Download events go to the item's own model.
        Started.Download(audioState);
        Started.Download(videoState);
        // Only the audio model keeps a downloading queue, and each model saves its own record
        // event.
        Assert.Equal(new[] { audio }, host.Audio.DownloadingQueue.Items);
        Assert.Equal(new[] { "SaveAudio_ItemRecord" }, EventsOf(400));
        Assert.Equal(new[] { "SaveVideo_ItemRecord" }, EventsOf(401));
        // Stopping the item takes it off the queue at once and saves a stop event with Stopped as
        // its result at Values[3].
        audioState.ActivityState = ActivityStateType.ActivityStateStopped;
        Assert.Empty(host.Audio.DownloadingQueue.Items);
        Assert.Equal(SaveAudioResult.Stopped, Events.Last(e => e.Name == "SaveAudio_ItemStop" && (int)e.Values[0] == 400).Values[3]);

        // A detected item goes to the audio model only.
        var detected = new CaptureCoreTormeraItemBase("t402");
        // A detected item is not a captured item: it becomes the audio model's DetectedItem and
        // never enters the list.
        host.Kernel.Engine.Report(l => l.OnNewDetectedItem(Started.Item(402, Internet), detected));
        Assert.Same(detected, host.Audio.DetectedItem.TormeraItem);
        Assert.Null(host.Captured(402));

        host.Kernel.Engine.Report(l => l.OnRemoveDownloadItem(400));
        host.Kernel.Engine.Report(l => l.OnRemoveDownloadItem(401));
        // Removals take effect only after the pump, and then both kinds of item leave the list and
        // their models.
        Started.Pump();
        Assert.Empty(host.Model.AllCapturedItems);
        Assert.Empty(host.Audio.FilteredItems);
        Assert.Empty(host.Video.FilteredItems);
    }

    [Fact]
    public void RemovingAnIdThatIsGoneIsIgnored()
    {
        host.Report(Started.Item(410, Internet, "Song"));

        host.Kernel.Engine.Report(l => l.OnRemoveDownloadItem(410));
        // Removing 410 a second time and removing 411, which was never reported, pass without an
        // error.
        host.Kernel.Engine.Report(l => l.OnRemoveDownloadItem(410));
        host.Kernel.Engine.Report(l => l.OnRemoveDownloadItem(411));
        // This stream event for the removed id comes before the pump, yet it leaves no trace: the
        // session stays empty and no ItemNew event is saved.
        host.Stream(l => l.OnStreamCreated(410));
        Started.Pump();

        Assert.Empty(host.Model.AllCapturedItems);
        Assert.Empty(host.Audio.FilteredItems);
        Assert.Empty(host.Audio.GetCaptureSession(Internet).Items);
        Assert.DoesNotContain("SaveAudio_ItemNew", EventsOf(410));
    }

    [Fact]
    public void StreamEventsReachTheAudioSessionOfTheItem()
    {
        // This starts the internet session, so the created stream has a started session to join.
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        Started.Pump();
        host.Report(Started.Item(420, Internet, "Song"));
        var item = host.Captured(420);
        var session = host.Audio.GetCaptureSession(Internet);
        // told is attached before OnStreamCreated, so it also counts what the created event
        // raises.
        var told = Notified(session);

        // Joining writes the session id into the item and saves ItemNew with that session id and
        // the InternetRecording method.
        host.Stream(l => l.OnStreamCreated(420));
        Assert.Equal(session.Id, item.CoreItem.SessionId);
        Assert.Equal(new[] { item }, session.Items);
        var itemNew = Events.Last(e => e.Name == "SaveAudio_ItemNew" && (int)e.Values[0] == 420);
        Assert.Equal(session.Id, itemNew.Values[1]);
        Assert.Equal(SaveAudioCaptureMethod.InternetRecording, itemNew.Values[2]);

        host.Stream(l => l.OnStreamStarted(420));
        host.Stream(l => l.OnStreamVideoWindowAttached(420, new IntPtr(7)));
        host.Stream(l => l.OnStreamFinished(420));
        host.Stream(l => l.OnStreamStopped(420, true));
        host.Stream(l => l.OnStreamDestroyed(420));
        // Six stream events for 420 reach the session after told was attached, and exactly five
        // Items notifications are expected. The count checks the total across all six, not one
        // notification per event.
        Assert.Equal(5, told.Count(name => name == "Items"));

        var process = new StreamingProcessInfo { ProcessId = 42, Name = "player" };
        // The process goes to the active session, which is the internet session here, and
        // destroying the process takes it off that session's list.
        host.Stream(l => l.OnStreamingProcessCreated(process));
        Assert.Same(session, host.Audio.ActiveSession);
        Assert.Equal(new[] { process }, session.StreamingProcesses);
        host.Stream(l => l.OnStreamingProcessDestroyed(process));
        Assert.Empty(session.StreamingProcesses);

        host.Stream(l => l.OnStreamRemoved(420));
        Assert.Empty(session.Items);
    }

    [Fact]
    public void StreamEventsReachTheVideoSessionOfTheItem()
    {
        host.Report(Started.Item(430, Pick, "Clip"));
        var item = host.Captured(430);
        // The pick session is started directly, with no feature state change, so the created
        // stream joins it.
        var session = (CPickVideoSession)host.Video.GetCaptureSession(Pick);
        host.Video.OnSessionStarted(Pick);

        // Joining the pick session sets the session id, adds the item to PickedItems and makes its
        // core item the PerformanceInfo. A video item saves no audio ItemNew event.
        host.Stream(l => l.OnStreamCreated(430));
        Assert.Equal(session.Id, item.CoreItem.SessionId);
        Assert.Equal(new[] { item }, session.PickedItems);
        Assert.Same(item.CoreItem, session.PerformanceInfo);
        Assert.DoesNotContain("SaveAudio_ItemNew", EventsOf(430));

        // Here told is attached after the created event, so three events give three Items
        // notifications.
        var told = Notified(session);
        host.Stream(l => l.OnStreamStarted(430));
        host.Stream(l => l.OnStreamFinished(430));
        host.Stream(l => l.OnStreamStopped(430, false));
        Assert.Equal(3, told.Count(name => name == "Items"));

        // The visibility change refilters the video list: a new domain shows once it runs.
        host.Video.SetFilterText("example");
        ((CaptureCoreItem)item.CoreItem).Domain = "video.example.com";
        // Setting the domain directly leaves the list as it was, and only the visibility event
        // below refilters it.
        Assert.Empty(host.Video.FilteredItems);
        host.Stream(l => l.OnStreamVisibilityChanged(430));
        Assert.Equal(new[] { item }, host.Video.FilteredItems);

        // Destroying the stream clears both the picked items and the performance info.
        host.Stream(l => l.OnStreamDestroyed(430));
        Assert.Empty(session.PickedItems);
        Assert.Null(session.PerformanceInfo);
    }

    [Fact]
    public void ItemStateChangesUpdateTheStartedFeaturesAndTheActiveAction()
    {
        var audio = host.Report(Started.Item(440, Internet, "Song"));
        var video = host.Report(Started.Item(441, Pick, "Clip"));
        // The items are reported before the feature leaves fstNotStarted, and the pump then
        // settles the feature at fstIdle, with nothing downloading yet.
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        Started.Pump();
        Assert.Equal(FeatureState.fstIdle, host.Audio.FeatureState);

        Started.Download(audio);
        Started.Download(video);
        Started.Pump();
        // The audio feature runs because an internet item is downloading. The video feature was
        // never started, so its downloading item leaves it at fstNotStarted.
        Assert.Equal(FeatureState.fstRunning, host.Audio.FeatureState);
        Assert.Equal(FeatureState.fstNotStarted, host.Video.FeatureState);
        Assert.True(ActiveAudioAction.IsActive);
        // RunningItemsCount counts the audio model's items only: it counts 440 but not the video
        // item 441.
        Assert.Equal(1, host.Audio.RunningItemsCount);

        // IsDownloading needs the item both started and in the downloading state. Started plus
        // finalizing is not downloading, so the feature drops to fstIdle and the action turns off.
        audio.ProcessingState = ProcessingStateType.ProcessingStateFinalizing;
        Started.Pump();
        Assert.Equal(FeatureState.fstIdle, host.Audio.FeatureState);
        Assert.False(ActiveAudioAction.IsActive);

        audio.ProcessingState = ProcessingStateType.ProcessingStateDownloading;
        Started.Pump();
        Assert.Equal(FeatureState.fstRunning, host.Audio.FeatureState);
        // A stopped item is not running either, so the feature goes back to fstIdle.
        audio.ActivityState = ActivityStateType.ActivityStateStopped;
        Started.Pump();
        Assert.Equal(FeatureState.fstIdle, host.Audio.FeatureState);
        Assert.False(ActiveAudioAction.IsActive);

        // An item that is already running when it is reported makes the feature run.
        var running = new CaptureCoreTormeraItemBase("t442");
        Started.Download(running);
        host.Kernel.Engine.ReportNewItem(Started.Item(442, Internet), running);
        Started.Pump();
        Assert.Equal(FeatureState.fstRunning, host.Audio.FeatureState);

        // fstNotStarted wins over the running item: the feature stays not started and the action
        // is off.
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstNotStarted;
        Started.Pump();
        Assert.Equal(FeatureState.fstNotStarted, host.Audio.FeatureState);
        Assert.False(host.Audio.IsFeatureStarted);
        Assert.False(ActiveAudioAction.IsActive);
    }

    [Fact]
    public void FeaturesThatAreNotStartedStayNotStarted()
    {
        var audio = host.Report(Started.Item(445, Internet, "Song"));
        var video = host.Report(Started.Item(446, Pick, "Clip"));

        // No feature state is set in this test, so downloading items leave both features at
        // fstNotStarted and the action off.
        Started.Download(audio);
        Started.Download(video);
        Started.Pump();

        Assert.Equal(FeatureState.fstNotStarted, host.Audio.FeatureState);
        Assert.Equal(FeatureState.fstNotStarted, host.Video.FeatureState);
        Assert.False(ActiveAudioAction.IsActive);
    }

    [Fact]
    public void TheAudioSessionStartsAndFinishesOnlyWhenStartedFlips()
    {
        var session = host.Audio.GetCaptureSession(Internet);
        var told = Notified(session);

        // fstIdle starts the session and fstRunning keeps it going. The id read after the start
        // stays the same, and the two fstRunning sets raise no further IsStarted.
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        string firstRun = session.Id;
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstRunning;
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstRunning;
        Assert.True(session.IsStarted);
        Assert.Equal(firstRun, session.Id);
        Assert.Equal(new[] { "IsStarted" }, told);

        // A capture limit stops the session; going from Idle to Running does not start it again.
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        // The limit stops the session with a second IsStarted notification, and the later move
        // from fstIdle to fstRunning does not start it again.
        host.Kernel.Engine.Report(l => l.OnCaptureLimitReached(EnumTormeraFeatures.afiRecordContinously));
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstRunning;
        Assert.False(session.IsStarted);
        Assert.Equal(new[] { "IsStarted", "IsStarted" }, told);

        // fstNotStarted on an already stopped session raises nothing more and leaves no active
        // session.
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstNotStarted;
        Assert.False(session.IsStarted);
        Assert.Null(host.Audio.ActiveSession);
        Assert.Equal(new[] { "IsStarted", "IsStarted" }, told);

        // The state change queues a status pass: a running item makes the restarted feature run.
        Started.Download(host.Report(Started.Item(447, Internet, "Song")));
        // The item is reported and downloading while the feature is not started, so only the pass
        // after the pump can make the feature run.
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        Started.Pump();
        Assert.Equal(FeatureState.fstRunning, host.Audio.FeatureState);
        Assert.True(ActiveAudioAction.IsActive);
    }

    [Fact]
    public void TagsBrowserAndCaptureLimitReachTheirHandlers()
    {
        host.Report(Started.Item(450, Internet, "Song"));
        host.Report(Started.Item(451, Pick, "Clip"));
        CapturedItem item = host.Captured(450), video = host.Captured(451);
        // This filter matches neither item and empties both lists, so a matching tag change below
        // shows up in them.
        host.Audio.SetFilterText("Other");
        host.Video.SetFilterText("Other");
        Assert.Empty(host.Audio.FilteredItems);
        Assert.Empty(host.Video.FilteredItems);

        // From the engine, on the UI thread.
        var tags = new CaptureCoreItemTags { Title = "Other song" };
        host.Kernel.Engine.Report(l => l.ItemTagsChanged("t450", tags));
        host.Kernel.Engine.Report(l => l.ItemTagsChanged("t451", new CaptureCoreItemTags { Title = "Other clip" }));
        // The engine's tag change waits for the pump. Afterwards the item holds the very tags
        // object sent, and both lists are refiltered.
        Assert.Empty(host.Audio.FilteredItems);
        Started.Pump();
        Assert.Same(tags, item.CoreItem.Tags);
        Assert.Equal(new[] { item }, host.Audio.FilteredItems);
        Assert.Equal(new[] { video }, host.Video.FilteredItems);

        // From the item (PPQ), the same way.
        host.Audio.SetFilterText("Third");
        // Setting Tags on the core item directly also refilters the list only after the pump.
        item.CoreItem.Tags = new CaptureCoreItemTags { Artist = "Third" };
        Assert.Empty(host.Audio.FilteredItems);
        Started.Pump();
        Assert.Equal(new[] { item }, host.Audio.FilteredItems);

        // A tag change for an unknown Tormera id is ignored.
        host.Kernel.Engine.Report(l => l.ItemTagsChanged("t459", tags));
        host.Kernel.Engine.Report(l => l.AskUserToOpenBrowser("https://radio.example.com"));
        // The browser request is queued too, so BrowserUrlToOpen stays null until the pump.
        Assert.Null(host.Model.BrowserUrlToOpen);
        Started.Pump();
        Assert.Equal("https://radio.example.com", host.Model.BrowserUrlToOpen);

        // The limit stops the audio capture.
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        var session = host.Audio.GetCaptureSession(Internet);
        // Setting fstIdle started the session. The limit report stops it and sets
        // IsCaptureLimitReached at once, without a pump.
        Assert.True(session.IsStarted);
        host.Kernel.Engine.Report(l => l.OnCaptureLimitReached(EnumTormeraFeatures.afiRecordContinously));
        Assert.True(host.Audio.IsCaptureLimitReached);
        Assert.False(session.IsStarted);
    }

    // --- the item actions ----------------------------------------------------------------------

    [Fact]
    public void SaveFinalizesTheItems()
    {
        // There are two internet items and one pick item, all downloading, so the saves cover both
        // models.
        var states = new[] { host.Report(Started.Item(500, Internet)), host.Report(Started.Item(501, Pick)), host.Report(Started.Item(502, Internet)) };
        foreach (var state in states) Started.Download(state);

        // SaveItem returns true for a downloading item, and SaveItems takes a mixed list of video
        // and audio items.
        Assert.True(host.Model.SaveItem(host.Captured(500)));
        host.Model.SaveItems(new List<CapturedItem> { host.Captured(501), host.Captured(502) });

        // Saving finalizes rather than stops: each item stays started with its processing at
        // ProcessingStateFinalizing, and the audio stop event says Succeeded.
        Assert.All(states, state => Assert.Equal(ProcessingStateType.ProcessingStateFinalizing, state.ProcessingState));
        Assert.All(states, state => Assert.True(state.isRunning()));
        Assert.Equal(SaveAudioResult.Succeeded, Events.Last(e => e.Name == "SaveAudio_ItemStop" && (int)e.Values[0] == 500).Values[3]);
    }

    [Fact]
    public void StopOrFinalizeDoesWhatTheUserPicks()
    {
        var cancelled = host.Report(Started.Item(510, Internet));
        var finalized = host.Report(Started.Item(511, Pick));
        Started.Download(cancelled);
        Started.Download(finalized);
        // CancelOrFinalizeChoice is static, so the finally block resets it to cap_act_None and
        // later tests get no leftover choice.
        try
        {
            Module1.CancelOrFinalizeChoice = CapturedItemAction.cap_act_Cancel;
            host.Model.StopOrFinalizeItem(host.Captured(510), IntPtr.Zero);
            Module1.CancelOrFinalizeChoice = CapturedItemAction.cap_act_Finalize;
            host.Model.StopOrFinalizeItem(host.Captured(511), IntPtr.Zero);
        }
        finally { Module1.CancelOrFinalizeChoice = CapturedItemAction.cap_act_None; }

        // Cancel stops the activity and leaves the processing at downloading, while finalize keeps
        // the item running and moves it to finalizing.
        Assert.Equal(ActivityStateType.ActivityStateStopped, cancelled.ActivityState);
        Assert.Equal(ProcessingStateType.ProcessingStateDownloading, cancelled.ProcessingState);
        Assert.True(finalized.isRunning());
        Assert.Equal(ProcessingStateType.ProcessingStateFinalizing, finalized.ProcessingState);
        // The video stop report reads and clears the user's flag.
        var stop = Events.Last(e => e.Name == "SaveVideo_ItemStop" && (int)e.Values[0] == 511);
        // The stats value is the flag's bool written as a string, so true becomes "True".
        Assert.Equal("True", ((Dictionary<string, string>)stop.Values[5])["stoppedByUser"]);
        Assert.True(host.Captured(510).IsStoppedByUser);
    }

    [Fact]
    public void NoChoiceInTheDialogTouchesNothing()
    {
        var state = host.Report(Started.Item(515, Internet));
        Started.Download(state);
        Module1.CancelOrFinalizeChoice = CapturedItemAction.cap_act_None;

        // With cap_act_None the call changes nothing: the item still downloads, and no event
        // follows its record event.
        host.Model.StopOrFinalizeItem(host.Captured(515), IntPtr.Zero);

        Assert.True(state.IsDownloading);
        Assert.Equal(new[] { "SaveAudio_ItemRecord" }, EventsOf(515));
    }

    [Fact]
    public void DeleteRemovesTheItemsThroughTheEngine()
    {
        host.Report(Started.Item(520, Internet, "Song"));
        host.Report(Started.Item(521, Pick));
        host.Report(Started.Item(522, Pick));
        var audio = host.Captured(520);
        var videos = new List<CapturedItem> { host.Captured(521), host.Captured(522) };

        // DeleteItem and DeleteItems return true when they delete something.
        Assert.True(host.Model.DeleteItem(false, audio, true));
        Assert.True(host.Model.DeleteItems(true, videos, false));
        // Only 520 reaches DeletedFromMop. The audio delete was made with its last flag true and
        // the video deletes with it false, and the range limits the check to this test's ids.
        Assert.Equal(new[] { 520 }, host.Kernel.Engine.DeletedFromMop.Where(id => id >= 520 && id < 530));
        // The items leave the list and both models only after the pump.
        Started.Pump();
        Assert.Empty(host.Model.AllCapturedItems);
        Assert.Empty(host.Audio.FilteredItems);
        Assert.Empty(host.Video.FilteredItems);

        // What is gone is not deleted again, and nothing is not a deletion.
        Assert.False(host.Model.DeleteItem(false, audio, true));
        Assert.False(host.Model.DeleteItems(true, new List<CapturedItem>(), false));
        Assert.Equal(new[] { 520 }, host.Kernel.Engine.DeletedFromMop.Where(id => id >= 520 && id < 530));
    }

    [Fact]
    public void AllDownloadingAndStoppedByUser()
    {
        var audio = host.Report(Started.Item(530, Internet));
        var video = host.Report(Started.Item(531, Pick));
        var finished = host.Report(Started.Item(532, Internet));
        host.Report(Started.Item(533, Internet));
        Started.Download(audio);
        Started.Download(video);
        // With its processing finished, 532 is started but not downloading.
        finished.ActivityState = ActivityStateType.ActivityStateStarted;
        finished.ProcessingState = ProcessingStateType.ProcessingStateFinished;
        var items = host.Model.AllCapturedItems;

        // The first two items are both downloading, so the answer is true, and adding 532 makes it
        // false. An empty list gives false, not true.
        Assert.True(host.Model.AreAllItemsDownloading(items.Take(2).ToList()));
        Assert.False(host.Model.AreAllItemsDownloading(items.Take(3).ToList()));
        Assert.False(host.Model.AreAllItemsDownloading(new List<CapturedItem>()));

        // Given a feature, only its started items are marked. 530 and 532 are started internet
        // items, 531 is a video item and 533 was never started, hence true, false, true, false.
        host.Model.MarkAllStoppedByUser(CaptureFeature.RecordInternetAudio);
        Assert.Equal(new[] { true, false, true, false }, items.Select(i => i.IsStoppedByUser));

        items.ForEach(i => i.IsStoppedByUser = false);
        // Without a feature every started item is marked, video 531 included, while 533, never
        // started, stays false.
        host.Model.MarkAllStoppedByUser();
        Assert.Equal(new[] { true, true, true, false }, items.Select(i => i.IsStoppedByUser));
    }

    [Fact]
    public void StopAllStopsTheDownloadsAndTheSessionsOfBothModels()
    {
        // This starts the internet session, and the next line starts the pick session, so StopAll
        // has a session in each model to stop.
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        host.Video.OnSessionStarted(Pick);
        var audio = host.Report(Started.Item(540, Internet));
        var video = host.Report(Started.Item(541, Pick));
        var idle = host.Report(Started.Item(542, Internet));
        Started.Download(audio);
        Started.Download(video);
        // Only the audio item goes into the downloading queue.
        Assert.Single(host.Audio.DownloadingQueue.Items);

        host.Model.StopAll();

        Assert.False(audio.IsDownloading);
        Assert.False(video.IsDownloading);
        // StopAll leaves an item that never started at ActivityStateIdle rather than moving it to
        // stopped.
        Assert.Equal(ActivityStateType.ActivityStateIdle, idle.ActivityState);
        Assert.Empty(host.Audio.DownloadingQueue.Items);
        Assert.False(host.Audio.GetCaptureSession(Internet).IsStarted);
        Assert.False(host.Video.GetCaptureSession(Pick).IsStarted);
        // The video item's stop event reports Stopped.
        Assert.Equal(SaveVideoResult.Stopped, Events.Last(e => e.Name == "SaveVideo_ItemStop" && (int)e.Values[0] == 541).Values[3]);
    }
}
