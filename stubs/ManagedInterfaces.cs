// Stand-in for the ManagedInterfaces library: the interfaces between the host program and its
// components, with only the members this component calls. The host implements the kernel and
// the actions; the features validator here answers as for an unpaid copy.
using System;
using System.Collections.Generic;
using CaptureCore;

namespace ManagedInterfaces
{
    public enum EnumTormeraFeatures { afiRecordContinously }

    public interface IFeaturesValidator
    {
        bool isFeatureVisible(EnumTormeraFeatures feature);
    }

    /// <summary>Licence check of the host: no feature is paid for unless a test grants it.</summary>
    public class FeaturesValidator : IFeaturesValidator
    {
        readonly HashSet<EnumTormeraFeatures> _paid = new HashSet<EnumTormeraFeatures>();

        public void Grant(EnumTormeraFeatures feature) { _paid.Add(feature); }

        public bool isFeatureVisible(EnumTormeraFeatures feature) { return _paid.Contains(feature); }
    }

    public interface ICOMediatorManaged { }

    public interface ITormeraAction
    {
        void setActionStatus(bool isActive);
    }

    public interface ITormeraKernel
    {
        ICOMediatorManaged GetMediatorManaged();
        void restartTormera();
        IFeaturesValidator GetFeaturesValidator();
        ICaptureCoreManaged GetCaptureCoreManaged();
        MetaWebEx.MetaWebExEngine GetMetaWebEx();
        ITormeraAction GetAction(string name);
    }

    public abstract class ITormeraComponent
    {
        public abstract void Init(ITormeraKernel kernel);
        public abstract void setAudioCore(IntPtr audioCore);
    }

    public interface TormeraUpdaterListener
    {
        void OnUpdateDownloaded(string componentName, string componentVersion);
    }

    public interface ICbUpdate
    {
        string Version { get; set; }
        void Apply();
    }

    public interface IDomainRecognizer
    {
        bool IsQueueRecordable(string url);
        string GetSiteHintSourceKey(string url);
        bool IsDirectDownloadSupported(string sourceKey);
        bool DoesUrlMatchSourceKey(string url, string sourceKey);
    }

    public enum WarningImportance { WindowTop, WindowBottom, SelectedService }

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
        public List<WarningSection> WarningSections { get; set; }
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
}
