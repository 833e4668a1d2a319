// Stand-in for DirectShow's video renderers: the default Video Renderer (driven through the graph's
// IVideoWindow, painting into its owner window) and the windowless Video Mixing Renderers 9 and 7
// (painting into the clipping window, RepaintVideo, GetCurrentImage). Frames arrive on streaming
// threads; all painting is marshalled to the window's UI thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DirectShowLib
{
	/// <summary>
	/// Paints the last frame into a window. The surface that attached last to a window is the one
	/// that paints there, so a renderer left behind in a released graph stops drawing over a new one.
	/// </summary>
	internal sealed class VideoSurface
	{
		private static readonly Dictionary<IntPtr, WeakReference> Claims = new Dictionary<IntPtr, WeakReference>();

		private readonly object _sync = new object();
		private Control _window;
		private IntPtr _hwnd;
		private Frame _frame;
		private bool _paintQueued;
		private Bitmap _bitmap;

		/// <summary>Where to draw in the window's client area; null for all of it.</summary>
		public Rectangle? Destination;
		public Rectangle? Source;
		public bool LetterBox;
		public bool Visible = true;

		public Frame LastFrame { get { lock (_sync) return _frame; } }

		/// <summary>Called on the window's UI thread.</summary>
		public void Attach(IntPtr hwnd)
		{
			Control window = hwnd == IntPtr.Zero ? null : Control.FromHandle(hwnd);
			lock (_sync)
			{
				_window = window;
				_hwnd = hwnd;
			}
			if (window != null)
			{
				lock (Claims)
					Claims[hwnd] = new WeakReference(this);
			}
		}

		private bool IsCurrent
		{
			get
			{
				WeakReference claim;
				lock (Claims)
					return Claims.TryGetValue(_hwnd, out claim) && claim.Target == this;
			}
		}

		/// <summary>Takes a new frame (any thread) and queues one paint for it.</summary>
		public void Show(Frame frame)
		{
			Control window;
			lock (_sync)
			{
				_frame = frame;
				if (_paintQueued || _window == null)
					return;
				_paintQueued = true;
				window = _window;
			}
			try
			{
				if (window.IsHandleCreated && !window.IsDisposed)
				{
					window.BeginInvoke(new MethodInvoker(PaintQueued));
					return;
				}
			}
			catch (Exception)
			{
			}
			lock (_sync)
				_paintQueued = false;
		}

		private void PaintQueued()
		{
			lock (_sync)
				_paintQueued = false;
			Repaint();
		}

		/// <summary>Paints the last frame now (on the window's UI thread).</summary>
		public void Repaint()
		{
			Control window = _window;
			if (window == null || window.IsDisposed || !window.IsHandleCreated || !IsCurrent)
				return;
			using (Graphics g = window.CreateGraphics())
				Paint(g, window.ClientRectangle);
		}

		public void Paint(Graphics g, Rectangle client)
		{
			Frame frame = LastFrame;
			if (frame == null || !Visible)
				return;
			_bitmap = frame.ToBitmap(_bitmap);
			Rectangle dest = Destination ?? client;
			Rectangle src = Source ?? new Rectangle(0, 0, frame.Format.Width, frame.Format.Height);
			if (dest.Width <= 0 || dest.Height <= 0 || src.Width <= 0 || src.Height <= 0)
				return;
			Rectangle target = dest;
			if (LetterBox)
			{
				// The picture keeps its aspect, centred, with black bars filling the rest.
				double scale = Math.Min((double)dest.Width / src.Width, (double)dest.Height / src.Height);
				int w = (int)Math.Round(src.Width * scale), h = (int)Math.Round(src.Height * scale);
				target = new Rectangle(dest.X + (dest.Width - w) / 2, dest.Y + (dest.Height - h) / 2, w, h);
				g.FillRectangle(Brushes.Black, dest);
			}
			g.DrawImage(_bitmap, target, src, GraphicsUnit.Pixel);
		}
	}

	/// <summary>What the renderers share: one input per stream, the surface, and the IQualProp counts.</summary>
	public abstract class VideoRendererBase : StandInFilter, IQualProp
	{
		private readonly VideoSurface _surface = new VideoSurface();
		private int _framesDrawn, _framesWhileRunning;
		private long _runTicks, _runSince;

		internal VideoRendererBase(string name) : base(name)
		{
		}

		internal VideoSurface Surface { get { return _surface; } }

		internal override void Receive(StandInPin input, Frame frame)
		{
			_surface.Show(frame);
			_framesDrawn++;
			if (State == FilterState.Running)
				_framesWhileRunning++;
		}

		/// <summary>The counts start again when streaming starts; running time is what the rate is taken over.</summary>
		internal override void StateChanged(FilterState from, FilterState to)
		{
			if (from == FilterState.Stopped)
				_framesDrawn = _framesWhileRunning = 0;
			if (from == FilterState.Stopped)
				_runTicks = 0;
			if (from == FilterState.Running)
				_runTicks += Stopwatch.GetTimestamp() - _runSince;
			if (to == FilterState.Running)
				_runSince = Stopwatch.GetTimestamp();
		}

		/// <summary>Frames drawn since streaming started.</summary>
		public int get_FramesDrawn(out int pcFramesDrawn)
		{
			pcFramesDrawn = _framesDrawn;
			return HResult.S_OK;
		}

		/// <summary>Frames drawn while running over the time spent running, in hundredths of a frame per second.</summary>
		public int get_AvgFrameRate(out int piAvgFrameRate)
		{
			piAvgFrameRate = 0;
			lock (Engine.Lock)
			{
				long ticks = _runTicks + (State == FilterState.Running ? Stopwatch.GetTimestamp() - _runSince : 0);
				if (ticks > 0)
					piAvgFrameRate = (int)Math.Round(_framesWhileRunning * 100.0 * Stopwatch.Frequency / ticks);
			}
			return HResult.S_OK;
		}
	}

	/// <summary>The default renderer's own window, a child of its owner, showing the surface's last frame.</summary>
	internal sealed class VideoWindow : Control
	{
		private readonly VideoSurface _surface;

		public VideoWindow(VideoSurface surface)
		{
			_surface = surface;
			Text = "ActiveMovie Window";
			BackColor = Color.Black;
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			_surface.Paint(e.Graphics, ClientRectangle);
		}
	}

	/// <summary>
	/// The default video renderer that Render adds. Given an owner it shows the video in a child
	/// window of the owner, placed by SetWindowPosition and stretched to it; the window of a
	/// renderer that had the owner before is removed.
	/// </summary>
	internal sealed class VideoRenderer : VideoRendererBase, IVideoWindow
	{
		private WindowStyle _style;
		private Control _window;
		private Rectangle? _position;
		private bool _visible = true;

		internal VideoRenderer() : base("Video Renderer")
		{
			AddPin("Input", PinDirection.Input);
		}

		public int put_Owner(IntPtr owner)
		{
			Control parent = owner == IntPtr.Zero ? null : Control.FromHandle(owner);
			if (_window != null)
				_window.Dispose();
			_window = null;
			if (parent == null)
			{
				Surface.Attach(IntPtr.Zero);
				return HResult.S_OK;
			}
			foreach (VideoWindow earlier in parent.Controls.OfType<VideoWindow>().ToArray())
				earlier.Dispose();
			_window = new VideoWindow(Surface) { Bounds = _position ?? parent.ClientRectangle, Visible = _visible };
			parent.Controls.Add(_window);
			_window.BringToFront();
			Surface.Attach(_window.Handle);
			return HResult.S_OK;
		}

		public int put_WindowStyle(WindowStyle windowStyle)
		{
			_style = windowStyle;
			return HResult.S_OK;
		}

		public int SetWindowPosition(int left, int top, int width, int height)
		{
			if (width < 0 || height < 0)
				return HResult.E_INVALIDARG;
			_position = new Rectangle(left, top, width, height);
			if (_window != null)
				_window.Bounds = _position.Value;
			return HResult.S_OK;
		}

		public int put_Visible(OABool visible)
		{
			_visible = visible != OABool.False;
			if (_window != null)
				_window.Visible = _visible;
			return HResult.S_OK;
		}
	}

	/// <summary>The windowless mixing renderer's work, shared by VMR-9 and VMR-7.</summary>
	public abstract class WindowlessRenderer : VideoRendererBase
	{
		private int _mode = 1; // windowed until set

		internal WindowlessRenderer(string name) : base(name)
		{
			AddPin("VMR Input0", PinDirection.Input);
		}

		internal int SetStreams(int count)
		{
			if (count < 1 || count > 16)
				return HResult.E_INVALIDARG;
			if (Pins.Exists(p => p.Peer != null))
				return HResult.VFW_E_WRONG_STATE;
			Pins.Clear();
			for (int i = 0; i < count; i++)
				AddPin("VMR Input" + i, PinDirection.Input);
			return HResult.S_OK;
		}

		internal int SetMode(int mode)
		{
			if (mode != 1 && mode != 2)
				return HResult.E_NOTIMPL;
			_mode = mode;
			return HResult.S_OK;
		}

		private bool Windowless { get { return _mode == 2; } }

		internal int ClippingWindow(IntPtr hwnd)
		{
			if (!Windowless)
				return HResult.VFW_E_WRONG_STATE;
			Surface.Attach(hwnd);
			return HResult.S_OK;
		}

		internal int VideoPosition(DsRect src, DsRect dst)
		{
			if (!Windowless)
				return HResult.VFW_E_WRONG_STATE;
			Surface.Source = src == null ? (Rectangle?)null : src.ToRectangle();
			Surface.Destination = dst == null ? (Rectangle?)null : dst.ToRectangle();
			Surface.Repaint();
			return HResult.S_OK;
		}

		internal int AspectRatio(bool letterBox)
		{
			Surface.LetterBox = letterBox;
			Surface.Repaint();
			return HResult.S_OK;
		}

		internal int Repaint()
		{
			if (!Windowless)
				return HResult.VFW_E_WRONG_STATE;
			Surface.Repaint();
			return HResult.S_OK;
		}

		/// <summary>The last frame as one CoTaskMem block: a BITMAPINFOHEADER, then bottom-up 32-bit pixels.</summary>
		internal int CurrentImage(out IntPtr lpDib)
		{
			lpDib = IntPtr.Zero;
			Frame frame = Surface.LastFrame;
			if (frame == null)
				return HResult.E_FAIL;
			frame = frame.ConvertTo(32);
			BitmapInfoHeader bmi = new BitmapInfoHeader
			{
				Size = 40,
				Width = frame.Format.Width,
				Height = frame.Format.Height,
				Planes = 1,
				BitCount = 32,
				ImageSize = frame.Format.ImageSize
			};
			lpDib = Marshal.AllocCoTaskMem(bmi.Size + bmi.ImageSize);
			Marshal.StructureToPtr(bmi, lpDib, false);
			Marshal.Copy(frame.Data, 0, lpDib + bmi.Size, bmi.ImageSize);
			return HResult.S_OK;
		}
	}

	public class VideoMixingRenderer9 : WindowlessRenderer, IVMRFilterConfig9, IVMRWindowlessControl9
	{
		public VideoMixingRenderer9() : base("Video Mixing Renderer 9") { }

		public int SetNumberOfStreams(int dwMaxStreams) { return SetStreams(dwMaxStreams); }

		public int SetRenderingMode(VMR9Mode Mode) { return SetMode((int)Mode); }

		public int SetVideoPosition(DsRect lpSRCRect, DsRect lpDSTRect) { return VideoPosition(lpSRCRect, lpDSTRect); }

		public int SetAspectRatioMode(VMR9AspectRatioMode AspectRatioMode) { return AspectRatio(AspectRatioMode == VMR9AspectRatioMode.LetterBox); }

		public int SetVideoClippingWindow(IntPtr hwnd) { return ClippingWindow(hwnd); }

		public int RepaintVideo(IntPtr hwnd, IntPtr hdc) { return Repaint(); }

		public int GetCurrentImage(out IntPtr lpDib) { return CurrentImage(out lpDib); }
	}

	public class VideoMixingRenderer : WindowlessRenderer, IVMRFilterConfig, IVMRWindowlessControl
	{
		public VideoMixingRenderer() : base("Video Mixing Renderer") { }

		public int SetNumberOfStreams(int dwMaxStreams) { return SetStreams(dwMaxStreams); }

		public int SetRenderingMode(VMRMode Mode) { return SetMode((int)Mode); }

		public int SetVideoPosition(DsRect lpSRCRect, DsRect lpDSTRect) { return VideoPosition(lpSRCRect, lpDSTRect); }

		public int SetAspectRatioMode(VMRAspectRatioMode AspectRatioMode) { return AspectRatio(AspectRatioMode == VMRAspectRatioMode.LetterBox); }

		public int SetVideoClippingWindow(IntPtr hwnd) { return ClippingWindow(hwnd); }

		public int RepaintVideo(IntPtr hwnd, IntPtr hdc) { return Repaint(); }

		public int GetCurrentImage(out IntPtr lpDib) { return CurrentImage(out lpDib); }
	}
}
