/*
 * Wraps a MetaWebEx browser URL monitor and a MetaWebEx URL list recorder behind the Capture
 * interfaces, and converts MetaWebEx URL and tag data into Capture types. Each wrapper starts with
 * a null inner object and gets the real one through Init. Until Init supplies a non-null object,
 * every forwarding call does nothing. Each SetListener call wraps the given listener in a new
 * adapter before handing it to the inner component. The static converters copy fields one to one,
 * and most of them return null or an empty string for null input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ManagedInterfaces;
using TormeraComponents;
using BelsaTra.Utils;
using System.Windows;
using Capture;

namespace Capture
{
    class BrowserUrlMonitor : IBrowserUrlMonitor
    {
        /// <summary>
        /// Stays null until Init is called, and each forwarding method checks it, so calls made
        /// before Init are silently ignored.
        /// </summary>
        MetaWebEx.IBrowsersUrlsMonitor _browserUrlMonitor;

        //-----------------------------------------------------------------------
        public BrowserUrlMonitor()
        {
            _browserUrlMonitor = null;
        }

        //-----------------------------------------------------------------------
        public void Init(MetaWebEx.IBrowsersUrlsMonitor _browserUrlMonitor)
        {
            // The parameter has the same name as the field, so the this. qualifier is what makes
            // the assignment reach the field instead of the parameter itself.
            this._browserUrlMonitor = _browserUrlMonitor;
        }

        //-----------------------------------------------------------------------
        public virtual void Start()
        {
            if (null != _browserUrlMonitor)
                _browserUrlMonitor.Start();

        }

        //-----------------------------------------------------------------------
        public virtual void Stop()
        {
            if (null != _browserUrlMonitor)
                _browserUrlMonitor.Stop();
        }

        //-----------------------------------------------------------------------
        public virtual void SetListener(IBrowserUrlMonitorListener listener)
        {
            // A new adapter is created on every call, so calling SetListener twice hands the inner
            // monitor two distinct wrapper objects.
            if (null != _browserUrlMonitor)
                _browserUrlMonitor.SetListener(new BrowserUrlMonitorListener(listener));
        }


    }

    class CaptureHelperManaged : ICaptureHelper, IDisposable
    {
        public CaptureHelperManaged()
        {
        }

        void managedCleanup()
        {

        }

        /// <summary>
        ///  Releases the resources used by this object.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(
            [MarshalAs(UnmanagedType.I1)] bool disposing)
        {
            if (disposing)
            {
                managedCleanup();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime that no finalizer needs to run for this object once it has been
            // disposed explicitly.
            GC.SuppressFinalize(this);
        }
    }
}

/// <summary>
/// Adapts a Capture listener to the MetaWebEx listener interface; BrowserUrlMonitor.SetListener
/// creates one of these for each listener it is given.
/// </summary>
class BrowserUrlMonitorListener : MetaWebEx.IBrowsersUrlsMonitorListener
{
    Capture.IBrowserUrlMonitorListener _listener;

    public BrowserUrlMonitorListener(Capture.IBrowserUrlMonitorListener listener)
    {
        _listener = listener;
    }

    //-----------------------------------------------------------------------
    //
    // MetaWebEx to Capture stuff
    //
    //-----------------------------------------------------------------------

    /// <summary>
    /// Converts MetaWebEx.UrlInfo to Capture.BrowserUrl
    /// </summary>
    public static BrowserUrl BrowserUrl_MWE2Capture(MetaWebEx.UrlInfo mweUrl)
    {
        // A null UrlInfo yields a null BrowserUrl rather than an empty one, so callers must check
        // the result.
        if (mweUrl == null)
            return null;

        BrowserUrl url = new BrowserUrl();
        url.Url = mweUrl.Url;
        url.BrowserId = mweUrl.BrowserId;
        url.SiteHintSourceKey = mweUrl.SiteHintSourceKey;
        url.IsQueueRecordable = mweUrl.IsQueueRecordable;

        return url;
    }

    public static string BrowserUrl_ToString(MetaWebEx.UrlInfo mweUrl)
    {
        if (mweUrl == null)
            return String.Empty;
        // Builds a bracketed, pipe-separated summary in this order: recordable flag, browser id,
        // source key, URL. A recordable item with key "abc" starts like "[True|".
        return String.Format("[{0}|{1}|{2}|{3}]", mweUrl.IsQueueRecordable, mweUrl.BrowserId, mweUrl.SiteHintSourceKey, mweUrl.Url);

    }

    public static CaptureCore.ICaptureCoreItemTags Tags_MWE2Capture(MetaWebEx.Tags mweTags)
    {

        var tags = new CaptureCore.CaptureCoreItemTags();
        if (mweTags == null)
            return null;
        tags.Title = mweTags.Title;
        // The MetaWebEx field is named Serie, and here it fills the Series property.
        tags.Series = mweTags.Serie;
        tags.Episode = mweTags.Episode;
        tags.EpisodeNr = (int)mweTags.Episode_nr;
        tags.MovieType = mweTags.Type;
        return tags;
    }

    public static string Tags_ToString(MetaWebEx.Tags mweTags)
    {
        if (mweTags == null)
            return String.Empty;
        // Uses the same bracketed, pipe-separated layout as BrowserUrl_ToString, in this order:
        // title, series, episode, episode number, type; null input gives an empty string.
        return String.Format("[{0}|{1}|{2}|{3}|{4}]", mweTags.Title, mweTags.Serie, mweTags.Episode, mweTags.Episode_nr, mweTags.Type);
    }
}

namespace Capture
{
    class VideoUrlListRecorder : IVideoUrlListRecorder
    {
        /// <summary>
        /// Follows the same pattern as the monitor: it is null until Init, and every forwarding
        /// method checks it first.
        /// </summary>
        MetaWebEx.IUrlListRecorder _urlListRecorder;

        //-----------------------------------------------------------------------
        public VideoUrlListRecorder()
        {
            _urlListRecorder = null;
        }

        //-----------------------------------------------------------------------
        public void Init(MetaWebEx.IUrlListRecorder urlListRecorder)
        {
            _urlListRecorder = urlListRecorder;
        }

        //-----------------------------------------------------------------------
        public virtual void Start(string siteHintBrowserId)
        {
            if (null != _urlListRecorder)
                _urlListRecorder.Start(siteHintBrowserId);
            
        }

        //-----------------------------------------------------------------------
        public virtual void Stop()
        {
            if (null != _urlListRecorder)
                _urlListRecorder.Stop();
        }

        //-----------------------------------------------------------------------
        public virtual void Skip()
        {
            if (null != _urlListRecorder)
                _urlListRecorder.Skip();
        }

        //-----------------------------------------------------------------------
        public virtual void SetLaunchParams(LaunchParams launchParams)
        {
            // The launch params are converted to the MetaWebEx form through CaptureConverters only
            // when a recorder exists; without one, no conversion happens at all.
            if (null != _urlListRecorder)
                _urlListRecorder.SetLaunchParams(Capture.CaptureConverters.LaunchParams_Capture2MWE(launchParams));
        }

        //-----------------------------------------------------------------------
        public virtual void SetUrlList(System.Collections.Generic.List<Capture.VideoUrlRecorderItem> urls)
        {
            // The whole list is converted in one call by CaptureConverters; with no recorder, the
            // conversion is skipped entirely.
            if (null != _urlListRecorder)
                _urlListRecorder.SetUrlList(Capture.CaptureConverters.UrlRecorderItemList_Capture2MWE(urls));
        }

        //-----------------------------------------------------------------------
        public virtual void SetListener(IVideoUrlListRecorderListener listener)
        {
            if (null != _urlListRecorder)
                _urlListRecorder.SetListener(new UrlListRecorderListener(listener));
        }

    }
}
