// Stand-in for the entry point of Unity IAP: holds the store that purchases go to. The store set
// here answers every purchase unpaid and restores nothing; a test may put a paid store in its place.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		public static IStore Store = new UnpaidStore();

		class UnpaidStore : IStore
		{
			public void Purchase(string productId, Action<bool> onFinished)
			{
				onFinished(false);
			}

			public void Restore(Action<bool, List<string>> onFinished)
			{
				onFinished(true, new List<string>());
			}
		}
	}
}
