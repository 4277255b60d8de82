// Stand-in for Unity IAP's product types (UnityEngine.Purchasing): a product as the store stand-in
// knows it, its definition, its price text and its receipt once paid.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }

        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        public ProductMetadata(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }

        public string localizedPriceString { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; }

        public ProductMetadata metadata { get; }

        /// <summary>
        /// JSON with Store, TransactionID and Payload; null while the product is not paid.
        /// </summary>
        public string receipt { get; internal set; }

        public bool hasReceipt => !string.IsNullOrEmpty(receipt);
    }

    public class ProductCollection
    {
        private readonly Product[] _products;

        internal ProductCollection(IEnumerable<Product> products)
        {
            _products = products.ToArray();
        }

        public Product[] all => _products;

        public Product WithID(string id)
        {
            return _products.FirstOrDefault(p => string.Equals(p.definition.id, id, StringComparison.Ordinal));
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }
}
