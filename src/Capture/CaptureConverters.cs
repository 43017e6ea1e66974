/*
 * Converts settings, site hints, tags and recorder data between the MetaWebEx types and the
 * Capture types, in whichever direction each method's suffix names. Site hints pass through
 * SiteHints_ToCaptureSiteHints, which keeps only hints with a usable capture method. It copies
 * their fields one by one and hands the nested browser, player app and section data to the helper
 * converters further down. Browsers and player apps are wrapped in managed objects whose speed and
 * quality lists are read once, at conversion time. Most single-object converters return null for
 * null input, and the list converters that check for null return an empty list instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaptureCore;
using static TormeraComponents.UserDataEvents;

namespace Capture
{
    partial class CaptureConverters
    {
        /// <summary>
        /// Builds one Server_CaptureSessionsData from the whole site hint set. It fills
        /// Server_Sites in the order of siteHints.Sites, skipping filtered hints, and then sets the
        /// disclaimer.
        /// </summary>
        public static Server_CaptureSessionsData SiteHints_ToCaptureSiteHints(MetaWebEx.SiteHints siteHints)
        {
            Server_CaptureSiteData captureSiteHint = null;
            string source = null;
            string sourceUrl = null;
            CaptureSessionMethod captureMethod;

            Server_CaptureSessionsData captureSiteHints = new Server_CaptureSessionsData();

            foreach (MetaWebEx.SiteHint mweSiteHint in siteHints.Sites)
            {
                // The MetaWebEx method is mapped first because the filter below tests the mapped
                // Capture value, not the raw one.
                captureMethod = Module1.CaptureMethod_MWE2Capture(mweSiteHint.Method);
                // Hints whose method maps to CSM_All are dropped entirely: nothing from them
                // reaches Server_Sites. For example, three hints where one maps to CSM_All give
                // two sites.
                if (captureMethod != CaptureSessionMethod.CSM_All)
                {
                    source = mweSiteHint.Name;
                    sourceUrl = mweSiteHint.Url;
                    // Name, Url, mapped method and SourceKey go through the constructor; every
                    // other field is assigned afterwards.
                    captureSiteHint = new Server_CaptureSiteData(source, sourceUrl, captureMethod, mweSiteHint.SourceKey);
                    captureSiteHint.GroupName = mweSiteHint.GroupName;
                    captureSiteHint.Text1 = mweSiteHint.Text1;
                    captureSiteHint.MovieNameQuality = Module1.MovieNameQuality_MWE2Capture(mweSiteHint.MovieNameQuality);
                    captureSiteHint.EnableHighSpeedHooking = mweSiteHint.EnableHighSpeedHooking;
                    captureSiteHint.HideInitialTagsDialog = mweSiteHint.HideInitialTagsDialog;
                    captureSiteHint.AudiobooksAvailable = mweSiteHint.AudiobooksAvailable;
                    captureSiteHint.StudioQualityRecordingAvailable = mweSiteHint.StudioQualityRecordingAvailable;
                    captureSiteHint.ReduceScreenResolution = mweSiteHint.ReduceScreenResolution;
                    captureSiteHint.MaxVideoHeight = mweSiteHint.MaxVideoHeight;
                    captureSiteHint.DarkHighImportanceTooltipBitmap = mweSiteHint.DarkHighImportanceTooltipBitmap;
                    captureSiteHint.LightHighImportanceTooltipBitmap = mweSiteHint.LightHighImportanceTooltipBitmap;
                    captureSiteHint.HighImportanceText = mweSiteHint.HighImportanceText;
                    captureSiteHint.HideVolumeControls = mweSiteHint.HideVolumeControls;
                    captureSiteHint.TooltipIcon = mweSiteHint.TooltipIcon;
                    captureSiteHint.Popular = mweSiteHint.Popular;

                    // The two skin logo bitmaps are read by property name through reflection
                    // rather than by direct member access. The value is cast to
                    // System.Drawing.Bitmap, so the property must hold a Bitmap or null.
                    var siteHintType = mweSiteHint.GetType();
                    var darkSkinsLogoBitmapPropName = "DarkSkinsLogoBitmap";
                    var darkSkinsLogoBitmapProp = siteHintType.GetProperty(darkSkinsLogoBitmapPropName);
                    captureSiteHint.DarkSkinsLogoBitmap = (System.Drawing.Bitmap)darkSkinsLogoBitmapProp.GetValue(mweSiteHint, null);

                    var lightSkinsLogoBitmapPropName = "LightSkinsLogoBitmap";
                    var lightSkinsLogoBitmapProp = siteHintType.GetProperty(lightSkinsLogoBitmapPropName);
                    captureSiteHint.LightSkinsLogoBitmap = (System.Drawing.Bitmap)lightSkinsLogoBitmapProp.GetValue(mweSiteHint, null);

                    captureSiteHint.PlayerType = Module1.PlayerType_MWE2Capture(mweSiteHint.PlayerType);
                    captureSiteHint.PlayerName = mweSiteHint.PlayerName;

                    // A null Browsers or PlayerApps list becomes an empty list here, while a null
                    // Section stays null (see the helpers below).
                    captureSiteHint.Browsers = Browsers_MWEToCapture(mweSiteHint.Browsers);
                    captureSiteHint.PlayerApps = PlayerApps_MWEToCapture(mweSiteHint.PlayerApps);
                    captureSiteHint.Section = SiteHintSection_MWEToCapture(mweSiteHint.Section);

                    // Direct link download support is derived from the key alone: it is true
                    // whenever SourceKey contains ".link" anywhere, for example "abc.link" or
                    // "x.links.y".
                    captureSiteHint.SupportDirectLinkDownload = mweSiteHint.SourceKey.Contains(".link");

                    captureSiteHint.DragAndDropSectionHeaderText = mweSiteHint.DragAndDropSectionHeaderText;
                    captureSiteHint.DragAndDropSectionBodyText = mweSiteHint.DragAndDropSectionBodyText;
                    captureSiteHint.CouldNotProcessUrlErrorText = mweSiteHint.CouldNotProcessUrlErrorText;                    
                    captureSiteHint.RecordingUsingPluginActionText = mweSiteHint.RecordingUsingPluginActionText;

                    captureSiteHints.Server_Sites.Add(captureSiteHint);
                }
            }

            // Set after the loop, so the disclaimer is present even when every hint was filtered
            // out and Server_Sites is empty.
            captureSiteHints.Server_Disclaimer = Module1.SiteHintsDisclaimer_MWE2Capture(siteHints.Disclaimer);

            return captureSiteHints;
        }

        /// <summary>
        /// Wraps each MetaWebEx browser in a SiteHintBrowserManaged and keeps the wrappers in input
        /// order. A null input gives an empty list.
        /// </summary>
        public static List<SiteHintBrowser> Browsers_MWEToCapture(List<MetaWebEx.SiteHintBrowser> browsers)
        {            
            SiteHintBrowser siteHintBrowser = null;
            List<SiteHintBrowser> siteHintBrowsers = new List<SiteHintBrowser>();

            if (browsers != null)
            {                
                foreach (MetaWebEx.SiteHintBrowser mweSiteHintBrowser in browsers)
                {
                    siteHintBrowser = new SiteHintBrowserManaged(mweSiteHintBrowser);
                    // The speed list is computed once here and stored on the wrapper. Later
                    // changes on the browser side are not seen through RecordingSpeeds until this
                    // runs again.
                    siteHintBrowser.RecordingSpeeds = siteHintBrowser.GetRecordingSpeeds();

                    siteHintBrowsers.Add(siteHintBrowser);
                }
            }

            return siteHintBrowsers;
        }

        /// <summary>
        /// Wraps each MetaWebEx player app in a SiteHintPlayerAppManaged, in input order. A null
        /// input gives an empty list.
        /// </summary>
        public static List<SiteHintPlayerApp> PlayerApps_MWEToCapture(List<MetaWebEx.SiteHintPlayerApp> playerApps)
        {
            SiteHintPlayerApp siteHintPlayerApp = null;
            List<SiteHintPlayerApp> siteHintPlayerApps = new List<SiteHintPlayerApp>();

            if (playerApps != null)
            {
                foreach (MetaWebEx.SiteHintPlayerApp mweSiteHintPlayerApp in playerApps)
                {
                    siteHintPlayerApp = new SiteHintPlayerAppManaged(mweSiteHintPlayerApp);

                    // Quality profiles and speeds are both fetched now and cached on the wrapper,
                    // the same way as for browsers.
                    siteHintPlayerApp.RecordingQualityProfiles = siteHintPlayerApp.GetRecordingQualityProfiles();
                    siteHintPlayerApp.RecordingSpeeds = siteHintPlayerApp.GetRecordingSpeeds();


                    siteHintPlayerApps.Add(siteHintPlayerApp);
                }
            }

            return siteHintPlayerApps;
        }

        /// <summary>
        /// Copies Id, Title and Order into a new Capture section. A null section gives null, not an
        /// empty section.
        /// </summary>
        public static SiteHintSection SiteHintSection_MWEToCapture(MetaWebEx.SiteHintSection siteHintSection)
        {
            SiteHintSection retSiteHintSection = null;

            if (siteHintSection != null)
            {
                retSiteHintSection = new SiteHintSection();
                retSiteHintSection.Id = siteHintSection.Id;
                retSiteHintSection.Title = siteHintSection.Title;
                retSiteHintSection.Order = siteHintSection.Order;
            }

            return retSiteHintSection;
        }

        /// <summary>
        /// Copies each tag field from the capture core item into a new user data event tag object,
        /// field for field, with no mapping or defaulting.
        /// </summary>
        public static SaveVideoItemTags Tags_CaptureCoreToUDE(ICaptureCoreItemTags coreTags)
        {
            SaveVideoItemTags udeTags = new SaveVideoItemTags();
            udeTags.Artist = coreTags.Artist;
            udeTags.Title = coreTags.Title;
            udeTags.Album = coreTags.Album;
            udeTags.Genre = coreTags.Genre;
            udeTags.Year = coreTags.Year;
            udeTags.TrackNumber = coreTags.TrackNumber;
            udeTags.MovieType = coreTags.MovieType;
            udeTags.Series = coreTags.Series;
            udeTags.Episode = coreTags.Episode;
            udeTags.SeasonNr = coreTags.SeasonNr;
            udeTags.EpisodeNr = coreTags.EpisodeNr;
            return udeTags;
        }

		/// <summary>
		/// Number comes from FormatNumber, while extension, width and height are taken from the
		/// format's JsonObj. Type goes through its own converter.
		/// </summary>
		public static MetaWebEx.AlternativeQualityFormat AlternativeQualityFormat_ManagedToMME(TormeraComponents.PrimaryAlternativeQualityFormat formatManaged)
        {
            var mweFormat = new MetaWebEx.AlternativeQualityFormat();
            mweFormat.Number = formatManaged.FormatNumber;
            mweFormat.Ext = formatManaged.JsonObj.ext;
            mweFormat.Type = AlternativeQualityFormatType_ManagedToMME(formatManaged.Type);
            mweFormat.VideoWidth = formatManaged.JsonObj.width;
            mweFormat.VideoHeight = formatManaged.JsonObj.height;
            return mweFormat;
        }

        /// <summary>
        /// Converts each format with AlternativeQualityFormat_ManagedToMME, keeping input order. A
        /// null list yields an empty list.
        /// </summary>
        public static List<MetaWebEx.AlternativeQualityFormat> AlternativeQualityFormatList_ManagedToMME(List<TormeraComponents.PrimaryAlternativeQualityFormat> listManaged)
        {
            List<MetaWebEx.AlternativeQualityFormat> mweList = new List<MetaWebEx.AlternativeQualityFormat>();
            MetaWebEx.AlternativeQualityFormat mweFormat;

            if (listManaged != null)
            {
                foreach (var itemManaged in listManaged)
                {
                    mweFormat = CaptureConverters.AlternativeQualityFormat_ManagedToMME(itemManaged);
                    mweList.Add(mweFormat);
                }
            }

            return mweList;
        }

        /// <summary>
        /// Null parameters give null. Two fields change names on the way: ApplySubtitlesWorkaround
        /// becomes CaptureSubtitles, and PrepareForAdvancedSplitting becomes AdvancedSplitting.
        /// </summary>
        public static MetaWebEx.SiteHintBrowser.LaunchParams LaunchParams_Capture2MWE(LaunchParams captureParams)
        {
            MetaWebEx.SiteHintBrowser.LaunchParams mweParams = null;

            if (captureParams != null)
            {
                mweParams = new MetaWebEx.SiteHintBrowser.LaunchParams();
                mweParams.Url = captureParams.Url;
                mweParams.NoSandbox = captureParams.NoSandbox;
                mweParams.ForceFullHD = captureParams.ForceFullHD;
                mweParams.FullScreen = captureParams.FullScreen;
                mweParams.Restart = captureParams.Restart;
                mweParams.Maximized = captureParams.Maximized;
                mweParams.PrepareForVideoRecording = captureParams.PrepareForVideoRecording;
                mweParams.CaptureSubtitles = captureParams.ApplySubtitlesWorkaround;   
                mweParams.PrepareForHighSpeedVideoRecording = captureParams.PrepareForHighSpeedVideoRecording;  
                mweParams.AdvancedSplitting = captureParams.PrepareForAdvancedSplitting;
            }

            return mweParams;
        }

        /// <summary>
        /// Reverse direction for a running browser's state, with null mapping to null. Only the six
        /// flags shown are carried over.
        /// </summary>
        public static RunningParams RunningParams_MWE2Capture(MetaWebEx.SiteHintBrowser.RunningParams mweParams)
        {
            RunningParams captureParams = null;

            if (mweParams != null)
            {
                captureParams = new RunningParams();
                captureParams.NoSandbox = mweParams.NoSandbox;
                captureParams.ForceFullHD = mweParams.ForceFullHD;
                captureParams.IsPreparedForVideoRecording = mweParams.IsPreparedForVideoRecording;
                captureParams.SubtitlesWorkaroundApplied = mweParams.SubtitlesWorkaroundApplied;
                captureParams.IsPreparedForHighSpeedVideoRecording = mweParams.IsPreparedForHighSpeedVideoRecording;
                captureParams.IsAdvancedSplittingAvailable = mweParams.IsAdvancedSplittingAvailable;
            }

            return captureParams;
        }

        /// <summary>
        /// Copies Url and Id into a new VideoUrlRecorderItem. Null input gives null.
        /// </summary>
        public static VideoUrlRecorderItem UrlRecorderItem_MWE2Capture(MetaWebEx.UrlRecorderItem mweUrl)
        {
            VideoUrlRecorderItem captureUrl = null;

            if (mweUrl != null)
            {
                captureUrl = new VideoUrlRecorderItem();
                captureUrl.Url = mweUrl.Url;
                captureUrl.Id = mweUrl.Id;
            }

            return captureUrl;
        }

        /// <summary>
        /// Converts each item with UrlRecorderItem_Capture2MWE, keeping order. A null item in the
        /// list therefore becomes a null entry in the result.
        /// </summary>
        public static List<MetaWebEx.UrlRecorderItem> UrlRecorderItemList_Capture2MWE(List<VideoUrlRecorderItem> urlList)
        {
            List<MetaWebEx.UrlRecorderItem> mweList = new List<MetaWebEx.UrlRecorderItem>();
            MetaWebEx.UrlRecorderItem mweUrl = null;

            foreach (var urlItem in urlList)
            {
                mweUrl = UrlRecorderItem_Capture2MWE(urlItem);
                mweList.Add(mweUrl);
            }

            return mweList;
        }

        /// <summary>
        /// Copies Url and Id into a new MetaWebEx item. Null input gives null.
        /// </summary>
        public static MetaWebEx.UrlRecorderItem UrlRecorderItem_Capture2MWE(VideoUrlRecorderItem url)
        {
            MetaWebEx.UrlRecorderItem mweUrl = null;

            if (url != null)
            {
                mweUrl = new MetaWebEx.UrlRecorderItem();
                mweUrl.Url = url.Url;
                mweUrl.Id = url.Id;
            }

            return mweUrl;
        }

    }
}
