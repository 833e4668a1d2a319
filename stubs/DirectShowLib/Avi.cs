// Stand-in for DirectShow's AVI file source (File Source (Async.) + AVI Splitter), the AVI Mux and
// the File Writer: uncompressed 24/32-bit video AVI files are read and written.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace DirectShowLib
{
	/// <summary>One stream of an AVI file as its strh/strf headers give it.</summary>
	internal sealed class AviStream
	{
		public string Type = "";
		public int Scale, Rate;
		public int Width, Height, BitCount, Compression;
	}

	/// <summary>
	/// An AVI file's headers and the places of the first video stream's frames. The file is opened
	/// only while it is read, so it can be deleted or replaced between reads.
	/// </summary>
	internal sealed class AviFile
	{
		public readonly string Path;
		public readonly List<AviStream> Streams = new List<AviStream>();
		public readonly List<long> FrameOffsets = new List<long>();
		public readonly List<int> FrameSizes = new List<int>();
		private int _videoStream = -1;

		private AviFile(string path)
		{
			Path = path;
		}

		public AviStream Video { get { return _videoStream < 0 ? null : Streams[_videoStream]; } }

		private static FileStream OpenRead(string path)
		{
			return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
		}

		private static string FourCC(BinaryReader r)
		{
			return Encoding.ASCII.GetString(r.ReadBytes(4));
		}

		/// <summary>Reads the headers and the frame index; null if the file is not a RIFF AVI.</summary>
		public static AviFile Read(string path)
		{
			using (FileStream fs = OpenRead(path))
			using (BinaryReader r = new BinaryReader(fs))
			{
				if (fs.Length < 12 || FourCC(r) != "RIFF")
					return null;
				r.ReadInt32();
				if (FourCC(r) != "AVI ")
					return null;
				AviFile avi = new AviFile(path);
				avi.ReadChunks(r, fs.Length, false);
				return avi;
			}
		}

		private void ReadChunks(BinaryReader r, long end, bool inMovi)
		{
			Stream s = r.BaseStream;
			while (s.Position + 8 <= end)
			{
				string id = FourCC(r);
				long size = r.ReadUInt32();
				long data = s.Position, next = Math.Min(end, data + size + (size & 1));
				if (id == "LIST" && size >= 4)
				{
					string type = FourCC(r);
					if (type == "hdrl" || type == "strl" || type == "movi" || type == "rec ")
						ReadChunks(r, Math.Min(end, data + size), inMovi || type == "movi");
				}
				else if (id == "strh" && size >= 36)
				{
					AviStream stream = new AviStream { Type = FourCC(r) };
					r.ReadBytes(16);
					stream.Scale = r.ReadInt32();
					stream.Rate = r.ReadInt32();
					Streams.Add(stream);
				}
				else if (id == "strf" && Streams.Count > 0 && Streams[Streams.Count - 1].Type == "vids" && size >= 40)
				{
					AviStream stream = Streams[Streams.Count - 1];
					r.ReadInt32();
					stream.Width = r.ReadInt32();
					stream.Height = r.ReadInt32();
					r.ReadInt16();
					stream.BitCount = r.ReadInt16();
					stream.Compression = r.ReadInt32();
					if (_videoStream < 0)
						_videoStream = Streams.Count - 1;
				}
				else if (inMovi && _videoStream >= 0 && id.Length == 4 && id.StartsWith(_videoStream.ToString("00")) && (id.EndsWith("db") || id.EndsWith("dc")))
				{
					FrameOffsets.Add(data);
					FrameSizes.Add((int)size);
				}
				s.Position = next;
			}
		}

		public byte[] ReadFrame(int index, int imageSize)
		{
			byte[] data = new byte[imageSize];
			using (FileStream fs = OpenRead(Path))
			{
				fs.Position = FrameOffsets[index];
				int want = Math.Min(imageSize, FrameSizes[index]), got = 0, n;
				while (got < want && (n = fs.Read(data, got, want - got)) > 0)
					got += n;
			}
			return data;
		}
	}

	/// <summary>
	/// The source for an AVI file's first video stream when it is uncompressed RGB (24 or 32 bits):
	/// it cues the frame at its position when paused and plays at the stream's rate times the
	/// playback rate (negative steps backwards) while running.
	/// </summary>
	internal sealed class AviFileSource : StandInFilter, ISeekableSource
	{
		private readonly AviFile _file;
		private readonly VideoFormat _format;
		private readonly bool _topDown;
		private readonly double _fps;
		private double _rate = 1;
		private double _startPosition;
		private long _startTicks;
		private int _lastFrame = -1;
		private int _generation;
		private bool _streaming;

		private AviFileSource(AviFile file) : base(file.Path)
		{
			_file = file;
			AviStream video = file.Video;
			_fps = (double)video.Rate / video.Scale;
			_topDown = video.Height < 0;
			_format = VideoFormat.Rgb(video.Width, Math.Abs(video.Height), video.BitCount, (long)Math.Round(10000000.0 / _fps));
			AddPin("Output", PinDirection.Output);
		}

		internal static int Open(string path, out AviFileSource source)
		{
			source = null;
			AviFile file;
			try
			{
				file = AviFile.Read(path);
			}
			catch (FileNotFoundException)
			{
				return HResult.FileNotFound;
			}
			catch (DirectoryNotFoundException)
			{
				return HResult.FileNotFound;
			}
			catch (UnauthorizedAccessException)
			{
				return HResult.AccessDenied;
			}
			catch (IOException)
			{
				return HResult.VFW_E_INVALID_FILE_FORMAT;
			}
			if (file == null)
				return HResult.VFW_E_INVALID_FILE_FORMAT;
			AviStream video = file.Video;
			if (video == null || video.Compression != 0 || (video.BitCount != 24 && video.BitCount != 32)
				|| video.Width <= 0 || video.Height == 0 || video.Scale <= 0 || video.Rate <= 0 || file.FrameOffsets.Count == 0)
				return HResult.VFW_E_UNSUPPORTED_STREAM;
			source = new AviFileSource(file);
			return HResult.S_OK;
		}

		internal override VideoFormat OfferedFormat(StandInPin output)
		{
			return _format;
		}

		public double Duration { get { return _file.FrameOffsets.Count / _fps; } }

		public double Position
		{
			get
			{
				lock (Engine.Lock)
					return PositionWhen(State == FilterState.Running);
			}
		}

		private double PositionWhen(bool running)
		{
			double position = _startPosition;
			if (running)
				position += (double)(Stopwatch.GetTimestamp() - _startTicks) / Stopwatch.Frequency * _rate;
			return Math.Max(0, Math.Min(Duration, position));
		}

		/// <summary>While running, play goes on from the new position (again, if it had reached an end).</summary>
		public void Seek(double seconds)
		{
			_startPosition = Math.Max(0, Math.Min(Duration, seconds));
			_startTicks = Stopwatch.GetTimestamp();
			_lastFrame = -1;
			if (State == FilterState.Running && !_streaming)
				StartStreaming();
		}

		public int SetRate(double rate)
		{
			if (rate == 0 || double.IsNaN(rate) || double.IsInfinity(rate))
				return HResult.E_INVALIDARG;
			lock (Engine.Lock)
			{
				Seek(Position);
				_rate = rate;
			}
			return HResult.S_OK;
		}

		private int FrameAt(double position)
		{
			return Math.Max(0, Math.Min(_file.FrameOffsets.Count - 1, (int)Math.Floor(position * _fps + 1e-6)));
		}

		public void Cue()
		{
			SendFrame(FrameAt(Position));
		}

		private void SendFrame(int index)
		{
			byte[] data;
			try
			{
				data = _file.ReadFrame(index, _format.ImageSize);
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				return;
			}
			if (_topDown)
			{
				byte[] flipped = new byte[data.Length];
				for (int y = 0; y < _format.Height; y++)
					Buffer.BlockCopy(data, y * _format.Stride, flipped, (_format.Height - 1 - y) * _format.Stride, _format.Stride);
				data = flipped;
			}
			_lastFrame = index;
			Deliver(new Frame(_format, data));
		}

		internal override void StateChanged(FilterState from, FilterState to)
		{
			if (from == FilterState.Running)
				Seek(PositionWhen(true));
			if (to == FilterState.Running)
			{
				_startTicks = Stopwatch.GetTimestamp();
				StartStreaming();
			}
		}

		private void StartStreaming()
		{
			_streaming = true;
			new Thread(Stream) { IsBackground = true, Name = "Stand-in file source" }.Start(++_generation);
		}

		/// <summary>
		/// Plays until the graph leaves Running or the position reaches an end of the file; an error
		/// downstream aborts the stream (DirectShow's EC_ERRORABORT).
		/// </summary>
		private void Stream(object generation)
		{
			try
			{
				int wait;
				while ((wait = Push((int)generation)) >= 0)
					Thread.Sleep(wait);
			}
			catch (Exception)
			{
				_streaming = false;
			}
		}

		/// <summary>Sends the frame now due; returns the milliseconds to the next one, or -1 to end.</summary>
		private int Push(int generation)
		{
			lock (Engine.Lock)
			{
				if (State != FilterState.Running || generation != _generation)
					return -1;
				double position = Position;
				int frame = FrameAt(position);
				if (frame != _lastFrame)
					SendFrame(frame);
				if (_rate > 0 ? position >= Duration : position <= 0)
				{
					_streaming = false;
					return -1;
				}
				double next = (_rate > 0 ? frame + 1 : frame) / _fps;
				double wait = (next - position) / _rate * 1000;
				return (int)Math.Max(2, Math.Min(40, Math.Abs(wait)));
			}
		}
	}

	/// <summary>Writes an uncompressed video AVI to a stream: headers first, frames as they come, the index and sizes at the end.</summary>
	internal sealed class AviWriter
	{
		private readonly Stream _out;
		private readonly VideoFormat _format;
		private readonly List<int> _sizes = new List<int>();
		private long _riff, _avihFrames, _strhLength, _movi, _moviData;

		public AviWriter(Stream output, VideoFormat format)
		{
			_out = output;
			_format = format;
			int microSecPerFrame = (int)Math.Max(1, format.AvgTimePerFrame / 10);
			BinaryWriter w = new BinaryWriter(_out, Encoding.ASCII);
			w.Write(Encoding.ASCII.GetBytes("RIFF"));
			_riff = _out.Position;
			w.Write(0);
			w.Write(Encoding.ASCII.GetBytes("AVI LIST"));
			w.Write(4 + (8 + 56) + (8 + 4 + (8 + 56) + (8 + 40)));
			w.Write(Encoding.ASCII.GetBytes("hdrlavih"));
			w.Write(56);
			w.Write(microSecPerFrame);
			w.Write((int)Math.Min(int.MaxValue, (long)format.ImageSize * 1000000 / microSecPerFrame));
			w.Write(0);
			w.Write(0x10); // AVIF_HASINDEX
			_avihFrames = _out.Position;
			w.Write(0);
			w.Write(0);
			w.Write(1);
			w.Write(format.ImageSize);
			w.Write(format.Width);
			w.Write(format.Height);
			w.Write(new byte[16]);
			w.Write(Encoding.ASCII.GetBytes("LIST"));
			w.Write(4 + (8 + 56) + (8 + 40));
			w.Write(Encoding.ASCII.GetBytes("strlstrh"));
			w.Write(56);
			w.Write(Encoding.ASCII.GetBytes("vidsDIB "));
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write(microSecPerFrame); // scale
			w.Write(1000000); // rate
			w.Write(0);
			_strhLength = _out.Position;
			w.Write(0);
			w.Write(format.ImageSize);
			w.Write(-1);
			w.Write(0);
			w.Write((short)0);
			w.Write((short)0);
			w.Write((short)format.Width);
			w.Write((short)format.Height);
			w.Write(Encoding.ASCII.GetBytes("strf"));
			w.Write(40);
			w.Write(40);
			w.Write(format.Width);
			w.Write(format.Height);
			w.Write((short)1);
			w.Write((short)format.BitCount);
			w.Write(0);
			w.Write(format.ImageSize);
			w.Write(new byte[16]);
			w.Write(Encoding.ASCII.GetBytes("LIST"));
			_movi = _out.Position;
			w.Write(0);
			w.Write(Encoding.ASCII.GetBytes("movi"));
			_moviData = _out.Position;
			w.Flush();
			_out.Flush();
		}

		public void Add(Frame frame)
		{
			byte[] data = frame.ConvertTo(_format.BitCount).Data;
			BinaryWriter w = new BinaryWriter(_out, Encoding.ASCII);
			w.Write(Encoding.ASCII.GetBytes("00db"));
			w.Write(data.Length);
			w.Write(data);
			if ((data.Length & 1) != 0)
				w.Write((byte)0);
			w.Flush();
			_out.Flush();
			_sizes.Add(data.Length);
		}

		/// <summary>Appends idx1 and fills in the sizes and frame counts.</summary>
		public void Finish()
		{
			BinaryWriter w = new BinaryWriter(_out, Encoding.ASCII);
			long moviEnd = _out.Position;
			w.Write(Encoding.ASCII.GetBytes("idx1"));
			w.Write(_sizes.Count * 16);
			long offset = 4;
			foreach (int size in _sizes)
			{
				w.Write(Encoding.ASCII.GetBytes("00db"));
				w.Write(0x10); // AVIIF_KEYFRAME
				w.Write((int)offset);
				w.Write(size);
				offset += 8 + size + (size & 1);
			}
			long end = _out.Position;
			Patch(w, _riff, end - 8);
			Patch(w, _avihFrames, _sizes.Count);
			Patch(w, _strhLength, _sizes.Count);
			Patch(w, _movi, moviEnd - _moviData + 4);
			_out.Position = end;
			w.Flush();
			_out.Flush();
		}

		private void Patch(BinaryWriter w, long at, long value)
		{
			_out.Position = at;
			w.Write((int)value);
		}
	}

	/// <summary>Multiplexes one video input into an AVI byte stream for the file writer.</summary>
	internal sealed class AviMux : StandInFilter
	{
		private AviWriter _writer;

		internal AviMux() : base("AVI Mux")
		{
			AddPin("Input 01", PinDirection.Input);
			AddPin("AVI Out", PinDirection.Output);
		}

		internal override VideoFormat OfferedFormat(StandInPin output)
		{
			return VideoFormat.ByteStream();
		}

		private FileWriter Writer
		{
			get
			{
				StandInPin peer = FirstPin(PinDirection.Output, false).Peer;
				return peer == null ? null : peer.Filter as FileWriter;
			}
		}

		internal override void StateChanged(FilterState from, FilterState to)
		{
			StandInPin input = FirstPin(PinDirection.Input, false);
			if (from == FilterState.Stopped && input.Peer != null && Writer != null)
			{
				Stream stream = Writer.Open();
				_writer = stream == null ? null : new AviWriter(stream, input.Format);
			}
			else if (to == FilterState.Stopped && _writer != null)
			{
				try
				{
					_writer.Finish();
				}
				catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
				{
				}
				_writer = null;
			}
		}

		internal override void Receive(StandInPin input, Frame frame)
		{
			if (_writer == null)
				return;
			try
			{
				_writer.Add(frame);
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
			{
				_writer = null;
			}
		}
	}

	/// <summary>Writes the byte stream to its file: created when the graph leaves Stopped, closed when it stops.</summary>
	internal sealed class FileWriter : StandInFilter, IFileSinkFilter
	{
		private readonly string _path;
		private FileStream _stream;

		internal FileWriter(string path) : base("File Writer")
		{
			_path = path;
			AddPin("in", PinDirection.Input);
		}

		internal override bool Accepts(StandInPin input, VideoFormat format)
		{
			return format.MajorType == MediaType.Stream;
		}

		internal override void StateChanged(FilterState from, FilterState to)
		{
			if (from == FilterState.Stopped && _stream == null)
			{
				try
				{
					_stream = new FileStream(_path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete);
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
				{
					_stream = null;
				}
			}
			else if (to == FilterState.Stopped && _stream != null)
			{
				_stream.Dispose();
				_stream = null;
			}
		}

		/// <summary>The open file, for the mux upstream; null when it could not be created.</summary>
		internal Stream Open()
		{
			return _stream;
		}
	}
}
