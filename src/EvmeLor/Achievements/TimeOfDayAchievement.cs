/*
 * Completes when the source reports leaving the required time of day: a change whose previous
 * value equals the parsed parameter sets the value to 1 and saves.
 */
using System;
using UnityEngine;

namespace EvmeLor.Achievements
{
	public class TimeOfDayAchievement : Achievement
	{
		public TimeOfDay? RequiredTimeOfDay { get; set; }

		public TimeOfDayAchievement(ITimeOfDay eventSource, string parameter) : base(eventSource)
		{
			eventSource.TimeOfDayChange += (prevTimeOfDay, currentTimeOfDay) => 
			{
				if (RequiredTimeOfDay == prevTimeOfDay)
				{
					CurrentValue = 1;
					Save();
				}
			};

			if (!string.IsNullOrEmpty(parameter))
			{
				RequiredTimeOfDay = (TimeOfDay)Enum.Parse(typeof(TimeOfDay), parameter);
			}
		}

	}
}
