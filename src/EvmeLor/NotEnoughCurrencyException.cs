using System;

namespace EvmeLor
{
	/// <summary>
	/// The player cannot pay; the message is shown to the player.
	/// </summary>
	public class NotEnoughCurrencyException : Exception
	{
		public NotEnoughCurrencyException(string message)
			: base(message)
		{
		}
	}
}
