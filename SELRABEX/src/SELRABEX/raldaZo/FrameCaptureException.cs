/*
 * Exception for frame-capture failures; it can carry media details, and the one-argument
 * constructor leaves MediaDetails null.
 */
using System;

namespace SELRABEX.raldaZo;

public class FrameCaptureException : Exception
{
	public string MediaDetails;

	public FrameCaptureException(string message)
		: base(message)
	{
	}//FrameCaptureException

	public FrameCaptureException(string message, string mediaDetails)
		: base(message)  //Pass message to base 
	{
		MediaDetails = mediaDetails;
	}//FrameCaptureException

}//FrameCaptureException
