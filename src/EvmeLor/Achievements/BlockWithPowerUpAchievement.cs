/*
 * Counts blocks made with one configured power-up: each matching BlockWithPowerUp event adds one,
 * clamped at MaxValue, and reports progress. Without a parameter RequiredPowerUp stays null and no
 * event counts.
 */
using System;

namespace EvmeLor.Achievements
{
	public class BlockWithPowerUpAchievement : Achievement
	{
		public BlockWithPowerUpAchievement(IBlockWithPowerUp eventSource, string parameter)
			: base(eventSource)
		{
			eventSource.BlockWithPowerUp += OnBlockWithPowerUp;

			if (!string.IsNullOrEmpty(parameter))
			{
				RequiredPowerUp = (GoodType)Enum.Parse(typeof(GoodType), parameter);
			}
		}

		public GoodType? RequiredPowerUp { get; set; }

		private void OnBlockWithPowerUp(GoodType powerUp)
		{
			var requiredPowerUp = RequiredPowerUp;
			if (requiredPowerUp != null && requiredPowerUp == powerUp)
			{
				CurrentValue += 1;
				Save();
			}
		}
	}
}
