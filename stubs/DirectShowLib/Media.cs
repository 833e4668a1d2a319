// Stand-in for DirectShow's media types and samples: the video formats and frames the stand-in's
// filters pass along (uncompressed RGB, stored bottom-up as Windows DIBs are).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	/// <summary>A connection's media type: uncompressed RGB video of a size and rate, or a byte stream.</summary>
	internal sealed class VideoFormat
	{
		public Guid MajorType = MediaType.Video;
		public Guid SubType = MediaSubType.RGB32;
		public int Width;
		public int Height;
		public int BitCount = 32;
		/// <summary>100 ns units per frame, e.g. 400000 at 25 fps.</summary>
		public long AvgTimePerFrame;

		public static VideoFormat Rgb(int width, int height, int bitCount, long avgTimePerFrame)
		{
			return new VideoFormat
			{
				SubType = bitCount == 24 ? MediaSubType.RGB24 : MediaSubType.RGB32,
				Width = width,
				Height = height,
				BitCount = bitCount,
				AvgTimePerFrame = avgTimePerFrame
			};
		}

		public static VideoFormat ByteStream()
		{
			return new VideoFormat { MajorType = MediaType.Stream, SubType = MediaSubType.Avi, BitCount = 0 };
		}

		public bool IsVideo { get { return MajorType == MediaType.Video; } }

		public int Stride { get { return (Width * BitCount / 8 + 3) & ~3; } }

		public int ImageSize { get { return Stride * Height; } }

		public VideoFormat WithBitCount(int bitCount)
		{
			return Rgb(Width, Height, bitCount, AvgTimePerFrame);
		}

		/// <summary>Fills the caller's AMMediaType; the format block is CoTaskMem for DsUtils.FreeAMMediaType.</summary>
		public void ToMediaType(AMMediaType mt)
		{
			mt.majorType = MajorType;
			mt.subType = SubType;
			if (!IsVideo)
			{
				mt.formatType = Guid.Empty;
				mt.formatPtr = IntPtr.Zero;
				mt.formatSize = 0;
				return;
			}
			VideoInfoHeader vih = new VideoInfoHeader();
			vih.SrcRect.right = vih.TargetRect.right = Width;
			vih.SrcRect.bottom = vih.TargetRect.bottom = Height;
			vih.AvgTimePerFrame = AvgTimePerFrame;
			vih.BitRate = AvgTimePerFrame > 0 ? (int)Math.Min(int.MaxValue, ImageSize * 8L * 10000000L / AvgTimePerFrame) : 0;
			vih.BmiHeader.Size = 40;
			vih.BmiHeader.Width = Width;
			vih.BmiHeader.Height = Height;
			vih.BmiHeader.Planes = 1;
			vih.BmiHeader.BitCount = (short)BitCount;
			vih.BmiHeader.ImageSize = ImageSize;
			mt.formatType = FormatType.VideoInfo;
			mt.formatSize = Marshal.SizeOf(typeof(VideoInfoHeader));
			mt.formatPtr = Marshal.AllocCoTaskMem(mt.formatSize);
			Marshal.StructureToPtr(vih, mt.formatPtr, false);
		}
	}

	/// <summary>One video sample: DIB rows bottom-up in the format's layout. Filters never change a frame they pass on.</summary>
	internal sealed class Frame
	{
		public readonly VideoFormat Format;
		public readonly byte[] Data;

		public Frame(VideoFormat format, byte[] data)
		{
			Format = format;
			Data = data;
		}

		/// <summary>The same picture in 24 or 32 bits per pixel.</summary>
		public Frame ConvertTo(int bitCount)
		{
			if (Format.BitCount == bitCount)
				return this;
			VideoFormat to = Format.WithBitCount(bitCount);
			byte[] data = new byte[to.ImageSize];
			int fromBytes = Format.BitCount / 8, toBytes = bitCount / 8;
			for (int y = 0; y < Format.Height; y++)
			{
				int s = y * Format.Stride, d = y * to.Stride;
				for (int x = 0; x < Format.Width; x++, s += fromBytes, d += toBytes)
				{
					data[d] = Data[s];
					data[d + 1] = Data[s + 1];
					data[d + 2] = Data[s + 2];
				}
			}
			return new Frame(to, data);
		}

		/// <summary>An upright bitmap of the frame, reusing the given one when it has the same size and format.</summary>
		public Bitmap ToBitmap(Bitmap reuse = null)
		{
			PixelFormat pf = Format.BitCount == 24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppRgb;
			Bitmap bmp = reuse != null && reuse.Width == Format.Width && reuse.Height == Format.Height && reuse.PixelFormat == pf
				? reuse : new Bitmap(Format.Width, Format.Height, pf);
			BitmapData bd = bmp.LockBits(new Rectangle(0, 0, Format.Width, Format.Height), ImageLockMode.WriteOnly, pf);
			int rowBytes = Math.Min(Format.Stride, Math.Abs(bd.Stride));
			for (int y = 0; y < Format.Height; y++)
				Marshal.Copy(Data, (Format.Height - 1 - y) * Format.Stride, bd.Scan0 + y * bd.Stride, rowBytes);
			bmp.UnlockBits(bd);
			return bmp;
		}

		/// <summary>A frame of this format holding the picture of an upright bitmap of the same size.</summary>
		public Frame FromBitmap(Bitmap bmp)
		{
			PixelFormat pf = Format.BitCount == 24 ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppRgb;
			byte[] data = new byte[Format.ImageSize];
			BitmapData bd = bmp.LockBits(new Rectangle(0, 0, Format.Width, Format.Height), ImageLockMode.ReadOnly, pf);
			int rowBytes = Math.Min(Format.Stride, Math.Abs(bd.Stride));
			for (int y = 0; y < Format.Height; y++)
				Marshal.Copy(bd.Scan0 + y * bd.Stride, data, (Format.Height - 1 - y) * Format.Stride, rowBytes);
			bmp.UnlockBits(bd);
			return new Frame(Format, data);
		}
	}
}
