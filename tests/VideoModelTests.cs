/*
 * Drives the video model through a started host with reported items and stream events. It checks
 * the filtered item list, the routing of each stream to the session of its capture method, and
 * each session's rules for picking, removing and tracking items. It also checks saved window
 * places, system stats, usage events, and values shared with the data model and the audio core.
 * The helpers read the shown item ids, fetch a typed session, and replay one stream event per id
 * in the given order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Capture;
using CaptureCore;
using TormeraComponents;
using TormeraItems;
using Xunit;
using M = Capture.CaptureSessionMethod;

public class VideoModelTests
{
    /// <summary>
    /// Ids are kept in the order of the filtered list, so assertions check both membership and
    /// order.
    /// </summary>
    static int[] Shown(Started host) { return host.Video.FilteredItems.Select(i => i.CoreItem.MetaWebId).ToArray(); }

    static T Session<T>(Started host, M method) where T : CaptureSession { return (T)host.Video.GetCaptureSession(method); }

    static void Streams(Started host, Action<ICaptureCoreStreamListener, int> streamEvent, params int[] ids)
    {
        foreach (int id in ids) host.Stream(l => streamEvent(l, id));
    }

    static UserDataEvents.UsageEvent Event(string name, int id)
    {
        // Takes the latest usage event with this name whose first value is the item id; Last
        // throws when none matches.
        return UserDataEvents.Events.Last(e => e.Name == name && (int)e.Values[0] == id);
    }

    [Fact]
    public void VideoListShowsVideoItemsByCreationTimeFilteredByTextAndRunning()
    {
        var host = new Started();
        // 702 is reported before 701, yet the list puts 701 first, and the audio item 703 is never
        // shown.
        host.Report(Started.Item(702, M.AdaptiveStreamingOnTVTab, "Late Show"));
        var morning = host.Report(Started.Item(701, M.ManualStreamCapture, "Morning", domain: "news.example.com"));
        host.Report(Started.Item(703, M.cap_sessm_RecordInternetAudio, "News song"));
        Assert.Equal(new[] { 701, 702 }, Shown(host));
        Assert.True(host.Video.HasItems);

        // Upper-case NEWS keeps only 701, whose title is Morning but whose domain holds news, so
        // the match ignores case and also looks at the domain.
        host.Video.SetFilterText("NEWS");
        Assert.Equal(new[] { 701 }, Shown(host));
        host.Video.SetFilterText(null);
        // No item is running, so the running filter empties the list and HasItems follows it to
        // false.
        host.Video.setCurrentVideoFilter(EVideoFilterType.EVideoFilterType_ShowRunning);
        Assert.Empty(host.Video.FilteredItems);
        Assert.False(host.Video.HasItems);
        // Once the item downloads and its stream visibility event arrives, it passes the running
        // filter.
        Started.Download(morning);
        host.Stream(l => l.OnStreamVisibilityChanged(701));
        Assert.Equal(new[] { 701 }, Shown(host));

        host.Video.ClearAllItems();
        Assert.Empty(host.Video.FilteredItems);
    }

    [Fact]
    public void ShowRecentKeepsTheNewestMostRecentItemsCount()
    {
        var host = new Started();
        for (int id = 700; id <= 710; id++)
            host.Report(Started.Item(id, M.AdaptiveStreamingOnTVTab));

        // Eleven items, 700 to 710, were reported, and the recent filter keeps the newest ten,
        // dropping 700.
        host.Video.setCurrentVideoFilter(EVideoFilterType.EVideoFilterType_ShowRecent);

        Assert.Equal(Enumerable.Range(701, 10), Shown(host));
    }

    [Fact]
    public void TvRecordingIsStartedByTheTvTabSessionWithAutoDownload()
    {
        var host = new Started();
        var saveAll = Session<CSaveAllVideoSession>(host, M.AdaptiveStreamingOnTVTab);
        // The TV tab start stores the session info but does not yet mark TV recording as started;
        // that waits for OnSessionStarted.
        saveAll.startCaptureSessionFromTvTab(new CaptureSessionInfo { SiteSourceKey = "AdaptiveStreamingOnTVTab" }, true, new TvSessionTags(), false);
        host.Video.AutoDownloadVideo = true;
        Assert.False(host.Video.IsTVRecordingStarted);

        host.Video.OnSessionStarted(M.AdaptiveStreamingOnTVTab);

        Assert.Same(saveAll, host.Video.ActiveSession);
        Assert.Equal(FeatureState.fstIdle, host.Video.FeatureState);
        Assert.True(host.Video.IsTVRecordingStarted);
        Assert.True(UserDataEvents.isRecordVideoEnabledInTVPrograms);
        // Changing only the current site source key turns off both the model's TV recording flag
        // and the usage flag.
        saveAll.CurrentSessionInfo.SiteSourceKey = "tv.link";
        Assert.False(host.Video.IsTVRecordingStarted);
        Assert.False(UserDataEvents.isRecordVideoEnabledInTVPrograms);
    }

    [Fact]
    public void MetaWebExStartSetsCustomThenCaptureHintsThenTheLastSelectedSession()
    {
        var host = new Started();
        host.Video.LastSelectedSessionMethod = M.ManualStreamCapture;

        // The first hint set lands in CaptureSiteHints and the second in CustomSiteHints, and the
        // stored last-selected method chooses the capture settings.
        host.Kernel.MetaWebEx.Start(Started.Hints(Started.Hint("TV", "https://tv.example.com", "tv.link", MetaWebEx.CaptureMethod.AdaptiveStreamingOnTVTab)),
            Started.Hints(Started.Hint("Mine", "https://mine.example.com", "mine", MetaWebEx.CaptureMethod.ManualStreamCapture)));

        Assert.True(host.Video.IsFeatureEnabled);
        Assert.Equal("mine", Assert.Single(host.Video.CustomSiteHints.Server_Sites).SourceKey);
        Assert.Equal("tv.link", Assert.Single(host.Video.CaptureSiteHints.Server_Sites).SourceKey);
        Assert.Equal(M.ManualStreamCapture, host.Video.SelectedCaptureSettings.CaptureMethod);
    }

    [Fact]
    public void QueuedModeQueuesTheNewItemsThatNeedAnAdaptiveStreamingJoinAsAuto()
    {
        var host = new Started();
        host.Video.QueuedMode.Start();
        // Item 704 goes straight to the engine with a state that needs an adaptive streaming join,
        // while 705 goes through the helper.
        host.Kernel.Engine.ReportNewItem(Started.Item(704, M.AdaptiveStreamingOnTVTab), new CaptureCoreTormeraItemBase("t704") { NeedsAdaptiveStreamingJoin = true });
        host.Report(Started.Item(705, M.AdaptiveStreamingOnTVTab));

        // Only the item needing the join is queued and switched to automatic recording, and both
        // items stay in the shown list.
        Assert.Same(host.Captured(704), Assert.Single(host.Video.QueuedMode.Items));
        Assert.Equal(CaptureVideoRecordingMode.Auto, host.Captured(704).RecordingMode);
        Assert.Equal(new[] { 704, 705 }, Shown(host));
    }

    [Fact]
    public void EachStreamGoesToTheSessionOfItsCaptureMethod()
    {
        var host = new Started();
        var methods = new[] { M.AdaptiveStreamingOnTVTab, M.ManualStreamCapture, M.RecordScreenAuto, M.RecordScreenManual };
        // Starting the manual method makes the pick session active, so the pick item 711 is
        // stamped with that session's id.
        host.Video.OnSessionStarted(M.ManualStreamCapture);
        for (int i = 0; i < methods.Length; i++)
            host.Report(Started.Item(710 + i, methods[i]));

        Streams(host, (l, id) => l.OnStreamCreated(id), 710, 711, 712, 713);

        for (int i = 0; i < methods.Length; i++)
            Assert.Same(host.Captured(710 + i), Assert.Single(host.Video.GetCaptureSession(methods[i]).Items));
        Assert.Equal(host.Video.ActiveSession.Id, host.Captured(711).CoreItem.SessionId);
    }

    [Fact]
    public void SaveAllRemovesEndedItemsAfterThreeSecondsButNotOneRemovedBefore()
    {
        var host = new Started();
        var saveAll = Session<CSaveAllVideoSession>(host, M.AdaptiveStreamingOnTVTab);
        for (int id = 720; id <= 723; id++)
            host.Report(Started.Item(id, M.AdaptiveStreamingOnTVTab));
        Streams(host, (l, id) => l.OnStreamCreated(id), 720, 721, 722, 723);
        // These are four ways a stream can end: finished, stopped, destroyed, and stopped then
        // removed; 723 is then created again after its removal.
        host.Stream(l => l.OnStreamFinished(720));
        host.Stream(l => l.OnStreamStopped(721, false));
        host.Stream(l => l.OnStreamDestroyed(722));
        host.Stream(l => l.OnStreamStopped(723, true));
        host.Stream(l => l.OnStreamRemoved(723));
        host.Stream(l => l.OnStreamCreated(723));
        Assert.Equal(4, saveAll.Items.Count);

        // After more than three seconds only 723 remains, so its earlier removal does not take the
        // re-created item with it.
        Started.PumpFor(TimeSpan.FromSeconds(3.5));

        Assert.Same(host.Captured(723), Assert.Single(saveAll.Items));
    }

    [Fact]
    public void PickSessionPicksNewItemsAndThePerformanceInfoFollowsTheFront()
    {
        var host = new Started();
        var pick = Session<CPickVideoSession>(host, M.ManualStreamCapture);
        host.Report(Started.Item(730, M.ManualStreamCapture));
        host.Report(Started.Item(731, M.ManualStreamCapture));
        Streams(host, (l, id) => l.OnStreamCreated(id), 730, 731);
        Assert.Equal(new[] { host.Captured(730), host.Captured(731) }, pick.PickedItems);
        // Performance info is the core item of the newest picked item, 731, and it falls back to
        // 730 once 731's stream is destroyed.
        Assert.Same(host.Captured(731).CoreItem, pick.PerformanceInfo);

        host.Stream(l => l.OnStreamDestroyed(731));

        Assert.Same(host.Captured(730), Assert.Single(pick.PickedItems));
        Assert.Same(host.Captured(730).CoreItem, pick.PerformanceInfo);
    }

    [Fact]
    public void PickSessionKeepsOnlyTheNewestItemOfALiveSource()
    {
        // Both infos mark a live source, one by its LiveStreaming site source key and one by a
        // group section with id live; either way a newer item replaces the older one in the pick
        // list.
        var live = new[]
        {
            new CaptureSessionInfo { SiteSourceKey = "LiveStreaming" },
            new CaptureSessionInfo { HasGroupSection = true, Section = new SiteHintSection { Id = "live" }, SiteSourceKey = "tv" },
        };
        foreach (var info in live)
        {
            var host = new Started();
            var pick = Session<CPickVideoSession>(host, M.ManualStreamCapture);
            pick.startCaptureSession(info);
            host.Report(Started.Item(732, M.ManualStreamCapture));
            host.Report(Started.Item(733, M.ManualStreamCapture));

            Streams(host, (l, id) => l.OnStreamCreated(id), 732, 733);

            Assert.Same(host.Captured(733), Assert.Single(pick.PickedItems));
        }
    }

    [Fact]
    public unsafe void RecordScreenCurrentItemIsTheStartedOneUntilItEndsAndVideoDetectionReachesIt()
    {
        var host = new Started();
        var auto = Session<CRecordScreenVideoSession>(host, M.RecordScreenAuto);
        host.Report(Started.Item(740, M.RecordScreenAuto));
        host.Report(Started.Item(741, M.RecordScreenAuto));
        Streams(host, (l, id) => l.OnStreamCreated(id), 740, 741);

        // The current item is the one whose stream started, and it is cleared when that stream
        // finishes or is stopped.
        host.Stream(l => l.OnStreamStarted(740));
        Assert.Same(host.Captured(740), auto.Item);
        host.Stream(l => l.OnStreamFinished(740));
        Assert.Null(auto.Item);
        host.Stream(l => l.OnStreamStarted(741));
        host.Stream(l => l.OnStreamStopped(741, false));
        Assert.Null(auto.Item);

        // Detection notices come in through the native session pointer and toggle IsVideoDetected.
        Module1.OnVideoDetectionStarted(auto.NativeSession);
        Assert.True(auto.IsVideoDetected);
        Module1.OnVideoDetectionEnded(auto.NativeSession);
        Assert.False(auto.IsVideoDetected);
    }

    [Fact]
    public void SessionsRestoreTheSavedWindowPlaceInInitAndSaveItInStopOperations()
    {
        var methods = new[] { M.AdaptiveStreamingOnTVTab, M.ManualStreamCapture, M.RecordScreenAuto };
        for (int k = 0; k < methods.Length; k++)
        {
            var host = new Started();
            var session = Session<CCaptureSession>(host, methods[k]);
            // Each round saves a different left, 70 plus k, from one session, then sets and saves
            // 99 on the manual screen session.
            session.Left = 70 + k; session.Top = 80; session.Width = 90;
            session.StopOperations();
            Session<CCaptureSession>(host, M.RecordScreenManual).Left = 99;
            Session<CCaptureSession>(host, M.RecordScreenManual).StopOperations();

            var next = new Started();

            foreach (var method in methods)
            {
                var restored = Session<CCaptureSession>(next, method);
                // A fresh host restores the one saved place into all three sessions, while the
                // manual screen session's left reads 0 rather than the 99 it saved.
                Assert.Equal(new[] { 70.0 + k, 80, 90 }, new[] { restored.Left, restored.Top, restored.Width });
            }
            Assert.Equal(0, Session<CCaptureSession>(next, M.RecordScreenManual).Left);
        }
    }

    [Fact]
    public void SessionStartFillsTheSystemStatsOnce()
    {
        var host = new Started();
        var saveAll = Session<CSaveAllVideoSession>(host, M.AdaptiveStreamingOnTVTab);

        // The first start fills the stats; the hand-written value survives a finish and a second
        // start, so they are filled only once.
        host.Video.OnSessionStarted(M.AdaptiveStreamingOnTVTab);
        Assert.Contains(SystemStatsCollector.SystemCpuCount, saveAll.SystemStats.Keys);
        saveAll.SystemStats[SystemStatsCollector.SystemCpuCount] = "first run";
        host.Video.OnSessionFinished();
        host.Video.OnSessionStarted(M.AdaptiveStreamingOnTVTab);

        Assert.Equal("first run", saveAll.SystemStats[SystemStatsCollector.SystemCpuCount]);
    }

    [Fact]
    public void DownloadStartAndStopSaveTheRecordAndStopUsageEvents()
    {
        var host = new Started();
        // The profile name and job type set here appear in the record event's third value.
        ManagedConfig.EncodingProfilesConfig.Instance.VideoProfile = "MP4 720p";
        host.Video.LastSelectedSessionMethod = M.ManualStreamCapture;
        host.Video.setLastSelectedSession();
        host.Video.OnSessionStarted(M.ManualStreamCapture);
        Session<CPickVideoSession>(host, M.ManualStreamCapture).CurrentSessionInfo = new CaptureSessionInfo { SiteSourceKey = "tv" };
        var state = host.Report(Started.Item(750, M.ManualStreamCapture, "Clip"));
        state.CurrentJobType = JobType.Download;
        host.Stream(l => l.OnStreamCreated(750));

        // Starting the download writes SaveVideo_ItemRecord with the item's session id as its
        // second value.
        Started.Download(state);
        var record = Event("SaveVideo_ItemRecord", 750);
        Assert.Equal(host.Captured(750).CoreItem.SessionId, record.Values[1]);
        Assert.Equal(new[] { "MP4 720p", "Download" }, new[] { "videoProfileName", "PpqJobType" }.Select(k => ((Dictionary<string, string>)record.Values[2])[k]));

        // Stopping the activity with IsStoppedByUser set writes SaveVideo_ItemStop with result
        // Stopped, the title, and an extra map of job type, stop flag, capture method and site
        // source key; the flag is then reset to false.
        host.Captured(750).IsStoppedByUser = true;
        state.ActivityState = ActivityStateType.ActivityStateStopped;

        var stop = Event("SaveVideo_ItemStop", 750);
        Assert.Equal(UserDataEvents.SaveVideoResult.Stopped, stop.Values[3]);
        Assert.Equal("Clip", ((UserDataEvents.SaveVideoItemTags)stop.Values[4]).Title);
        var extra = (Dictionary<string, string>)stop.Values[5];
        Assert.Equal(new[] { "Download", "True", "ManualStreamCapture", "tv" }, new[] { "PpqJobType", "stoppedByUser", "captureMethod", "siteSourceKey" }.Select(k => extra[k]));
        Assert.False(host.Captured(750).IsStoppedByUser);

        var screen = host.Report(Started.Item(751, M.RecordScreenManual));
        Started.Download(screen);
        // For a screen recording that reaches Finished, the stop event reports success and leaves
        // out the capture method.
        screen.ProcessingState = ProcessingStateType.ProcessingStateFinished;
        stop = Event("SaveVideo_ItemStop", 751);
        Assert.Equal(UserDataEvents.SaveVideoResult.Succeeded, stop.Values[3]);
        Assert.DoesNotContain("captureMethod", ((Dictionary<string, string>)stop.Values[5]).Keys);
    }

    [Fact]
    public void AccurateRecordingSpeedIsTheModelsVideoRecordingSpeed()
    {
        var host = new Started();

        // The setter writes through to the data model's video recording speed and leaves the
        // general recording speed at 1.0.
        host.Video.VideoRecording.AccurateRecordingSpeed = 2.5;

        Assert.Equal(2.5, host.Model.GetVideoRecordingSpeedValue().AccurateSpeed);
        Assert.Equal(1.0, host.Model.GetRecordingSpeedValue().AccurateSpeed);
        Assert.Equal(2.5, host.Video.VideoRecording.AccurateRecordingSpeed);
    }

    [Fact]
    public void AudioCoreVolumeAndMuteReachTheVideoModel()
    {
        var host = new Started();
        IntPtr audioCore = AudioCoreHost.Create();
        // Once the audio core is set, its volume and mute changes reach the video model.
        host.Component.setAudioCore(audioCore);

        AudioCoreHost.SetVolume(audioCore, 40);
        Assert.Equal(40, host.Video.Volume);
        AudioCoreHost.SetMute(audioCore, true);

        Assert.True(host.Video.IsMuted);
    }
}
