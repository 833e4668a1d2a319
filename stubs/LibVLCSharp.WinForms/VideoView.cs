// Stand-in for LibVLCSharp.WinForms (not served here): the VideoView control that hands a LibVLC
// MediaPlayer the native window it draws into, once the control's handle exists.
using System;
using System.Windows.Forms;
using LibVLCSharp.Shared;

namespace LibVLCSharp.WinForms
{
	public class VideoView : Control
	{
		private MediaPlayer _mediaPlayer;

		public MediaPlayer MediaPlayer
		{
			get { return _mediaPlayer; }
			set
			{
				if (_mediaPlayer == value)
					return;
				SetWindow(IntPtr.Zero);
				_mediaPlayer = value;
				if (IsHandleCreated)
					SetWindow(Handle);
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			SetWindow(Handle);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			SetWindow(IntPtr.Zero);
			base.OnHandleDestroyed(e);
		}

		private void SetWindow(IntPtr handle)
		{
			// A player disposed before this control (VLCPlayer.Dispose does so) has no native
			// reference left and must not be touched when the handle goes.
			if (_mediaPlayer == null || _mediaPlayer.NativeReference == IntPtr.Zero)
				return;
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				_mediaPlayer.Hwnd = handle;
			else
				_mediaPlayer.XWindow = (uint)handle.ToInt64();
		}
	}
}
