// Stand-in for the store behind Unity IAP: what a purchase or a restore is asked of. It answers
// through a callback, as a store answers later.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public interface IStore
	{
		/// Calls back with whether the product was paid for.
		void Purchase(string productId, Action<bool> onFinished);

		/// Calls back with whether the restore succeeded and the ids of the products owned.
		void Restore(Action<bool, List<string>> onFinished);
	}
}
