/*
 * Adapts a MetaWebEx browser to the Capture SiteHintBrowser type. Descriptive flags are copied
 * once in the constructor. Launch, running checks, kill and close delegate to the wrapped browser
 * at call time, converting parameters through CaptureConverters. The recording speed list may be
 * extended with a fixed set of extra speeds.
 */
using System;
using System.Collections.Generic;
using Capture;

public class SiteHintBrowserManaged : SiteHintBrowser, IDisposable
{
	public sealed override void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			Cleanup();
		}
		else
		{
			ReleaseNativeResources();
		}
	}

	private void Cleanup()
	{
		ReleaseNativeResources();
	}

	private void ReleaseNativeResources()
	{
	}

	private MetaWebEx.SiteHintBrowser _browser;

	/// <summary>
	/// The flags are a snapshot taken at construction, so later changes on the wrapped browser do
	/// not show in these properties. The method calls below always go to the wrapped browser live.
	/// </summary>
	public SiteHintBrowserManaged(MetaWebEx.SiteHintBrowser browser)
	{
		_browser = browser;
		Id = _browser.Id;
		Name = _browser.Name;
		IsInstalled = _browser.IsInstalled;
		IsDefault = _browser.IsDefault;
		IsProtected = _browser.IsProtected;
		IsAbleSubtitleCapture = _browser.IsAbleSubtitleCapture;
		IsAbleForceFullHD = _browser.IsAbleForceFullHD;
		AddonNameForFullHD = _browser.AddonNameForFullHD;
		AddonUrlForFullHD = _browser.AddonUrlForFullHD;
		IsSandboxable = _browser.IsSandboxable;
		IsVideoRecordable = _browser.IsVideoRecordable;
		IsHighSpeedVideoRecordingSupported = _browser.IsHighSpeedVideoRecordingSupported;
		IsAdvancedSplittingSupported = _browser.IsAdvancedSplittingSupported;
		DoesSubtitleCaptureRequireWorkaround = _browser.DoesSubtitleCaptureRequireWorkaround;
	}


    public override bool Launch(Capture.LaunchParams param)
    {
        // A null param converts to null, and that null is what the wrapped browser receives.
        MetaWebEx.SiteHintBrowser.LaunchParams browserParam = Capture.CaptureConverters.LaunchParams_Capture2MWE(param);

        return _browser.Launch(browserParam);
    }

    public override bool Launch(string url)
    {
        return _browser.Launch(url);
    }

    /// <summary>
    /// param is replaced only when the browser reports it is running. When it is not running, param
    /// keeps whatever the caller passed in.
    /// </summary>
    public override bool IsRunning(ref RunningParams param)
    {
        bool retval;
        MetaWebEx.SiteHintBrowser.RunningParams browserParam = null;

        if (_browser.IsRunning(ref browserParam))
        {
            param = Capture.CaptureConverters.RunningParams_MWE2Capture(browserParam);
            retval = true;
        }
        else
        {
            retval = false;
        }

        return retval;
    }

    public override bool IsRunning()
    {
        return _browser.IsRunning();
    }

    public override bool Kill()
    {
        return _browser.Kill();
    }

    public override bool Close()
    {
        return _browser.Close();
    }

	/// <summary>
	/// Starts with the browser's own speeds, in order, and may append extra ones.
	/// </summary>
	public override List<RecordingSpeed> GetRecordingSpeeds()
    {
        List<MetaWebEx.RecordingSpeed> retMweList;
		List<RecordingSpeed> retList = null;

        List<MetaWebEx.RecordingSpeed> mweList = null;

        mweList = _browser.GetRecordingSpeeds();

        retList = new List<RecordingSpeed>();
        foreach (MetaWebEx.RecordingSpeed mweSpeed in mweList)
        {
            retList.Add(new RecordingSpeedManaged(mweSpeed));
        }

        // When Module1.bcs() returns true, fixed speeds are appended after the browser's. If the
        // browser gave none, 1.25, 1.5, 1.75 and 2.0 come first. Then 0.5, 0.75, 2.5, 3.0 and 4.0
        // always follow. For example, an empty browser list ends with 9 speeds, while 3 browser
        // speeds end with 8.
        if (Module1.bcs())
        {
            retMweList = new List<MetaWebEx.RecordingSpeed>();

            if (retList.Count == 0)
            {
                retMweList.Add(new MetaWebEx.RecordingSpeed());
                retMweList[retMweList.Count - 1].AccurateSpeed = 1.25;
                retMweList.Add(new MetaWebEx.RecordingSpeed());
                retMweList[retMweList.Count - 1].AccurateSpeed = 1.5;
                retMweList.Add(new MetaWebEx.RecordingSpeed());
                retMweList[retMweList.Count - 1].AccurateSpeed = 1.75;
                retMweList.Add(new MetaWebEx.RecordingSpeed());
                retMweList[retMweList.Count - 1].AccurateSpeed = 2.0;
            }

            retMweList.Add(new MetaWebEx.RecordingSpeed());
            retMweList[retMweList.Count - 1].AccurateSpeed = 0.5;
            retMweList.Add(new MetaWebEx.RecordingSpeed());
            retMweList[retMweList.Count - 1].AccurateSpeed = 0.75;
            retMweList.Add(new MetaWebEx.RecordingSpeed());
            retMweList[retMweList.Count - 1].AccurateSpeed = 2.5;
            retMweList.Add(new MetaWebEx.RecordingSpeed());
            retMweList[retMweList.Count - 1].AccurateSpeed = 3.0;
            retMweList.Add(new MetaWebEx.RecordingSpeed());
            retMweList[retMweList.Count - 1].AccurateSpeed = 4.0;


			foreach (MetaWebEx.RecordingSpeed mweSpeed in retMweList)
			{
				retList.Add(new RecordingSpeedManaged(mweSpeed));
			}
        }

        // Keeps this wrapper reachable until the list is built.
        GC.KeepAlive(this);
		return retList;
    }
}
