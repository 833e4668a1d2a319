// Stand-in for DirectShowLib's helpers (DsError, DsUtils, DsFindPin, DsDevice) and for the Windows
// COM base every DirectShow object has. The objects derive from one [ComImport] class, so Mono
// allocates them as COM objects (through the native CoCreateInstance of ../native/dshow.c) and
// Marshal.ReleaseComObject accepts them; their managed members run directly. Mono refuses field
// access on such an object from outside its own instance, so the stand-in's classes reach each
// other through methods and properties only.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: InternalsVisibleTo("DexterLib")]

namespace DirectShowLib
{
	[ComImport, Guid("5d0c6a8e-2f41-4c55-9d3e-7a1b2c3d4e5f")]
	public class DsComObject { }

	/// <summary>The HRESULTs the stand-in returns.</summary>
	internal static class HResult
	{
		public const int S_OK = 0;
		public const int S_FALSE = 1;
		public const int E_NOTIMPL = unchecked((int)0x80004001);
		public const int E_NOINTERFACE = unchecked((int)0x80004002);
		public const int E_POINTER = unchecked((int)0x80004003);
		public const int E_FAIL = unchecked((int)0x80004005);
		public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
		public const int E_INVALIDARG = unchecked((int)0x80070057);
		public const int FileNotFound = unchecked((int)0x80070002);
		public const int AccessDenied = unchecked((int)0x80070005);
		public const int VFW_E_INVALIDMEDIATYPE = unchecked((int)0x80040200);
		public const int VFW_E_ALREADY_CONNECTED = unchecked((int)0x80040204);
		public const int VFW_E_NO_ACCEPTABLE_TYPES = unchecked((int)0x80040207);
		public const int VFW_E_NOT_CONNECTED = unchecked((int)0x80040209);
		public const int VFW_E_NOT_FOUND = unchecked((int)0x80040216);
		public const int VFW_E_CANNOT_CONNECT = unchecked((int)0x80040217);
		public const int VFW_E_CANNOT_RENDER = unchecked((int)0x80040218);
		public const int VFW_E_WRONG_STATE = unchecked((int)0x80040227);
		public const int VFW_E_INVALID_FILE_FORMAT = unchecked((int)0x8004022F);
		public const int VFW_E_NOT_IN_GRAPH = unchecked((int)0x8004025F);
		public const int VFW_E_UNSUPPORTED_STREAM = unchecked((int)0x80040265);

		private static readonly Dictionary<int, string> Texts = new Dictionary<int, string>
		{
			{ S_OK, "No error." },
			{ S_FALSE, "Success, with a partial result." },
			{ E_NOTIMPL, "Not implemented." },
			{ E_NOINTERFACE, "No such interface supported." },
			{ E_POINTER, "Invalid pointer." },
			{ E_FAIL, "Unspecified error." },
			{ E_UNEXPECTED, "Catastrophic failure." },
			{ E_INVALIDARG, "The parameter is incorrect." },
			{ FileNotFound, "The system cannot find the file specified." },
			{ AccessDenied, "Access is denied." },
			{ VFW_E_INVALIDMEDIATYPE, "The specified media type is invalid." },
			{ VFW_E_ALREADY_CONNECTED, "An attempt was made to connect a pin that is already connected." },
			{ VFW_E_NO_ACCEPTABLE_TYPES, "There is no common media type between these pins." },
			{ VFW_E_NOT_CONNECTED, "The operation cannot be performed because the pins are not connected." },
			{ VFW_E_NOT_FOUND, "An object or name was not found." },
			{ VFW_E_CANNOT_CONNECT, "No combination of intermediate filters could be found to make the connection." },
			{ VFW_E_CANNOT_RENDER, "No combination of filters could be found to render the stream." },
			{ VFW_E_WRONG_STATE, "The operation could not be performed because the filter is in the wrong state." },
			{ VFW_E_INVALID_FILE_FORMAT, "The file format is invalid." },
			{ VFW_E_NOT_IN_GRAPH, "Cannot perform the requested function on an object that is not in the filter graph." },
			{ VFW_E_UNSUPPORTED_STREAM, "Cannot play back the file. The format is not supported." },
		};

		public static string Text(int hr)
		{
			string text;
			return Texts.TryGetValue(hr, out text) ? text : "Unknown error 0x" + hr.ToString("X8") + ".";
		}
	}

	public static class DsError
	{
		public static void ThrowExceptionForHR(int hr)
		{
			if (hr < 0)
				throw new COMException(GetErrorText(hr), hr);
		}

		public static string GetErrorText(int hr)
		{
			return HResult.Text(hr);
		}
	}

	public static class DsUtils
	{
		public static void FreeAMMediaType(AMMediaType mt)
		{
			if (mt == null)
				return;
			if (mt.formatPtr != IntPtr.Zero)
				Marshal.FreeCoTaskMem(mt.formatPtr);
			mt.formatPtr = IntPtr.Zero;
			mt.formatSize = 0;
		}

		public static Guid GetPinCategory(IPin pin)
		{
			StandInPin p = pin as StandInPin;
			return p == null ? Guid.Empty : p.Category;
		}
	}

	public static class DsFindPin
	{
		/// <summary>The index-th (from 0) pin of the filter in the direction, or null.</summary>
		public static IPin ByDirection(IBaseFilter filter, PinDirection dir, int index)
		{
			StandInFilter f = filter as StandInFilter;
			if (f == null)
				return null;
			foreach (StandInPin p in f.Pins)
			{
				if (p.Direction == dir && index-- == 0)
					return p;
			}
			return null;
		}
	}

	/// <summary>A device moniker: binding makes a new instance of the filter it names.</summary>
	public class DsMoniker : DsComObject
	{
		private readonly Func<StandInFilter> _create;

		internal DsMoniker(Func<StandInFilter> create)
		{
			_create = create;
		}

		public void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult)
		{
			StandInFilter filter = _create();
			if (!filter.Implements(riidResult))
			{
				ppvResult = null;
				throw new COMException(HResult.Text(HResult.E_NOINTERFACE), HResult.E_NOINTERFACE);
			}
			ppvResult = filter;
		}
	}

	/// <summary>
	/// The system device enumerator over the stand-in's filters. DSHOW_STANDIN_CAMERAS chooses the
	/// video input devices: "none", or a comma list of the camera names (default: both cameras).
	/// </summary>
	public class DsDevice
	{
		internal const string CameraName = "Stand-in Camera";
		internal const string AnalogName = "Stand-in Analog Capture";

		public string Name { get; }

		public DsMoniker Mon { get; }

		internal DsDevice(string name, Func<StandInFilter> create)
		{
			Name = name;
			Mon = new DsMoniker(create);
		}

		public static DsDevice[] GetDevicesOfCat(Guid category)
		{
			List<DsDevice> devices = new List<DsDevice>();
			if (category == FilterCategory.VideoInputDevice)
			{
				string setting = Environment.GetEnvironmentVariable("DSHOW_STANDIN_CAMERAS");
				string[] names = string.IsNullOrEmpty(setting) ? new[] { CameraName, AnalogName } : setting.Split(',');
				foreach (string n in names)
				{
					string name = n.Trim();
					if (name == CameraName)
						devices.Add(new DsDevice(name, () => new CameraFilter(CameraName)));
					else if (name == AnalogName)
						devices.Add(new DsDevice(name, () => new AnalogCaptureFilter(AnalogName)));
				}
			}
			else if (category == FilterCategory.VideoCompressorCategory)
			{
				devices.Add(new DsDevice("Stand-in MJPEG Compressor", () => new TransformFilter("Stand-in MJPEG Compressor", true)));
				devices.Add(new DsDevice("Stand-in Broken Codec", () => new TransformFilter("Stand-in Broken Codec", false)));
			}
			else if (category == FilterCategory.LegacyAmFilterCategory)
			{
				devices.Add(new DsDevice("Happytime Video Overlay", () => new OverlayFilter()));
				foreach (string name in new[] { "IAT YUV", "Color Space Converter", "LAV Video Decoder", "FFMPEG Video Decoder" })
				{
					string filterName = name;
					devices.Add(new DsDevice(name, () => new TransformFilter(filterName, true)));
				}
			}
			return devices.ToArray();
		}
	}
}
