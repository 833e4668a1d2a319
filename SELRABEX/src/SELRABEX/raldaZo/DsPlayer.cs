/*
 * Plays a media file through a DirectShow filter graph into a window placed over a panel, and
 * grabs the current frame as a Bitmap. PlayFile builds the graph from a file source, an RGB24
 * sample grabber and a rendered output pin, reads the frame format, and leaves the graph cued but
 * paused. Play, Pause, Stop and Seek then drive the shared IMediaControl and IMediaPosition,
 * raising the matching event first and updating the three state flags. A 100 ms timer runs only
 * while playing and stops the media once position reaches duration. CaptureFrame reads the
 * grabber's buffered sample and hands a copy to CaptureComplete handlers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DirectShowLib;
using DexterLib;

namespace SELRABEX.raldaZo;

public class DsPlayer : IDisposable
{
	public delegate void BitmapCaptureReady(Bitmap bmp);

	public delegate void PlayerStateDelegate();

	private IGraphBuilder _graphBuilder;

	private IMediaControl _mediaCtrl;

	private IMediaEvent _mediaEvt;

	private ISampleGrabber _sampGrab;

	private IBaseFilter _source;

	private IVideoWindow _videoWindow;

	private VideoInfoHeader _videoInfoHeader;

	/// <summary>
	/// Set for the length of CaptureFrame so a reentrant call returns at once; its finally block
	/// clears it.
	/// </summary>
	private bool _captureLock;

	/// <summary>
	/// Set once CreateDIBitmap returns no handle; from then on CaptureFrame skips it and builds the
	/// bitmap by copying bytes itself.
	/// </summary>
	private bool _fixDiBtoBmp;

	private Timer _tmrEvents;

	/// <summary>
	/// Frame rate read by GetFileDetails; AvgFrameRate falls back to it when no graph exists.
	/// </summary>
	private double _mFrameRate;

	private readonly Panel _pnlPreview;

	private nint _pOwnerHandle = IntPtr.Zero;

	/// <summary>
	/// Stopped starts true; Play, Pause and Stop each set exactly one of the three flags and clear
	/// the other two.
	/// </summary>
	private bool _stopped = true;

	private bool _playing;

	private bool _paused;

	public bool Playing => _playing;

	public bool Stopped => _stopped;

	public bool Paused => _paused;

	public TimeSpan Position
	{
		get
		{
			if (_graphBuilder != null)
			{
				(_graphBuilder as IMediaPosition).get_CurrentPosition(out var pPosition);
				return TimeSpan.FromSeconds(pPosition);
			}
			return TimeSpan.Zero;
		}
	}

	public TimeSpan Duration
	{
		get
		{
			if (_graphBuilder != null)
			{
				(_graphBuilder as IMediaPosition).get_Duration(out var pLength);
				return TimeSpan.FromSeconds(pLength);
			}
			return TimeSpan.Zero;
		}
	}

	/// <summary>
	/// Without a graph the stored rate is rounded, so 29.97 becomes 30. With a graph, IQualProp
	/// reports hundredths of a frame per second and integer division truncates, so 2997 becomes 29.
	/// </summary>
	public long AvgFrameRate
	{
		get
		{
			if (_graphBuilder == null)
			{
				return Convert.ToInt64(_mFrameRate);
			}
			(_videoWindow as IQualProp).get_AvgFrameRate(out var pFPS);
			return pFPS / 100;
		}
	}

	/// <summary>
	/// Counts the frames the renderer has drawn, read through the same IQualProp cast of the video
	/// window.
	/// </summary>
	public long CurrentFrame
	{
		get
		{
			if (_graphBuilder == null)
			{
				return 0L;
			}
			(_videoWindow as IQualProp).get_FramesDrawn(out var pFramesDrawn);
			return pFramesDrawn;
		}
	}

	/// <summary>
	/// Frame size comes from the header that PlayFile read when the grabber connected.
	/// </summary>
	public int FrameHeight
	{
		get
		{
			if (_graphBuilder == null)
			{
				return 0;
			}
			return _videoInfoHeader.BmiHeader.Height;
		}
	}

	public int FrameWidth
	{
		get
		{
			if (_graphBuilder == null)
			{
				return 0;
			}
			return _videoInfoHeader.BmiHeader.Width;
		}
	}

	public event BitmapCaptureReady CaptureComplete;

	public event PlayerStateDelegate MediaPlaying;

	public event PlayerStateDelegate Pausing;

	public event PlayerStateDelegate Stopping;

	public event PlayerStateDelegate Ready;

	public event PlayerStateDelegate Offline;

	/// <summary>
	/// The timer is created stopped; Play enables it and Stop disables it.
	/// </summary>
	public DsPlayer(Panel pnlPreview, nint pHandle)
	{
		_pnlPreview = pnlPreview;
		_pOwnerHandle = pHandle;
		_tmrEvents = new Timer
		{
			Interval = 100
		};
		_tmrEvents.Tick += tmrEvents_Tick;
	}

	~DsPlayer()
	{
		Dispose();
	}

	/// <summary>
	/// Releases each COM object held and resets the flags to stopped. PlayFile calls it first to
	/// discard any earlier graph, and calls it again on failure so no half-built graph is kept.
	/// </summary>
	public void Dispose()
	{
		if (_graphBuilder != null)
		{
			Marshal.ReleaseComObject(_graphBuilder);
			_graphBuilder = null;
		}
		_mediaCtrl = null;
		_mediaEvt = null;
		if (_sampGrab != null)
		{
			Marshal.ReleaseComObject(_sampGrab);
			_sampGrab = null;
		}
		if (_source != null)
		{
			Marshal.ReleaseComObject(_source);
			_source = null;
		}
		if (_videoWindow != null)
		{
			Marshal.ReleaseComObject(_videoWindow);
			_videoWindow = null;
		}
		_tmrEvents.Stop();
		_stopped = true;
		_paused = false;
		_playing = false;
	}

	/// <summary>
	/// Returns the nth (1-based) pin of the given direction, counting only matching pins, or null
	/// when enumeration fails or too few exist. Skipped pins are released; the returned pin is the
	/// caller's to release, as PlayFile does in its finally block.
	/// </summary>
	private IPin GetPin(int nth, IBaseFilter filter, PinDirection direction)
	{
		IEnumPins ppEnum = null;
		IPin[] pins = new IPin[1];
		int found = 0;
		int pceltFetched = 0;
		if (filter.EnumPins(out ppEnum) < 0)
		{
			return null;
		}
		while (ppEnum.Next(1, pins, out pceltFetched) == 0)
		{
			if (pins[0] == null)
			{
				continue;
			}
			if (pins[0].QueryDirection(out var pPinDir) > -1 && pPinDir == direction)
			{
				found++;
				if (found == nth)
				{
					Marshal.ReleaseComObject(ppEnum);
					return pins[0];
				}
			}
			Marshal.ReleaseComObject(pins[0]);
		}
		Marshal.ReleaseComObject(ppEnum);
		return null;
	}

	private object ComGetInstance(Guid clsid)
	{
		return Activator.CreateInstance(Type.GetTypeFromCLSID(clsid));
	}

	/// <summary>
	/// Copies the header field by field into the Win32 layout that CreateDIBitmap takes.
	/// </summary>
	private void CopyBmiHeader32(ref Win32.Bitmapinfoheader bmih32, BitmapInfoHeader bmih)
	{
		bmih32.biBitCount = bmih.BitCount;
		bmih32.biClrImportant = bmih.ClrImportant;
		bmih32.biClrUsed = bmih.ClrUsed;
		bmih32.biCompression = bmih.Compression;
		bmih32.biHeight = bmih.Height;
		bmih32.biPlanes = bmih.Planes;
		bmih32.biSize = bmih.Size;
		bmih32.biSizeImage = bmih.ImageSize;
		bmih32.biWidth = bmih.Width;
		bmih32.biXPelsPerMeter = bmih.XPelsPerMeter;
		bmih32.biYPelsPerMeter = bmih.YPelsPerMeter;
	}

	/// <summary>
	/// Fires every 100 ms while playing; once position equals duration, Stop rewinds to the start.
	/// </summary>
	private void tmrEvents_Tick(object sender, EventArgs e)
	{
		if (Duration.TotalSeconds == Position.TotalSeconds)
		{
			Stop();
		}
	}

	/// <summary>
	/// Opens stream 0 with MediaDet. For video it stores the frame rate; otherwise it throws,
	/// passing the major type GUID as the second argument.
	/// </summary>
	private void GetFileDetails(string file)
	{
		MediaDetClass mediaDet = new MediaDetClass
		{
			Filename = file,
			CurrentStream = 0
		};
		if (mediaDet.StreamMediaType.majortype == MediaType.Video)
		{
			_mFrameRate = mediaDet.FrameRate;
			return;
		}
		throw new NotSupportedException("The media is not supported.\nExpected AVI", mediaDet.StreamMediaType.majortype.ToString());
	}

	public void PlayFile(string sFile)
	{
		IPin pin = null;
		AMMediaType mediaType = null;
		AMMediaType connectedType = null;
		Dispose();
		try
		{
			Dispose();
			GetFileDetails(sFile);
			_graphBuilder = (IGraphBuilder)new FilterGraph();
			if (_graphBuilder == null)
			{
				throw new NotSupportedException("DirectShow Not Installed or Damaged.\\nNo FilterGraph.");
			}
			_mediaCtrl = (IMediaControl)_graphBuilder;
			_mediaEvt = (IMediaEvent)_graphBuilder;
			_videoWindow = (IVideoWindow)_graphBuilder;
			DsError.ThrowExceptionForHR(_graphBuilder.AddSourceFilter(sFile, "File Source", out _source));
			_sampGrab = (ISampleGrabber)new SampleGrabber();
			if (_sampGrab == null)
			{
				throw new NotSupportedException("DirectShow SampleGrabber not Installed/Registered.\\nCheck DirectShow Installation.");
			}
			// Limits the grabber to RGB24 video so buffered samples are 24-bit pixels that
			// CaptureFrame can turn into a bitmap.
			mediaType = new AMMediaType
			{
				majorType = MediaType.Video,
				subType = MediaSubType.RGB24,
				formatType = FormatType.VideoInfo
			};
			DsError.ThrowExceptionForHR(_sampGrab.SetMediaType(mediaType));
			// The grabber is added before Render, which tries filters already in the graph when it
			// completes the chain from the source pin.
			DsError.ThrowExceptionForHR(_graphBuilder.AddFilter(_sampGrab as IBaseFilter, "Sample Grabber"));
			pin = GetPin(1, _source, PinDirection.Output);
			if (pin == null)
			{
				throw new GenericDsException("Could not find an output on media source");
			}
			DsError.ThrowExceptionForHR(_graphBuilder.Render(pin));
			connectedType = new AMMediaType();
			if (_sampGrab.GetConnectedMediaType(connectedType) < 0)
			{
				throw new NotSupportedException("The file could not be rendered.\nMedia type not currently supported.");
			}
			// The connected format must be a VideoInfo block; its header supplies FrameWidth and
			// FrameHeight.
			if (connectedType.formatType != FormatType.VideoInfo || connectedType.formatPtr == IntPtr.Zero)
			{
				throw new NotSupportedException("The sample grabber does not recognise the media type");
			}
			_videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(connectedType.formatPtr, typeof(VideoInfoHeader));
			// Buffering keeps a copy of the latest sample for GetCurrentBuffer; with one-shot off,
			// the graph keeps running after each sample.
			DsError.ThrowExceptionForHR(_sampGrab.SetBufferSamples(bufferThem: true));
			DsError.ThrowExceptionForHR(_sampGrab.SetOneShot(oneShot: false));
			SetupVideoWindow();
			// Run followed by Pause cues the first frame in the window without playing on; the
			// state flags stay as Dispose left them, stopped.
			DsError.ThrowExceptionForHR(_mediaCtrl.Run());
			_mediaCtrl.Pause();
			Ready?.Invoke();
		}
		catch (System.Exception ex)
		{
			// On failure it raises Offline and tears down the graph before rethrowing; the finally
			// block still frees the pin and both media types.
			Offline?.Invoke();
			Dispose();
			throw ex;
		}
		finally
		{
			if (pin != null)
			{
				Marshal.ReleaseComObject(pin);
			}
			pin = null;
			if (mediaType != null)
			{
				DsUtils.FreeAMMediaType(mediaType);
			}
			mediaType = null;
			if (connectedType != null)
			{
				DsUtils.FreeAMMediaType(connectedType);
			}
			connectedType = null;
		}
	}

	public void SetupVideoWindow()
	{
		DsError.ThrowExceptionForHR(_videoWindow.put_Owner(_pOwnerHandle));
		DsError.ThrowExceptionForHR(_videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipChildren));
		// Places the renderer window at the panel's Left/Top, sized to the panel's client area, in
		// the owner window's coordinates.
		_videoWindow.SetWindowPosition(_pnlPreview.Left, _pnlPreview.Top, _pnlPreview.ClientSize.Width, _pnlPreview.ClientSize.Height);
		DsError.ThrowExceptionForHR(_videoWindow.put_Visible(OABool.True));
	}

	/// <summary>
	/// Seconds is an offset from the current position, not a target: at 12 s, Seek(-5) moves to 7
	/// s. When not playing, StopWhenReady cues the frame at the new position before stopping.
	/// </summary>
	public void Seek(double seconds)
	{
		if (_graphBuilder != null)
		{
			(_graphBuilder as IMediaPosition).put_CurrentPosition(Position.TotalSeconds + seconds);
			if (_paused || _stopped)
			{
				_mediaCtrl.StopWhenReady();
			}
		}
	}

	/// <summary>
	/// Pause, Stop and Play do nothing unless Duration is positive, which also rules out having no
	/// graph; each raises its event before acting on the graph.
	/// </summary>
	public void Pause()
	{
		if (Duration.TotalSeconds > 0.0)
		{
			if (this.Pausing != null)
			{
				this.Pausing();
			}
			_mediaCtrl.Pause();
			_paused = true;
			_playing = false;
			_stopped = false;
		}
	}

	public void Stop()
	{
		if (Duration.TotalSeconds > 0.0)
		{
			if (this.Stopping != null)
			{
				this.Stopping();
			}
			_mediaCtrl.Stop();
			// Seeking back by the current position returns to zero: at 42.5 s this seeks by -42.5.
			Seek(0.0 - Position.TotalSeconds);
			_stopped = true;
			_playing = false;
			_paused = false;
			_tmrEvents.Enabled = false;
			_mediaCtrl.StopWhenReady();
		}
	}

	public void Play()
	{
		if (Duration.TotalSeconds > 0.0)
		{
			if (this.MediaPlaying != null)
			{
				this.MediaPlaying();
			}
			_mediaCtrl.Run();
			_stopped = false;
			_paused = false;
			_playing = true;
			_tmrEvents.Enabled = true;
		}
	}

	/// <summary>
	/// Does nothing while a capture is running or nothing is loaded.
	/// </summary>
	public void CaptureFrame()
	{
		if (_captureLock || !(Duration.TotalSeconds > 0.0))
		{
			return;
		}
		_captureLock = true;
		int pBufferSize = 0;
		IntPtr buffer = IntPtr.Zero;
		IntPtr hdc = IntPtr.Zero;
		IntPtr hBitmap = IntPtr.Zero;
		AMMediaType mediaType = null;
		try
		{
			// The first call, with no buffer, only reports the sample size. The second fills an
			// unmanaged buffer of that size, which is copied out and freed at once.
			DsError.ThrowExceptionForHR(_sampGrab.GetCurrentBuffer(ref pBufferSize, IntPtr.Zero));
			buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(byte)) * pBufferSize);
			DsError.ThrowExceptionForHR(_sampGrab.GetCurrentBuffer(ref pBufferSize, buffer));
			byte[] frameBytes = new byte[pBufferSize];
			Marshal.Copy(buffer, frameBytes, 0, pBufferSize);
			Marshal.FreeHGlobal(buffer);
			buffer = IntPtr.Zero;
			mediaType = new AMMediaType();
			DsError.ThrowExceptionForHR(_sampGrab.GetConnectedMediaType(mediaType));
			VideoInfoHeader videoInfoHeader = new VideoInfoHeader();
			// The format block must be VideoInfo and at least as large as VideoInfoHeader before
			// it is read.
			if (mediaType.formatType == FormatType.VideoInfo && mediaType.formatSize >= Marshal.SizeOf(videoInfoHeader) && mediaType.formatPtr != IntPtr.Zero)
			{
				videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
			}
			else
			{
				DsUtils.FreeAMMediaType(mediaType);
				mediaType = null;
				throw new GenericDsException("Invalid media type.");
			}
			if (!_fixDiBtoBmp)
			{
				Win32.Bitmapinfo pBMI = default(Win32.Bitmapinfo);
				CopyBmiHeader32(ref pBMI.bmiHeader, videoInfoHeader.BmiHeader);
				hdc = Win32.GetDC(0);
				hBitmap = Win32.CreateDIBitmap(hdc, ref pBMI.bmiHeader, 4u, frameBytes, ref pBMI, 1u);
				Win32.ReleaseDC(0, hdc);
				hdc = IntPtr.Zero;
			}
			Bitmap bitmap;
			// No handle means CreateDIBitmap failed or was skipped. The raw bytes are then copied
			// into a 24bpp Bitmap, and Rotate180FlipX, which equals a vertical flip, turns the
			// bottom-up DIB rows upright.
			if (hBitmap == IntPtr.Zero)
			{
				_fixDiBtoBmp = true;
				bitmap = new Bitmap(videoInfoHeader.BmiHeader.Width, videoInfoHeader.BmiHeader.Height);
				BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
				for (int i = 0; i < videoInfoHeader.BmiHeader.ImageSize; i++)
				{
					Marshal.WriteByte(bitmapData.Scan0, i, frameBytes[i]);
				}
				bitmap.UnlockBits(bitmapData);
				bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
			}
			else
			{
				bitmap = Image.FromHbitmap(hBitmap);
			}
			// Handlers receive a separate copy, so disposing the local bitmap next does not affect
			// them.
			this.CaptureComplete?.Invoke(new Bitmap(bitmap));
			bitmap.Dispose();
		}
		catch (System.Exception ex)
		{
			throw ex;
		}
		finally
		{
			// Frees whatever is still held, even after a failure, and clears the lock so later
			// captures can run.
			if (mediaType != null)
			{
				DsUtils.FreeAMMediaType(mediaType);
			}
			mediaType = null;
			if (buffer != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(buffer);
			}
			buffer = IntPtr.Zero;
			if (hBitmap != IntPtr.Zero)
			{
				Win32.DeleteObject(hBitmap);
				hBitmap = IntPtr.Zero;
			}
			if (hdc != IntPtr.Zero)
			{
				Win32.ReleaseDC(0, hdc);
			}
			hdc = IntPtr.Zero;
			GC.Collect();
			_captureLock = false;
		}
	}
}
