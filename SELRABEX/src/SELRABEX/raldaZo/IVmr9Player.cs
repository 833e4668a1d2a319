using System;
using System.Drawing;

namespace SELRABEX.raldaZo;

/// <summary>
/// A file or stream player as the video controls hold it: Vmr9Player on DirectShow or VLCPlayer on
/// LibVLC.
/// </summary>
public interface IVmr9Player : IDisposable
{
	event Vmr9Player.BitmapCaptureReady CaptureComplete;

	event Vmr9Player.PlayerStateDelegate MediaPlaying;

	event Vmr9Player.PlayerStateDelegate Ready;

	event Vmr9Player.PlayerStateDelegate Offline;

	event Vmr9Player.PlayerStateDelegate Stopping;

	event Vmr9Player.LogLogUpdate LogUpdate;

	bool ReadyForCapture { get; }

	bool Playing { get; }

	bool Paused { get; }

	double PublishedFrameRate { get; }

	TimeSpan Duration { get; }

	TimeSpan Position { get; }

	long CurrentPublishedFrame { get; }

	string Decoder { get; }

	int FrameWidth { get; }

	int FrameHeight { get; }

	string UpdateUserSourcePref { set; }

	void Stop();

	void Pause();

	void Play();

	void PlayFile(string sFile, bool forceAutoConnect = false);

	Bitmap CaptureFrame(bool internalReturnBMP = false);

	void SetPlaybackrate(double speed);

	void SetPosition(double seconds);

	void SeekEx(double seconds);

	void SwitchToWideAspect(bool letterbox);

	void ReleaseFile();

	void RepaintVideo();

	void UpdateVideoWindowSize();

	void DisplayDecoderProperties();

	void DisplayRenderProperties();
}
