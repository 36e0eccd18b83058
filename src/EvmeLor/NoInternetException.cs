using System;

namespace EvmeLor
{
	/// <summary>
	/// The device is offline.
	/// </summary>
	public class NoInternetException : Exception
	{
	}
}
