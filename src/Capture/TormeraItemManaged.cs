/*
 * Adapts MetaWebEx recording speed and recording quality profile objects to the Capture base types
 * by forwarding each property getter to the wrapped object. When given null, RecordingSpeedManaged
 * substitutes a new speed with an empty id and title and zero speed, so its getters always have an
 * inner object to read. RecordingQualityProfileManaged stores its argument as given. Both types
 * dispose through the standard pattern with an empty managed cleanup. The speed wrapper can also
 * hand back its inner MetaWebEx object.
 */
using TormeraComponents;
using TormeraItems;
using Capture;
using ManagedInterfaces;
using System;
using System.Runtime.InteropServices;


namespace Capture
{
    internal class RecordingSpeedManaged : RecordingSpeed, IDisposable
    {
        /// <summary>
        /// Assigned only in the constructor and never null after it, because of the fallback there.
        /// </summary>
        MetaWebEx.RecordingSpeed recordingSpeed;
        public RecordingSpeedManaged(MetaWebEx.RecordingSpeed recordingSpeed)
        {
            this.recordingSpeed = recordingSpeed;
            // The fallback speed has Speed 0, IsDefault false and IsShowWarning false;
            // AccurateSpeed is not set here, so it keeps whatever value a new RecordingSpeed
            // starts with.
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
                return recordingSpeed.Id;
            }
        }
        public override string Title
        {
            get
            {
                return recordingSpeed.Title;
            }
        }
        public override uint Speed
        {
            get
            {
                return recordingSpeed.Speed;
            }
        }
        public override double AccurateSpeed
        {
            get
            {                
                return recordingSpeed.AccurateSpeed;
            }
        }
        public override bool IsDefault
        {
            // Marshals the bool return as a single byte.
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return recordingSpeed.IsDefault;
            }
        }
        public override bool IsShowWarning
        {
            [return: MarshalAs(UnmanagedType.I1)]
            get
            {
                return recordingSpeed.IsShowWarning;
            }
        }

        public MetaWebEx.RecordingSpeed GetMetaWebExRecordingSpeed()
        {
            // Returns the wrapped object itself: either the one passed to the constructor or the
            // fallback created there, which is the same object every getter reads.
            return recordingSpeed;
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
public class RecordingQualityProfileManaged : Capture.RecordingQualityProfile, IDisposable
{
    MetaWebEx.RecordingQualityProfile recordingQualityProfile;
    public RecordingQualityProfileManaged(MetaWebEx.RecordingQualityProfile recordingQualityProfile)
    {
        // Stored without a null check; every getter dereferences it, so the caller must pass a
        // non-null profile.
        this.recordingQualityProfile = recordingQualityProfile;
    }

    void managedCleanup()
    {

    }

    public override string Id
    {
        get
        {
            return recordingQualityProfile.Id;
        }
    }
    public override string Title
    {
        get
        {
            return recordingQualityProfile.Title;
        }
    }
    public override bool IsDefault
    {
        // As in the speed wrapper, bool returns are marshalled as a single byte.
        [return: MarshalAs(UnmanagedType.I1)]
        get
        {
            return recordingQualityProfile.IsDefault;
        }
    }
    public override bool IsLossless
    {
        [return: MarshalAs(UnmanagedType.I1)]
        get
        {
            return recordingQualityProfile.IsLossless;
        }
    }
    public override int BitRate
    {
        get
        {
            return recordingQualityProfile.BitRate;
        }
    }
    public override int SampleRate
    {
        get
        {
            return recordingQualityProfile.SampleRate;
        }
    }
    public override int BitsPerSample
    {
        get
        {
            return recordingQualityProfile.BitsPerSample;
        }
    }
    public override string SuggestedEncodingProfile
    {
        get
        {
            return recordingQualityProfile.SuggestedEncodingProfile;
        }
    }
    public override string SuggestedEncodingMetaProfile
    {
        get
        {
            return recordingQualityProfile.SuggestedEncodingMetaProfile;
        }
    }
    public override string AbstractQualityProfile
    {
        get
        {
            return recordingQualityProfile.AbstractQualityProfile;
        }
    }
    public override string Format
    {
        get
        {
            return recordingQualityProfile.Format;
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

    /// <summary>
    /// Sealed, so derived classes cannot replace it; explicit disposal always runs Dispose(true).
    /// </summary>
    public sealed override void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
