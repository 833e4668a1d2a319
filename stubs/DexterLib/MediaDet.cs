// TEMPORARY compile placeholder: to be replaced by the working stand-in.
using System;

namespace DexterLib
{
	public struct _AMMediaType
	{
		public Guid majortype;
	}

	public class MediaDetClass : DirectShowLib.DsComObject
	{
		public string Filename { set { } }
		public int CurrentStream { set { } }
		public _AMMediaType StreamMediaType { get { return new _AMMediaType(); } }
		public double FrameRate { get { return 0; } }
	}
}
