/*
 * Checks the capture model's services that forward to MetaWebEx: display resolutions, the domain
 * recognizer, the browser URL monitor and URL-list recorder, and info-box settings. It also covers
 * the data converters, system stats and the WMI reader. Where a case needs a live service, it
 * starts MetaWebEx with two site hints: YouTube recorded automatically and Vimeo manually. The
 * model reaches the service through the host kernel, so values set on the kernel's MetaWebEx
 * objects show up through the model, and calls on the model change them. Before MetaWebEx starts,
 * every service answers false, empty, or leaves the caller's list untouched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Capture;
using Xunit;
using MWE = MetaWebEx;

public class ServicesTests
{
    /// <summary>
    /// Has no members of its own and serves wherever a listener must be given.
    /// </summary>
    class Listener : IBrowserUrlMonitorListener, IVideoUrlListRecorderListener { }

    /// <summary>
    /// Accepts an existing host, so a test can check the not-started state first and then start
    /// MetaWebEx on the same host.
    /// </summary>
    static Started StartedWithMetaWebEx(Started host = null)
    {
        host = host ?? new Started();
        host.Kernel.MetaWebEx.Start(Started.Hints(Started.Hint("YouTube", "https://www.youtube.com", "youtube.link", MWE.CaptureMethod.RecordScreenAuto),
            Started.Hint("Vimeo", "https://vimeo.com", "vimeo.link", MWE.CaptureMethod.RecordScreenManual)), new MWE.SiteHints());
        return host;
    }

    static MWE.DisplayResolutions Display(Started host)
    {
        // One display, D1, with resolution 1 at 1920 wide and resolution 2 at 1280, the current
        // one being 1. It is set on the service, not on the model.
        var display = new MWE.DisplayResolutions { DisplayName = "D1", CurrentResolutionId = 1 };
        display.AvailableResolutions.AddRange(new[] { new MWE.ResolutionInfo { Id = 1, Width = 1920 }, new MWE.ResolutionInfo { Id = 2, Width = 1280 } });
        host.Kernel.MetaWebEx.DisplayResolutionManager.Displays = new List<MWE.DisplayResolutions> { display };
        return display;
    }

    [Fact]
    public void DisplayResolutionsAreReadAndSetThroughMetaWebEx()
    {
        var host = StartedWithMetaWebEx();
        var display = Display(host);
        List<DisplayResolutions> list = null;

        Assert.True(host.Video.DisplayResolutionManager.GetDisplayResolutions(ref list));
        Assert.Equal(new[] { 1920, 1280 }, Assert.Single(list).AvailableResolutions.Select(r => r.Width));
        // Setting resolution 2 changes CurrentResolutionId on the service's own display object.
        Assert.True(host.Video.DisplayResolutionManager.SetResolutionForDisplay("D1", 2));
        Assert.Equal(2, display.CurrentResolutionId);
    }

    [Fact]
    public void DomainRecognizerAnswersFromTheSiteHintsWithTheYouTubeOnlyCheck()
    {
        var recognizer = StartedWithMetaWebEx().Model.DomainRecognizer;

        // The mobile subdomain still matches the YouTube hint, so its source key comes back.
        Assert.Equal("youtube.link", recognizer.GetSiteHintSourceKey("https://m.youtube.com/watch?v=1"));
        Assert.True(recognizer.IsQueueRecordable("https://youtube.com/watch?v=1"));
        Assert.True(recognizer.DoesUrlMatchSourceKey("https://vimeo.com/1", "vimeo.link"));
        // Only the YouTube source key allows direct download. The Vimeo key answers false even
        // though it is a known hint.
        Assert.True(recognizer.IsDirectDownloadSupported("youtube.link"));
        Assert.False(recognizer.IsDirectDownloadSupported("vimeo.link"));
    }

    [Fact]
    public void UrlMonitorAndUrlListRecorderReachMetaWebEx()
    {
        var host = StartedWithMetaWebEx();
        var monitor = host.Kernel.MetaWebEx.BrowsersUrlsMonitor;
        var recorder = host.Kernel.MetaWebEx.UrlListRecorder;
        var urlList = host.Video.UrlListRecorder;

        host.Video.BrowserUrlMonitor.SetListener(new Listener());
        host.Video.BrowserUrlMonitor.Start();
        Assert.True(monitor.IsStarted);
        // The service holds a BrowserUrlMonitorListener wrapper, not the test's own listener.
        Assert.IsType<BrowserUrlMonitorListener>(monitor.Listener);
        host.Video.BrowserUrlMonitor.Stop();
        Assert.False(monitor.IsStarted);
        urlList.SetListener(new Listener());
        urlList.SetLaunchParams(new LaunchParams { ApplySubtitlesWorkaround = true });
        urlList.SetUrlList(new List<VideoUrlRecorderItem> { new VideoUrlRecorderItem { Url = "a" } });
        urlList.Start("chrome");
        urlList.Skip();
        // The service sees a UrlListRecorderListener wrapper and ApplySubtitlesWorkaround carried
        // as CaptureSubtitles. It also has the url list, browser id "chrome", and Position 1 after
        // one Skip.
        Assert.Equal(new object[] { typeof(UrlListRecorderListener), true, "a", "chrome", 1, true },
            new object[] { recorder.Listener.GetType(), recorder.LaunchParams.CaptureSubtitles, recorder.UrlList[0].Url, recorder.BrowserId, recorder.Position, recorder.IsStarted });
        urlList.Stop();
        Assert.False(recorder.IsStarted);
    }

    [Fact]
    public void UrlMonitorConvertersAndTheirNullInputs()
    {
        var info = new MWE.UrlInfo { Url = "u", BrowserId = "b", SiteHintSourceKey = "k", IsQueueRecordable = true };
        var mweTags = new MWE.Tags { Title = "t", Serie = "s", Episode_nr = 3, Type = "movie" };

        var url = BrowserUrlMonitorListener.BrowserUrl_MWE2Capture(info);
        Assert.Equal(new object[] { "u", "b", "k", true }, new object[] { url.Url, url.BrowserId, url.SiteHintSourceKey, url.IsQueueRecordable });
        // The string form is bracketed and pipe-separated, in the order queue flag, browser,
        // source key, url.
        Assert.Equal("[True|b|k|u]", BrowserUrlMonitorListener.BrowserUrl_ToString(info));
        var tags = BrowserUrlMonitorListener.Tags_MWE2Capture(mweTags);
        Assert.Equal(new object[] { "t", "s", 3, "movie" }, new object[] { tags.Title, tags.Series, tags.EpisodeNr, tags.MovieType });
        // Tags print as title, series, an empty field, episode number and type.
        Assert.Equal("[t|s||3|movie]", BrowserUrlMonitorListener.Tags_ToString(mweTags));
        Assert.Null(BrowserUrlMonitorListener.BrowserUrl_MWE2Capture(null));
        Assert.Null(BrowserUrlMonitorListener.Tags_MWE2Capture(null));
        // Null converts to null, and both string forms give an empty string for null.
        Assert.Equal("", BrowserUrlMonitorListener.BrowserUrl_ToString(null) + BrowserUrlMonitorListener.Tags_ToString(null));
    }

    [Fact]
    public void BeforeMetaWebExStartsOrOnAFailedQueryTheServicesAnswerNothing()
    {
        var host = new Started();
        Display(host);
        var list = new List<DisplayResolutions>();
        var recognizer = host.Model.DomainRecognizer;
        var displays = host.Video.DisplayResolutionManager;

        // With MetaWebEx not started, the call fails but leaves the caller's list as it was.
        Assert.False(displays.GetDisplayResolutions(ref list));
        Assert.NotNull(list);
        Assert.False(displays.SetResolutionForDisplay("D1", 2));
        Assert.False(recognizer.IsQueueRecordable("https://youtube.com/"));
        Assert.Equal("", recognizer.GetSiteHintSourceKey("https://youtube.com/"));
        Assert.False(recognizer.IsDirectDownloadSupported("youtube.link"));
        Assert.False(recognizer.DoesUrlMatchSourceKey("https://youtube.com/", "youtube.link"));
        // Once MetaWebEx is started on the same host with no displays, the query fails and sets
        // the list to null.
        StartedWithMetaWebEx(host).Kernel.MetaWebEx.DisplayResolutionManager.Displays = null;
        Assert.False(displays.GetDisplayResolutions(ref list));
        Assert.Null(list);
    }

    [Fact]
    public void InfoBoxSettingsAreConvertedFromTheService()
    {
        var service = new MWE.InfoBoxSettings();
        var radio = service.Audio["radio"] = new MWE.AudioInfoBoxSettings { ShowHighSpeedOption = true };
        radio.WarningSections.Add(new MWE.WarningSection { Importance = MWE.WarningImportance.WindowBottom });
        radio.WarningSections.Add(new MWE.WarningSection { Importance = MWE.WarningImportance.Inline });
        service.Video["tube"] = new MWE.VideoInfoBoxSettings { ShowWarningPanel = true };
        var settings = new InfoBoxSettingsManaged();
        settings.Init(service);

        var audio = settings.GetSettingsForAudio("radio", new MWE.AudioRecordingSettings { HighSpeed = true });
        Assert.True(audio.ShowHighSpeedOption);
        // Inline turns into SelectedService on conversion, while WindowBottom is kept.
        Assert.Equal("WindowBottom SelectedService", string.Join(" ", audio.WarningSections.Select(w => w.Importance)));
        // The recording settings given to the query are passed on to the service.
        Assert.True(((MWE.AudioRecordingSettings)service.LastRecordingSettings).HighSpeed);
        Assert.True(settings.GetSettingsForVideo("tube", new MWE.VideoRecordingSettings { Enable6chAudio = true }).ShowWarningPanel);
        Assert.True(((MWE.VideoRecordingSettings)service.LastRecordingSettings).Enable6chAudio);
        // A null key with null settings gives null.
        Assert.Null(settings.GetSettingsForAudio(null, null));
        Assert.Null(settings.GetSettingsForVideo(null, null));
    }

    [Fact]
    public void EachSessionTakesTheSystemStatsOnceWhenItStarts()
    {
        var host = new Started();

        host.Model.RecordInternetAudioFeatureState = FeatureState.fstRunning;

        var session = host.Audio.GetCaptureSession(CaptureSessionMethod.cap_sessm_RecordInternetAudio);
        var stats = session.SystemStats;
        // Eleven entries are collected. The CPU name is "N/A" here, and the CPU count matches
        // Environment.ProcessorCount.
        Assert.Equal(11, stats.Count);
        Assert.Equal("N/A", stats[SystemStatsCollector.SystemCpuName]);
        Assert.Equal(Environment.ProcessorCount.ToString(), stats[SystemStatsCollector.SystemCpuCount]);
        stats[SystemStatsCollector.Country] = "here";
        // A second InitSystemStats keeps the edited value, so stats are taken only once per
        // session.
        session.InitSystemStats();
        Assert.Equal("here", stats[SystemStatsCollector.Country]);
    }

    [Fact]
    public void WmiRefusesAClassNameThatIsNotAWordWithoutAQuery()
    {
        var log = new StringWriter();
        var listener = new TextWriterTraceListener(log);
        Trace.Listeners.Add(listener);
        try
        {
            // A class name with a query clause, or a null name, gives "N/A" without writing any
            // trace.
            Assert.Equal("N/A", Module1.GetWmiProperty("Win32_Processor WHERE Name<>''", "Name"));
            Assert.Equal("N/A", Module1.GetWmiProperty(null, "Name"));
            Assert.Equal("", log.ToString());
            // A plain class name is queried. Here it still gives "N/A" but leaves a trace message.
            Assert.Equal("N/A", Module1.GetWmiProperty("Win32_Processor", "Name"));
            Assert.NotEqual("", log.ToString());
        }
        finally
        {
            // Removing the listener keeps later trace output out of this writer.
            Trace.Listeners.Remove(listener);
        }
    }
}
