/*
 * Base for one-shot achievements: any handled event sets progress to MaxValue, which is 100
 * percent, and reports it.
 */
namespace EvmeLor.Achievements
{
	public class ActivityAchievement : Achievement
	{
		public ActivityAchievement(IEventSource eventSource)
			: base(eventSource)
		{
		}

		#region protected methods

		protected void OnActivityPerformed()
		{
			CurrentValue = MaxValue;
			Save();
		}

		#endregion
	}
}
