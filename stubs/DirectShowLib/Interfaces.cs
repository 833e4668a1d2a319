// Stand-in for DirectShowLib (the .NET declarations of Windows DirectShow), which is not served
// here: the interfaces, data types and helpers the project calls, in the shapes its callers use.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	public enum PinDirection { Input, Output }

	[Flags]
	public enum AnalogVideoStandard
	{
		None = 0x00000000,
		NTSC_M = 0x00000001,
		NTSC_M_J = 0x00000002,
		NTSC_433 = 0x00000004,
		PAL_B = 0x00000010,
		PAL_D = 0x00000020,
		PAL_G = 0x00000040,
		PAL_H = 0x00000080,
		PAL_I = 0x00000100,
		PAL_M = 0x00000200,
		PAL_N = 0x00000400,
		PAL_60 = 0x00000800,
		SECAM_B = 0x00001000,
		SECAM_D = 0x00002000,
		SECAM_G = 0x00004000,
		SECAM_H = 0x00008000,
		SECAM_K = 0x00010000,
		SECAM_K1 = 0x00020000,
		SECAM_L = 0x00040000,
		SECAM_L1 = 0x00080000,
		PAL_N_COMBO = 0x00100000
	}

	public enum OABool { False = 0, True = -1 }

	[Flags]
	public enum WindowStyle { Child = 0x40000000, ClipChildren = 0x02000000, ClipSiblings = 0x04000000 }

	public enum VMR9Mode { Windowed = 1, Windowless = 2, Renderless = 4 }

	public enum VMRMode { Windowed = 1, Windowless = 2, Renderless = 4 }

	public enum VMR9AspectRatioMode { None, LetterBox }

	public enum VMRAspectRatioMode { None, LetterBox }

	public enum VfwCompressDialogs { Config = 1, About = 2, QueryConfig = 4, QueryAbout = 8 }

	[StructLayout(LayoutKind.Sequential)]
	public class AMMediaType
	{
		public Guid majorType;
		public Guid subType;
		public Guid formatType;
		public int formatSize;
		public IntPtr formatPtr;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class BitmapInfoHeader
	{
		public int Size;
		public int Width;
		public int Height;
		public short Planes;
		public short BitCount;
		public int Compression;
		public int ImageSize;
		public int XPelsPerMeter;
		public int YPelsPerMeter;
		public int ClrUsed;
		public int ClrImportant;
	}

	[StructLayout(LayoutKind.Sequential)]
	public class DsRect
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		public static DsRect FromRectangle(Rectangle r)
		{
			return new DsRect { left = r.Left, top = r.Top, right = r.Right, bottom = r.Bottom };
		}

		public Rectangle ToRectangle()
		{
			return Rectangle.FromLTRB(left, top, right, bottom);
		}
	}

	/// <summary>VIDEOINFOHEADER: source and target rectangles, rates, frame time (100 ns units) and the bitmap header.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public class VideoInfoHeader
	{
		public DsRect SrcRect = new DsRect();
		public DsRect TargetRect = new DsRect();
		public int BitRate;
		public int BitErrorRate;
		public long AvgTimePerFrame;
		public BitmapInfoHeader BmiHeader = new BitmapInfoHeader();
	}

	public struct FilterInfo
	{
		public string achName;
		public IFilterGraph pGraph;
	}

	public struct PinInfo
	{
		public IBaseFilter filter;
		public PinDirection dir;
		public string name;
	}

	public struct DsCAUUID
	{
		public int cElems;
		public IntPtr pElems;
	}

	public class DsGuid
	{
		private Guid _guid;

		public DsGuid() { _guid = Guid.Empty; }

		public DsGuid(Guid g) { _guid = g; }

		public static implicit operator DsGuid(Guid g) { return new DsGuid(g); }

		public static implicit operator Guid(DsGuid g) { return g == null ? Guid.Empty : g._guid; }

		public override string ToString() { return _guid.ToString(); }
	}

	public class DsLong
	{
		private long _value;

		public DsLong(long value) { _value = value; }

		public static implicit operator DsLong(long l) { return new DsLong(l); }

		public static implicit operator long(DsLong l) { return l._value; }
	}

	public class DsROTEntry : IDisposable
	{
		public DsROTEntry(IFilterGraph graph) { }

		public void Dispose() { }
	}

	[Guid("56a86895-0ad4-11ce-b03a-0020af0ba770")]
	public interface IBaseFilter
	{
		int EnumPins(out IEnumPins ppEnum);
		int QueryFilterInfo(out FilterInfo pInfo);
	}

	[Guid("56a86891-0ad4-11ce-b03a-0020af0ba770")]
	public interface IPin
	{
		int QueryDirection(out PinDirection pPinDir);
		int QueryPinInfo(out PinInfo pInfo);
		int EnumMediaTypes(out IEnumMediaTypes ppEnum);
		int ConnectionMediaType(AMMediaType pmt);
	}

	[Guid("56a86892-0ad4-11ce-b03a-0020af0ba770")]
	public interface IEnumPins
	{
		int Next(int cPins, IPin[] ppPins, out int pcFetched);
	}

	[Guid("56a86893-0ad4-11ce-b03a-0020af0ba770")]
	public interface IEnumFilters
	{
		int Next(int cFilters, IBaseFilter[] ppFilter, out int pcFetched);
	}

	[Guid("89c31040-846b-11ce-97d3-00aa0055595a")]
	public interface IEnumMediaTypes
	{
		int Next(int cMediaTypes, AMMediaType[] ppMediaTypes, out int pcFetched);
	}

	[Guid("56a8689f-0ad4-11ce-b03a-0020af0ba770")]
	public interface IFilterGraph
	{
	}

	[Guid("56a868a9-0ad4-11ce-b03a-0020af0ba770")]
	public interface IGraphBuilder : IFilterGraph
	{
		int AddFilter(IBaseFilter pFilter, string pName);
		int RemoveFilter(IBaseFilter pFilter);
		int AddSourceFilter(string lpcwstrFileName, string lpcwstrFilterName, out IBaseFilter ppFilter);
		int Render(IPin ppinOut);
		int Connect(IPin ppinOut, IPin ppinIn);
		int EnumFilters(out IEnumFilters ppEnum);
	}

	[Guid("56a868b1-0ad4-11ce-b03a-0020af0ba770")]
	public interface IMediaControl
	{
		int Run();
		int Pause();
		int Stop();
		int StopWhenReady();
	}

	[Guid("56a868b6-0ad4-11ce-b03a-0020af0ba770")]
	public interface IMediaEvent
	{
	}

	[Guid("56a868b2-0ad4-11ce-b03a-0020af0ba770")]
	public interface IMediaPosition
	{
		int get_Duration(out double pLength);
		int put_CurrentPosition(double llTime);
		int get_CurrentPosition(out double pllTime);
		int put_Rate(double dRate);
	}

	[Guid("56a868b4-0ad4-11ce-b03a-0020af0ba770")]
	public interface IVideoWindow
	{
		int put_WindowStyle(WindowStyle windowStyle);
		int put_Visible(OABool visible);
		int SetWindowPosition(int left, int top, int width, int height);
		int put_Owner(IntPtr owner);
	}

	[Guid("1bd0ecb0-f8e2-11ce-aac6-0020af0b99a3")]
	public interface IQualProp
	{
		int get_FramesDrawn(out int pcFramesDrawn);
		int get_AvgFrameRate(out int piAvgFrameRate);
	}

	[Guid("6b652fff-11fe-4fce-92ad-0266b5d7c78f")]
	public interface ISampleGrabber
	{
		int SetOneShot(bool oneShot);
		int SetMediaType(AMMediaType pmt);
		int GetConnectedMediaType(AMMediaType pmt);
		int SetBufferSamples(bool bufferThem);
		int GetCurrentBuffer(ref int pBufferSize, IntPtr pBuffer);
	}

	[Guid("a2104830-7c70-11cf-8bce-00aa00a3f1a6")]
	public interface IFileSinkFilter
	{
	}

	[Guid("93e5a4e0-2d50-11d2-abfa-00a0c9c6e38d")]
	public interface ICaptureGraphBuilder2
	{
		int SetFiltergraph(IGraphBuilder pfg);
		int SetOutputFileName(Guid pType, string lpstrFile, out IBaseFilter ppbf, out IFileSinkFilter ppSink);
		int FindInterface(DsGuid pCategory, DsGuid pType, IBaseFilter pbf, Guid riid, out object ppint);
		int RenderStream(DsGuid PinCategory, DsGuid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
		int FindPin(object pSource, PinDirection pindir, DsGuid PinCategory, DsGuid MediaType, bool fUnconnected, int ZeroBasedIndex, out IPin ppPin);
	}

	[Guid("5a804648-4f66-4867-9c43-4f5c822cf1b8")]
	public interface IVMRFilterConfig9
	{
		int SetNumberOfStreams(int dwMaxStreams);
		int SetRenderingMode(VMR9Mode Mode);
	}

	[Guid("9e5530c5-7034-48b4-bb46-0b8a6efc8e36")]
	public interface IVMRFilterConfig
	{
		int SetNumberOfStreams(int dwMaxStreams);
		int SetRenderingMode(VMRMode Mode);
	}

	[Guid("8f537d09-f85e-4414-b23b-502e54c79927")]
	public interface IVMRWindowlessControl9
	{
		int SetVideoPosition(DsRect lpSRCRect, DsRect lpDSTRect);
		int SetAspectRatioMode(VMR9AspectRatioMode AspectRatioMode);
		int SetVideoClippingWindow(IntPtr hwnd);
		int RepaintVideo(IntPtr hwnd, IntPtr hdc);
		int GetCurrentImage(out IntPtr lpDib);
	}

	[Guid("0eb1088c-4dcd-46f0-878f-39dae86a51b7")]
	public interface IVMRWindowlessControl
	{
		int SetVideoPosition(DsRect lpSRCRect, DsRect lpDSTRect);
		int SetAspectRatioMode(VMRAspectRatioMode AspectRatioMode);
		int SetVideoClippingWindow(IntPtr hwnd);
		int RepaintVideo(IntPtr hwnd, IntPtr hdc);
		int GetCurrentImage(out IntPtr lpDib);
	}

	[Guid("c6e13350-30ac-11d0-a18c-00a0c9118956")]
	public interface IAMAnalogVideoDecoder
	{
		int get_AvailableTVFormats(out AnalogVideoStandard lAnalogVideoStandard);
		int put_TVFormat(AnalogVideoStandard lAnalogVideoStandard);
		int get_TVFormat(out AnalogVideoStandard plAnalogVideoStandard);
	}

	[Guid("c6e13344-30ac-11d0-a18c-00a0c9118956")]
	public interface IAMDroppedFrames
	{
		int GetNumDropped(out int plDropped);
		int GetNumNotDropped(out int plNotDropped);
	}

	[Guid("36b73881-c2c8-11cf-8b46-00805f6cef60")]
	public interface IAMStreamControl
	{
		int StartAt(DsLong ptStart, int dwCookie);
	}

	[Guid("d8d715a3-6e5e-11d0-b3f0-00aa003761c5")]
	public interface IAMVfwCompressDialogs
	{
		int ShowDialog(VfwCompressDialogs iDialog, IntPtr hwnd);
	}

	[Guid("b196b28b-bab4-101a-b69c-00aa00341d07")]
	public interface ISpecifyPropertyPages
	{
		int GetPages(out DsCAUUID pPages);
	}

	[Guid("c6e13380-30ac-11d0-a18c-00a0c9118956")]
	public interface IAMCrossbar
	{
	}

	public static class FilterCategory
	{
		public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
		public static readonly Guid VideoCompressorCategory = new Guid("33d9a760-90c8-11d0-bd43-00a0c911ce86");
		public static readonly Guid LegacyAmFilterCategory = new Guid("083863f1-70de-11d0-bd40-00a0c911ce86");
	}

	public static class PinCategory
	{
		public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
		public static readonly Guid Preview = new Guid("fb6c4282-0353-11d1-905f-0000c0cc16ba");
	}

	public static class MediaType
	{
		public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
		public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00aa00389b71");
		public static readonly Guid Stream = new Guid("e436eb83-524f-11ce-9f53-0020af0ba770");
	}

	public static class MediaSubType
	{
		public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
		public static readonly Guid RGB32 = new Guid("e436eb7e-524f-11ce-9f53-0020af0ba770");
		public static readonly Guid Avi = new Guid("e436eb88-524f-11ce-9f53-0020af0ba770");
	}

	public static class FormatType
	{
		public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
	}

	public static class FindDirection
	{
		public static readonly Guid UpstreamOnly = new Guid("ac798be0-98e3-11d1-b3f1-00aa003761c5");
		public static readonly Guid DownstreamOnly = new Guid("ac798be1-98e3-11d1-b3f1-00aa003761c5");
	}

	public static class PropSetID
	{
		public static readonly Guid DroppedFrames = new Guid("c6e13344-30ac-11d0-a18c-00a0c9118956");
	}
}

namespace DirectShowLib.BDA
{
	/// <summary>Holds the namespace the project names in a using directive; nothing in it is called.</summary>
	internal static class NamespaceMarker { }
}

namespace DirectShowLib.SBE
{
	/// <summary>Holds the namespace the project names in a using directive; nothing in it is called.</summary>
	internal static class NamespaceMarker { }
}
