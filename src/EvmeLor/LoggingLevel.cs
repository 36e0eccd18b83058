namespace EvmeLor
{
	/// <summary>
	/// The lowest level Logger prints; None silences it.
	/// </summary>
	public enum LoggingLevel
	{
		Standard,
		Warnings,
		Errors,
		None
	}
}
