/*
 * Completes the achievement whenever the source reports use of the game service.
 */
namespace EvmeLor.Achievements
{
	public class GameServiceAchievement : ActivityAchievement
	{
		public GameServiceAchievement(IGameService eventSource)
			: base(eventSource)
		{
			eventSource.UseGameService += OnActivityPerformed;
		}
	}
}
