/*
 * Wraps Unity IAP for the ProductLibrary's products. Each store ID is the library ID plus a
 * prefix, lowercased. Initialize registers the active products and sets the static Status, and the
 * store listener callbacks move that status on. Purchases go through InitiatePurchaseInternal: if
 * the store is not ready it first waits for initialization and then retries. It keeps one set of
 * per-purchase callbacks in fields that ProcessPurchase and OnPurchaseFailed read later. When a
 * confirm callback is given, the purchase stays pending until the caller calls CompletePurchase.
 * Owned non-consumables are reported after initialization and after a successful restore.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fox.Configuration;
using Fox.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Purchasing;
using Object = System.Object;

namespace Fox.Services
{
	public class IAPManager : Singleton<IAPManager>, IStoreListener, IStoreService, ILogable
	{
		#region Inspector fields
		
		/// <summary>
		/// Prepended by GetFormattedId and stripped by GetBaseId, so library IDs never carry it.
		/// </summary>
		[SerializeField] private string _productIdPrefix = "com.calteren.valdaro.";
		[SerializeField] private ProductLibrary _productLibrary;
		[UsedImplicitly]
		[SerializeField] private bool _drawDebugUI;
		
		[SerializeField] private bool _autoInitialize = true;

		[UsedImplicitly]
		[SerializeField] private LogHelper _logger =
			LogHelper.CreateDefaults("IAP Manager", Color.HSVToRGB(0.84f, 0.9f, 1f));

		#endregion

		public int someInt;

		#region Properties
		
		/// <summary>
		/// Static, so it is shared by every instance; Start resets it to InActive before any
		/// auto-initialization.
		/// </summary>
		public static IAPStatus Status { get; private set; }
		public ProductLibrary ProductLibrary { get => _productLibrary; private set => _productLibrary = value; }
		public bool IsInitialized => Status == IAPStatus.Initialized;

		#endregion

		/// <summary>
		/// This field is only ever set when a purchase is initiated with one of the overloads that contain a callback.
		/// </summary>
		private Action<PurchaseEventArgs> _purchaseCallback;

		/// <summary>
		/// When non-null at the time of a purchase, ProcessPurchase returns Pending and leaves
		/// confirmation to the caller.
		/// </summary>
		private Action<PurchaseEventArgs> _pendingPurchaseCallback;
		private Action<Product, PurchaseFailureReason> _purchaseFailedCallback;

		public event Action InitializationSucceeded;
		public event Action<InitializationFailureReason> InitializationFailed;
		public event Action<string, PurchaseEventArgs> PurchaseSucceeded;
		public event Action<string, Product, PurchaseFailureReason> PurchaseFailed;
		public event Action RestorationCompleted;
		public event Action RestorationFailed;
		public event Action<string, string> OwnedProductConfirmed;

		#region Untity implementation

		[UsedImplicitly]
		private void Start()
		{
			// The component stays enabled only when the debug UI flag is set.
			enabled = _drawDebugUI;

			Status = IAPStatus.InActive;

			if (_autoInitialize)
			{
				Initialize();
			}
		}

		private void StartInitializeAsync(Action<bool> callback)
		{
			if (IsInitialized)
			{
				// Already initialized: the callback gets true at once and no coroutine starts.
				callback.SafeInvoke(true);
			}
			else
			{
				this.StartCoroutine(InitializeAsync, callback);
			}
		}

		private IEnumerator InitializeAsync(Action<bool> callback)
		{
			Initialize();

			// Polls once per frame until OnInitialized or OnInitializeFailed changes the status,
			// then reports whether initialization succeeded.
			while (Status == IAPStatus.Initializing)
			{
				yield return null;
			}

			callback.SafeInvoke(Status == IAPStatus.Initialized);
		}

		private void CheckForOwnedProducts()
		{
			foreach (var productInfo in ProductLibrary.ActiveProducts)
			{
				var prod = GetProduct(productInfo);

				// Only non-consumables with a receipt raise the event, with the library ID and the
				// raw receipt string.
				if (prod.hasReceipt && prod.definition.type == ProductType.NonConsumable)
				{
					OwnedProductConfirmed.SafeInvoke(GetBaseId(productInfo.Id), prod.receipt);
				}
			}
		}

		private Product GetProduct(ProductInfo productInfo)
		{
			var idWithPrefix = GetFormattedId(productInfo.Id);
			return _controller.products.all.FirstOrDefault(p => p.definition.id == idWithPrefix);
		}

		public string GetFormattedId(string product)
		{
			// For example, prefix "p." and product "Gold" give "p.gold".
			return (_productIdPrefix + product).ToLower();
		}

		public string GetBaseId(string product)
		{
			// Store IDs are lowercased, so the match ignores case and returns the library's own
			// casing: "p.gold" becomes "gold", which matches "Gold". First throws when nothing
			// matches.
			var strippedId = product.Replace(_productIdPrefix, "");
			return _productLibrary.Products.First(p => p.Id.ToLower() == strippedId.ToLower()).Id;
		}

		#endregion

		#region Initialize

		/// <summary>
		/// Static like Status, so an initialized store stays available across instances.
		/// </summary>
		private static IStoreController _controller;
		private static IExtensionProvider _extensions;

		private void CompletePurchaseInternal(PurchaseEventArgs purchaseData, bool needsActualConfirmation)
		{
			if (needsActualConfirmation)
			{
				// True only through CompletePurchase, for purchases that ProcessPurchase left
				// Pending; the success event fires only after that confirmation.
				_controller.ConfirmPendingPurchase(purchaseData.purchasedProduct);
			}

			var productId = GetBaseId(purchaseData.purchasedProduct.definition.id);

			PurchaseSucceeded.SafeInvoke(productId, purchaseData);
			// The field is not cleared here; it stays until the next purchase replaces it.
			_purchaseCallback.SafeInvoke(purchaseData);
		}

		private void InitiatePurchaseInternal(string id, Action<PurchaseEventArgs> completeCallback,
			Action<Product, PurchaseFailureReason> failedCallback, Action<PurchaseEventArgs> confirmCallback)
		{
			if (string.IsNullOrEmpty(id))
			{
				_logger.LogWarning("Product ID is empty, make sure this is not happening in non-dev scenarios.");
				return;
			}

			if (!IsInitialized)
			{
				_logger.LogError("Not initialized when trying to buy product with id " + id +
				                 ". This should not happen under normal conditions, but might occur if the regular init process fails.");

				// Retries the same request once initialization finishes; if it fails,
				// failedCallback gets a null product and Unknown.
				StartInitializeAsync(success =>
				{
					if (success)
					{
						InitiatePurchaseInternal(id, completeCallback, failedCallback, confirmCallback);
					}
					else
					{
						failedCallback.SafeInvoke(null, PurchaseFailureReason.Unknown);
					}
				});

				return;
			}

			if (_controller == null)
			{
				throw new InvalidOperationException(
					"The controller is null even though the status is Initialized. This should never happen.");
			}

			// Each new purchase replaces the previous purchase's callbacks, so only the latest
			// request's callbacks are ever invoked.
			_pendingPurchaseCallback = _purchaseCallback = null;

			var product = _controller.products.WithID(GetFormattedId(id));

			_pendingPurchaseCallback = confirmCallback;
			_purchaseCallback = completeCallback;
			_purchaseFailedCallback = failedCallback;

			if (product == null)
			{
				throw new InvalidOperationException("Failed to initiate purchase of product with ID: " + id);
			}
			else
			{
				_controller.InitiatePurchase(product);
			}
		}
		
		public IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly)
		{
			// Yields the log only when auto-send is enabled or the caller asks for all logs.
			if (_logger.AutoSendOnException || !autoConfiguredOnly)
			{
				yield return _logger.GetContainerAndClear();
			}
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			_controller = controller;
			_extensions = extensions;
			// Set before the event and the owned-product scan, so handlers see IsInitialized as
			// true and the scan can use _controller.
			Status = IAPStatus.Initialized;

			InitializationSucceeded.SafeInvoke();
			
			CheckForOwnedProducts();
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			_logger.LogError($"The IAP service failed to initialize with the following error: {error}");
			// This status ends the wait loop in InitializeAsync, which then reports false.
			Status = IAPStatus.InitializationFailed;

			InitializationFailed.SafeInvoke(error);
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseData)
		{
			_logger.LogInfo("IAPManager: Purchase succeeded: {0} ",
				purchaseData.purchasedProduct.definition.id);

			// The callback registered by the current purchase decides how it ends: pending for the
			// caller, or completed here at once.
			if (_pendingPurchaseCallback != null)
			{
				// the caller has to finish the process if a confirm callback was provided.
				// it is still important to invoke the success callbacks though, during that step.
				_pendingPurchaseCallback.SafeInvoke(purchaseData);
				return PurchaseProcessingResult.Pending;
			}
			else
			{
				CompletePurchaseInternal(purchaseData, false);
				return PurchaseProcessingResult.Complete;
			}
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason error)
		{
			_logger.LogError(
				$"The purchase of product {product.definition.id} failed with the following error: {error}");

			var productId = GetBaseId(product.definition.id);

			PurchaseFailed.SafeInvoke(productId, product, error);
			// Invoked after the event; the stored callback belongs to the most recent
			// InitiatePurchaseInternal call.
			_purchaseFailedCallback.SafeInvoke(product, error);
		}

		#endregion

		public void CompletePurchase(PurchaseEventArgs purchaseData)
		{
			CompletePurchaseInternal(purchaseData, true);
		}

		public void Initialize()
		{
			if (IsInitialized)
			{
				return;
			}

			if (!Application.isEditor)
			{
				_logger.LogDebug("Initializing IAP manager");
			}

			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			// Only active products are registered, so store lookups for other library products
			// find nothing.
			foreach (var productInfo in _productLibrary.ActiveProducts)
			{
				builder.AddProduct(GetFormattedId(productInfo.Id), productInfo.Type);
			}

			// Set before calling Unity IAP, so any waiting InitializeAsync loop keeps polling
			// until a listener callback replaces it.
			Status = IAPStatus.Initializing;

			UnityPurchasing.Initialize(this, builder);
		}

		public IEnumerable<IProductInfo> GetAllProducts()
		{
			return _productLibrary.Products;
		}

		public void BuyProduct(string id, Action<PurchaseEventArgs> completeCallback = null,
			Action<Product, PurchaseFailureReason> failedCallback = null)
		{
			InitiatePurchaseInternal(id, completeCallback, failedCallback, null);
		}

		public void BuyProductWithConfirmCallback(string id, Action<PurchaseEventArgs> confirmCallback,
			Action<PurchaseEventArgs> completeCallback = null, Action<Product, PurchaseFailureReason> failedCallback = null)
		{
			InitiatePurchaseInternal(id, completeCallback, failedCallback, confirmCallback);
		}

		public bool UserHasProduct(string prodId)
		{
			if (!IsInitialized)
			{
				throw new InvalidOperationException("Trying to test product ownership before the service was initialized.");
			}

			var fullId = GetFormattedId(prodId);
			var prod = _controller.products.WithID(fullId);
			
			// Consumables never count as owned, even when they carry a receipt.
			var hasReceipt = prod.definition.type != ProductType.Consumable && prod.hasReceipt;
			_logger.LogDebug($"Testing if product with ID {fullId} exists: {hasReceipt}");
			return hasReceipt;
		}

		public void InitiateProductRestore(Action<bool> succeeded)
		{
			// Uses the Apple extension. On success it rescans owned products before
			// RestorationCompleted, and succeeded runs after the event in both cases.
			_extensions.GetExtension<IAppleExtensions>().RestoreTransactions(result =>
			{
				if (result)
				{
					_logger.LogInfo("Restore succeeded.");
					CheckForOwnedProducts();
					RestorationCompleted.SafeInvoke();
				}
				else
				{
					_logger.LogError("Failed to restore transactions.");
					RestorationFailed.SafeInvoke();
				}

				succeeded.SafeInvoke(result);
			});
		}

		public string GetLocalizedPrice(string id)
		{
			if (_controller == null)
			{
				// Before the store is initialized this gives an empty string instead of a price.
				return "";
			}

			var idWithPrefix = GetFormattedId(id);
			var product = _controller.products.WithID(idWithPrefix);

			if (product != null)
			{
				return product.metadata.localizedPriceString;
			}
			else
			{
				_logger.LogError("The product specified was not found: " + id);
				return "";
			}
		}
	}

	[Serializable]
	public class PurchaseReceipt
	{
		public string Store { get; set; }
		public string TransactionID { get; set; }
		public string Payload { get; set; }
		public string ProductID { get; set; }
		public bool HasBeenServerConfirmed { get; set; }
	}

	public static class IAPExtensions
	{
		public static PurchaseReceipt CreateReceipt(this Product prod)
		{
			// Reads the product's receipt JSON into the class with Newtonsoft.Json; ProductID is
			// then overwritten with the prefixed store ID.
			var res = Newtonsoft.Json.JsonConvert.DeserializeObject<PurchaseReceipt>(prod.receipt);
			res.ProductID = prod.definition.id;
			return res;
		}

	}
}
