/*
 * Converts info-box settings between the ManagedInterfaces and MetaWebEx type families by wrapping
 * a MetaWebEx.IInfoBoxSettings that is passed in through Init. A request for audio or video
 * settings first turns the caller's recording settings into their MetaWebEx counterparts. It then
 * asks the wrapped object for info-box settings and copies the answer field by field into new
 * ManagedInterfaces objects, including each warning section and its importance. Init must run
 * before either getter, since both call through the stored reference.
 */
using ManagedInterfaces;
using MetaWebEx;
using System;
using System.Collections.Generic;

namespace Capture
{
    class InfoBoxSettingsManaged : IInfoBoxSettings, IDisposable
    {
        /// <summary>
        /// Source of all info-box settings; it is set by Init and read by both public getters.
        /// </summary>
        private MetaWebEx.IInfoBoxSettings _infoBoxSettings;

        public InfoBoxSettingsManaged()
        {

        }

        private void CleanUp()
        {
        }

        /// <summary>
        /// Stores the object that the getters delegate to; a later call replaces the earlier
        /// reference.
        /// </summary>
        public void Init(MetaWebEx.IInfoBoxSettings infoBoxSettings)
        {
            _infoBoxSettings = infoBoxSettings;
        }

        #region IInfoBoxSettings Members

        public virtual ManagedInterfaces.AudioInfoBoxSettings GetSettingsForAudio(string siteHintSourceKey, AudioRecordingSettings recordingSettings)
        {
            ManagedInterfaces.AudioInfoBoxSettings result = null;
            MetaWebEx.AudioInfoBoxSettings infoBoxSettings = null;

            // A null key skips the lookup entirely and the method returns null, so callers must
            // handle a null result.
            if (siteHintSourceKey != null)
            {
                // The recording settings are converted first because the wrapped object takes
                // MetaWebEx types; its answer is then copied into managed types.
                infoBoxSettings = _infoBoxSettings.GetSettingsForAudio(siteHintSourceKey, GetMetaWebSettingsForAudio(recordingSettings));
                result = GetManagedAudioInfoBoxSettings(infoBoxSettings);
            }
            return result;
        }

        public virtual ManagedInterfaces.VideoInfoBoxSettings GetSettingsForVideo(string siteHintSourceKey, VideoRecordingSettings recordingSettings)
        {
            ManagedInterfaces.VideoInfoBoxSettings result = null;
            MetaWebEx.VideoInfoBoxSettings infoBoxSettings = null;

            // Same rule as for audio: a null key gives a null result without consulting the
            // wrapped object.
            if (siteHintSourceKey != null)
            {
                infoBoxSettings = _infoBoxSettings.GetSettingsForVideo(siteHintSourceKey, GetMetaWebSettingsForVideo(recordingSettings));
                result = GetManagedVideoInfoBoxSettings(infoBoxSettings);
            }
            return result;
        }

        #endregion

        #region private

        /// <summary>
        /// Builds a fresh MetaWebEx object that carries only HighSpeed, RemoteControl and
        /// TagsFromStreamingService; any other fields keep their defaults.
        /// </summary>
        private MetaWebEx.AudioRecordingSettings GetMetaWebSettingsForAudio(AudioRecordingSettings recordingSettings)
        {
            MetaWebEx.AudioRecordingSettings metaWebExAudioRecordingSettings = new MetaWebEx.AudioRecordingSettings();
            metaWebExAudioRecordingSettings.HighSpeed = recordingSettings.HighSpeed;
            metaWebExAudioRecordingSettings.RemoteControl = recordingSettings.RemoteControl;
            metaWebExAudioRecordingSettings.TagsFromStreamingService = recordingSettings.TagsFromStreamingService;

            return metaWebExAudioRecordingSettings;
        }

        /// <summary>
        /// Builds a fresh MetaWebEx object that carries only HighSpeed, ForceFullHD and
        /// Enable6chAudio; any other fields keep their defaults.
        /// </summary>
        private MetaWebEx.VideoRecordingSettings GetMetaWebSettingsForVideo(VideoRecordingSettings recordingSettings)
        {
            MetaWebEx.VideoRecordingSettings metaWebExVideoRecordingSettings = new MetaWebEx.VideoRecordingSettings();
            metaWebExVideoRecordingSettings.HighSpeed = recordingSettings.HighSpeed;
            metaWebExVideoRecordingSettings.ForceFullHD = recordingSettings.ForceFullHD;
            metaWebExVideoRecordingSettings.Enable6chAudio = recordingSettings.Enable6chAudio;

            return metaWebExVideoRecordingSettings;
        }

        /// <summary>
        /// Copies the warning panel flag, the converted warning sections and six display-option
        /// flags into a new managed object.
        /// </summary>
        private ManagedInterfaces.AudioInfoBoxSettings GetManagedAudioInfoBoxSettings(MetaWebEx.AudioInfoBoxSettings metaWebExAudioInfoBoxSettings)
        {
            ManagedInterfaces.AudioInfoBoxSettings managedAudioInfoBoxSettings = new ManagedInterfaces.AudioInfoBoxSettings();
            managedAudioInfoBoxSettings.ShowWarningPanel = metaWebExAudioInfoBoxSettings.ShowWarningPanel;
            managedAudioInfoBoxSettings.WarningSections = GetManagedWarningSections(metaWebExAudioInfoBoxSettings.WarningSections);
            managedAudioInfoBoxSettings.ShowBackgroundRecordingOption = metaWebExAudioInfoBoxSettings.ShowBackgroundRecordingOption;
            managedAudioInfoBoxSettings.ShowDragAndDropOption = metaWebExAudioInfoBoxSettings.ShowDragAndDropOption;
            managedAudioInfoBoxSettings.ShowNormalSpeedOption = metaWebExAudioInfoBoxSettings.ShowNormalSpeedOption;
            managedAudioInfoBoxSettings.ShowHighSpeedOption = metaWebExAudioInfoBoxSettings.ShowHighSpeedOption;
            managedAudioInfoBoxSettings.ShowTaggingByTormeraOption = metaWebExAudioInfoBoxSettings.ShowTaggingByTormeraOption;
            managedAudioInfoBoxSettings.ShowTaggingByOriginalStreamingServiceOption = metaWebExAudioInfoBoxSettings.ShowTaggingByOriginalStreamingServiceOption;

            return managedAudioInfoBoxSettings;
        }

        /// <summary>
        /// For video, only the warning panel flag and the warning sections are carried over.
        /// </summary>
        private ManagedInterfaces.VideoInfoBoxSettings GetManagedVideoInfoBoxSettings(MetaWebEx.VideoInfoBoxSettings metaWebExVideoInfoBoxSettings)
        {
            ManagedInterfaces.VideoInfoBoxSettings managedVideoInfoBoxSettings = new ManagedInterfaces.VideoInfoBoxSettings();
            managedVideoInfoBoxSettings.ShowWarningPanel = metaWebExVideoInfoBoxSettings.ShowWarningPanel;
            managedVideoInfoBoxSettings.WarningSections = GetManagedWarningSections(metaWebExVideoInfoBoxSettings.WarningSections);

            return managedVideoInfoBoxSettings;
        }

        /// <summary>
        /// Converts each section in turn, so the result keeps the source order and count; an empty
        /// source gives an empty list.
        /// </summary>
        private List<ManagedInterfaces.WarningSection> GetManagedWarningSections(List<MetaWebEx.WarningSection> metaWebExWarningSection)
        {
            List<ManagedInterfaces.WarningSection> managedwarningSection = new List<ManagedInterfaces.WarningSection>();

            foreach (MetaWebEx.WarningSection warningSection in metaWebExWarningSection)
            {
                managedwarningSection.Add(GetManagedWarningSection(warningSection));
            }
            return managedwarningSection;
        }

        private ManagedInterfaces.WarningSection GetManagedWarningSection(MetaWebEx.WarningSection metaWebExWarningSection)
        {
            ManagedInterfaces.WarningSection managedWarningSection = new ManagedInterfaces.WarningSection();
            managedWarningSection.Id = metaWebExWarningSection.Id;
            managedWarningSection.Show = metaWebExWarningSection.Show;
            managedWarningSection.Logo = metaWebExWarningSection.Logo;
            managedWarningSection.Text = metaWebExWarningSection.Text;
            managedWarningSection.ShowMoreInfoLink = metaWebExWarningSection.ShowMoreInfoLink;
            managedWarningSection.Link = metaWebExWarningSection.Link;

            // Maps importance by value: WindowTop and WindowBottom map to their namesakes, and any
            // other source value becomes SelectedService.
            if (metaWebExWarningSection.Importance == MetaWebEx.WarningImportance.WindowTop)
                managedWarningSection.Importance = ManagedInterfaces.WarningImportance.WindowTop;
            else if(metaWebExWarningSection.Importance == MetaWebEx.WarningImportance.WindowBottom)
                managedWarningSection.Importance = ManagedInterfaces.WarningImportance.WindowBottom;
            else
                managedWarningSection.Importance = ManagedInterfaces.WarningImportance.SelectedService;

            return managedWarningSection;

        }

        #endregion

        #region Dispose

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            // Runs the managed cleanup path, then tells the runtime not to run a finalizer for
            // this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // CleanUp runs only when called through Dispose(), where managed objects are still
            // reachable.
            if (disposing)
            {
                // Free any other managed objects here.
                CleanUp();
            }
        }

        #endregion
    }
}
