/*
 * Reports an activity to the base class each time the source raises VisitStore.
 */
using UnityEngine;

namespace EvmeLor.Achievements
{
	public class VisitStoreAchievement : ActivityAchievement
	{
		public VisitStoreAchievement(IVisitStore eventSource) : base(eventSource)
		{
			eventSource.VisitStore += () => OnActivityPerformed();
		}

	}
}
