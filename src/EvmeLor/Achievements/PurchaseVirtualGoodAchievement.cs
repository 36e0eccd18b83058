/*
 * Completes the achievement on any purchase of the configured good, ignoring quantity. With no
 * parameter, RequiredGood keeps GoodType's default value, so purchases of that good complete it.
 */
using System;

namespace EvmeLor.Achievements
{
	public class PurchaseVirtualGoodAchievement : Achievement
	{
		public PurchaseVirtualGoodAchievement(IPurchaseVirtualGood eventSource, string good)
		: base(eventSource)
		{
			eventSource.PurchaseVirtualGood += OnPurchaseVirtualGood;

			if (!string.IsNullOrEmpty(good))
			{
				RequiredGood = (GoodType)Enum.Parse(typeof(GoodType), good);
			}
		}

		public GoodType RequiredGood { get; private set; }

		private void OnPurchaseVirtualGood(GoodType good, int quantity)
        {
			if (good == RequiredGood)
            {
				CurrentValue = MaxValue;
				Save();
			}
		}
	}
}
