// Stand-in for Unity IAP (UnityEngine.Purchasing): the listener, configuration and product types the
// game's IAPManager uses, under the library's names. UnityPurchasing.Initialize connects the listener to
// StoreStandIn, the platform store behind it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable, NonConsumable }

	/// The game only logs the reason.
	public enum InitializationFailureReason { }

	public enum PurchaseFailureReason { PaymentDeclined }

	public enum PurchaseProcessingResult { Complete }

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule _instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance() { return _instance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			StoreStandIn.Current.Initialize(listener, builder.products);
		}
	}

	public class ProductDefinition
	{
		public string id { get; }

		internal ProductDefinition(string id) { this.id = id; }
	}

	public class Product
	{
		public ProductDefinition definition { get; }
		/// The store stand-in carries every product configured.
		public bool availableToPurchase { get { return true; } }
		/// Set by the store for a product it reports as owned.
		public bool hasReceipt { get; set; }

		internal Product(ProductDefinition definition) { this.definition = definition; }
	}

	public class ProductCollection
	{
		public Product[] all { get; }

		internal ProductCollection(IEnumerable<Product> products) { all = products.ToArray(); }

		/// Null for an id the store does not carry.
		public Product WithID(string id) { return all.FirstOrDefault(p => p.definition.id == id); }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; }

		public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension { }

	public interface IGooglePlayStoreExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}
}
