/*
 * Checks how the site hints MetaWebEx starts with become the video model's managed hints, and how
 * the managed browser and player-app wrappers pass calls back to the MetaWebEx objects. A case
 * builds MetaWebEx hints, starts a fresh host with them and reads the converted result from the
 * video model. The wrappers then act on the same MetaWebEx objects the test holds, so the test can
 * check their recorded calls and state. The public converters are checked both with values and
 * with null input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Capture;
using CaptureCore;
using TormeraComponents;
using Xunit;
using MWE = MetaWebEx;

public class SiteHintsTests
{
    /// <summary>
    /// Builds a speed from its exact factor, e.g. Speed(2) has AccurateSpeed 2.
    /// </summary>
    static MWE.RecordingSpeed Speed(double speed) => new MWE.RecordingSpeed { AccurateSpeed = speed };

    /// <summary>MetaWebEx starts with the hints; gives the video model's converted hints.</summary>
    static Server_CaptureSessionsData Started(params MWE.SiteHint[] hints)
    {
        // This method's name hides the Started harness class inside this class, so global::Started
        // is used wherever the harness is meant.
        var host = new Started();
        host.Kernel.MetaWebEx.Start(global::Started.Hints(hints), new MWE.SiteHints());
        return host.Video.CaptureSiteHints;
    }

    static MWE.SiteHint Tube() => global::Started.Hint("Tube", "https://youtube.com", "youtube.link", MWE.CaptureMethod.ManualStreamCapture);

    /// <summary>A new T with every bool set; IsAllOn checks every bool of a converted value.</summary>
    static T AllOn<T>() where T : new()
    {
        // Setting every bool through reflection and then checking every bool on the far side shows
        // that a converter carries each flag, without naming the flags one by one.
        var value = new T();
        foreach (var p in typeof(T).GetProperties().Where(p => p.PropertyType == typeof(bool)))
            p.SetValue(value, true);
        return value;
    }

    static void IsAllOn(object value) =>
        Assert.All(value.GetType().GetProperties().Where(p => p.PropertyType == typeof(bool)), p => Assert.True((bool)p.GetValue(value), p.Name));

    [Fact]
    public void StartConvertsEachSiteHintAndDropsTheAllMethod()
    {
        var hint = Tube();
        hint.MovieNameQuality = MWE.MovieNameQuality.FromTags;
        hint.PlayerType = MWE.PlayerType.PlayerApp;
        hint.LightSkinsLogoBitmap = new System.Drawing.Bitmap(1, 1);
        hint.Section = new MWE.SiteHintSection { Order = 2 };

        // The CSM_All hint is dropped, and the other two keep their order.
        var hints = Started(global::Started.Hint("All", "https://all.example.com", "all", MWE.CaptureMethod.CSM_All), hint,
            global::Started.Hint("Own", "https://own.example.com", "own", MWE.CaptureMethod.RecordScreenManual));

        Assert.Equal(new[] { "youtube.link", "own" }, hints.Server_Sites.Select(site => site.SourceKey));
        var site = hints.Server_Sites[0];
        // The method, name quality, player type and section order are carried. Only the YouTube
        // source key supports direct link download.
        Assert.Equal(new object[] { CaptureSessionMethod.ManualStreamCapture, MovieNameQuality.FromTags, PlayerType.PlayerApp, 2, true, false },
            new object[] { site.CaptureMethod, site.MovieNameQuality, site.PlayerType, site.Section.Order, site.SupportDirectLinkDownload, hints.Server_Sites[1].SupportDirectLinkDownload });
        // The bitmap is the same instance, not a copy.
        Assert.Same(hint.LightSkinsLogoBitmap, site.LightSkinsLogoBitmap);
        // With no disclaimer in the hints, the MoreInfo url is an empty string.
        Assert.Equal("", hints.Server_Disclaimer.MoreInfo.Url);
    }

    [Fact]
    public void BrowserHintLaunchesChecksAndStopsTheBrowser()
    {
        var mwe = new MWE.SiteHintBrowser { Id = "b", IsInstalled = true };
        mwe.RecordingSpeeds.Add(Speed(2));
        var hint = Tube();
        hint.Browsers = new List<MWE.SiteHintBrowser> { mwe };
        var browser = Started(hint).Server_Sites[0].Browsers[0];
        Capture.RunningParams running = null;

        Assert.Equal(2, Assert.Single(browser.RecordingSpeeds).AccurateSpeed);
        // Every launch flag reaches the MetaWebEx browser, and IsRunning then fills the running
        // params with every flag set.
        Assert.True(browser.Launch(AllOn<Capture.LaunchParams>()));
        IsAllOn(mwe.LastLaunchParams);
        Assert.True(browser.IsRunning(ref running));
        IsAllOn(running);
        Assert.True(browser.Kill());
        Assert.False(browser.IsRunning());
        // The url-only Launch sets the Url of the launch params passed to the browser.
        Assert.True(browser.Launch("v"));
        Assert.Equal("v", mwe.LastLaunchParams.Url);
        Assert.True(browser.Close());
        Assert.False(browser.IsRunning(ref running));
        // When the browser isn't running, the ref argument still holds a value rather than
        // becoming null.
        Assert.NotNull(running);
    }

    [Fact]
    public unsafe void ExtraSpeedsFollowTheBrowsersOwnWhenTheFlagHolds()
    {
        var own = new MWE.SiteHintBrowser();
        own.RecordingSpeeds.Add(Speed(1));
        // The config is shared, so the flag is reset in the finally.
        Module1.GetRSConfig()->ExtraRecordingSpeeds = 1;
        try
        {
            // With the flag on, a browser with no speeds gets 1.25, 1.5, 1.75 and 2.0, followed by
            // the extras 0.5, 0.75, 2.5, 3.0 and 4.0.
            Assert.Equal(new[] { 1.25, 1.5, 1.75, 2.0, 0.5, 0.75, 2.5, 3.0, 4.0 },
                new SiteHintBrowserManaged(new MWE.SiteHintBrowser()).GetRecordingSpeeds().Select(s => s.AccurateSpeed));
            // A browser's own speeds replace those four defaults, so its own speed 1 is followed
            // by the same extras.
            Assert.Equal(new[] { 1, 0.5, 0.75, 2.5, 3.0, 4.0 }, new SiteHintBrowserManaged(own).GetRecordingSpeeds().Select(s => s.AccurateSpeed));
        }
        finally
        {
            Module1.GetRSConfig()->ExtraRecordingSpeeds = 0;
        }
    }

    [Fact]
    public void PlayerAppHintLaunchesChecksAndStopsTheApp()
    {
        var mwe = new MWE.SiteHintPlayerApp { IsInstalled = true, Quality = MWE.RecordingQuality.RecordingQuality_Studio };
        mwe.RecordingQualityProfiles.AddRange(new[] { new MWE.RecordingQualityProfile { Id = "fast" }, new MWE.RecordingQualityProfile() });
        mwe.RecordingSpeeds.Add(Speed(1.5));
        var hint = Tube();
        hint.PlayerApps = new List<MWE.SiteHintPlayerApp> { mwe };
        var app = Started(hint).Server_Sites[0].PlayerApps[0];

        Assert.Equal("fast", app.RecordingQualityProfiles[0].Id);
        Assert.Equal(1.5, Assert.Single(app.RecordingSpeeds).AccurateSpeed);
        Assert.True(app.IsInstalled);
        Assert.True(app.Launch());
        Assert.True(app.IsRunning());
        Assert.True(app.BringToTop());
        // Asking for the app's own Studio quality needs no restart, while Fast does.
        Assert.False(app.IsRestartNeededForRecordingQuality(RecordingQuality.RecordingQuality_Studio));
        Assert.True(app.IsRestartNeededForRecordingQuality(RecordingQuality.RecordingQuality_Fast));
        // The arguments index the two profiles: equal indices need no restart, differing ones do,
        // and index 2 is out of range and throws.
        Assert.False(app.IsRestartNeededForRecordingQualityProfile(1, 1));
        Assert.True(app.IsRestartNeededForRecordingQualityProfile(0, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => app.IsRestartNeededForRecordingQualityProfile(0, 2));
        Assert.True(app.Kill());
        Assert.False(app.IsRunning());
        app.Launch();
        Assert.True(app.Close());
    }

    [Fact]
    public void PublicConvertersCarryEachValue()
    {
        var format = new PrimaryAlternativeQualityFormat { FormatNumber = 22, Type = TormeraComponents.AlternativeQualityFormatType.VideoOnly, JsonObj = new AlternativeQualityFormatJson { ext = "mp4", width = 1280 } };
        var display = new MWE.DisplayResolutions();
        display.AvailableResolutions.AddRange(new[] { new MWE.ResolutionInfo { Width = 800, Fps = 60 }, null });

        // A null item in the list stays null after conversion.
        var urls = CaptureConverters.UrlRecorderItemList_Capture2MWE(new List<VideoUrlRecorderItem> { new VideoUrlRecorderItem { Url = "u", Id = "1" }, null });
        var url = CaptureConverters.UrlRecorderItem_MWE2Capture(urls[0]);
        Assert.Equal(new[] { "u", "1" }, new[] { url.Url, url.Id });
        Assert.Null(urls[1]);
        var f = Assert.Single(CaptureConverters.AlternativeQualityFormatList_ManagedToMME(new List<PrimaryAlternativeQualityFormat> { format }));
        // The format's number, extension, type and width are carried over from the managed format
        // and its JSON.
        Assert.Equal(new object[] { 22, "mp4", MWE.AlternativeQualityFormatType.VideoOnly, 1280 }, new object[] { f.Number, f.Ext, f.Type, f.VideoWidth });
        var tags = CaptureConverters.Tags_CaptureCoreToUDE(new CaptureCoreItemTags { Title = "t", Year = 2001, EpisodeNr = 4 });
        Assert.Equal(new object[] { "t", 2001, 4 }, new object[] { tags.Title, tags.Year, tags.EpisodeNr });
        var resolutions = Module1.DisplayResolutions_MWE2Capture(display).AvailableResolutions;
        // A null resolution entry is kept as null.
        Assert.Equal(new object[] { 800, 60, null }, new object[] { resolutions[0].Width, resolutions[0].Fps, resolutions[1] });
    }

    [Fact]
    public void ConvertersGiveNullEmptyOrThrowOnANullInputAsTheyState()
    {
        Assert.Null(CaptureConverters.LaunchParams_Capture2MWE(null));
        Assert.Null(CaptureConverters.RunningParams_MWE2Capture(null));
        Assert.Null(CaptureConverters.UrlRecorderItem_MWE2Capture(null));
        // Unlike the single-value converters, the list and tags converters throw on null, while
        // the format list converter gives an empty list.
        Assert.Throws<NullReferenceException>(() => CaptureConverters.UrlRecorderItemList_Capture2MWE(null));
        Assert.Empty(CaptureConverters.AlternativeQualityFormatList_ManagedToMME(null));
        Assert.Throws<NullReferenceException>(() => CaptureConverters.Tags_CaptureCoreToUDE(null));
        Assert.Null(Module1.DisplayResolutions_MWE2Capture(null));
        var speed = new RecordingSpeedManaged(null);
        // A speed built from null gives empty strings and a speed of zero.
        Assert.Equal(new object[] { "", "", 0u }, new object[] { speed.Id, speed.Title, speed.Speed });
    }
}
