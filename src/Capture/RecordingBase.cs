/*
 * Keeps the abstract sound and video recording settings and a per-instance cache of sound streams
 * keyed by stream id. GetStream is the only path into the cache: the first request for an id calls
 * the derived class's CreateStream and stores the result, so every later request for that id
 * returns the same object. Derived classes report a changed sound setting by name through
 * CallSoundRecordingSettingChangedEvent, which forwards it to SoundRecordingSettingChanged
 * subscribers.
 */
using System;
using System.Collections.Generic;

namespace Capture
{
    /// <summary>The sound recording settings and the streams being recorded.</summary>
    abstract class SoundRecordingBase
    {
        readonly Dictionary<int, SoundRecordingStream> _streams = new Dictionary<int, SoundRecordingStream>();

        protected SoundRecordingBase(CaptureDataModel dataModel) { }

        public event Action<string> SoundRecordingSettingChanged;

        public abstract bool IsHooking { get; }
        public abstract bool IsOptimizedForAudiobooks { get; set; }
        public abstract bool IsStudioQualityRecordingEnabled { get; set; }
        public abstract double AccurateRecordingSpeed { get; set; }

        protected abstract SoundRecordingStream CreateStream(int streamId);

        /// <summary>The stream with the given id, made the first time it is asked for.</summary>
        public SoundRecordingStream GetStream(int streamId)
        {
            SoundRecordingStream stream;
            if (!_streams.TryGetValue(streamId, out stream))
                _streams[streamId] = stream = CreateStream(streamId);
            return stream;
        }

        protected void CallSoundRecordingSettingChangedEvent(string settingName)
        {
            // With no subscribers the null-conditional call does nothing.
            SoundRecordingSettingChanged?.Invoke(settingName);
        }
    }

    class SoundRecordingStream
    {
        public SoundRecordingStream(int streamId)
        {
            StreamId = streamId;
        }

        public int StreamId { get; }
    }

    abstract class VideoRecordingBase
    {
        protected VideoRecordingBase(CaptureDataModel dataModel) { }

        public abstract double AccurateRecordingSpeed { get; set; }
    }
}
