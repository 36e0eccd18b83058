using System;
using RSG;
using UnityEngine.Purchasing;

namespace EvmeLor.Store
{
	/// <summary>
	/// Real-money purchases of costumes and coin packs through the platform store. Product ids are
	/// the GoodType names in lower case.
	/// </summary>
	public class IAPManager
	{
		public static event Action<bool> RestoreTransactionsFinished;
		public static event Action<Costume> CostumePurchased;

		/// <summary>
		/// Resolves once the store reports the product paid for, raising CostumePurchased first when
		/// it is a costume. Any other answer rejects with TransactionFailedException.
		/// </summary>
		public IPromise BuyProductID(string productId)
		{
			var promise = new Promise();
			Logger.Log("Purchasing product {0}", productId);

			UnityPurchasing.Store.Purchase(productId, paid =>
			{
				if (!paid)
				{
					promise.Reject(new TransactionFailedException());
					return;
				}

				var costume = CostumeDataManager.GetCostumeFromProductId(productId);
				if (costume != null && CostumePurchased != null)
				{
					CostumePurchased(costume);
				}
				promise.Resolve();
			});
			return promise;
		}

		/// <summary>
		/// Unlocks every costume the store says is owned, then reports whether the restore succeeded.
		/// </summary>
		public void RestorePurchases()
		{
			UnityPurchasing.Store.Restore((succeeded, productIds) =>
			{
				GoodsManager.RestoreCostumes(productIds);

				if (RestoreTransactionsFinished != null)
				{
					RestoreTransactionsFinished(succeeded);
				}
			});
		}
	}
}
