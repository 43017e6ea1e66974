/*
 * Binds the sound recording base classes to a CaptureDataModel. CSoundRecording reads and writes
 * its settings straight through the data model and raises a change event only when a value
 * actually changes. It creates CSoundRecordingStream objects for stream ids. The three audio
 * session classes fill their SystemStats once, from the shared SystemStatsCollector singleton.
 */
namespace Capture
{
    class CSoundRecording : SoundRecordingBase
    {
        private CaptureDataModel _dataModel;

        public CSoundRecording(CaptureDataModel dataModel) : base(dataModel)
        {
            _dataModel = dataModel;
        }

        /// <summary>
        /// Read live from the data model on every access; nothing is cached here.
        /// </summary>
        public override bool IsHooking
        {
            get
            {
                return _dataModel.IsStreamRecorderHooking();
            }
        }

        public override bool IsOptimizedForAudiobooks
        {
            get
            {
                return _dataModel.IsStreamRecorderOptimizedForAudiobooks();
            }
            set
            {
                // The old value is read before storing, and the event fires only if it differs
                // from the requested value. Setting true while already true stores it again but
                // raises nothing.
                bool oldValue = this.IsOptimizedForAudiobooks;

                _dataModel.SetStreamRecorderOptimizedForAudiobooks(value);

                if (oldValue != value)
                {
                    CallSoundRecordingSettingChangedEvent("IsOptimizedForAudiobooks");
                }
            }
        }

        public override bool IsStudioQualityRecordingEnabled
        {
            get
            {
                return _dataModel.IsStudioQualityRecordingEnabled();
            }
            set
            {
                // Same pattern as IsOptimizedForAudiobooks: store through the data model, then
                // raise the event only on a real change.
                bool oldValue = this.IsStudioQualityRecordingEnabled;

                _dataModel.SetStudioQualityRecordingEnabled(value);

                if (oldValue != value)
                {
                    CallSoundRecordingSettingChangedEvent("IsStudioQualityRecordingEnabled");
                }
            }
        }

        public override double AccurateRecordingSpeed
        {
            get
            {
                return _dataModel.GetRecordingSpeedValue().AccurateSpeed;
            }
            set
            {
                // The comparison is an exact double comparison against the requested value.
                // Setting 1.5 when the model reports 1.5 raises no event, while 1.5 versus 1.50001
                // does.
                double oldValue = this.AccurateRecordingSpeed;

                _dataModel.SetRecordingSpeedValue(value);

                if (oldValue != value)
                {
                   CallSoundRecordingSettingChangedEvent("AccurateRecordingSpeed");  
                }
             }
        }

        /// <summary>
        /// Each stream shares the recording's data model and carries the given stream id.
        /// </summary>
        protected override SoundRecordingStream CreateStream(int streamId)
        {
            return new CSoundRecordingStream(_dataModel, streamId);
        }
    }

    class CSoundRecordingStream : SoundRecordingStream
    {
        CaptureDataModel _dataModel;

        public CSoundRecordingStream(CaptureDataModel dataModel, int streamId) : base(streamId)
        {
            _dataModel = dataModel;
        }

        /// <summary>
        /// Without an explicit id the stream is given id -1.
        /// </summary>
        public CSoundRecordingStream(CaptureDataModel dataModel) : base(-1)
        {
            _dataModel = dataModel;
        }
    }

    class CSoundRecordingWithTaggingAudioSession : SoundRecordingWithTaggingAudioSession
    {
        /// <summary>
        /// Starts as null in the constructor.
        /// </summary>
        public unsafe ITormeraHelp* m_pTormeraHelp;

        public unsafe CSoundRecordingWithTaggingAudioSession(CaptureDataModel dataModel) : base(dataModel)
        {
            m_pTormeraHelp = null;            
        }

        /// <summary>
        /// Fills SystemStats only while it is empty, so repeated calls keep the first set of values
        /// and do not query the collector again.
        /// </summary>
        public override void InitSystemStats()
        {
            if (this.SystemStats.Count == 0)
            {
                SystemStatsCollector.Instance.GetStats(this.SystemStats);
            }
        }
    }

    class CInternetRecordingAudioSession : InternetRecordingAudioSession
    {
        public CInternetRecordingAudioSession(CaptureDataModel dataModel) : base(dataModel)
        {
        }

        public override void InitSystemStats()
        {
            // Same once-only fill as the tagging session.
            if (this.SystemStats.Count == 0)
            {
                SystemStatsCollector.Instance.GetStats(this.SystemStats);
            }
        }
    }

    class CSoundRecordingContinuoslyAudioSession : SoundRecordingContinuoslyAudioSession
    {
        public CSoundRecordingContinuoslyAudioSession(CaptureDataModel dataModel) : base(dataModel)
        {
        }

        public override void InitSystemStats()
        {
            // Same once-only fill as the other sessions.
            if (this.SystemStats.Count == 0)
            {
                SystemStatsCollector.Instance.GetStats(this.SystemStats);
            }
        }
    }
}
