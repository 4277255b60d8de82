/*
 * Declares an in-app purchase service built on Unity IAP types. It is initialized explicitly,
 * reports success or failure through events, lists product info, and buys products by id. It also
 * restores earlier purchases, confirms owned products and returns localized prices.
 */
using System;
using Fox.Configuration;
using UnityEngine.Purchasing;

namespace Fox
{
    public interface IStoreService
    {
        bool IsInitialized { get; }

        event Action InitializationSucceeded;

        event Action<InitializationFailureReason> InitializationFailed;

        event Action<string, PurchaseEventArgs> PurchaseSucceeded;

        event Action<string, Product, PurchaseFailureReason> PurchaseFailed;

        event Action RestorationCompleted;

        /// <summary>
        /// Outcomes arrive through the PurchaseSucceeded and PurchaseFailed events and through
        /// optional per-call callbacks, which default to null.
        /// </summary>
        void BuyProduct(string id, Action<PurchaseEventArgs> completeCallback = null, Action<Product, PurchaseFailureReason> failedCallback = null);

        bool UserHasProduct(string prodId);

        void InitiateProductRestore(Action<bool> succeeded);

        string GetLocalizedPrice(string id);

        event Action RestorationFailed;

        event Action<string, string> OwnedProductConfirmed;

        void Initialize();

        System.Collections.Generic.IEnumerable<IProductInfo> GetAllProducts();

        /// <summary>
        /// Unlike BuyProduct, this overload requires a confirm callback that receives the purchase
        /// data. The completion and failure callbacks stay optional.
        /// </summary>
        void BuyProductWithConfirmCallback(string id, Action<PurchaseEventArgs> confirmCallback, Action<PurchaseEventArgs> completeCallback = null, Action<Product, PurchaseFailureReason> failedCallback = null);

        /// <summary>
        /// Takes the PurchaseEventArgs of a purchase to complete it.
        /// </summary>
        void CompletePurchase(PurchaseEventArgs purchaseData);
    }
}
