using System;

namespace EvmeLor
{
	/// <summary>
	/// A modal was closed without going on.
	/// </summary>
	public class ModalException : Exception
	{
	}
}
