using TormeraComponents;
using TormeraItems;
using Capture;
using ManagedInterfaces;
using System;
using System.Runtime.InteropServices;


namespace Capture
{
    /// <summary>
    /// Read-only adapter over a MetaWebEx recording speed.
    /// </summary>
    internal class RecordingSpeedManaged : RecordingSpeed, IDisposable
    {
        MetaWebEx.RecordingSpeed recordingSpeed;
        public RecordingSpeedManaged(MetaWebEx.RecordingSpeed recordingSpeed)
        {
            this.recordingSpeed = recordingSpeed;
            // A null source is replaced by a placeholder with empty strings, speed 0 and both
            // flags off, so the getters never hit null.
            if (this.recordingSpeed == null)
            {
                this.recordingSpeed = new MetaWebEx.RecordingSpeed();
                this.recordingSpeed.Id = "";
                this.recordingSpeed.Title = "";
                this.recordingSpeed.Speed = 0;
                this.recordingSpeed.IsDefault = false;
                this.recordingSpeed.IsShowWarning = false;
                
            }
        }

        void managedCleanup()
        {

        }

        public override string Id
        {
            get
            {
                var retVal = recordingSpeed.Id;
                return retVal;
            }
        }
        public override string Title
        {
            get
            {
                var retVal = recordingSpeed.Title;
                return retVal;
            }
        }
        public override uint Speed
        {
            get
            {
                var retVal = recordingSpeed.Speed;
                return retVal;
            }
        }
        public override double AccurateSpeed
        {
            get
            {                
                var retVal = recordingSpeed.AccurateSpeed;
                return retVal;
            }
        }
        public override bool IsDefault
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                var retVal = recordingSpeed.IsDefault;
                return retVal;
            }
        }
        public override bool IsShowWarning
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                var retVal = recordingSpeed.IsShowWarning;
                return retVal;
            }
        }

        /// <summary>
        /// Returns the wrapped instance itself, or the placeholder when the object was built from
        /// null.
        /// </summary>
        public MetaWebEx.RecordingSpeed GetMetaWebExRecordingSpeed()
        {
            var retVal = recordingSpeed;
            return retVal;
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
                // Call managed (C#) cleanup here                
                managedCleanup();
            }
        }

        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
/// <summary>
/// Read-only adapter over a MetaWebEx quality profile. Unlike RecordingSpeedManaged, a null source
/// is stored as is, and every getter then throws.
/// </summary>
public class RecordingQualityProfileManaged : Capture.RecordingQualityProfile, IDisposable
{
    MetaWebEx.RecordingQualityProfile recordingQualityProfile;
    public RecordingQualityProfileManaged(MetaWebEx.RecordingQualityProfile recordingQualityProfile)
    {
        this.recordingQualityProfile = recordingQualityProfile;
    }

    void managedCleanup()
    {

    }

    public override string Id
    {
        get
        {
            var retVal = recordingQualityProfile.Id;
            return retVal;
        }
    }
    public override string Title
    {
        get
        {
            var retVal = recordingQualityProfile.Title;
            return retVal;
        }
    }
    public override bool IsDefault
    {
        [return: MarshalAs(UnmanagedType.I1)]
        get
        {
            var retVal = recordingQualityProfile.IsDefault;
            return retVal;
        }
    }
    public override bool IsLossless
    {
        [return: MarshalAs(UnmanagedType.I1)]
        get
        {
            var retVal = recordingQualityProfile.IsLossless;
            return retVal;
        }
    }
    public override int BitRate
    {
        get
        {
            var retVal = recordingQualityProfile.BitRate;
            return retVal;
        }
    }
    public override int SampleRate
    {
        get
        {
            var retVal = recordingQualityProfile.SampleRate;
            return retVal;
        }
    }
    public override int BitsPerSample
    {
        get
        {
            var retVal = recordingQualityProfile.BitsPerSample;
            return retVal;
        }
    }
    public override string SuggestedEncodingProfile
    {
        get
        {
            var retVal = recordingQualityProfile.SuggestedEncodingProfile;
            return retVal;
        }
    }
    public override string SuggestedEncodingMetaProfile
    {
        get
        {
            var retVal = recordingQualityProfile.SuggestedEncodingMetaProfile;
            return retVal;
        }
    }
    public override string AbstractQualityProfile
    {
        get
        {
            var retVal = recordingQualityProfile.AbstractQualityProfile;
            return retVal;
        }
    }
    public override string Format
    {
        get
        {
            var retVal = recordingQualityProfile.Format;
            return retVal;
        }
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
            // Call managed (C#) cleanup here                
            managedCleanup();
        }
    }

    public sealed override void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
