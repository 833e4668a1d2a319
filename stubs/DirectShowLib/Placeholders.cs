// TEMPORARY compile placeholders: to be replaced by the working stand-in.
using System;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
	[ComImport, Guid("5d0c6a8e-2f41-4c55-9d3e-7a1b2c3d4e5f")]
	public class DsComObject { }

	public class FilterGraph : DsComObject { }
	public class CaptureGraphBuilder2 : DsComObject { }
	public class SampleGrabber : DsComObject { }
	public class SmartTee : DsComObject { }
	public class VideoMixingRenderer9 : DsComObject { }
	public class VideoMixingRenderer : DsComObject { }

	public class DsMoniker
	{
		public void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult) { ppvResult = null; }
	}

	public class DsDevice
	{
		public string Name { get; }
		public DsMoniker Mon { get; }
		public static DsDevice[] GetDevicesOfCat(Guid category) { return new DsDevice[0]; }
	}

	public static class DsError
	{
		public static void ThrowExceptionForHR(int hr) { if (hr < 0) Marshal.ThrowExceptionForHR(hr); }
		public static string GetErrorText(int hr) { return "HRESULT 0x" + hr.ToString("X8"); }
	}

	public static class DsUtils
	{
		public static void FreeAMMediaType(AMMediaType mt) { }
		public static Guid GetPinCategory(IPin pin) { return Guid.Empty; }
	}

	public static class DsFindPin
	{
		public static IPin ByDirection(IBaseFilter filter, PinDirection dir, int index) { return null; }
	}

	[Guid("9E3DE05D-0DDC-4d85-86F4-E30639C4BABC")]
	public interface IUMVideoOverlay
	{
		int put_Text(int id, int reserved, string text);
		int put_TextPos(int id, int x, int y);
		int put_TextColor(int id, int colorref, int alpha);
		int put_ShowText(int id, bool show);
		int put_TextFont(int id, string font, int size, int style);
		int put_TextAlignment(int id, int align);
		int put_Image(int id, string file);
		int put_ImagePos(int id, int x, int y);
		int put_ImageAlpha(int id, int alpha);
		int put_ImageSize(int id, int width, int height);
		int put_ShowImage(int id, bool show);
	}
}

namespace DirectShowLib.GDCL
{
	public enum EFormatType { MuxInputs, Uncompressed, Any }

	public interface IGmfBridgeController
	{
		int AddStream(bool bVideo, EFormatType AllowedTypes, bool bDiscardUnconnected);
		int InsertSinkFilter(DirectShowLib.IGraphBuilder pGraph, out DirectShowLib.IBaseFilter ppFilter);
		int InsertSourceFilter(DirectShowLib.IBaseFilter pUnkSourceGraphSinkFilter, DirectShowLib.IGraphBuilder pRenderGraph, out DirectShowLib.IBaseFilter ppFilter);
		int BridgeGraphs(DirectShowLib.IBaseFilter pSourceGraphSinkFilter, DirectShowLib.IBaseFilter pRenderGraphSourceFilter);
	}

	public class GMFBridgeController : DirectShowLib.DsComObject { }
}
