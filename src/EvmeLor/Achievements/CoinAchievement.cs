/*
 * Mirrors the source's reported coin total into progress, clamped at MaxValue, and reports it on
 * every collect event.
 */
namespace EvmeLor.Achievements
{
	public class CoinAchievement : Achievement
	{
		public CoinAchievement(ICollectCoins eventSource)
			: base(eventSource)
		{
			eventSource.CollectCoins += OnCollectCoins;
		}

		private void OnCollectCoins(ulong coinsCollected)
		{
			CurrentValue = (int)coinsCollected;
			Save();
		}
	}
}
