/*
 * DsPlayer throws this for a source with no output pin or an invalid captured media type.
 */
using System;

namespace SELRABEX.raldaZo;

internal class GenericDsException : Exception
{
	public string GraphDetails;

	public GenericDsException(string message) : base(message)
	{
	}//constructor

	public GenericDsException(string message, string graphDetails) : base(message)
	{
		GraphDetails = graphDetails;
	}//constructor
}//class
