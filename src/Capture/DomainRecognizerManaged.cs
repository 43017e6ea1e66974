/*
 * Forwards URL and source-key queries to a MetaWebEx domain recognizer supplied through Init, and
 * answers false or an empty string while none is set. IsDirectDownloadSupported checks one thing
 * first: when TormeraInfo reports that video capture has only YouTube, it rejects any source key
 * that lacks "youtube". Disposal follows the standard pattern, with an empty managed cleanup.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ManagedInterfaces;
using TormeraComponents;

namespace Capture
{
    class DomainRecognizerManaged : IDomainRecognizer, IDisposable
    {
        /// <summary>
        /// Stays null until Init is called; each query method checks it first.
        /// </summary>
        MetaWebEx.IDomainRecognizer _domainRecognizer;

        //-----------------------------------------------------------------------
        void managedCleanup()
        {

        }

        public DomainRecognizerManaged(): base() {	}

        /// <summary>
        ///  Releases the resources used by this object.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(
            [MarshalAs(UnmanagedType.I1)] bool disposing) 
        {
            if (disposing) 
            {
                // Call managed (C#) cleanup here                

                managedCleanup();
            }
        }
        
        //-----------------------------------------------------------------------
        public void Init(MetaWebEx.IDomainRecognizer domainRecognizer)
        {
            _domainRecognizer = domainRecognizer;
        }

        //-----------------------------------------------------------------------
        public virtual bool IsQueueRecordable(string url)
        {
            if (null == _domainRecognizer)
                return false;
            return _domainRecognizer.IsQueueRecordable(url);
        }

        //-----------------------------------------------------------------------
        public virtual string GetSiteHintSourceKey(string url)
        {
            // An empty string, not null, signals that no recognizer is available.
            if (null == _domainRecognizer)
                return String.Empty;
            return _domainRecognizer.GetSiteHintSourceKey(url);
        }

        //-----------------------------------------------------------------------
        public virtual bool IsDirectDownloadSupported(string sourceKey)
        {
            // The YouTube-only check runs before the null check, so it rejects keys even when no
            // recognizer is set. Contains is case-sensitive, so a key containing "YouTube" does
            // not match "youtube".
            if(TormeraInfo.Instance.CaptureVideoHasOnlyYoutube && !sourceKey.Contains("youtube"))
                    return false;	
			if (null == _domainRecognizer)
                return false;
            return _domainRecognizer.IsDirectDownloadSupported(sourceKey);
        }

        //-----------------------------------------------------------------------
        public virtual bool DoesUrlMatchSourceKey(string url, string sourceKey)
        {
            if (null == _domainRecognizer)
                return false;
            return _domainRecognizer.DoesUrlMatchSourceKey(url, sourceKey);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
