/*
 * Models a token reply from the verification server, adding Token to the base fields, and builds
 * the JSON bodies for token requests. It can also make a token locally from the device ID and
 * product ID without contacting the server.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;


namespace Garvolix.Verification
{
	public class VerificationPayloadResponse : VerificationBaseResponse
	{
	    public VerificationPayloadResponse() : base()
	    {
	    }

		public string Token {get; set;}

		public override void Reset ()
		{
			base.Reset ();
			Token = string.Empty;
		}

		public override void LoadWithJSON(JSONObject jsonObject)
		{
			base.LoadWithJSON (jsonObject);
			string token;
			jsonObject.GetField(out token, "Token", string.Empty);
			Token = token;
		}

		/// <summary>
		/// Hashes the UTF-16 bytes of udid followed by productId with SHA-1; the 20-byte digest
		/// always encodes to a 28-character Base64 string.
		/// </summary>
		public static string GenerateLocalPayload(string udid, string productId)
		{
			string guid = udid + productId;
			var sha1 = new SHA1CryptoServiceProvider();
			return Convert.ToBase64String(sha1.ComputeHash(VerificationManager.StringToByte(guid)));
		}

		public void LoadWithLocalPayload(string udid, string productId)
		{
			Token = GenerateLocalPayload(udid, productId);
			Status = STATUS_SUCCESS;
			// Type is TYPE_UNKNOWN, so if this object reached ResponseReceived it would go to the
			// error branch.
			Type = TYPE_UNKNOWN;
		}

		public void LoadFailedStatus()
		{
			Token = string.Empty;
			Status = STATUS_FAILED;
			Type = TYPE_UNKNOWN;
		}

		public bool DidFail
		{
			get
			{
				// An empty Token counts as failure even when Status is STATUS_SUCCESS.
				return Status == STATUS_FAILED || Token.Length == 0;
			}
		}

		public static JSONObject GenerateJSONRequest(string game, string packageName)
		{
			JSONObject json = new JSONObject ();
		    json.AddField("Game", game);
			json.AddField("BundleIdentifier", packageName);
			return json;
		}

		public static JSONObject GenerateConsumeJSONRequest(string game, string packageName, string payload)
		{
			JSONObject json = GenerateJSONRequest (game, packageName);			
			json.AddField ("Token", payload);
			return json;
		}

		/// <summary>
		/// Declared without override, so it hides the base method and runs only through a
		/// VerificationPayloadResponse reference, as in ResponseReceived.
		/// </summary>
		public string ToString()
		{
			return "{ " + base.ToString () + ", token: " + Token + " }";
		}
	}
}
