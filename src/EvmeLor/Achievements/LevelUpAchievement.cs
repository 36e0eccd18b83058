/*
 * Sets progress to the newly reached level, clamped at MaxValue, and reports it on each level-up
 * event.
 */
namespace EvmeLor.Achievements
{
	public class LevelUpAchievement : Achievement
	{
		public LevelUpAchievement(ILevelUp eventSource)
			: base(eventSource)
		{
			eventSource.LevelUp += OnLevelUp;
		}

		private void OnLevelUp(int newLevel)
        {
			CurrentValue = newLevel;
			Save();
		}


	}
}
