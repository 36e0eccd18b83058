/*
 * Tracks player deaths reported by the event source, either for one enemy type named by the
 * parameter or across all enemies.
 */
using System;
using UnityEngine;

namespace EvmeLor.Achievements
{
	public class DeathAchievement : Achievement
    {
		public DeathAchievement(IDeath eventSource, string parameter)
			: base(eventSource)
		{
			eventSource.Death += OnDeath;

			if (!string.IsNullOrEmpty(parameter))
        	{
				RequiredEnemyType = (PropType)Enum.Parse(typeof(PropType), parameter);
			}
		}

		public PropType? RequiredEnemyType { get; set; }

		/// <summary>
		/// Example: with RequiredEnemyType X, event (X, 3, 10) sets progress to 3; with no
		/// requirement it sets 10; a different enemy leaves progress unchanged and unsaved.
		/// </summary>
		private void OnDeath(PropType enemy, uint deathCountByEnemy, uint totalDeaths)
		{
			bool complete = false;

			var requiredEnemyType = RequiredEnemyType;
			if (requiredEnemyType != null && requiredEnemyType == enemy)
			{
				CurrentValue = (int)deathCountByEnemy;
				complete = true;
			}
			else if (requiredEnemyType == null)
			{
				CurrentValue = (int)totalDeaths;
				complete = true;
			}

			if (complete)
            {
				Save();
			}
		}
    }
}
