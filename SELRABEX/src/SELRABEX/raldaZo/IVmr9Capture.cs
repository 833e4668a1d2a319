using System;
using System.Drawing;
using DirectShowLib;
using raldaZo;

namespace SELRABEX.raldaZo
{
    /// <summary>
    /// A live capture source as the video controls hold it: Vmr9Capture on a DirectShow device or
    /// RauschCapture on the tablet recorder.
    /// </summary>
    public interface IVmr9Capture : IDisposable
    {
        event Vmr9Capture.BitmapCaptureReady CaptureComplete;
        event Vmr9Capture.PlayerStateDelegate MediaRecording;
        event Vmr9Capture.PlayerStateDelegate Offline;
        event Vmr9Capture.PlayerStateDelegate Stopping;
        event Vmr9Capture.PlayerStateDelegate Ready;
        event Vmr9Capture.PlayerStateDelegate AnalogSourceLoaded;
        event Vmr9Capture.PlayerStateDelegate AnalogSourceUnloaded;
        event Vmr9Capture.LogLogUpdate LogUpdate;

        AnalogVideoStandard AnalogFormat { get; set; }
        AnalogVideoStandard CompatibleAnalogFormats { get; }
        string CompressorName { get; }
        int FrameHeight { get; }
        int FrameWidth { get; }
        bool Paused { get; }
        bool Recording { get; }
        TimeSpan Position { get; }

        bool IsReady();
        string DescribePreviewGraph();
        void CaptureFrame();
        void StartPreview();
        void Stop();
        void Pause();
        void Record(string sFile);
        void Release();
        void RepaintVideo();
        void ShowSettings(bool disablePropertyPages = false);
        void SwitchToWideAspect(bool letterbox);
        void UpdateVideoWindowSize();

        void OverlayText(int id, string text, VideoOverlayHelper.Alignment align = VideoOverlayHelper.Alignment.AlignCentre, VideoOverlayHelper.FontStyle style = VideoOverlayHelper.FontStyle.FontStyleRegular, int fontSize = 24, Color? textColor = null, int posX = 0, int posY = 0, string font = "Arial Foreground Font", bool textBorder = false, bool preventRecursion = false);
        void OverlayImage(int id, string imageFile, int posX, int posY, int alpha, Size? size = null);
        void HideText(int id);
        void ShowText(int id);
        void HideImage(int id);
        void ShowImage(int id);
        void ReleaseImage(int id);

        void DisplayCrossBarSettings();
        void DisplayCapturePinSettings();
        void DisplayCompressionProps();
        void DisplayDeviceProps();
        void DisplayRendererSettings();
        void DisplayMuxSettings();
    }
}
