using System;

namespace EvmeLor
{
	/// <summary>
	/// The store's products could not be reached.
	/// </summary>
	public class StockUnavailableException : Exception
	{
	}
}
