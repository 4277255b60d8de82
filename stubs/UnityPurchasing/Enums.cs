// Stand-in for Unity IAP's enums (UnityEngine.Purchasing): the values the project names.
namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined,
        Unknown
    }

    public enum InitializationFailureReason
    {
        NoProductsAvailable
    }

    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }
}
