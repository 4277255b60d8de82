// Stand-in for Unity IAP's set-up (UnityEngine.Purchasing): the builder keeps the products the game
// adds, and Initialize hands the listener a stand-in store controller holding them.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule Module = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return Module;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.RemoveAll(p => p.id == id);
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>
        /// Answers on a later frame: OnInitialized with a controller holding the builder's products,
        /// or OnInitializeFailed(NoProductsAvailable) when the builder has none.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = new List<ProductDefinition>(builder.Products);
            StandIns.LaterFrame.Run(() =>
            {
                if (definitions.Count == 0)
                {
                    listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                    return;
                }

                var controller = new StandInStoreController(listener, definitions);
                listener.OnInitialized(controller, controller);
            });
        }
    }
}
