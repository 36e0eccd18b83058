/*
 * Completes the achievement whenever the source raises its app-open event.
 */
namespace EvmeLor.Achievements
{
	public class OpenAppAchievement : ActivityAchievement
	{
		public OpenAppAchievement(IOpenApp eventSource)
			: base(eventSource)
		{
			eventSource.OpenApp += OnActivityPerformed;
		}
	}
}
