/*
 * Completes on a successful share of the configured share type by setting progress to 1. With
 * MaxValue 1 that reports 100 percent, while with MaxValue 3 it reports about 33.3. Every share
 * event is logged first, including failed ones.
 */
using System;

namespace EvmeLor.Achievements
{
	public class ShareAchievement : Achievement
	{
		public ShareAchievement(IShare eventSource, string parameter) : base(eventSource)
		{
			eventSource.ShareComplete += OnShareComplete;

			if (!string.IsNullOrEmpty(parameter))
			{
				RequiredShareType = (ShareType)Enum.Parse(typeof(ShareType), parameter);
			}
		}

		public ShareType RequiredShareType { get; set; }

		private void OnShareComplete(bool result, ShareType shareType)
		{
			Logger.Log("ShareAchievement.OnShareComplete -> result: " + result + " shareType:" + shareType);

			if (result && RequiredShareType == shareType)
			{
				CurrentValue = 1;
				Save();
			}
		}
	}
}
