/*
 * Adapts a MetaWebEx player app to the Capture SiteHintPlayerApp type. Id, Name, IsProtected and
 * MaxAllowedInstances are copied once at construction, while installation state, launching and
 * process control are asked of the wrapped app on every call. Quality profile and speed lists are
 * rebuilt as new managed wrappers each time they are requested.
 */
using System;
using System.Collections.Generic;
using Capture;

public class SiteHintPlayerAppManaged : SiteHintPlayerApp, IDisposable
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

	private MetaWebEx.SiteHintPlayerApp _playerApp;

	public SiteHintPlayerAppManaged(MetaWebEx.SiteHintPlayerApp playerApp)
	{
		_playerApp = playerApp;
		Id = _playerApp.Id;
		Name = _playerApp.Name;
		IsProtected = _playerApp.IsProtected;
		MaxAllowedInstances = _playerApp.MaxAllowedInstances;
	}


    /// <summary>
    /// Unlike the fields copied in the constructor, this is read from the wrapped app on every
    /// access.
    /// </summary>
    public override bool IsInstalled
    {
        get
        {
            return _playerApp.IsInstalled;
        }
    }

    public override bool Launch()
    {
        return _playerApp.Launch();
    }

    public override bool IsRunning()
    {
        return _playerApp.IsRunning();
    }

    public override bool IsRestartNeededForRecordingQuality(RecordingQuality recordingQuality)
    {
        // Only Studio maps to Studio. Every other Capture quality value is passed on as Fast.
        MetaWebEx.RecordingQuality mweRecordingQuality = MetaWebEx.RecordingQuality.RecordingQuality_Fast;
        
        if (recordingQuality == RecordingQuality.RecordingQuality_Studio)
        {
            mweRecordingQuality = MetaWebEx.RecordingQuality.RecordingQuality_Studio;
        }

        return _playerApp.IsRestartNeededForRecordingQuality(mweRecordingQuality);
    }

    public override bool Kill()
    {
        return _playerApp.Kill();
    }

    public override bool Close()
    {
        return _playerApp.Close();
    }

    /// <summary>
    /// Each call fetches a fresh list from the wrapped app and wraps every profile in a new
    /// RecordingQualityProfileManaged, keeping order.
    /// </summary>
    public override List<RecordingQualityProfile> GetRecordingQualityProfiles()
    {
        List<RecordingQualityProfile> retList;
        List<MetaWebEx.RecordingQualityProfile> recQualityProfileMweList = null;
        
        recQualityProfileMweList = _playerApp.GetRecordingQualityProfiles();

        retList = new List<RecordingQualityProfile>();

        foreach(MetaWebEx.RecordingQualityProfile mweProfile in recQualityProfileMweList)
        {            
            retList.Add(new RecordingQualityProfileManaged(mweProfile));
        }

        return retList;
    }

    /// <summary>
    /// Each call fetches a fresh list and wraps every speed, keeping order. No extra speeds are
    /// added here, unlike the browser wrapper.
    /// </summary>
    public override List<RecordingSpeed> GetRecordingSpeeds()
    {
        List<RecordingSpeed> retList;
        List<MetaWebEx.RecordingSpeed> recSpeedMweList = null;

        recSpeedMweList = _playerApp.GetRecordingSpeeds();

        retList = new List<RecordingSpeed>();

        foreach (MetaWebEx.RecordingSpeed mweSpeed in recSpeedMweList)
        {
            retList.Add(new RecordingSpeedManaged(mweSpeed));
        }

        return retList;
    }

    /// <summary>
    /// The indices refer to positions in the wrapped app's profile list. Both must lie within that
    /// list's range, or the list indexer throws ArgumentOutOfRangeException. The list is fetched
    /// separately for each index.
    /// </summary>
    public override bool IsRestartNeededForRecordingQualityProfile(int oldQualityProfileIndex, int newQualityProfileIndex)
    {
        MetaWebEx.RecordingQualityProfile oldMweProfile;
        MetaWebEx.RecordingQualityProfile newMweProfile = null;

       oldMweProfile = _playerApp.GetRecordingQualityProfiles()[oldQualityProfileIndex];
       newMweProfile = _playerApp.GetRecordingQualityProfiles()[newQualityProfileIndex];

       return _playerApp.IsRestartNeededForRecordingQualityProfile(oldMweProfile, newMweProfile);
    }

    public override bool BringToTop()
    {
        return _playerApp.BringToTop();
    }
}
