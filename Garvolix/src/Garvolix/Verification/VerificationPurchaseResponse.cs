/*
 * Models the server's answer to a purchase verification, adding Error, Description, ProductID and
 * TransactionID to the base Status and Type, and builds the request body. IsValidPurchase is the
 * accept test. IsUndefined marks answers that say nothing definite, and UnityIAPManager uses it to
 * decide whether a failure counts toward the verification attempt limit. Request bodies start from
 * the common fields of GenerateJSONRequest, then get either the Android or the Apple fields
 * appended.
 */
using System;
using UnityEngine;

namespace Garvolix.Verification
{	
	public class VerificationPurchaseResponse : VerificationBaseResponse
	{
	    // response fields
	    public static int ERROR_NOERROR = 0;
	    public static int ERROR_SERVER_ERROR = 1;
	    public static int ERROR_REQUEST_JSON_MALFORMED = 2;
        public static int ERROR_BUNDLE_IDENTIFIER_MISMATCH = 3;
        public static int ERROR_TRANSACTION_ID_MISMATCH = 4;
        public static int ERROR_PRODUCTID_MISMATCH = 5;
		public static int ERROR_QUANTITY_MISMATCH = 6;
		public static int ERROR_TRANSACTION_NOT_FOUND = 8;
		public static int ERROR_SIGNATURE_MISMATCH = 9;
		public static int ERROR_UNKNOWN_GAME = 10;
	    public static int ERROR_TOKEN_NOT_FOUND = 11;
	    public static int ERROR_RECEIPT_JSON_MALFORMED = 12;
	    public static int ERROR_TOKEN_NOT_SET = 13;
		public static int ERROR_SANDBOX_RECEIPT = 21007;

		public VerificationPurchaseResponse() : base()
		{
		}

		public int Error { get; set; }
		public string Description { get; set; }
		public string ProductID { get; set; }
		public string TransactionID { get; set; }

		public override void Reset ()
		{
			base.Reset ();

			Error = ERROR_NOERROR;
			Description = string.Empty;
		    ProductID = string.Empty;
			TransactionID = string.Empty;
		}

		public override void LoadWithJSON (JSONObject json)
		{
			base.LoadWithJSON (json);

			int errorNumber;
			// A reply without an Error field reads as ERROR_NOERROR, so Status 1 alone is enough
			// for IsValidPurchase.
			json.GetField(out errorNumber, "Error", ERROR_NOERROR);
			Error = errorNumber;

			string description;
			json.GetField(out description, "Description", string.Empty);
			Description = description;
		    
			string productId;
			json.GetField(out productId, "ProductId", string.Empty);
			ProductID = productId;

			string transactionId;
			json.GetField(out transactionId, "TransactionId", string.Empty);
			TransactionID = transactionId;
		}

		public bool IsUndefined
		{
			get
			{
				// True for replies that could not be judged: Status 0, 100 or 101, or Error 1. For
				// example, a connection failure (Status 100) is undefined, while Status 2 with
				// ERROR_SIGNATURE_MISMATCH (9) is a definite rejection. Status 102 is not in the
				// list, so it also counts as definite.
				return Status == VerificationBaseResponse.STATUS_UNDEFINED || Status == VerificationBaseResponse.STATUS_CONNECTION_FAILED || Status == VerificationBaseResponse.STATUS_RUNTIME_EXCEPTION || Error == VerificationPurchaseResponse.ERROR_SERVER_ERROR;
			}
		}

		public bool IsValidPurchase
		{
			get
			{
			    // Status 1 with Error 0 passes; Status 1 with ERROR_PRODUCTID_MISMATCH (5) fails.
			    return Status == VerificationBaseResponse.STATUS_SUCCESS && Error == VerificationPurchaseResponse.ERROR_NOERROR;
			}
		}

		public static JSONObject GenerateJSONRequest(string purchaseData, string udid, string username, string game, string packageName)
		{
            JSONObject json = new JSONObject ();
			json.AddField("Receipt", purchaseData);
			json.AddField ("Udid", udid);
		    json.AddField("Username", username);
		    json.AddField("Game", game);
			json.AddField ("BundleIdentifier", packageName);
			return json;
		}

		public static JSONObject AppendAppleJSONFields(JSONObject json, string productId, string transactionId, int quantity, string version)
		{
		    json.AddField("TransactionId", transactionId);
		    json.AddField("ProductId", productId);
		    json.AddField("Quantity", quantity);
		    json.AddField("Version", version);
		    return json;
		}

		public static JSONObject AppendAndroidJSONFields(JSONObject json, string signature, string payload)
		{
			json.AddField ("Signature", signature);
			// The payload argument is sent under the Token key.
			json.AddField("Token", payload);
			return json;
		}

		/// <summary>
		/// Like the payload response, this hides the base ToString rather than overriding it.
		/// </summary>
		public string ToString()
		{
			return "{ " + base.ToString () + ", error: " + Error + ", description: " + Description + ", productId: " + ProductID + ", transactionId: " + TransactionID + " }";
		}
	}
}
