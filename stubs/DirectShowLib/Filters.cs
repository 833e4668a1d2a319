// Stand-in for the DirectShow filters the project uses by name or class: the capture devices (a
// camera making a moving test pattern, and an analog capture device with TV standards and a
// crossbar), pass-through transforms (compressors, decoders, converters), one compressor that
// refuses every connection, the Smart Tee and the Sample Grabber.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace DirectShowLib
{
	/// <summary>
	/// A video capture device: 320x240 RGB32 at 25 fps while its graph runs: 75% colour bars with a
	/// dark bar moving 4 pixels a frame. Its capture pin's IAMDroppedFrames counts the frames
	/// delivered since it started streaming; it never drops any. A device streams to one graph at a
	/// time: a graph run later takes it over from an earlier one (which its owner has released,
	/// though the stand-in cannot see COM releases).
	/// </summary>
	internal class CameraFilter : StandInFilter
	{
		internal const int Width = 320, Height = 240;
		private const long FrameTime = 400000;
		private static readonly VideoFormat Format = VideoFormat.Rgb(Width, Height, 32, FrameTime);
		private static readonly Dictionary<string, CameraFilter> Streaming = new Dictionary<string, CameraFilter>();
		private static byte[] _pattern;

		private readonly string _device;
		private int _generation;
		private int _frameNumber;
		private int _delivered;

		internal CameraFilter(string device) : base(device)
		{
			_device = device;
			AddPin(new CapturePin(this));
		}

		internal override VideoFormat OfferedFormat(StandInPin output)
		{
			return Format;
		}

		/// <summary>Ends this instance's stream (a newer one took the device over).</summary>
		private void Yield()
		{
			_generation++;
		}

		internal override void StateChanged(FilterState from, FilterState to)
		{
			if (from == FilterState.Stopped)
				_delivered = 0;
			if (to == FilterState.Running)
			{
				CameraFilter previous;
				if (Streaming.TryGetValue(_device, out previous) && previous != this)
					previous.Yield();
				Streaming[_device] = this;
				new Thread(Stream) { IsBackground = true, Name = "Stand-in camera" }.Start(++_generation);
			}
			else if (from == FilterState.Running && Streaming.ContainsValue(this))
			{
				Streaming.Remove(_device);
			}
		}

		/// <summary>An error downstream aborts the stream (DirectShow's EC_ERRORABORT).</summary>
		private void Stream(object generation)
		{
			Stopwatch clock = Stopwatch.StartNew();
			try
			{
				for (long n = 1; Push((int)generation); n++)
					Thread.Sleep((int)Math.Max(1, n * FrameTime / 10000 - clock.ElapsedMilliseconds));
			}
			catch (Exception)
			{
			}
		}

		private bool Push(int generation)
		{
			lock (Engine.Lock)
			{
				if (State != FilterState.Running || generation != _generation)
					return false;
				Deliver(MakeFrame(_frameNumber++));
				_delivered++;
				return true;
			}
		}

		private static Frame MakeFrame(int number)
		{
			if (_pattern == null)
			{
				byte[][] bars =
				{
					new byte[] { 191, 191, 191 }, new byte[] { 0, 191, 191 }, new byte[] { 191, 191, 0 }, new byte[] { 0, 191, 0 },
					new byte[] { 191, 0, 191 }, new byte[] { 0, 0, 191 }, new byte[] { 191, 0, 0 }, new byte[] { 16, 16, 16 }
				};
				byte[] pattern = new byte[Format.ImageSize];
				for (int y = 0; y < Height; y++)
					for (int x = 0; x < Width; x++)
						Buffer.BlockCopy(bars[x * bars.Length / Width], 0, pattern, y * Format.Stride + x * 4, 3);
				_pattern = pattern;
			}
			byte[] data = (byte[])_pattern.Clone();
			int barX = number % (Width / 4) * 4;
			for (int y = 0; y < Height; y++)
				for (int x = barX; x < Math.Min(Width, barX + 8); x++)
				{
					int i = y * Format.Stride + x * 4;
					data[i] = data[i + 1] = data[i + 2] = 48;
				}
			return new Frame(Format, data);
		}

		/// <summary>The capture pin, which (as on a WDM capture device) carries IAMDroppedFrames.</summary>
		private sealed class CapturePin : StandInPin, IAMDroppedFrames
		{
			internal CapturePin(CameraFilter camera) : base(camera, "Capture", PinDirection.Output, PinCategory.Capture)
			{
			}

			public int GetNumDropped(out int plDropped)
			{
				plDropped = 0;
				return HResult.S_OK;
			}

			public int GetNumNotDropped(out int plNotDropped)
			{
				plNotDropped = ((CameraFilter)Filter)._delivered;
				return HResult.S_OK;
			}
		}
	}

	/// <summary>An analog capture device: the camera's frames, TV standards, and a crossbar upstream.</summary>
	internal sealed class AnalogCaptureFilter : CameraFilter, IAMAnalogVideoDecoder
	{
		private const AnalogVideoStandard Available = AnalogVideoStandard.NTSC_M | AnalogVideoStandard.NTSC_M_J
			| AnalogVideoStandard.PAL_B | AnalogVideoStandard.PAL_D | AnalogVideoStandard.PAL_G | AnalogVideoStandard.PAL_H
			| AnalogVideoStandard.PAL_I | AnalogVideoStandard.PAL_M | AnalogVideoStandard.PAL_N
			| AnalogVideoStandard.SECAM_B | AnalogVideoStandard.SECAM_D | AnalogVideoStandard.SECAM_G
			| AnalogVideoStandard.SECAM_K | AnalogVideoStandard.SECAM_L;

		private AnalogVideoStandard _standard = AnalogVideoStandard.PAL_B;
		private AnalogCrossbar _crossbar;

		internal AnalogCaptureFilter(string name) : base(name)
		{
		}

		internal StandInFilter Crossbar
		{
			get
			{
				if (_crossbar == null)
					_crossbar = new AnalogCrossbar();
				return _crossbar;
			}
		}

		public int get_AvailableTVFormats(out AnalogVideoStandard lAnalogVideoStandard)
		{
			lAnalogVideoStandard = Available;
			return HResult.S_OK;
		}

		/// <summary>One available standard; anything else is refused and the current one kept.</summary>
		public int put_TVFormat(AnalogVideoStandard lAnalogVideoStandard)
		{
			int bits = (int)lAnalogVideoStandard;
			if (bits == 0 || (bits & (bits - 1)) != 0 || (lAnalogVideoStandard & Available) != lAnalogVideoStandard)
				return HResult.E_INVALIDARG;
			_standard = lAnalogVideoStandard;
			return HResult.S_OK;
		}

		public int get_TVFormat(out AnalogVideoStandard plAnalogVideoStandard)
		{
			plAnalogVideoStandard = _standard;
			return HResult.S_OK;
		}
	}

	/// <summary>The analog device's input selector; it carries no frames of its own.</summary>
	internal sealed class AnalogCrossbar : StandInFilter, IAMCrossbar
	{
		internal AnalogCrossbar() : base("Stand-in Analog Crossbar")
		{
		}
	}

	/// <summary>A compressor, decoder or converter passing frames through, or (refusing) one that never connects.</summary>
	internal sealed class TransformFilter : StandInFilter
	{
		private readonly bool _connects;

		internal TransformFilter(string name, bool connects) : base(name)
		{
			_connects = connects;
			AddPin("Input", PinDirection.Input);
			AddPin("Output", PinDirection.Output);
		}

		internal override bool Accepts(StandInPin input, VideoFormat format)
		{
			return _connects && base.Accepts(input, format);
		}
	}

	/// <summary>Copies its input to the Capture output (first) and the Preview output (second).</summary>
	public class SmartTee : StandInFilter
	{
		public SmartTee() : base("Smart Tee")
		{
			AddPin("Input", PinDirection.Input);
			AddPin("Capture", PinDirection.Output, PinCategory.Capture);
			AddPin("Preview", PinDirection.Output, PinCategory.Preview);
		}
	}

	/// <summary>
	/// Passes frames on in the RGB type set with SetMediaType (converting 24/32 bits) and keeps the
	/// last one when buffering.
	/// </summary>
	public class SampleGrabber : StandInFilter, ISampleGrabber
	{
		private Guid _major = Guid.Empty, _sub = Guid.Empty;
		private bool _buffer, _oneShot, _shot;
		private Frame _last;

		public SampleGrabber() : base("Sample Grabber")
		{
			AddPin("Input", PinDirection.Input);
			AddPin("Output", PinDirection.Output);
		}

		private VideoFormat Converted(VideoFormat format)
		{
			if (format == null)
				return null;
			if (_sub == MediaSubType.RGB24)
				return format.WithBitCount(24);
			if (_sub == MediaSubType.RGB32)
				return format.WithBitCount(32);
			return format;
		}

		internal override bool Accepts(StandInPin input, VideoFormat format)
		{
			if (_major != Guid.Empty && format.MajorType != _major)
				return false;
			if (_sub != Guid.Empty && _sub != MediaSubType.RGB24 && _sub != MediaSubType.RGB32 && format.SubType != _sub)
				return false;
			return base.Accepts(input, format);
		}

		internal override VideoFormat OfferedFormat(StandInPin output)
		{
			return Converted(base.OfferedFormat(output));
		}

		internal override void StateChanged(FilterState from, FilterState to)
		{
			if (from == FilterState.Stopped)
				_shot = false;
		}

		internal override void Receive(StandInPin input, Frame frame)
		{
			if (_oneShot && _shot)
				return;
			frame = frame.ConvertTo(Converted(frame.Format).BitCount);
			if (_buffer)
				_last = frame;
			_shot = true;
			Deliver(frame);
		}

		public int SetOneShot(bool oneShot)
		{
			_oneShot = oneShot;
			return HResult.S_OK;
		}

		public int SetMediaType(AMMediaType pmt)
		{
			_major = pmt == null ? Guid.Empty : pmt.majorType;
			_sub = pmt == null ? Guid.Empty : pmt.subType;
			return HResult.S_OK;
		}

		public int GetConnectedMediaType(AMMediaType pmt)
		{
			if (pmt == null)
				return HResult.E_POINTER;
			StandInPin input = FirstPin(PinDirection.Input, false);
			if (input.Peer == null)
				return HResult.VFW_E_NOT_CONNECTED;
			Converted(input.Format).ToMediaType(pmt);
			return HResult.S_OK;
		}

		public int SetBufferSamples(bool bufferThem)
		{
			_buffer = bufferThem;
			if (!bufferThem)
				_last = null;
			return HResult.S_OK;
		}

		/// <summary>With a null buffer only the size is given; the bytes are the DIB rows, bottom-up.</summary>
		public int GetCurrentBuffer(ref int pBufferSize, IntPtr pBuffer)
		{
			if (!_buffer)
				return HResult.E_INVALIDARG;
			Frame last = _last;
			if (last == null)
				return HResult.VFW_E_WRONG_STATE;
			if (pBuffer == IntPtr.Zero)
			{
				pBufferSize = last.Data.Length;
				return HResult.S_OK;
			}
			if (pBufferSize < last.Data.Length)
				return unchecked((int)0x8007000E); // E_OUTOFMEMORY
			System.Runtime.InteropServices.Marshal.Copy(last.Data, 0, pBuffer, last.Data.Length);
			pBufferSize = last.Data.Length;
			return HResult.S_OK;
		}
	}
}
