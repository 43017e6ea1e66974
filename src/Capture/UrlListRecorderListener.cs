namespace Capture
{
    /// <summary>
    /// Adapts a Capture URL-list recorder listener to the MetaWebEx listener interface.
    /// </summary>
    class UrlListRecorderListener : MetaWebEx.IUrlListRecorderListener
    {
        IVideoUrlListRecorderListener _listener;

        public UrlListRecorderListener(IVideoUrlListRecorderListener listener)
        {
            _listener = listener;
        }
    }
}
