/*
 * Tracks the latest wave: each WaveUp event stores the new wave number and saves.
 */
using UnityEngine;

namespace EvmeLor.Achievements
{
	public class WaveUpAchievement : Achievement
	{
		public WaveUpAchievement(IWaveUp eventSource) : base(eventSource)
		{
			eventSource.WaveUp += newWave => 
			{
				CurrentValue = newWave;
				Save();
			};
		}
		
	}
}
