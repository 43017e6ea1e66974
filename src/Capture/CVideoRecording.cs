/*
 * Exposes the data model's video recording speed as AccurateRecordingSpeed: reads return its
 * accurate value, and assignments are passed straight back to the model.
 */
namespace Capture
{
    class CVideoRecording : VideoRecordingBase
    {
        CaptureDataModel _dataModel;

        public override double AccurateRecordingSpeed
        {
            get { return _dataModel.GetVideoRecordingSpeedValue().AccurateSpeed; }
            set { _dataModel.SetVideoRecordingSpeedValue(value); }
        }

        public CVideoRecording(CaptureDataModel dataModel) : base(dataModel)
        {
            _dataModel = dataModel;
        }
    }
}
