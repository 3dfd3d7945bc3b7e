/*
 * Talks to a verification server with JSON POST requests of three kinds: generating a token,
 * consuming a token and verifying a purchase. The public request methods build the body through
 * the response classes, store the caller's listener in the slot for that kind, and start
 * SendAsyncHTTPPost as a coroutine on NanoScheduler. SyncVerifyPurchase instead blocks in
 * SendHTTPPost. Both senders end in ResponseReceived, which picks a listener by the Type in the
 * parsed reply, calls it and empties that slot. Each kind has one slot, so only one request of a
 * kind can be awaited at a time.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;


namespace Garvolix.Verification
{
	public class VerificationManager {

		private static string SERVER_URL = "https://validate.verification-service.example/";
		private static string SUFFIX_VERIFICATION = "validate/v3";
		private static string SUFFIX_GENERATE = "token/generate";
		private static string SUFFIX_CONSUME = "token/consume";

		private static VerificationManager singleton = null;

		/// <summary>
		/// A second request of the same kind made before the reply arrives replaces the stored
		/// listener, so only the latest caller is notified.
		/// </summary>
		private OnPayloadRecievedListener payloadGenerateListener = null;
		private OnPayloadConsumedListener payloadConsumeListener = null;
		private OnPurchaseVerifiedListener purchaseVerifiedListener = null;

		private string gameID = null;
		private string packageName = null;
		private string udid = null;
		private string username = null;

		public VerificationManager(string _gameID, string _packageName, string _username, string _udid)
		{			
			gameID = _gameID;
			packageName = _packageName;
			udid = _udid;
			username = _username;
		}

		// The configuration can point the verification server elsewhere (e.g. at this machine); it is read per request.
		static string ServerUrl()
		{
			// A null or empty configured URL falls back to SERVER_URL; the suffix constants are
			// appended to whichever base is used.
			string url = NanoConfiguration.Instance.VerificationServerUrl;
			return string.IsNullOrEmpty(url) ? SERVER_URL : url;
		}
			
		/// <summary>
		/// Every listener interface extends OnResponseErrorListener, so ResponseReceived can report
		/// an error to any of the three slots.
		/// </summary>
		public interface OnPayloadRecievedListener : OnResponseErrorListener
		{
			void ReceivedPayload (string payload, int status);
		}

		public interface OnPayloadConsumedListener : OnResponseErrorListener
		{
			void ConsumedPayload (int status);
		}

		public interface OnPurchaseVerifiedListener : OnResponseErrorListener
		{
			void PurchaseVerified (VerificationPurchaseResponse response);
		}

		public interface OnResponseErrorListener
		{
			void ResponseError (VerificationBaseResponse response);
		}

		/* Virtual transaction methods */

		public void RequestPayload(string _productId, OnPayloadRecievedListener listener)
		{			
			// The slot is set before the null check, so passing null clears any pending listener
			// and sends nothing.
			payloadGenerateListener = listener;

			if(payloadGenerateListener == null)
			{
				return;
			}
			// The body carries only Game and BundleIdentifier; _productId is used only in the log
			// line.
			JSONObject json = VerificationPayloadResponse.GenerateJSONRequest(gameID, packageName);
			var response = new VerificationPayloadResponse ();
        	Debug.Log ("Requesting payload for " + _productId);
			NanoScheduler.Instance.StartCoroutine (SendAsyncHTTPPost(response, json.ToString(), SUFFIX_GENERATE));
		}

		public void ConsumePayload(string _payload, OnPayloadConsumedListener listener)
		{			
			payloadConsumeListener = listener;

			if(payloadConsumeListener == null)
			{
				return;
			}
			JSONObject json = VerificationPayloadResponse.GenerateConsumeJSONRequest(gameID, packageName, _payload);
			var response = new VerificationPayloadResponse ();
		    Debug.Log ("Consuming payload " + _payload);
            NanoScheduler.Instance.StartCoroutine (SendAsyncHTTPPost(response, json.ToString(), SUFFIX_CONSUME));
		}

		/* Verification purchase methods */
		public void VerifyPurchase(
			string purchaseData,
			string signature,
			string productId,
			string developerPayload,
			string transactionId,
			int quantity,
			string version,
			OnPurchaseVerifiedListener listener)
		{			
			purchaseVerifiedListener = listener;

			if(purchaseVerifiedListener == null)
			{
				return;
			}

			VerificationPurchaseResponse response = new VerificationPurchaseResponse ();
			JSONObject jsonObject = VerificationPurchaseResponse.GenerateJSONRequest (purchaseData, udid, username, gameID, packageName);
			// Only Signature and Token are appended; productId, transactionId, quantity and
			// version are not put in the body. UnityIAPManager passes the purchase token as
			// developerPayload.
			VerificationPurchaseResponse.AppendAndroidJSONFields (jsonObject, signature, developerPayload);
			Debug.Log ("Verifying purchase:: " + jsonObject.ToString() + "::");
			NanoScheduler.Instance.StartCoroutine (SendAsyncHTTPPost (response, jsonObject.ToString (), SUFFIX_VERIFICATION));
		}


		/// <summary>
		/// Synchronous purchase verification method
		/// <para>
		/// Beware that this method is synchronous.
		/// </para>
		/// </summary>
		public bool SyncVerifyPurchase(
			string purchaseData,
			string signature,
			string productId,
			string developerPayload,
			string transactionId,
			int quantity,
			string version,
			OnPurchaseVerifiedListener listener)
		{
			// Blocks the calling thread until the server answers. The listener argument is not
			// stored, yet SendHTTPPost still ends in ResponseReceived, which notifies whatever
			// verification listener an earlier VerifyPurchase left in the slot.
			VerificationPurchaseResponse response = new VerificationPurchaseResponse();
			JSONObject jsonObject = VerificationPurchaseResponse.GenerateJSONRequest(purchaseData, udid, username, gameID, packageName);
			VerificationPurchaseResponse.AppendAndroidJSONFields(jsonObject, signature, developerPayload);

			Debug.Log("Verifying purchase:: " + jsonObject.ToString() + "::");
			SendHTTPPost(response, jsonObject.ToString(), SUFFIX_VERIFICATION);
			Debug.Log("Verifying done: " + response.ToString());

			// Returns false both for a rejected purchase and for a failed request, since
			// IsValidPurchase needs Status 1 and Error 0.
			return response.IsValidPurchase;
        }

        private void ResponseReceived(VerificationBaseResponse _response)
        {
            if (_response == null)
            {
                return;
            }
            Debug.Log ("Verification response received: " + _response.Type);
            // Type comes from the reply, not from the request that was sent, so the reply decides
            // which slot is served.
            switch (_response.Type) {
				case VerificationBaseResponse.TYPE_TOKEN_GENERATE :
					VerificationPayloadResponse generateResponse = (VerificationPayloadResponse)_response;
					Debug.Log ("Payload received: " + generateResponse.ToString ());
					if (payloadGenerateListener != null) {
						payloadGenerateListener.ReceivedPayload (generateResponse.Token, generateResponse.Status);
					}
					payloadGenerateListener = null;
					break;
				case VerificationBaseResponse.TYPE_TOKEN_CONSUME :
					VerificationPayloadResponse consumeResponse = (VerificationPayloadResponse)_response;
					Debug.Log ("Consumed: " + consumeResponse.ToString ());
					if(payloadConsumeListener != null)
					{
						payloadConsumeListener.ConsumedPayload(consumeResponse.Status);
					}
					payloadConsumeListener = null;
					break;
				case VerificationBaseResponse.TYPE_VERIFICATION :
					VerificationPurchaseResponse purchaseResponse = (VerificationPurchaseResponse)_response;
					Debug.Log ("Verification done: " + purchaseResponse.ToString());
					if(purchaseVerifiedListener != null)
					{
						purchaseVerifiedListener.PurchaseVerified(purchaseResponse);
					}
					purchaseVerifiedListener = null;
					break;
				// A failed request keeps TYPE_UNKNOWN from Reset and lands here. For example, a
				// connection failure on a token request also calls ResponseError on a waiting
				// consume or verification listener, and all three slots are emptied.
				case VerificationBaseResponse.TYPE_UNKNOWN :
				default:
					if(payloadGenerateListener != null)
					{
						payloadGenerateListener.ResponseError(_response);
					}
					payloadGenerateListener = null;
					if(payloadConsumeListener != null)
					{
						payloadConsumeListener.ResponseError(_response);
					}
					payloadConsumeListener = null;
					if(purchaseVerifiedListener != null)
					{
						purchaseVerifiedListener.ResponseError(_response);
					}
					purchaseVerifiedListener = null;
					break;
			}
		}

		private void SendHTTPPost(VerificationBaseResponse response, string data, string serverSuffix)
		{
			// Reset comes first so a reused object carries no fields from an earlier reply, and a
			// failure leaves Type at TYPE_UNKNOWN.
			response.Reset ();
			WebResponse webResponse = null;
			try
			{
				WebRequest request = WebRequest.Create(ServerUrl() + serverSuffix);
				request.ContentType = "application/json";
				request.Method = "POST";
				Stream postStream = request.GetRequestStream();
				StreamWriter sw = new StreamWriter(postStream);
				sw.Write(data);
				sw.Close();
				webResponse = request.GetResponse();
				if(webResponse != null)
				{
					Stream responseStream = webResponse.GetResponseStream ();
					StreamReader sr = new StreamReader (responseStream);
					string responseString = sr.ReadToEnd ();
					Debug.Log ("Recieved response::" + responseString + "::");
					responseStream.Close ();
					response.LoadWithResponse (responseString);
				}
				else
				{
					response.Status = VerificationBaseResponse.STATUS_CONNECTION_FAILED;
					Debug.Log ("Connection failed.");
				}
			}
			catch(WebException e)
			{
				// With WebRequest, an HTTP error status such as 404 or 500 also throws
				// WebException, so those replies are recorded as STATUS_RUNTIME_EXCEPTION (101)
				// rather than parsed. Exceptions of other types are not caught, and
				// ResponseReceived is then not reached.
				response.Status = VerificationBaseResponse.STATUS_RUNTIME_EXCEPTION;
				Debug.Log("Exception thrown: " + e + ", status code: " + e.Status);
				Debug.Log(e.StackTrace);
			}
            
			ResponseReceived(response);
		}

		private IEnumerator SendAsyncHTTPPost(VerificationBaseResponse response, string data, string serverSuffix)
		{
			response.Reset ();

			// Put attaches data as the upload body; the method is then switched to POST so the
			// server gets a POST with that body.
			var request = UnityWebRequest.Put (ServerUrl() + serverSuffix, data);
			request.SetRequestHeader ("ContentType", "application/json");
			request.method = "POST";
			// Suspends the coroutine until the request finishes, which is why the async methods
			// must start it through StartCoroutine.
			yield return request.Send();

			if(request.isError)
			{
				response.Status = VerificationBaseResponse.STATUS_CONNECTION_FAILED;
				Debug.Log ("Connection failed.");
			}
			else if(request.isDone)
			{
				string responseString = request.downloadHandler.text;
				Debug.Log ("Recieved response::" + responseString + "::");
				response.LoadWithResponse (responseString);
			}
            
			// Runs after either branch, so a failed request is dispatched the same way as a parsed
			// reply.
			ResponseReceived(response);
		}

		public static byte[] StringToByte(string str)
		{
			// Copies the raw UTF-16 code units, two bytes per char in the machine's byte order; on
			// a little-endian device "AB" becomes 41 00 42 00.
			byte[] bytes = new byte[str.Length * sizeof(char)];
			System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
			return bytes;
		}
	}
}
