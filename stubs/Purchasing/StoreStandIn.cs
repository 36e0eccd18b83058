// Stand-in for the platform store behind Unity IAP (not Unity API): the controller and the Google Play
// extension that UnityPurchasing.Initialize hands to the listener. It answers every purchase unpaid,
// restores nothing and keeps the ids of the products it was asked to buy. A test may put a store of its
// own in Current.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public class StoreStandIn : IStoreController, IExtensionProvider, IGooglePlayStoreExtensions
	{
		public static StoreStandIn Current = new StoreStandIn();

		public readonly List<string> Requested = new List<string>();
		public ProductCollection products { get; private set; }
		protected IStoreListener listener;

		/// Carries the products configured and reports itself ready.
		public virtual void Initialize(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
		{
			this.listener = listener;
			products = new ProductCollection(definitions.Select(d => new Product(d)));
			listener.OnInitialized(this, this);
		}

		public void InitiatePurchase(Product product)
		{
			Requested.Add(product.definition.id);
			Answer(product);
		}

		/// Unpaid: the purchase fails.
		protected virtual void Answer(Product product)
		{
			listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
		}

		/// Succeeds with nothing owned.
		public virtual void RestoreTransactions(Action<bool> callback)
		{
			callback(true);
		}

		public T GetExtension<T>() where T : IStoreExtension
		{
			return (T)(object)this;
		}
	}
}
