// Stands in for Unity IAP 1.x (UnityEngine.Purchasing) as a billing stand-in that answers unpaid: initialisation succeeds with the configured products, and every purchase fails as declined, unless a test sets StandardPurchasingModule.TestStoreAnswersPaid.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	public enum PurchaseProcessingResult { Complete = 0, Pending = 1 }

	public enum PurchaseFailureReason { PurchasingUnavailable = 0, ExistingPurchasePending = 1, ProductUnavailable = 2, SignatureInvalid = 3, UserCancelled = 4, PaymentDeclined = 5, DuplicateTransaction = 6, Unknown = 7 }

	public enum InitializationFailureReason { PurchasingUnavailable = 0, NoProductsAvailable = 1, AppNotKnown = 2 }

	public class PurchaseEventArgs
	{
		public PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
		public Product purchasedProduct { get; private set; }
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product, string payload);
		void InitiatePurchase(string productId, string payload);
		void InitiatePurchase(Product product);
		void InitiatePurchase(string productId);
		void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreExtension { }

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RefreshAppReceipt(Action<string> successCallback, Action errorCallback);
		void RestoreTransactions(Action<bool> callback);
		void RegisterPurchaseDeferredListener(Action<Product> callback);
		void SetApplicationUsername(string applicationUsername);
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		static StandardPurchasingModule s_Instance;

		/// <summary>For tests only: when true, the stand-in store takes payment and hands the purchase to ProcessPurchase.</summary>
		public static bool TestStoreAnswersPaid { get; set; }

		public static StandardPurchasingModule Instance() {
			if (s_Instance == null) s_Instance = new StandardPurchasingModule();
			return s_Instance;
		}
	}

	public class ConfigurationBuilder
	{
		readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

		ConfigurationBuilder(IPurchasingModule module) { }

		/// <summary>
		/// Both module arguments are ignored, so the products come only from AddProduct.
		/// </summary>
		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(first); }

		internal List<ProductDefinition> Definitions { get { return m_Products; } }

		public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProduct(id, type, null); }

		/// <summary>Adds (or replaces) a product; off the device stores, its store-specific id is the general id.</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs) {
			m_Products.RemoveAll(p => p.id == id);
			m_Products.Add(new ProductDefinition(id, id, type));
			return this;
		}
	}

	public abstract class UnityPurchasing
	{
		/// <summary>Answers at once: the listener is initialised with a controller holding the builder's products.</summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			List<Product> products = new List<Product>();
			foreach (ProductDefinition d in builder.Definitions) products.Add(new Product(d, new ProductMetadata()));
			StandInStoreController controller = new StandInStoreController(listener, new ProductCollection(products.ToArray()));
			// OnInitialized is called before Initialize returns, while Unity reports
			// initialisation later, once the store has answered.
			listener.OnInitialized(controller, new StandInExtensionProvider());
		}
	}

	/// <summary>The stand-in store: a purchase is declined, or, when a test asks for it, paid with a generated transaction and receipt.</summary>
	internal sealed class StandInStoreController : IStoreController
	{
		readonly IStoreListener m_Listener;
		readonly ProductCollection m_Products;

		internal StandInStoreController(IStoreListener listener, ProductCollection products) {
			m_Listener = listener;
			m_Products = products;
		}

		public ProductCollection products { get { return m_Products; } }

		public void InitiatePurchase(Product product) { InitiatePurchase(product, string.Empty); }
		public void InitiatePurchase(string productId) { InitiatePurchase(productId, string.Empty); }
		public void InitiatePurchase(string productId, string payload) { InitiatePurchase(m_Products.WithID(productId), payload); }

		public void InitiatePurchase(Product product, string payload) {
			if (product == null) return;
			if (!product.availableToPurchase) {
				m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				return;
			}
			if (!StandardPurchasingModule.TestStoreAnswersPaid) {
				m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			string transactionId = Guid.NewGuid().ToString("N");
			product.transactionID = transactionId;
			product.receipt = MakeReceipt(product, transactionId, payload);
			// The result of ProcessPurchase is dropped, so Pending has no effect here, while Unity
			// keeps a pending purchase and delivers it again until ConfirmPendingPurchase.
			m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		/// <summary>A unified receipt (Store, TransactionID, Payload) whose payload is shaped as a Google Play purchase (json and signature), unsigned.</summary>
		static string MakeReceipt(Product product, string transactionId, string developerPayload) {
			string purchase = JsonConvert.SerializeObject(new Dictionary<string, object> {
				{ "orderId", transactionId },
				{ "packageName", Application.identifier ?? string.Empty },
				{ "productId", product.definition.storeSpecificId },
				{ "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
				{ "purchaseState", 0 },
				{ "developerPayload", developerPayload ?? string.Empty },
				{ "purchaseToken", "test-" + transactionId }
			});
			string payload = JsonConvert.SerializeObject(new Dictionary<string, object> { { "json", purchase }, { "signature", string.Empty } });
			return JsonConvert.SerializeObject(new Dictionary<string, object> { { "Store", "fake" }, { "TransactionID", transactionId }, { "Payload", payload } });
		}

		public void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback) {
			// No store is asked: the products are never added, successCallback is never called,
			// and the failure callback always gets NoProductsAvailable.
			if (failCallback != null) failCallback(InitializationFailureReason.NoProductsAvailable);
		}

		/// <summary>Nothing is kept pending by the stand-in store.</summary>
		public void ConfirmPendingPurchase(Product product) { }
	}

	internal sealed class StandInExtensionProvider : IExtensionProvider
	{
		readonly StandInAppleExtensions m_Apple = new StandInAppleExtensions();

		public T GetExtension<T>() where T : IStoreExtension {
			if (m_Apple is T) return (T)(object)m_Apple;
			return default(T);
		}
	}

	/// <summary>No App Store is reached: restoring and refreshing fail.</summary>
	internal sealed class StandInAppleExtensions : IAppleExtensions
	{
		public void RefreshAppReceipt(Action<string> successCallback, Action errorCallback) { if (errorCallback != null) errorCallback(); }
		public void RestoreTransactions(Action<bool> callback) { if (callback != null) callback(false); }
		/// <summary>
		/// The callback is dropped, so no purchase is ever reported as deferred.
		/// </summary>
		public void RegisterPurchaseDeferredListener(Action<Product> callback) { }
		public void SetApplicationUsername(string applicationUsername) { }
	}
}
