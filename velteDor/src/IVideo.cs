/*
 * Declares the contract a video playback and capture control offers to the rest of the program,
 * plus the delegate signatures for its events. Callers switch and release videos, pause, capture
 * frames and draw text or image overlays through it, and learn of outcomes such as a finished
 * frame capture, a detach or recording steps through the events.
 */
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Drawing.Imaging;

using raldaZo;
using DirectShowLib;

namespace velteDor
{
    public delegate void VideoChanging(string sActiveVid, bool placeHolder);
    public delegate void VideoAttaching(string sActiveVid);
    public delegate void CaptureCapable(bool bCapable);
    /// <summary>
    /// FrameCaptureComplete hands subscribers the captured Bitmap together with its frame number
    /// and a position string.
    /// </summary>
    public delegate void FrameCaptureComplete(Bitmap b, long frame, string pos);
    public delegate void VideoDeleting();
    public delegate void Detach(bool isTouch);
    public delegate void RecordingStart();
    public delegate void RecordingPause();
    public delegate void RecordingStop();
    public delegate void RecordContinue();
    public delegate void SomeFunctionDelegate(string param1);

    public interface IVideo
    {
        string DescribeCapturePreview();
        int MaxFrames { get; }
        int ActiveTab { get; set; }
        string VideoSavePath { get; set; }
        bool DetachEnabled { get; set; }
        bool Capture { get; set; }
        bool Active { get; set; }

        event CaptureCapable CapCapable;
        event VideoDeleting VidDelete;
        event VideoChanging VidChange;
        event VideoAttaching VidAttach;
        event FrameCaptureComplete CaptureComplete;
        event Detach DetachVideo;
        event SomeFunctionDelegate VideoPathChanged;
        event SomeFunctionDelegate FinishSurvey;
        event RecordingStart RecordStart;
        event RecordingPause RecordPause;
        event RecordingStop RecordStop;
        event RecordContinue RecordContinue;

		/// <summary>
		/// These names and types match inherited Control members, so a Windows Forms UserControl
		/// satisfies them without writing its own.
		/// </summary>
		bool Enabled { get; set; }
		DockStyle Dock { get; set; }
		int Height { get; set; }
		Point Location { get; set; }
		int Width { get; set; }
        Form ParentForm { get; }
		void CaptureRest();
        bool CanCapture();
        /// <summary>
        /// Calling Pause() with no argument passes toggle as true.
        /// </summary>
        void Pause(bool toggle=true);
        string GetMediaPosition();
        bool RestartCapture();
        void RefreshCapture();
        void ChangeVid(string sVideoPath);
        bool VideoDelete();
        bool VideoRelease();
        void CaptureRelease();
        void VlcRelease();
        void VideoControlsReady(bool enabled);
        /// <summary>
        /// nCapFrame is passed by ref, so the implementation can write a value back into the
        /// caller's variable.
        /// </summary>
        void CaptureImage(int nFrame, ref int nCapFrame);

        /// <summary>
        /// Only id and text are required, since every later parameter has a default; textColor is
        /// nullable because a Color default cannot be written as a constant.
        /// </summary>
        void OverlayText(int id, string text, VideoOverlayHelper.Alignment align = VideoOverlayHelper.Alignment.AlignCentre, VideoOverlayHelper.FontStyle style = VideoOverlayHelper.FontStyle.FontStyleRegular, int fontSize = 24, Color? textColor = null, int posX = 0, int posY = 0, string font="Arial Black", bool textBorder = false);
        /// <summary>
        /// Text overlays are addressed by the same id given to OverlayText.
        /// </summary>
        void HideText(int id);
        void ShowText(int id);

        /// <summary>
        /// Size is nullable so it can default to null when the caller gives no size.
        /// </summary>
        void OverlayImage(int id, string imageFile, int posX, int posY, int alpha, Size? size = null);
        void HideImage(int id);
        void ShowImage(int id);

        int CaptureHeight();
        int CaptureWidth();
        /// <summary>
        /// ReleaseImage takes the id given to OverlayImage, like HideImage and ShowImage.
        /// </summary>
        void ReleaseImage(int id);
    }
}
