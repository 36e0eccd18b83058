/*
 * Counts uses of one power-up: each UsePowerUp event whose good type equals the one parsed from
 * the parameter adds one and saves.
 */
using System;
using UnityEngine;

namespace EvmeLor.Achievements
{
	public class UsePowerUpAchievement : Achievement
	{
		public GoodType? RequiredPowerUp { get; set; }

		public UsePowerUpAchievement(IUsePowerUp eventSource, string parameter) : base(eventSource)
		{
			eventSource.UsePowerUp += powerUp => 
			{
				if (RequiredPowerUp == powerUp)
				{
					CurrentValue++;
					Save();
				}
			};

			if (!string.IsNullOrEmpty(parameter))
			{
				RequiredPowerUp = (GoodType)Enum.Parse(typeof(GoodType), parameter);
			}
		}

	}
}
