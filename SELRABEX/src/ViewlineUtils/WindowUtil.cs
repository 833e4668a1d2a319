using System;
using System.Runtime.InteropServices;

namespace ViewlineUtils;

/// <summary>
/// Finds a top-level window by its caption and closes it, e.g. a codec's status window.
/// </summary>
public static class WindowUtil
{
	[DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
	public static extern IntPtr FindWindowByCaption(IntPtr zeroOnly, string lpWindowName);

	[DllImport("user32.dll")]
	public static extern bool DestroyWindow(IntPtr hWnd);
}
