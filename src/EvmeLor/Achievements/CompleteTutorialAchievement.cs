/*
 * Completes the achievement outright whenever the source raises its tutorial-completion event.
 */
namespace EvmeLor.Achievements
{
	public class CompleteTutorialAchievement : ActivityAchievement
	{
		public CompleteTutorialAchievement(ICompleteTutorial eventSource)
			: base(eventSource)
		{
			eventSource.CompleteTutorial += OnActivityPerformed;
		}
	}
}
