using System;
using System.Linq;
using RSG;
using UnityEngine.Purchasing;

namespace EvmeLor.Store
{
    /// <summary>
    /// Real-money purchases of coin packs and costumes through Unity IAP. The first IAPManager made
    /// connects to the store; every one shares that connection and the purchase under way.
    /// </summary>
    public class IAPManager : IStoreListener
    {
        public static event Action<bool> RestoreTransactionsFinished;
        public static event Action<Costume> CostumePurchased;

        private static bool _initialising;
        private static IStoreController _controller;
        private static IExtensionProvider _extensions;
        private static Promise _purchase;

        /// <summary>
        /// The products are the coin packs (GoodType names in lower case) and the costumes.
        /// </summary>
        public IAPManager()
        {
            if (_initialising)
            {
                return;
            }
            _initialising = true;

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (var name in Enum.GetNames(typeof(GoodType)).Where(n => n.Contains("COINPKG")))
            {
                builder.AddProduct(name.ToLower(), ProductType.Consumable);
            }
            foreach (var costume in CostumeDataManager.Costumes.Where(c => c.ProductID != string.Empty))
            {
                builder.AddProduct(costume.ProductID, ProductType.NonConsumable);
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            Logger.Log("Store initialised");
            _controller = controller;
            _extensions = extensions;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Logger.LogWarning("Store initialisation failed: {0}", error);
        }

        /// <summary>
        /// Resolves once the store reports the product paid for. Rejects with
        /// StockUnavailableException when the store is not ready or does not sell the product, and
        /// with TransactionFailedException when the purchase fails.
        /// </summary>
        public IPromise BuyProductID(string productId)
        {
            var product = _controller == null ? null : _controller.products.WithID(productId);
            if (product == null || !product.availableToPurchase)
            {
                Logger.LogWarning("Product {0} is not available", productId);
                return Promise.Rejected(new StockUnavailableException());
            }

            Logger.Log("Purchasing product {0}", productId);
            var purchase = _purchase = new Promise();
            _controller.InitiatePurchase(product);
            return purchase;
        }

        /// <summary>
        /// Raises CostumePurchased first when the product is a costume.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            var costume = CostumeDataManager.GetCostumeFromProductId(e.purchasedProduct.definition.id);
            if (costume != null && CostumePurchased != null)
            {
                CostumePurchased(costume);
            }
            _purchase.Resolve();
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            Logger.LogWarning("Purchase of {0} failed: {1}", product.definition.id, reason);
            _purchase.Reject(new TransactionFailedException());
        }

        /// <summary>
        /// Unlocks every costume the store reports as owned, then reports whether the restore
        /// succeeded. A store not yet reached fails the restore.
        /// </summary>
        public void RestorePurchases()
        {
            if (_extensions == null)
            {
                FinishRestore(false);
                return;
            }

            _extensions.GetExtension<IGooglePlayStoreExtensions>().RestoreTransactions(succeeded =>
            {
                GoodsManager.RestoreCostumes(_controller.products.all.Where(p => p.hasReceipt).Select(p => p.definition.id).ToList());
                FinishRestore(succeeded);
            });
        }

        private static void FinishRestore(bool succeeded)
        {
            if (RestoreTransactionsFinished != null)
            {
                RestoreTransactionsFinished(succeeded);
            }
        }
    }
}
