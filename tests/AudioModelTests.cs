/*
 * Checks the audio model that a Started host builds. Each test reports engine items through the
 * host, sends stream events, grants a license, starts site hints or changes item states, then
 * reads the filtered list, the capture sessions, the downloading queue, the host actions and the
 * usage events. Every step goes through the host's helpers (Report, Stream, Captured, Download,
 * Pump), and changes to the host's actions show only after Started.Pump. Usage events pile up in
 * the static UserDataEvents.Events list across all tests, so lookups filter by item id and each
 * test uses ids no other test uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Capture;
using CaptureCore;
using ManagedInterfaces;
using TormeraComponents;
using TormeraItems;
using Xunit;
using static TormeraComponents.UserDataEvents;

public class AudioModelTests
{
    /// <summary>
    /// These are the three audio capture methods, and items of each go to the audio session of that
    /// method. Items of other methods, such as RecordScreenAuto or ManualStreamCapture, stay out of
    /// the audio model.
    /// </summary>
    const CaptureSessionMethod Internet = CaptureSessionMethod.cap_sessm_RecordInternetAudio;
    const CaptureSessionMethod Tagging = CaptureSessionMethod.cap_sessm_SoundRecordingWithTagging;
    const CaptureSessionMethod Continuosly = CaptureSessionMethod.cap_sessm_SoundRecordingContinuosly;

    /// <summary>
    /// Returns the ids in the order the filtered list shows them, so comparing with an array checks
    /// both which items pass the filter and how they are sorted.
    /// </summary>
    static int[] Ids(Started host) { return host.Audio.FilteredItems.Select(item => item.CoreItem.MetaWebId).ToArray(); }

    /// <summary>
    /// Values[0] is always the metaWebId, since every Save call in UserDataEvents passes it first.
    /// Single throws when the shared list holds no match or several, so an id must get that event
    /// only once in the whole run.
    /// </summary>
    static UsageEvent Event(string name, int id) { return Events.Single(e => e.Name == name && (int)e.Values[0] == id); }

    [Fact]
    public void AudioListFiltersByTitleArtistOrDomainOldestFirst()
    {
        var host = new Started();
        host.Report(Started.Item(603, Internet, "Green", "blues band"));
        host.Report(Started.Item(601, Tagging, "Blue Moon"));
        host.Report(Started.Item(602, Internet, "Red", null, "blue.example.com"));
        host.Report(Started.Item(604, Internet, "Yellow"));
        // The view is not normal until StartOperations runs, as the assertion after that call
        // shows.
        Assert.False(host.Audio.IsNormalView);

        // The match ignores case and looks at the title, the artist and the domain: 601 matches by
        // its title, 603 by its artist and 602 by its domain, while 604 matches none and is
        // hidden.
        host.Audio.SetFilterText("BLUE");
        // They were reported as 603, 601, 602 but come out as 601, 602, 603, so the list is sorted
        // rather than kept in arrival order.
        Assert.Equal(new[] { 601, 602, 603 }, Ids(host));
        // This clear drops 602 from the shown list only: after StartOperations, 602 shows again
        // with the filter still applied, so the item stayed in the model.
        host.Audio.ClearNotRunningAudioItems(new List<CapturedItem> { host.Captured(602) });
        Assert.Equal(new[] { 601, 603 }, Ids(host));
        host.Audio.StartOperations();
        Assert.Equal(new[] { 601, 602, 603 }, Ids(host));
        Assert.True(host.Audio.IsNormalView);
        host.Audio.ClearAllItems();
        Assert.Empty(host.Audio.FilteredItems);
    }

    [Fact]
    public void EmptyFilterShowsEveryAudioItemNeverVideoAndEqualTimesKeepArrivalOrder()
    {
        var host = new Started();
        var time = new DateTime(2026, 1, 2);
        // 613 has no tags at all, and 611 has the same CreationTime as 613. 612 uses a screen
        // capture method, and 614 comes from Started.Item.
        host.Report(new CaptureCoreItem { MetaWebId = 613, CaptureMethod = Continuosly, CreationTime = time });
        host.Report(new CaptureCoreItem { MetaWebId = 611, CaptureMethod = Internet, CreationTime = time, Tags = new CaptureCoreItemTags { Title = "B" } });
        host.Report(Started.Item(612, CaptureSessionMethod.RecordScreenAuto, "B"));
        host.Report(Started.Item(614, Tagging, "B"));

        host.Audio.SetFilterText("b");
        // Lowercase "b" matches the title "B" of 611 and 614, and 614 sorts ahead of 611. 612 has
        // the same title but is a video item and never appears.
        Assert.Equal(new[] { 614, 611 }, Ids(host));
        // A null filter shows every audio item. 613 and 611 share one CreationTime and keep the
        // order they were reported in, so 613 comes first.
        host.Audio.SetFilterText(null);
        Assert.Equal(new[] { 614, 613, 611 }, Ids(host));
    }

    [Fact]
    public void ItemsBelongToTheSessionOfTheirMethodAndTheStartedOneCaptures()
    {
        var host = new Started();
        var audio = host.Audio;
        // Moving the internet feature out of fstNotStarted starts the internet session, so the
        // stream events below find a started session to join.
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        host.Report(Started.Item(621, Internet));
        host.Report(Started.Item(622, Continuosly));
        host.Stream(engine => engine.OnStreamCreated(621));
        host.Stream(engine => engine.OnStreamCreated(622));
        var process = new StreamingProcessInfo { ProcessId = 7 };
        // A streaming process carries no item id, and it goes to the active session, which is the
        // internet one here.
        host.Stream(engine => engine.OnStreamingProcessCreated(process));

        var internet = audio.InternetRecordingAudioSession;
        Assert.Same(internet, audio.ActiveSession);
        Assert.True(internet.IsStarted);
        // A started session has its system stats filled in, and these same stats go out with an
        // item's stop event in the usage event test below.
        Assert.NotEmpty(internet.SystemStats);
        Assert.Same(internet, audio.GetAudioSession(host.Captured(621)));
        // Joining a session writes that session's id into the item's core data.
        Assert.Equal(internet.Id, host.Captured(621).CoreItem.SessionId);
        Assert.Same(host.Captured(621), Assert.Single(internet.Items));
        Assert.Same(host.Captured(622), Assert.Single(audio.SoundRecordingContinuoslyAudioSession.Items));
        Assert.Same(process, Assert.Single(internet.StreamingProcesses));
        // An item of a video method has no audio session, even when it is built directly and never
        // reported.
        Assert.Null(audio.GetAudioSession(new CapturedItem(Started.Item(623, CaptureSessionMethod.ManualStreamCapture), new ManagedTormeraItemState("t623"))));
    }

    [Fact]
    public void SessionsStopCleanUpAndStopAllCancelsTheDownloads()
    {
        var host = new Started();
        var audio = host.Audio;
        var continuosly = audio.SoundRecordingContinuoslyAudioSession;
        // OnSessionStarted starts a session without any feature state change, and StopOperations
        // stops it again.
        audio.OnSessionStarted(Continuosly);
        Assert.True(continuosly.IsStarted);
        audio.StopOperations();
        Assert.False(continuosly.IsStarted);

        audio.OnSessionStarted(Continuosly);
        // OnStreamCreated puts 631 into the continuosly session, and Download then puts it into
        // the downloading queue.
        var state = host.Report(Started.Item(631, Continuosly));
        host.Stream(engine => engine.OnStreamCreated(631));
        Started.Download(state);
        Assert.Same(host.Captured(631), Assert.Single(audio.DownloadingQueue.Items));
        // StopAll stops the started session, moves the downloading item to ActivityStateStopped
        // and empties the queue. The session keeps its items until Cleanup.
        audio.StopAll();
        Assert.False(continuosly.IsStarted);
        Assert.Equal(ActivityStateType.ActivityStateStopped, state.ActivityState);
        Assert.Empty(audio.DownloadingQueue.Items);

        audio.Cleanup();
        Assert.Empty(continuosly.Items);
    }

    [Fact]
    public void LicenseShowsTheSoundcardSessionsAndDisabledTagsAreInactive()
    {
        var host = new Started();
        var audio = host.Audio;
        // Without a license grant, neither sound card session is visible.
        Assert.False(audio.SoundRecordingContinuoslyAudioSession.IsFeatureVisible);
        Assert.False(audio.SoundRecordingWithTaggingAudioSession.IsFeatureVisible);
        // The single feature afiRecordContinously makes both the continuosly and the tagging
        // session visible once OnLicenseChanged runs.
        host.Kernel.FeaturesValidator.Grant(EnumTormeraFeatures.afiRecordContinously);
        audio.OnLicenseChanged();
        Assert.True(audio.SoundRecordingContinuoslyAudioSession.IsFeatureVisible);
        Assert.True(audio.SoundRecordingWithTaggingAudioSession.IsFeatureVisible);

        // IsSessionTagsActive needs both flags. With active and enabled both set it is true, and
        // turning enabled off makes it false even though active stays set.
        audio.setIsSessionTagsActive(true);
        audio.setIsSessionTagsEnabled(true);
        Assert.True(audio.IsSessionTagsActive);
        audio.setIsSessionTagsEnabled(false);
        Assert.False(audio.IsSessionTagsActive);
    }

    [Fact]
    public void MetaWebExStartSetsTheHintsAndRestoresTheLastSelectedSession()
    {
        var host = new Started();
        // This is set before the start, so the start has a remembered method to restore into
        // SelectedCaptureSettings.
        host.Audio.LastSelectedSessionMethod = Tagging;

        host.Kernel.MetaWebEx.Start(Started.Hints(Started.Hint("Radio", "https://radio.example.com", "radio", MetaWebEx.CaptureMethod.cap_sessm_RecordInternetAudio),
            Started.Hint("All", "https://all.example.com", "all", MetaWebEx.CaptureMethod.CSM_All)), new MetaWebEx.SiteHints());

        Assert.True(host.Audio.IsFeatureEnabled);
        // Of the two hints, only the one whose method is internet audio is kept in the server
        // sites, and the CSM_All hint is left out.
        var site = Assert.Single(host.Audio.CaptureSiteHints.Server_Sites);
        Assert.Equal("radio", site.SourceKey);
        Assert.Equal(Tagging, host.Audio.SelectedCaptureSettings.CaptureMethod);
    }

    [Fact]
    public void LinkDescriptionIsTheRecognizedSiteOrNull()
    {
        var host = new Started();
        // Before the site hints start there is nothing to match, so even the known site gives
        // null.
        Assert.Null(host.Audio.GetLinkDescription("https://radio.example.com/live", ResolvingMode.Single));
        host.Kernel.MetaWebEx.Start(Started.Hints(Started.Hint("Radio", "https://radio.example.com", "radio", MetaWebEx.CaptureMethod.cap_sessm_RecordInternetAudio)), new MetaWebEx.SiteHints());

        // The www prefix still matches the radio.example.com hint, and the link keeps the URL as
        // given, prefix included.
        var link = host.Audio.GetLinkDescription("https://www.radio.example.com/live", ResolvingMode.Single);
        Assert.Equal("radio", link.SiteHintSourceKey);
        Assert.Equal("https://www.radio.example.com/live", link.Url);
        Assert.Null(host.Audio.GetLinkDescription("https://other.example.com/", ResolvingMode.Single));
    }

    [Fact]
    public void StreamDownloadAndStopAreSavedAsUsageEvents()
    {
        var host = new Started();
        host.Model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        var core = Started.Item(641, Internet, "Song", "Ann");
        // The site hint key set here is what the stop event carries as its third value.
        core.SiteHintSourceKey = "radio";
        var state = host.Report(core);
        host.Stream(engine => engine.OnStreamCreated(641));
        var sessionId = host.Audio.InternetRecordingAudioSession.Id;

        var created = Event("SaveAudio_ItemNew", 641);
        Assert.Equal(sessionId, created.Values[1]);
        Assert.Equal(SaveAudioCaptureMethod.InternetRecording, created.Values[2]);
        // The tags' ToString joins Artist, Series and Title with " - " and skips the empty ones.
        // Artist "Ann", no Series and Title "Song" give "Ann - Song".
        Assert.Equal("Ann - Song", created.Values[3].ToString());

        Started.Download(state);
        var record = Event("SaveAudio_ItemRecord", 641);
        // The record event's stats sit at Values[2] and carry the audio encoding profile name.
        Assert.Equal(ManagedConfig.EncodingProfilesConfig.Instance.AudioProfile, ((Dictionary<string, string>)record.Values[2])["audioProfileName"]);
        Assert.Equal(1, host.Audio.RunningItemsCount);

        // Finishing the processing saves the stop event with Succeeded and takes the item off the
        // downloading queue.
        state.ProcessingState = ProcessingStateType.ProcessingStateFinished;
        var stop = Event("SaveAudio_ItemStop", 641);
        // SaveAudio_ItemStop stores the id, session id, site hint key, result, tags and stats in
        // that order. Values one to three are therefore the session id, "radio" and the result.
        Assert.Equal(new object[] { sessionId, "radio", SaveAudioResult.Succeeded }, stop.Values.Skip(1).Take(3));
        // The check uses Equal rather than Same because UserDataEvents.Save stores a copy of each
        // dictionary argument. The event matches the session's stats only by content.
        Assert.Equal(host.Audio.InternetRecordingAudioSession.SystemStats, (Dictionary<string, string>)stop.Values[5]);
        Assert.Empty(host.Audio.DownloadingQueue.Items);

        host.Audio.ClearAllItems();
        // OnDownloadStoppedAndRemoved shows 641 again after ClearAllItems emptied the list, so the
        // clear did not remove the item from the model.
        host.Audio.OnDownloadStoppedAndRemoved();
        Assert.Same(host.Captured(641), Assert.Single(host.Audio.FilteredItems));
    }

    [Fact]
    public void SoundRecordingSettingsAreTheModelsAndChangeOnlyOnARealChange()
    {
        var host = new Started();
        var recording = host.Audio.SoundRecording;
        var changed = new List<string>();
        recording.SoundRecordingSettingChanged += changed.Add;
        // IsHooking reads the engine's StreamRecorderHooking flag.
        host.Kernel.Engine.StreamRecorderHooking = true;
        Assert.True(recording.IsHooking);

        // Each setting is set twice with the same value, and the expected list holds each name
        // once, so a repeated value raises no SoundRecordingSettingChanged.
        recording.IsOptimizedForAudiobooks = true;
        recording.IsOptimizedForAudiobooks = true;
        recording.IsStudioQualityRecordingEnabled = true;
        recording.IsStudioQualityRecordingEnabled = true;
        recording.AccurateRecordingSpeed = 2.5;
        recording.AccurateRecordingSpeed = 2.5;
        Assert.Equal(new[] { "IsOptimizedForAudiobooks", "IsStudioQualityRecordingEnabled", "AccurateRecordingSpeed" }, changed);
        // The settings are written through to the model, which reports them back.
        Assert.True(host.Model.IsStreamRecorderOptimizedForAudiobooks());
        Assert.True(host.Model.IsStudioQualityRecordingEnabled());
        Assert.Equal(2.5, recording.AccurateRecordingSpeed);
        // GetStream gives an object for the id asked for, and the same object on every call with
        // that id.
        Assert.Equal(5, recording.GetStream(5).StreamId);
        Assert.Same(recording.GetStream(5), recording.GetStream(5));
    }

    [Fact]
    public void AudioActionsFollowTheHostAndTheRunningFeature()
    {
        var host = new Started();
        var passive = host.Kernel.Actions["CapturePassiveAudio"];
        var active = host.Kernel.Actions["CaptureActiveAudio"];
        // SetActionStatus turns the passive audio action on or off directly.
        host.Audio.SetActionStatus(true);
        Assert.True(passive.IsActive);

        host.Model.RecordInternetAudioFeatureState = FeatureState.fstIdle;
        var state = host.Report(Started.Item(651, Internet));
        Started.Download(state);
        // A downloading internet item makes the feature fstRunning, and the active action follows
        // that only after the pump.
        Started.Pump();
        Assert.True(active.IsActive);
        Assert.Equal(FeatureState.fstRunning, host.Audio.FeatureState);
        state.ActivityState = ActivityStateType.ActivityStateStopped;
        // Stopping the item ends the running feature, and after the pump the active action is off.
        Started.Pump();
        Assert.False(active.IsActive);
        host.Audio.SetActionStatus(false);
        Assert.False(passive.IsActive);
    }
}
