/*
 * Exposes the frame's visible, alert and locked flags. Each setter stores the new value and then
 * calls Notify with the property's name, even when the value has not changed.
 */
namespace Capture
{
    partial class VideoStickerFrame
    {
        bool m_isAlert;

        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                m_isVisible = value;
                Notify("IsVisible");
            }
        }

        public bool IsAlert
        {
            get { return m_isAlert; }
            set
            {
                m_isAlert = value;
                Notify("IsAlert");
            }
        }

        public bool IsLocked
        {
            get { return m_isLocked; }
            set
            {
                m_isLocked = value;
                Notify("IsLocked");
            }
        }
    }
}
