namespace EvmeLor.Achievements
{
	/// <summary>
	/// The game event an achievement listens to, as named in the achievements spreadsheet.
	/// </summary>
	public enum EventType
	{
		WaveUp,
		LevelUp,
		Death,
		Coin,
		VisitStore,
		TimeOfDay,
		CompleteTutorial,
		WatchAd,
		OpenApp,
		PurchaseVirtualGood,
		UsePowerUp,
		BlockWithPowerUp,
		AuthToGameService,
		Share
	}
}
