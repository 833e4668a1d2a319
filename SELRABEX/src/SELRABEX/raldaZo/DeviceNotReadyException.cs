using System;

namespace SELRABEX.raldaZo;

/// <summary>
/// Exception meaning a capture device cannot be used yet; it carries only a message.
/// </summary>
public class DeviceNotReadyException : Exception
{
	public DeviceNotReadyException(string message)
		: base(message)  //Pass message to base 
	{
	}//DeviceNotReadyException

}//DeviceNotReadyException
