using System;
using System.Runtime.InteropServices;
using DirectShowLib;

namespace SELRABEX.raldaZo;

/// <summary>
/// The Windows GDI calls that turn a grabbed DIB into a bitmap and reach a window's device context,
/// and the text of DirectShow/VfW error codes.
/// </summary>
public class Win32
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Bitmapinfoheader
	{
		public int biSize;

		public int biWidth;

		public int biHeight;

		public short biPlanes;

		public short biBitCount;

		public int biCompression;

		public int biSizeImage;

		public int biXPelsPerMeter;

		public int biYPelsPerMeter;

		public int biClrUsed;

		public int biClrImportant;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Bitmapinfo
	{
		public Bitmapinfoheader bmiHeader;
	}

	[DllImport("user32.dll")]
	public static extern IntPtr GetDC(int hwnd);

	[DllImport("user32.dll")]
	public static extern int ReleaseDC(int hwnd, IntPtr hdc);

	[DllImport("gdi32.dll")]
	public static extern IntPtr CreateDIBitmap(IntPtr hdc, ref Bitmapinfoheader lpbmih, uint fdwInit, byte[] lpbInit, ref Bitmapinfo lpbmi, uint fuUsage);

	[DllImport("gdi32.dll")]
	public static extern bool DeleteObject(IntPtr hObject);

	public static string GetVfwError(int hr)
	{
		return DsError.GetErrorText(hr);
	}
}
