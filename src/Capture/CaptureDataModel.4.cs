namespace Capture
{
    internal partial class CaptureDataModel
    {
    }
}
