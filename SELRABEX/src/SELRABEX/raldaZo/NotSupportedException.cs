/*
 * Within this namespace it takes precedence over System.NotSupportedException; the second
 * constructor argument is stored in Clsid.
 */
using System;

namespace SELRABEX.raldaZo;

internal class NotSupportedException : Exception
{
	public string Clsid;

	public NotSupportedException(string message)
		: base(message)
	{
	}//NotSupportedException

	public NotSupportedException(string message, string clsid)
		: base(message)
	{
		Clsid = clsid;
	}//NotSupportedException
}//NotSupportedException
