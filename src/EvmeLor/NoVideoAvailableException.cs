using System;

namespace EvmeLor
{
	/// <summary>
	/// No rewarded video can be shown.
	/// </summary>
	public class NoVideoAvailableException : Exception
	{
	}
}
