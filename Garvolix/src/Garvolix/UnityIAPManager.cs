using UnityEngine;
using UnityEngine.Purchasing;
using System;
using UnityEngine.Purchasing.MiniJSON;
using System.Collections.Generic;

namespace Garvolix
{
	/// <summary>
	/// Bridges Unity IAP and the verification server. A purchase first fetches a token from the
	/// server and then goes to the store with that token as payload. A completed store purchase
	/// stays pending until the server has checked its receipt.
	/// </summary>
	public class UnityIAPManager : IStoreListener
	{
		/// <summary>
		/// Product kinds: MICRO products are bought with gems in the game, not through the store.
		/// </summary>
		public static class Type {
			public const InAppType MICRO = InAppType.Cash;
		}

		IUnityIAPResponder responder;

		/// <summary>
		/// Static, so the store state and IsInitialized are shared by every instance; a later
		/// instance sees a controller set for an earlier one.
		/// </summary>
		private static IStoreController storeController;
		private static IExtensionProvider storeExtensionProvider;
		private Garvolix.Verification.VerificationManager verificationManager;
		static Action<bool> resultCallback;

		public UnityIAPManager(IUnityIAPResponder responder, string username, string udid, string game)
		{
			this.responder = responder;
			verificationManager = new Garvolix.Verification.VerificationManager(game, UnityEngine.Application.identifier, username, udid);
		}

		/// <summary>
		/// Each product is registered under GeneralStoreID. With useStoreSpecific, the Apple and
		/// Google IDs map that same ID to each store's own product ID. The result arrives later in
		/// OnInitialized or OnInitializeFailed.
		/// </summary>
		public void InitializePurchasing (InAppObject[] inapps, bool useStoreSpecific = false)
		{
			ConfigurationBuilder builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());

			foreach (var inapp in inapps) {
				if (useStoreSpecific) {
					builder.AddProduct (inapp.GeneralStoreID, inapp.ProductType, new IDs () {
						{ inapp.AppleStoreID, AppleAppStore.Name },
						{ inapp.PlayStoreID, GooglePlay.Name }
					});
				} else {
					builder.AddProduct (inapp.GeneralStoreID, inapp.ProductType);
				}
			}

			UnityPurchasing.Initialize (this, builder);
		}

		/// <summary>
		/// After this, responder callbacks are skipped and ProcessPurchase sends nothing for
		/// verification, so new purchases stay pending in the store.
		/// </summary>
		public void Clean()
		{
			responder = null;
			verificationManager = null;
		}

		/// <summary>
		/// Returns null until OnInitialized has run.
		/// </summary>
		public Product GetProductWithId(string productId)
		{
			if (IsInitialized()) {
				return storeController.products.WithID (productId);
			}
			return null;
		}

		public Product[] GetAllProducts()
		{
			if (IsInitialized()) {
				return storeController.products.all;
			}
			return null;
		}

		public static bool IsInitialized()
		{
			return storeController != null && storeExtensionProvider != null;
		}

		/// <summary>
		/// Starts a server-checked purchase. Only a token is requested here; the store purchase
		/// begins in VerificationResponder.ReceivedPayload once the token arrives with success
		/// status.
		/// </summary>
		public void PurchaseProduct(string productId)
		{
			var product = storeController.products.WithID (productId);
			// This local shadows the responder field; it is the per-purchase verification
			// callback, not the game's responder.
			var responder = new VerificationResponder (product, this);
			verificationManager.RequestPayload (productId, responder);
		}

		public void BuyProductID(string productId, string payload = null)
		{
			Debug.Log ("Buying inapp with productId: " + productId);
			if (IsInitialized()) {
				Product product = storeController.products.WithID (productId);

				// product.definition is read only when product exists; otherwise the requested ID
				// is reported.
				if (product != null && product.availableToPurchase) {
					Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
					Debug.LogFormat ("Initiating with payload: '{0}'", payload);
					storeController.InitiatePurchase(product, payload);
				}
				else {
					Debug.Log ("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
					if(responder != null)
					{
						responder.OnPurchaseFailed (product != null ? product.definition.id : productId, "ProductNotFound", true);
					}
				}
			}
			else {
				Debug.Log ("BuyProductID: FAIL. Not initialized.");
				if(responder != null)
				{
					responder.OnPurchaseFailed (productId, "NotInitialized", true);
				}
			}
		}

		// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
		// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
		public void RestorePurchases()
		{
			// If Purchasing has not yet been set up ...
			if (!IsInitialized()) {
				// ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
				Debug.Log("RestorePurchases: FAIL. Not initialized.");
				return;
			}

			// If we are running on an Apple device ... 
			if (Application.platform == RuntimePlatform.IPhonePlayer || 
				Application.platform == RuntimePlatform.OSXPlayer) {
				// ... begin restoring purchases
				Debug.Log("RestorePurchases started ...");

				// Fetch the Apple store-specific subsystem.
				var apple = storeExtensionProvider.GetExtension<IAppleExtensions>();
				// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
				// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
				System.Action<bool> nothingToRestoreCallback = (bool result) => {
					Debug.Log ("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
				};
				apple.RestoreTransactions (nothingToRestoreCallback);
			} else {
				// We are not running on an Apple device. No work is necessary to restore purchases.
				Debug.Log ("RestorePurchases: FAIL. Not supported on this platform. Current = " + Application.platform);
			}
		}

		//  
		// --- IStoreListener
		//

		//Called when listener has been initialized properly
		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			Debug.Log ("OnInitialized: PASS");

			// Overall Purchasing system, configured with products for this application.
			storeController = controller;
			// Store specific subsystem, for accessing device-specific store features.
			storeExtensionProvider = extensions;

			// Only success is passed on; OnInitializeFailed just logs.
			if (responder != null) {
				responder.PurchasingInitialized ();
			}
		}

		//Called if listener failed to initialize
		//Possible errors:
		//	InitializationFailureReason.AppNotKnown
		//	InitializationFailureReason.PurchasingUnavailable
		//  InitializationFailureReason.NoProductsAvailable
		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.Log ("OnInitializeFailed InitializationFailureReason:" + error);
		}

		//Called when purchase is processed, here we send the purchase  
		//to the verification server to see if the purchase is valid
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
		{
			// Receipt nesting as parsed here: the receipt JSON holds Payload, which is JSON with
			// json and signature, and json is itself a JSON string holding purchaseToken.
			if (verificationManager != null) {
				Dictionary<string, object> dict = MiniJsonExtensions.HashtableFromJson (args.purchasedProduct.receipt);
				string whyIsThisStored = dict.GetString ("Payload", string.Empty);

				JSONObject receiptWrapper = new JSONObject(whyIsThisStored);
				string jsonStringInReceipt = receiptWrapper["json"].str;

				// Backslashes are removed only for parsing the token; the unmodified json string
				// is what gets sent as the receipt.
				JSONObject innerReceiptWrapper = new JSONObject (jsonStringInReceipt.Replace ("\\", string.Empty));
				string purchaseToken = innerReceiptWrapper ["purchaseToken"].str;
				string signature = receiptWrapper ["signature"].str;

				// purchaseToken is sent as the request's Token field, and quantity is always 1.
				verificationManager.VerifyPurchase (
					jsonStringInReceipt,
					signature,
					args.purchasedProduct.definition.id,
					purchaseToken,
					args.purchasedProduct.transactionID,
					1,
					UnityEngine.Application.version,
					new VerificationResponder(args.purchasedProduct, this));
			}

			// Always Pending, so the store keeps the transaction open and delivers it again until
			// ConfirmPendingPurchase is called; a crash before granting does not lose the
			// purchase.
			return PurchaseProcessingResult.Pending;
		}

		//Called when purchase failed to process
		//Possible error reasons:
		//	PurchaseFailureReason.ProductUnavailable
		//	PurchaseFailureReason.ExistingPurchasePending
		//	PurchaseFailureReason.PurchasingUnavailable
		//	PurchaseFailureReason.UserCancelled
		//	PurchaseFailureReason.PaymentDeclined
		//	PurchaseFailureReason.DuplicateTransaction
		//	PurchaseFailureReason.Unknown
		public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
		{
			//A product purchase attempt did not succeed
			// check PurchaseFailureReason for more details
			Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
				product.definition.id, failureReason));

			if(responder != null)
			{
				responder.OnPurchaseFailed (product.definition.id, failureReason.ToString (), true);
			}
		}

		//Listener for verified transactions with the selected verification system
		public void VerificationSuccess(Product product)
		{
			Debug.Log ("Verification success.");
			CompletePurchase (product);
		}

		//Listener for failed transactions with the selected verification system
		public void VerificationFailed(Product product, bool verificationError)
		{
			// verificationError true means no verdict on the receipt: a server or connection
			// failure. Such a result is not counted, and the purchase stays pending for a later
			// retry. A definite rejection adds to a stored per-transaction counter. Once the
			// counter reaches Parameters.Instance.VerificationAttempts(), the purchase is
			// confirmed to the store without granting and the counter is deleted. For example,
			// with a limit of 3, the third rejection of the same transaction closes it.
			Debug.Log ("Verification failed.");
			if(!verificationError)
			{				
				int attempts = AddVerificationAttempt(product.transactionID);
				if (attempts >= Parameters.Instance.VerificationAttempts() && storeController != null)
				{
					storeController.ConfirmPendingPurchase(product);
					RemoveVerificationAttempts(product.transactionID);
				}
			}						
			if(responder != null)
			{
				// The last argument is true for a definite rejection and false for a server or
				// connection error.
				responder.OnPurchaseFailed(product.definition.id, "VerificationFailed", !verificationError);
			}
		}

		/// <summary>
		/// The store purchase is confirmed only when the responder's ProcessPurchase returns true.
		/// If it returns false, or the responder is gone, the purchase stays pending and comes back
		/// later.
		/// </summary>
		public void CompletePurchase(Product product)
		{
			if(responder != null)
			{
				if (storeController != null && responder.ProcessPurchase(product.definition.id, product.transactionID)) {
					storeController.ConfirmPendingPurchase(product);
					RemoveVerificationAttempts (product.transactionID);
				}
			}
		}


		void LogPurchaseEventArgs(PurchaseEventArgs args)
		{
			Debug.Log ("Args: " + args);
			Debug.Log ("Product: " + args.purchasedProduct); 
			Dictionary<string, object> dict = MiniJsonExtensions.HashtableFromJson(args.purchasedProduct.receipt);
			string whyIsThisStored = dict.GetString ("Payload", string.Empty);
			Debug.LogFormat("Has receipt: {0}, if so receipt is this thing: {1}, transaction ID for it is {2}, product ID is {3} while store specific is {4} and the type of the product is {5}.", 
				args.purchasedProduct.hasReceipt, 
				whyIsThisStored,
				args.purchasedProduct.transactionID,
				args.purchasedProduct.definition.id, 
				args.purchasedProduct.definition.storeSpecificId,
				args.purchasedProduct.definition.type);
		}
		//Load-save verification attempts
		//As recommended in the documentation page: https://docs.unity3d.com/Manual/UnityIAPValidatingReceipts.html
		int AddVerificationAttempt(string transactionID)
		{
			// Kept in PlayerPrefs so the count survives restarts. For example, transaction ID "T1"
			// uses the key "transaction_T1".
			string key = "transaction_" + transactionID;
			int attempts = PlayerPrefs.GetInt (key, 0);
			attempts++;
			PlayerPrefs.SetInt (key, attempts);
			return attempts;
		}

		/// <summary>
		/// Called whenever a purchase is confirmed, so no counter outlives its transaction.
		/// </summary>
		void RemoveVerificationAttempts(string transactionID)
		{
			string key = "transaction_" + transactionID;
			PlayerPrefs.DeleteKey (key);
		}

		//Verification responder class for server based verification
		class VerificationResponder : Garvolix.Verification.VerificationManager.OnPayloadRecievedListener,
			Garvolix.Verification.VerificationManager.OnPurchaseVerifiedListener,
			Garvolix.Verification.VerificationManager.OnPayloadConsumedListener,
			Garvolix.Verification.VerificationManager.OnResponseErrorListener
		{
			public Product product;
			public string Payload;
			UnityIAPManager manager;

			/// <summary>
			/// One instance per purchase attempt; it carries the Product through the asynchronous
			/// server calls so each answer is tied back to it.
			/// </summary>
			public VerificationResponder(Product _product, UnityIAPManager _manager)
			{
				product = _product;
				manager = _manager;
			}

			public void PurchaseVerified(Garvolix.Verification.VerificationPurchaseResponse response)
			{				
				Debug.Log ("VerificationResponder Purchase verified " + response.IsValidPurchase);
				if (response.IsValidPurchase) {
					manager.VerificationSuccess (product);
				} else {
					// IsUndefined is passed as verificationError, so undefined status, connection
					// failures, exceptions and server errors keep the purchase pending instead of
					// counting as a rejection.
					manager.VerificationFailed (product, response.IsUndefined);					
				}
			}

			public void ResponseError(Garvolix.Verification.VerificationBaseResponse response)
			{
				Debug.Log ("Verification error: " + response.Status.ToString());
				manager.VerificationFailed (product, true);
			}

			public void ReceivedPayload(string payload, int status)
			{
				if (status == Garvolix.Verification.VerificationBaseResponse.STATUS_SUCCESS) {
					Payload = payload;
					manager.BuyProductID (product.definition.id, Payload);
				} else {
					// Non-success codes below 4 are reported as STATUS_UNKNOWN_ERROR; higher codes
					// such as 100 or 101 are kept.
					PurchaseFailed (status < 4 ? Garvolix.Verification.VerificationBaseResponse.STATUS_UNKNOWN_ERROR : status);
				}
			}

			void PurchaseFailed(int errorCode)
			{
				Debug.Log ("Verificator failed: " + errorCode.ToString());
				// A refused token is a definite rejection: the purchase ends as a failure.
				if(manager.responder != null)
				{
					manager.responder.OnPurchaseFailed(product.definition.id, "PayloadFailed", true);
				}
			}

			public void ConsumedPayload(int status)
			{
			}
		}
	}
}
