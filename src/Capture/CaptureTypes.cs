/*
 * Defines the shared vocabulary of the capture code: enums for session methods, features and
 * filters, the BindableObject base that raises property-change events, marker and service
 * interfaces, and plain data classes for sites, browsers, player apps and launch options.
 * Server_CaptureSessionsData holds one Server_CaptureSiteData per site, and each site lists the
 * SiteHintBrowser and SiteHintPlayerApp objects that can play it. LaunchParams goes into a browser
 * launch or the URL list recorder, and RunningParams comes back from a running browser with
 * matching flags. Most classes here only carry state; behaviour lives in abstract members and
 * interfaces that other code implements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

/// <summary>How a download of a captured item ended.</summary>
public enum DownloadResult { Succeeded, Failed, Stopped }

namespace Capture
{
    /// <summary>
    /// The video data model maps only the last four values to its video sessions; for every other
    /// value its GetCaptureSession returns null. CapturedItem.isOfCaptureFeature maps the audio,
    /// sound-recording and screen values to features and decides the rest by the item's IsVideo
    /// flag.
    /// </summary>
    public enum CaptureSessionMethod
    {
        CSM_All, cap_sessm_RecordInternetAudio, cap_sessm_SoundRecordingWithTagging, cap_sessm_SoundRecordingContinuosly,
        AdaptiveStreamingOnTVTab, ManualStreamCapture, RecordScreenAuto, RecordScreenManual
    }

    public enum FeatureState { fstNotStarted, fstIdle, fstRunning }
    public enum CapturedItemAction { cap_act_None, cap_act_Cancel, cap_act_Finalize }
    public enum CaptureFeature { RecordInternetAudio, RecordInternetVideo, ScreenCapture, RecordSoundcard }
    public enum CaptureVideoRecordingMode { Manual, Auto }
    /// <summary>
    /// In the video item filter, only ShowRunning changes the result, by dropping items that are
    /// not running; ShowAll and ShowRecent let every video item through there.
    /// </summary>
    public enum EVideoFilterType { EVideoFilterType_ShowAll, EVideoFilterType_ShowRunning, EVideoFilterType_ShowRecent }
    public enum ResolvingMode { Single, Multiple }
    public enum RecordingQuality { RecordingQuality_Fast, RecordingQuality_Studio }
    public enum MovieNameQuality { Unknown, FromTitle, FromTags }
    public enum PlayerType { Browser, PlayerApp }

    /// <summary>
    /// Base for objects bound to the UI; Notify raises PropertyChanged with the given name, and the
    /// null-conditional call does nothing while no handler is subscribed.
    /// </summary>
    public class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Does nothing in the base; it is virtual so a subclass can add its own release logic.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// These interfaces have no members, so they serve only as types that classes implement and
    /// that fields are declared with.
    /// </summary>
    public interface ICaptureDataModel { }
    public interface ICaptureHelper { }
    public interface ICapturedItemSaver { void SetSaveVideoWindowClosed(CapturedItem item); }
    public interface IPickVideoStickerWindowCreator { }
    public interface IPickVideoStickerWindow { }
    public interface ISaveAllVideoSession { }
    public interface IPickVideoSession { }
    public interface IRecordScreenVideoSession { }
    public interface IVideoStickerFrame { }
    public interface IVideoStickerHeader { }
    public interface IRecordScreenVideoSticker { }
    public interface IRecordScreenVideoArea { }
    public interface IPickVideoSticker { }
    public interface IBrowserUrlMonitorListener { }
    public interface IVideoUrlListRecorderListener { }

    public interface IBrowserUrlMonitor
    {
        void Start();
        void Stop();
        void SetListener(IBrowserUrlMonitorListener listener);
    }

    public interface IVideoUrlListRecorder
    {
        /// <summary>
        /// Start takes a browser id string, the same kind of value as SiteHintBrowser.Id; the
        /// setters supply the launch options, the URL items and the listener.
        /// </summary>
        void Start(string siteHintBrowserId);
        void Stop();
        void Skip();
        void SetLaunchParams(LaunchParams launchParams);
        void SetUrlList(List<VideoUrlRecorderItem> urls);
        void SetListener(IVideoUrlListRecorderListener listener);
    }

    public interface IDisplayResolutionManager
    {
        /// <summary>
        /// The list is passed by ref, so an implementation may fill the caller's list or replace
        /// it; each DisplayResolutions entry describes one display.
        /// </summary>
        bool GetDisplayResolutions(ref List<DisplayResolutions> resolutionsPerDisplay);
        bool SetResolutionForDisplay(string display, int resolutionId);
    }

    public interface IInfoBoxSettings
    {
        /// <summary>
        /// Both lookups take a site hint source key string and recording settings of the matching
        /// kind, audio or video.
        /// </summary>
        ManagedInterfaces.AudioInfoBoxSettings GetSettingsForAudio(string siteHintSourceKey, MetaWebEx.AudioRecordingSettings recordingSettings);
        ManagedInterfaces.VideoInfoBoxSettings GetSettingsForVideo(string siteHintSourceKey, MetaWebEx.VideoRecordingSettings recordingSettings);
    }

    /// <summary>Set by the host's UI: it makes the windows of the pick-video stickers.</summary>
    public static class CaptureUICallbacks
    {
        /// <summary>
        /// Static, so one creator is shared by the whole process; it stays null until the host
        /// assigns it.
        /// </summary>
        public static IPickVideoStickerWindowCreator PickVideoStickerWindowCreator { get; set; }
    }

    /// <summary>
    /// These delegates have no access modifier, so they are internal to the assembly.
    /// </summary>
    delegate void IsVisibleChangedDelegate(bool isVisible);
    delegate void LocationChangedDelegate();
    delegate void OnScreenCaptureAreaChangedDelegate();

    public class SiteHintsDisclaimer
    {
        public class TMoreInfo
        {
            /// <summary>
            /// Anchor and Url have no setters, so a TMoreInfo never changes after construction; to
            /// change the link, assign a new object to MoreInfo.
            /// </summary>
            public TMoreInfo(string anchor, string url)
            {
                Anchor = anchor;
                Url = url;
            }

            public string Anchor { get; }
            public string Url { get; }
        }

        public string Content { get; set; }
        public TMoreInfo MoreInfo { get; set; }
    }

    public class DisplayResolution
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
        public List<DisplayResolution> AvailableResolutions { get; set; }
    }

    /// <summary>
    /// Options passed to SiteHintBrowser.Launch or IVideoUrlListRecorder.SetLaunchParams; several
    /// flags have a counterpart in RunningParams, for example PrepareForVideoRecording and
    /// IsPreparedForVideoRecording.
    /// </summary>
    public class LaunchParams
    {
        public string Url { get; set; }
        public bool NoSandbox { get; set; }
        public bool ForceFullHD { get; set; }
        public bool FullScreen { get; set; }
        public bool Restart { get; set; }
        public bool Maximized { get; set; }
        public bool PrepareForVideoRecording { get; set; }
        public bool ApplySubtitlesWorkaround { get; set; }
        public bool PrepareForHighSpeedVideoRecording { get; set; }
        public bool PrepareForAdvancedSplitting { get; set; }
    }

    /// <summary>
    /// Filled through SiteHintBrowser.IsRunning(ref RunningParams), so it describes a browser that
    /// is already running.
    /// </summary>
    public class RunningParams
    {
        public bool NoSandbox { get; set; }
        public bool ForceFullHD { get; set; }
        public bool IsPreparedForVideoRecording { get; set; }
        public bool SubtitlesWorkaroundApplied { get; set; }
        public bool IsPreparedForHighSpeedVideoRecording { get; set; }
        public bool IsAdvancedSplittingAvailable { get; set; }
    }

    /// <summary>
    /// Every member is abstract, including Dispose; the class does not implement IDisposable, so
    /// callers must call Dispose directly.
    /// </summary>
    public abstract class RecordingSpeed
    {
        public abstract string Id { get; }
        public abstract string Title { get; }
        public abstract uint Speed { get; }
        public abstract double AccurateSpeed { get; }
        public abstract bool IsDefault { get; }
        public abstract bool IsShowWarning { get; }
        public abstract void Dispose();
    }

    /// <summary>
    /// Same pattern as RecordingSpeed: every member is abstract, and release is an explicit Dispose
    /// call.
    /// </summary>
    public abstract class RecordingQualityProfile
    {
        public abstract string Id { get; }
        public abstract string Title { get; }
        public abstract bool IsDefault { get; }
        public abstract bool IsLossless { get; }
        public abstract int BitRate { get; }
        public abstract int SampleRate { get; }
        public abstract int BitsPerSample { get; }
        public abstract string SuggestedEncodingProfile { get; }
        public abstract string SuggestedEncodingMetaProfile { get; }
        public abstract string AbstractQualityProfile { get; }
        public abstract string Format { get; }
        public abstract void Dispose();
    }

    /// <summary>
    /// Capability flags are plain settable properties filled by whoever builds the object, while
    /// launching, checking, closing and killing are left to subclasses; one IsRunning overload also
    /// fills a RunningParams passed by ref.
    /// </summary>
    public abstract class SiteHintBrowser
    {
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
        public List<RecordingSpeed> RecordingSpeeds { get; set; }

        public abstract bool Launch(LaunchParams param);
        public abstract bool Launch(string url);
        public abstract bool IsRunning(ref RunningParams param);
        public abstract bool IsRunning();
        public abstract bool Kill();
        public abstract bool Close();
        public abstract List<RecordingSpeed> GetRecordingSpeeds();
        public abstract void Dispose();
    }

    public abstract class SiteHintPlayerApp
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsProtected { get; set; }
        public int MaxAllowedInstances { get; set; }
        public List<RecordingQualityProfile> RecordingQualityProfiles { get; set; }
        public List<RecordingSpeed> RecordingSpeeds { get; set; }

        /// <summary>
        /// Unlike SiteHintBrowser, IsInstalled is abstract and read-only here, so each subclass
        /// computes it when asked.
        /// </summary>
        public abstract bool IsInstalled { get; }
        public abstract bool Launch();
        public abstract bool IsRunning();
        public abstract bool IsRestartNeededForRecordingQuality(RecordingQuality recordingQuality);
        public abstract bool Kill();
        public abstract bool Close();
        public abstract List<RecordingQualityProfile> GetRecordingQualityProfiles();
        public abstract List<RecordingSpeed> GetRecordingSpeeds();
        /// <summary>
        /// Compares two profiles by index, old and new, rather than by profile object.
        /// </summary>
        public abstract bool IsRestartNeededForRecordingQualityProfile(int oldQualityProfileIndex, int newQualityProfileIndex);
        public abstract bool BringToTop();
        public abstract void Dispose();
    }

    public class SiteHintSection
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
    }

    public class Server_CaptureMethodData
    {
        public string Text1 { get; set; }
        public string TooltipIcon { get; set; }
    }

    public class Server_CaptureSiteData : Server_CaptureMethodData
    {
        /// <summary>
        /// The constructor sets the four identity values, which have no setters; everything else,
        /// including the browser and player app lists, is assigned later and stays null or default
        /// until then.
        /// </summary>
        public Server_CaptureSiteData(string source, string sourceUrl, CaptureSessionMethod captureMethod, string sourceKey)
        {
            Source = source;
            SourceUrl = sourceUrl;
            CaptureMethod = captureMethod;
            SourceKey = sourceKey;
        }

        public string Source { get; }
        public string SourceUrl { get; }
        public CaptureSessionMethod CaptureMethod { get; }
        public string SourceKey { get; }
        public string GroupName { get; set; }
        public MovieNameQuality MovieNameQuality { get; set; }
        public bool EnableHighSpeedHooking { get; set; }
        public bool HideInitialTagsDialog { get; set; }
        public bool AudiobooksAvailable { get; set; }
        public bool StudioQualityRecordingAvailable { get; set; }
        public bool ReduceScreenResolution { get; set; }
        public int MaxVideoHeight { get; set; }
        public System.Drawing.Bitmap DarkHighImportanceTooltipBitmap { get; set; }
        public System.Drawing.Bitmap LightHighImportanceTooltipBitmap { get; set; }
        public System.Drawing.Bitmap DarkSkinsLogoBitmap { get; set; }
        public System.Drawing.Bitmap LightSkinsLogoBitmap { get; set; }
        public string HighImportanceText { get; set; }
        public bool HideVolumeControls { get; set; }
        public bool Popular { get; set; }
        public PlayerType PlayerType { get; set; }
        public string PlayerName { get; set; }
        public List<SiteHintBrowser> Browsers { get; set; }
        public List<SiteHintPlayerApp> PlayerApps { get; set; }
        public SiteHintSection Section { get; set; }
        public bool SupportDirectLinkDownload { get; set; }
        public string DragAndDropSectionHeaderText { get; set; }
        public string DragAndDropSectionBodyText { get; set; }
        public string CouldNotProcessUrlErrorText { get; set; }
        public string RecordingUsingPluginActionText { get; set; }
    }

    public class Server_CaptureSessionsData
    {
        /// <summary>
        /// Created empty and has no setter, so it is never null; callers add sites to this list
        /// rather than replace it.
        /// </summary>
        public List<Server_CaptureSiteData> Server_Sites { get; } = new List<Server_CaptureSiteData>();
        public SiteHintsDisclaimer Server_Disclaimer { get; set; }
    }

    public class VideoUrlRecorderItem
    {
        public string Url { get; set; }
        public string Id { get; set; }
    }

    /// <summary>
    /// BrowserUrl and LinkDescription share Url, SiteHintSourceKey and IsQueueRecordable; only
    /// BrowserUrl also has a BrowserId.
    /// </summary>
    public class BrowserUrl
    {
        public string Url { get; set; }
        public string BrowserId { get; set; }
        public string SiteHintSourceKey { get; set; }
        public bool IsQueueRecordable { get; set; }
    }

    public class CaptureSessionInfo
    {
        public bool HasGroupSection { get; set; }
        public SiteHintSection Section { get; set; }
        public string SiteSourceKey { get; set; }
    }

    /// <summary>
    /// Empty classes used only as types.
    /// </summary>
    public class TvSessionTags { }
    public class SessionTags { }
    public class CaptureOpenedSourceInfo { }

    public class LinkDescription
    {
        public string Url { get; set; }
        public string SiteHintSourceKey { get; set; }
        public bool IsQueueRecordable { get; set; }
    }

    /// <summary>The capture settings the user selected: the session method.</summary>
    public class CaptureSettings
    {
        public CaptureSessionMethod CaptureMethod { get; set; }
    }
}
