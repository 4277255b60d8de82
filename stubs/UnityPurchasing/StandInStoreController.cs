// Stand-in for the store behind Unity IAP (UnityEngine.Purchasing): no payment can be made here, so
// every purchase answers unpaid (OnPurchaseFailed with PaymentDeclined) on a later frame. Only a test's
// own call to MarkPaid lets a product count as paid; restore re-delivers paid non-consumables only.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public class StandInStoreController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        /// <summary>
        /// The price text the stand-in store quotes for every product (it has no price list).
        /// </summary>
        public static string TestPrice = "$0.99";

        private static readonly HashSet<string> PaidIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private readonly IStoreListener _listener;

        internal StandInStoreController(IStoreListener listener, IEnumerable<ProductDefinition> definitions)
        {
            _listener = listener;
            products = new ProductCollection(definitions.Select(d => new Product(d, new ProductMetadata(TestPrice))));

            // The store knows the non-consumables already paid for.
            foreach (var product in products.all.Where(p => p.definition.type == ProductType.NonConsumable && IsPaid(p)))
            {
                product.receipt = CreateReceipt(product);
            }
        }

        /// <summary>
        /// Test hook: marks a product paid, by its full store id ("com.calteren.valdaro.removeads") or
        /// the part after its last dot ("removeads"). Nothing in the game or host calls this. A paid
        /// consumable is used up by one purchase; a paid non-consumable stays owned.
        /// </summary>
        public static void MarkPaid(string productId)
        {
            PaidIds.Add(productId);
        }

        /// <summary>
        /// Test hook: forgets every paid mark.
        /// </summary>
        public static void ClearPaid()
        {
            PaidIds.Clear();
        }

        public ProductCollection products { get; }

        public void InitiatePurchase(Product product)
        {
            Debug.Log($"[Store stand-in] Purchase of {product.definition.id} started");
            StandIns.LaterFrame.Run(() =>
            {
                if (!IsPaid(product))
                {
                    Debug.Log($"[Store stand-in] Purchase of {product.definition.id} unpaid");
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }

                if (product.definition.type == ProductType.Consumable)
                {
                    ForgetPaid(product);
                }

                Deliver(product);
            });
        }

        public void ConfirmPendingPurchase(Product product)
        {
            Debug.Log($"[Store stand-in] Purchase of {product.definition.id} confirmed");
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            if (this is T extension)
            {
                return extension;
            }

            throw new NotSupportedException("The store stand-in has no extension " + typeof(T).Name);
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            StandIns.LaterFrame.Run(() =>
            {
                foreach (var product in products.all.Where(p => p.definition.type == ProductType.NonConsumable && IsPaid(p)))
                {
                    Deliver(product);
                }

                callback(true);
            });
        }

        private void Deliver(Product product)
        {
            product.receipt = CreateReceipt(product);
            _listener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        private static bool IsPaid(Product product)
        {
            var id = product.definition.id;
            return PaidIds.Any(p => string.Equals(id, p, StringComparison.OrdinalIgnoreCase) ||
                                    id.EndsWith("." + p, StringComparison.OrdinalIgnoreCase));
        }

        private static void ForgetPaid(Product product)
        {
            var id = product.definition.id;
            PaidIds.RemoveWhere(p => string.Equals(id, p, StringComparison.OrdinalIgnoreCase) ||
                                     id.EndsWith("." + p, StringComparison.OrdinalIgnoreCase));
        }

        private static string CreateReceipt(Product product)
        {
            return "{\"Store\":\"StandInStore\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") +
                   "\",\"Payload\":\"" + product.definition.id + "\"}";
        }
    }
}
