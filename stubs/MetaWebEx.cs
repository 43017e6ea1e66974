// Stand-in for the MetaWebEx library (the site hints service and the browser-side helpers). The
// browsers, player apps and displays it describes are outside programs and devices: their
// stand-ins keep plain state (installed, launched with which parameters, running or not, their
// speeds, profiles and resolutions) and do no more.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace MetaWebEx
{
    public class SiteHintsDisclaimer
    {
        public class MoreInfoLink
        {
            public string Anchor { get; set; }
            public string Url { get; set; }
        }

        public string Content { get; set; }
        public MoreInfoLink MoreInfo { get; set; }
    }

    public enum CaptureMethod
    {
        CSM_All, cap_sessm_RecordInternetAudio, AdaptiveStreamingOnTVTab, ManualStreamCapture,
        RecordScreenAuto, RecordScreenManual
    }

    public enum MovieNameQuality { Unknown, FromTitle, FromTags }
    public enum PlayerType { Browser, PlayerApp }

    public class SiteHintSection
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
    }

    public class SiteHint
    {
        public CaptureMethod Method { get; set; }
        public MovieNameQuality MovieNameQuality { get; set; }
        public PlayerType PlayerType { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string SourceKey { get; set; }
        public string GroupName { get; set; }
        public string Text1 { get; set; }
        public bool EnableHighSpeedHooking { get; set; }
        public bool HideInitialTagsDialog { get; set; }
        public bool AudiobooksAvailable { get; set; }
        public bool StudioQualityRecordingAvailable { get; set; }
        public bool ReduceScreenResolution { get; set; }
        public int MaxVideoHeight { get; set; }
        public Bitmap DarkHighImportanceTooltipBitmap { get; set; }
        public Bitmap LightHighImportanceTooltipBitmap { get; set; }
        public Bitmap DarkSkinsLogoBitmap { get; set; }
        public Bitmap LightSkinsLogoBitmap { get; set; }
        public string HighImportanceText { get; set; }
        public bool HideVolumeControls { get; set; }
        public string TooltipIcon { get; set; }
        public bool Popular { get; set; }
        public string PlayerName { get; set; }
        public List<SiteHintBrowser> Browsers { get; set; }
        public List<SiteHintPlayerApp> PlayerApps { get; set; }
        public SiteHintSection Section { get; set; }
        public string DragAndDropSectionHeaderText { get; set; }
        public string DragAndDropSectionBodyText { get; set; }
        public string CouldNotProcessUrlErrorText { get; set; }
        public string RecordingUsingPluginActionText { get; set; }
    }

    public class SiteHints
    {
        public List<SiteHint> Sites { get; set; } = new List<SiteHint>();
        public SiteHintsDisclaimer Disclaimer { get; set; }
    }

    public class RecordingSpeed
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public uint Speed { get; set; }
        public double AccurateSpeed { get; set; }
        public bool IsDefault { get; set; }
        public bool IsShowWarning { get; set; }
    }

    public enum RecordingQuality { RecordingQuality_Fast, RecordingQuality_Studio }

    public class RecordingQualityProfile
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public bool IsDefault { get; set; }
        public bool IsLossless { get; set; }
        public int BitRate { get; set; }
        public int SampleRate { get; set; }
        public int BitsPerSample { get; set; }
        public string SuggestedEncodingProfile { get; set; }
        public string SuggestedEncodingMetaProfile { get; set; }
        public string AbstractQualityProfile { get; set; }
        public string Format { get; set; }
    }

    /// <summary>A browser the site can be played in.</summary>
    public class SiteHintBrowser
    {
        public class LaunchParams
        {
            public string Url { get; set; }
            public bool NoSandbox { get; set; }
            public bool ForceFullHD { get; set; }
            public bool FullScreen { get; set; }
            public bool Restart { get; set; }
            public bool Maximized { get; set; }
            public bool PrepareForVideoRecording { get; set; }
            public bool CaptureSubtitles { get; set; }
            public bool PrepareForHighSpeedVideoRecording { get; set; }
            public bool AdvancedSplitting { get; set; }
        }

        public class RunningParams
        {
            public bool NoSandbox { get; set; }
            public bool ForceFullHD { get; set; }
            public bool IsPreparedForVideoRecording { get; set; }
            public bool SubtitlesWorkaroundApplied { get; set; }
            public bool IsPreparedForHighSpeedVideoRecording { get; set; }
            public bool IsAdvancedSplittingAvailable { get; set; }
        }

        RunningParams _running;

        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsInstalled { get; set; }
        public bool IsDefault { get; set; }
        public bool IsProtected { get; set; }
        public bool IsAbleSubtitleCapture { get; set; }
        public bool IsAbleForceFullHD { get; set; }
        public string AddonNameForFullHD { get; set; }
        public string AddonUrlForFullHD { get; set; }
        public bool IsSandboxable { get; set; }
        public bool IsVideoRecordable { get; set; }
        public bool IsHighSpeedVideoRecordingSupported { get; set; }
        public bool IsAdvancedSplittingSupported { get; set; }
        public bool DoesSubtitleCaptureRequireWorkaround { get; set; }
        public List<RecordingSpeed> RecordingSpeeds { get; set; } = new List<RecordingSpeed>();
        public LaunchParams LastLaunchParams { get; private set; }

        public bool Launch(LaunchParams launchParams)
        {
            if (!IsInstalled) return false;
            LastLaunchParams = launchParams;
            var p = launchParams ?? new LaunchParams();
            _running = new RunningParams
            {
                NoSandbox = p.NoSandbox,
                ForceFullHD = p.ForceFullHD,
                IsPreparedForVideoRecording = p.PrepareForVideoRecording,
                SubtitlesWorkaroundApplied = p.CaptureSubtitles,
                IsPreparedForHighSpeedVideoRecording = p.PrepareForHighSpeedVideoRecording,
                IsAdvancedSplittingAvailable = p.AdvancedSplitting
            };
            return true;
        }

        public bool Launch(string url) { return Launch(new LaunchParams { Url = url }); }

        public bool IsRunning(ref RunningParams runningParams)
        {
            if (_running == null) return false;
            runningParams = _running;
            return true;
        }

        public bool IsRunning() { return _running != null; }

        public bool Kill()
        {
            bool wasRunning = _running != null;
            _running = null;
            return wasRunning;
        }

        public bool Close() { return Kill(); }

        public List<RecordingSpeed> GetRecordingSpeeds() { return RecordingSpeeds; }
    }

    /// <summary>A player program the site's media is played in.</summary>
    public class SiteHintPlayerApp
    {
        bool _running;

        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsProtected { get; set; }
        public int MaxAllowedInstances { get; set; }
        public bool IsInstalled { get; set; }
        public RecordingQuality Quality { get; set; }
        public List<RecordingQualityProfile> RecordingQualityProfiles { get; set; } = new List<RecordingQualityProfile>();
        public List<RecordingSpeed> RecordingSpeeds { get; set; } = new List<RecordingSpeed>();

        public bool Launch()
        {
            _running = IsInstalled;
            return _running;
        }

        public bool IsRunning() { return _running; }

        public bool IsRestartNeededForRecordingQuality(RecordingQuality quality) { return _running && quality != Quality; }

        public bool IsRestartNeededForRecordingQualityProfile(RecordingQualityProfile oldProfile, RecordingQualityProfile newProfile)
        {
            return _running && oldProfile != newProfile;
        }

        public bool Kill()
        {
            bool wasRunning = _running;
            _running = false;
            return wasRunning;
        }

        public bool Close() { return Kill(); }

        public bool BringToTop() { return _running; }

        public List<RecordingQualityProfile> GetRecordingQualityProfiles() { return RecordingQualityProfiles; }

        public List<RecordingSpeed> GetRecordingSpeeds() { return RecordingSpeeds; }
    }

    public enum AlternativeQualityFormatType { Video, Audio, VideoOnly }

    public class AlternativeQualityFormat
    {
        public int Number { get; set; }
        public string Ext { get; set; }
        public AlternativeQualityFormatType Type { get; set; }
        public int VideoWidth { get; set; }
        public int VideoHeight { get; set; }
    }

    public class ResolutionInfo
    {
        public int Id { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Bpp { get; set; }
        public int Fps { get; set; }
    }

    public class DisplayResolutions
    {
        public string DisplayName { get; set; }
        public int CurrentResolutionId { get; set; }
        public List<ResolutionInfo> AvailableResolutions { get; set; } = new List<ResolutionInfo>();
    }

    public interface IDisplayResolutionManager
    {
        bool GetDisplayResolutions(out List<DisplayResolutions> resolutionsPerDisplay);
        bool SetResolutionForDisplay(string display, int resolutionId);
    }

    /// <summary>The displays of the machine; a null list stands for a failed query.</summary>
    public class DisplayResolutionManager : IDisplayResolutionManager
    {
        public List<DisplayResolutions> Displays { get; set; }

        public bool GetDisplayResolutions(out List<DisplayResolutions> resolutionsPerDisplay)
        {
            resolutionsPerDisplay = Displays;
            return Displays != null;
        }

        public bool SetResolutionForDisplay(string display, int resolutionId)
        {
            var target = Displays?.Find(d => d.DisplayName == display);
            if (target == null || !target.AvailableResolutions.Exists(r => r != null && r.Id == resolutionId))
                return false;
            target.CurrentResolutionId = resolutionId;
            return true;
        }
    }

    public class UrlInfo
    {
        public string Url { get; set; }
        public string BrowserId { get; set; }
        public string SiteHintSourceKey { get; set; }
        public bool IsQueueRecordable { get; set; }
    }

    public class Tags
    {
        public string Title { get; set; }
        public string Serie { get; set; }
        public string Episode { get; set; }
        public long Episode_nr { get; set; }
        public string Type { get; set; }
    }

    public interface IBrowsersUrlsMonitorListener { }

    public interface IBrowsersUrlsMonitor
    {
        void Start();
        void Stop();
        void SetListener(IBrowsersUrlsMonitorListener listener);
    }

    public class BrowsersUrlsMonitor : IBrowsersUrlsMonitor
    {
        public bool IsStarted { get; private set; }
        public IBrowsersUrlsMonitorListener Listener { get; private set; }

        public void Start() { IsStarted = true; }
        public void Stop() { IsStarted = false; }
        public void SetListener(IBrowsersUrlsMonitorListener listener) { Listener = listener; }
    }

    public class UrlRecorderItem
    {
        public string Url { get; set; }
        public string Id { get; set; }
    }

    public interface IUrlListRecorderListener { }

    public interface IUrlListRecorder
    {
        void Start(string siteHintBrowserId);
        void Stop();
        void Skip();
        void SetLaunchParams(SiteHintBrowser.LaunchParams launchParams);
        void SetUrlList(List<UrlRecorderItem> urls);
        void SetListener(IUrlListRecorderListener listener);
    }

    /// <summary>Records a list of URLs one after the other in a browser.</summary>
    public class UrlListRecorder : IUrlListRecorder
    {
        public string BrowserId { get; private set; }
        public bool IsStarted { get; private set; }
        public int Position { get; private set; }
        public SiteHintBrowser.LaunchParams LaunchParams { get; private set; }
        public List<UrlRecorderItem> UrlList { get; private set; }
        public IUrlListRecorderListener Listener { get; private set; }

        public void Start(string siteHintBrowserId)
        {
            BrowserId = siteHintBrowserId;
            IsStarted = true;
        }

        public void Stop() { IsStarted = false; }
        public void Skip() { Position++; }
        public void SetLaunchParams(SiteHintBrowser.LaunchParams launchParams) { LaunchParams = launchParams; }

        public void SetUrlList(List<UrlRecorderItem> urls)
        {
            UrlList = urls;
            Position = 0;
        }

        public void SetListener(IUrlListRecorderListener listener) { Listener = listener; }
    }

    public interface IDomainRecognizer
    {
        bool IsQueueRecordable(string url);
        string GetSiteHintSourceKey(string url);
        bool IsDirectDownloadSupported(string sourceKey);
        bool DoesUrlMatchSourceKey(string url, string sourceKey);
    }

    /// <summary>Recognizes sites by the hosts of the site hints it was started with.</summary>
    public class DomainRecognizer : IDomainRecognizer
    {
        readonly SiteHints _siteHints;

        public DomainRecognizer(SiteHints siteHints) { _siteHints = siteHints; }

        static string Host(string url)
        {
            Uri uri;
            if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri)) return null;
            string host = uri.Host.ToLowerInvariant();
            return host.StartsWith("www.") ? host.Substring(4) : host;
        }

        SiteHint FindByUrl(string url)
        {
            return _siteHints.Sites.Find(hint => DoesUrlMatchSourceKey(url, hint.SourceKey));
        }

        public bool DoesUrlMatchSourceKey(string url, string sourceKey)
        {
            var hint = _siteHints.Sites.Find(h => h.SourceKey == sourceKey);
            string host = Host(url), hintHost = hint == null ? null : Host(hint.Url);
            return host != null && hintHost != null && (host == hintHost || host.EndsWith("." + hintHost));
        }

        public string GetSiteHintSourceKey(string url)
        {
            var hint = FindByUrl(url);
            return hint == null ? string.Empty : hint.SourceKey;
        }

        /// <summary>A URL can be queued when its site is recorded from the screen with auto detection.</summary>
        public bool IsQueueRecordable(string url)
        {
            var hint = FindByUrl(url);
            return hint != null && hint.Method == CaptureMethod.RecordScreenAuto;
        }

        public bool IsDirectDownloadSupported(string sourceKey)
        {
            return _siteHints.Sites.Exists(h => h.SourceKey == sourceKey && sourceKey.Contains(".link"));
        }
    }

    public class AudioRecordingSettings
    {
        public bool HighSpeed { get; set; }
        public bool RemoteControl { get; set; }
        public bool TagsFromStreamingService { get; set; }
    }

    public class VideoRecordingSettings
    {
        public bool HighSpeed { get; set; }
        public bool ForceFullHD { get; set; }
        public bool Enable6chAudio { get; set; }
    }

    public enum WarningImportance { WindowTop, WindowBottom, Inline }

    public class WarningSection
    {
        public string Id { get; set; }
        public bool Show { get; set; }
        public string Logo { get; set; }
        public string Text { get; set; }
        public bool ShowMoreInfoLink { get; set; }
        public string Link { get; set; }
        public WarningImportance Importance { get; set; }
    }

    public class VideoInfoBoxSettings
    {
        public bool ShowWarningPanel { get; set; }
        public List<WarningSection> WarningSections { get; set; } = new List<WarningSection>();
    }

    public class AudioInfoBoxSettings : VideoInfoBoxSettings
    {
        public bool ShowBackgroundRecordingOption { get; set; }
        public bool ShowDragAndDropOption { get; set; }
        public bool ShowNormalSpeedOption { get; set; }
        public bool ShowHighSpeedOption { get; set; }
        public bool ShowTaggingByTormeraOption { get; set; }
        public bool ShowTaggingByOriginalStreamingServiceOption { get; set; }
    }

    public interface IInfoBoxSettings
    {
        AudioInfoBoxSettings GetSettingsForAudio(string siteHintSourceKey, AudioRecordingSettings recordingSettings);
        VideoInfoBoxSettings GetSettingsForVideo(string siteHintSourceKey, VideoRecordingSettings recordingSettings);
    }

    /// <summary>The info box settings of each site, as the service was given them; the recording
    /// settings of the last question are kept.</summary>
    public class InfoBoxSettings : IInfoBoxSettings
    {
        public Dictionary<string, AudioInfoBoxSettings> Audio { get; } = new Dictionary<string, AudioInfoBoxSettings>();
        public Dictionary<string, VideoInfoBoxSettings> Video { get; } = new Dictionary<string, VideoInfoBoxSettings>();
        public object LastRecordingSettings { get; private set; }

        public AudioInfoBoxSettings GetSettingsForAudio(string siteHintSourceKey, AudioRecordingSettings recordingSettings)
        {
            LastRecordingSettings = recordingSettings;
            AudioInfoBoxSettings settings;
            return Audio.TryGetValue(siteHintSourceKey, out settings) ? settings : new AudioInfoBoxSettings();
        }

        public VideoInfoBoxSettings GetSettingsForVideo(string siteHintSourceKey, VideoRecordingSettings recordingSettings)
        {
            LastRecordingSettings = recordingSettings;
            VideoInfoBoxSettings settings;
            return Video.TryGetValue(siteHintSourceKey, out settings) ? settings : new VideoInfoBoxSettings();
        }
    }

    /// <summary>The service itself: started with the site hints, it raises Started and then offers
    /// its helpers.</summary>
    public class MetaWebExEngine
    {
        public event Action Started;

        public SiteHints CaptureSiteHints { get; private set; }
        public SiteHints CustomSiteHints { get; private set; }
        public DomainRecognizer DomainRecognizer { get; private set; }
        public DisplayResolutionManager DisplayResolutionManager { get; } = new DisplayResolutionManager();
        public BrowsersUrlsMonitor BrowsersUrlsMonitor { get; } = new BrowsersUrlsMonitor();
        public UrlListRecorder UrlListRecorder { get; } = new UrlListRecorder();

        public void Start(SiteHints captureSiteHints, SiteHints customSiteHints)
        {
            CaptureSiteHints = captureSiteHints;
            CustomSiteHints = customSiteHints;
            DomainRecognizer = new DomainRecognizer(captureSiteHints);
            Started?.Invoke();
        }
    }
}
