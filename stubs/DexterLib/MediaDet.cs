// Stand-in for DexterLib's MediaDet (Windows DirectShow Editing Services' media detector): it reads
// the streams of an AVI file (video and audio) or a WAVE file (audio) and fails on anything else.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using DirectShowLib;

namespace DexterLib
{
	public struct _AMMediaType
	{
		public Guid majortype;
	}

	public class MediaDetClass : DsComObject
	{
		private const int VFW_E_INVALID_FILE_FORMAT = unchecked((int)0x8004022F);
		private const int E_INVALIDARG = unchecked((int)0x80070057);
		private Guid[] _types = new Guid[0];
		private double[] _rates = new double[0];
		private int _stream;

		/// <summary>Opening a file it cannot parse throws, as the detector does.</summary>
		public string Filename
		{
			set
			{
				_types = new Guid[0];
				_rates = new double[0];
				_stream = 0;
				if (!File.Exists(value))
					throw new COMException(DsError.GetErrorText(unchecked((int)0x80070002)), unchecked((int)0x80070002));
				if (IsWave(value))
				{
					_types = new[] { MediaType.Audio };
					_rates = new[] { 0.0 };
					return;
				}
				AviFile avi = AviFile.Read(value);
				if (avi == null || avi.Streams.Count == 0)
					throw new COMException(DsError.GetErrorText(VFW_E_INVALID_FILE_FORMAT), VFW_E_INVALID_FILE_FORMAT);
				_types = new Guid[avi.Streams.Count];
				_rates = new double[avi.Streams.Count];
				for (int i = 0; i < avi.Streams.Count; i++)
				{
					AviStream s = avi.Streams[i];
					_types[i] = s.Type == "vids" ? MediaType.Video : s.Type == "auds" ? MediaType.Audio : MediaType.Stream;
					_rates[i] = s.Type == "vids" && s.Scale > 0 ? (double)s.Rate / s.Scale : 0;
				}
			}
		}

		private static bool IsWave(string path)
		{
			byte[] head = new byte[12];
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
			{
				if (fs.Read(head, 0, 12) < 12)
					return false;
			}
			return Encoding.ASCII.GetString(head, 0, 4) == "RIFF" && Encoding.ASCII.GetString(head, 8, 4) == "WAVE";
		}

		public int CurrentStream
		{
			set
			{
				if (value < 0 || value >= _types.Length)
					throw new COMException(DsError.GetErrorText(E_INVALIDARG), E_INVALIDARG);
				_stream = value;
			}
		}

		public _AMMediaType StreamMediaType
		{
			get { return new _AMMediaType { majortype = _types.Length == 0 ? Guid.Empty : _types[_stream] }; }
		}

		public double FrameRate
		{
			get { return _rates.Length == 0 ? 0 : _rates[_stream]; }
		}
	}
}
