/*
 * Maps capture methods to the audio model's three sessions and to save methods. It also keeps the
 * audio list, item stats, the detected item and the capture-limit state. Init must run before
 * anything that reads the validator, since it stores it and applies the license at once.
 * GetAudioSession feeds UpdateItemStats, and ApplyCurrentFilters rebuilds the filtered list from
 * every captured item of the data model.
 */
using System.Collections.Generic;
using BelsaTra.Utils;
using ManagedInterfaces;
using static TormeraComponents.UserDataEvents;

namespace Capture
{
    internal partial class CaptureAudioDataModel
    {
        CInternetRecordingAudioSession _internetRecordingAudioSession;
        CSoundRecordingWithTaggingAudioSession _soundRecordingWithTaggingAudioSession;
        CSoundRecordingContinuoslyAudioSession _soundRecordingContinuoslyAudioSession;
        ITormeraAction passiveAudioAction;
        ITormeraAction activeAudioAction;

        /// <summary>The last item the engine detected on its own.</summary>
        public CapturedItem DetectedItem { get; private set; }
        public bool IsCaptureLimitReached { get; private set; }

        public void Init(IFeaturesValidator featuresValidator, ITormeraAction passiveAction, ITormeraAction activeAction)
        {
            _featuresValidator = featuresValidator;
            passiveAudioAction = passiveAction;
            activeAudioAction = activeAction;
            // The validator and actions are stored first, so OnLicenseChanged, called right away,
            // can already use them.
            OnLicenseChanged();
        }

        public override CaptureSession GetCaptureSession(CaptureSessionMethod method)
        {
            switch (method)
            {
                case CaptureSessionMethod.cap_sessm_RecordInternetAudio: return _internetRecordingAudioSession;
                case CaptureSessionMethod.cap_sessm_SoundRecordingWithTagging: return _soundRecordingWithTaggingAudioSession;
                case CaptureSessionMethod.cap_sessm_SoundRecordingContinuosly: return _soundRecordingContinuoslyAudioSession;
                // Any other method, the video ones included, gives null, which GetAudioSession and
                // UpdateItemStats treat as no audio session.
                default: return null;
            }
        }

        /// <summary>The audio session of the item's capture method.</summary>
        public AudioSession GetAudioSession(CapturedItem item)
        {
            return GetCaptureSession(item.CoreItem.CaptureMethod) as AudioSession;
        }

        public SaveAudioCaptureMethod GetSaveAudioCaptureMethod(CapturedItem item)
        {
            switch (item.CoreItem.CaptureMethod)
            {
                case CaptureSessionMethod.cap_sessm_RecordInternetAudio: return SaveAudioCaptureMethod.InternetRecording;
                case CaptureSessionMethod.cap_sessm_SoundRecordingWithTagging: return SaveAudioCaptureMethod.SoundRecordingWithTagging;
                case CaptureSessionMethod.cap_sessm_SoundRecordingContinuosly: return SaveAudioCaptureMethod.SoundRecordingContinuosly;
                default: return SaveAudioCaptureMethod.Unknown;
            }
        }

        /// <summary>Audio items of all captured items that pass the filter, oldest first.</summary>
        public override void ApplyCurrentFilters()
        {
            // Each matching item is placed into a new list by Insert_OrderedByCreationTime, and
            // only the finished list is handed to filteredAudioItems.
            List<CapturedItem> items = new List<CapturedItem>();
            foreach (CapturedItem item in _dataModel.AllCapturedItems)
            {
                if (ItemMatchesAudioTypeAndTextFilters(item))
                    Insert_OrderedByCreationTime(items, item);
            }
            filteredAudioItems.AddRangeWithoutCleaning(items);
        }

        public List<LinkDescription> GetMultipleLinksDescription(string url, ResolvingMode mode)
        {
            List<LinkDescription> links = new List<LinkDescription>();
            // Gives at most one link, and none when the domain recognizer finds no site-hint
            // source key for the URL.
            string sourceKey = _dataModel.DomainRecognizer.GetSiteHintSourceKey(url);
            if (!string.IsNullOrEmpty(sourceKey))
                links.Add(new LinkDescription { Url = url, SiteHintSourceKey = sourceKey, IsQueueRecordable = _dataModel.DomainRecognizer.IsQueueRecordable(url) });
            return links;
        }

        /// <summary>The stats of the item's session go into its finished stats.</summary>
        public void UpdateItemStats(CapturedItem item)
        {
            AudioSession session = GetAudioSession(item);
            if (session == null)
                return;
            // The session's stats overwrite equal keys in the finished stats and leave other keys
            // as they are. An item whose method has no audio session is left unchanged.
            foreach (KeyValuePair<string, string> stat in session.SystemStats)
                item.CoreItem.FinishedItemStats[stat.Key] = stat.Value;
        }

        protected void OnAudioItemDetected(CapturedItem item)
        {
            // Only the last detected item is kept; a new detection replaces it.
            DetectedItem = item;
            Notify("DetectedItem");
        }

        /// <summary>A capture limit of the unpaid copy was reached: every capture stops.</summary>
        public void CaptureLimitReached(EnumTormeraFeatures feature)
        {
            // The flag is set and announced before StopAll, so listeners learn of the limit before
            // the sessions stop.
            IsCaptureLimitReached = true;
            Notify("IsCaptureLimitReached");
            StopAll();
        }
    }
}
