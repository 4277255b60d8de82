// Stand-in for Unity IAP's listener, controller and extension interfaces (UnityEngine.Purchasing).
using System;

namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseData);

        void OnPurchaseFailed(Product product, PurchaseFailureReason error);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);

        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    /// <summary>
    /// Unity IAP's IAppleExtensions declares many more members; this stub keeps only
    /// RestoreTransactions.
    /// </summary>
    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IPurchasingModule
    {
    }
}
