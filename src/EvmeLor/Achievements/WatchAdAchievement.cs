/*
 * Reports an activity each time the source, such as AdManager, raises WatchAd.
 */
using UnityEngine;

namespace EvmeLor.Achievements
{
	public class WatchAdAchievement : ActivityAchievement
	{
		public WatchAdAchievement(IWatchAd eventSource) : base(eventSource)
		{
			eventSource.WatchAd += () => OnActivityPerformed();
		}

	}
}
