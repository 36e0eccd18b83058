using System;

namespace EvmeLor
{
	/// <summary>
	/// The store purchase failed.
	/// </summary>
	public class TransactionFailedException : Exception
	{
	}
}
