namespace EvmeLor.Util
{
	/// <summary>
	/// Formats goods counts for the wallet and power-up labels.
	/// </summary>
	public static class CurrencyUtility
	{
		/// <summary>
		/// Counts below 100,000 show in full with group separators; larger ones are shortened,
		/// e.g. 250,000 gives "250K" and 1,500,000 gives "1.5M".
		/// </summary>
		public static string FormatAmount(int amount)
		{
			if (amount >= 1000000)
				return (amount / 1000000f).ToString("0.#") + "M";
			if (amount >= 100000)
				return (amount / 1000) + "K";
			return amount.ToString("N0");
		}
	}
}
