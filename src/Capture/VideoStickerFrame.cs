/*
 * Holds the state of the frame drawn around a sticker's capture area. The constructor stores the
 * border thickness and sets defaults: scale 1.0, hidden, unlocked, no native frame objects. Init
 * later records the capture area, the locked safety margin and the scale factors passed by the
 * owning sticker.
 */
using System.Windows;
using System.Windows.Interop;
using ManagedInterfaces;

namespace Capture
{           
    partial class VideoStickerFrame : BindableObject, IVideoStickerFrame
    {
        unsafe IScreenCaptureArea* _pCaptureArea = null;             

        int m_borderThickness;
        int m_safetyMarginWhenLocked;
        double m_xScaleFactor;
        double m_yScaleFactor;
        bool m_isVisible;
        bool m_isLocked;
        /// <summary>
        /// Both native frame pointers start as null in the constructor.
        /// </summary>
        unsafe CCaptureAreaFrameUnlocked* m_pFrameUnlocked;
        unsafe CCaptureAreaFrameLocked* m_pFrameLocked;

        unsafe public VideoStickerFrame(int borderThickness)
        {            
            _pCaptureArea = null;

            m_pFrameUnlocked = null;
            m_pFrameLocked = null;

            m_borderThickness = borderThickness;
            m_safetyMarginWhenLocked = 0;
            m_xScaleFactor = 1.0;   
            m_yScaleFactor = 1.0;
            // VideoSticker starts its own flag as true but copies it to the frame only when its
            // IsVisible setter runs, so the frame stays hidden until then.
            m_isVisible = false;            
            m_isLocked = false;
         }

        virtual public unsafe void Init(IScreenCaptureArea* pCaptureArea, int safetyMarginWhenLocked, double xScaleFactor, double yScaleFactor)
        {
            _pCaptureArea = pCaptureArea;
            // The border thickness is set only in the constructor; Init leaves it unchanged.
            m_safetyMarginWhenLocked = safetyMarginWhenLocked;
            m_xScaleFactor = xScaleFactor;
            m_yScaleFactor = yScaleFactor;            
        }
    }
}
