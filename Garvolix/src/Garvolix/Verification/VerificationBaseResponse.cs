/*
 * Holds the Status and Type codes from a verification server's JSON reply. Subclasses add fields
 * by overriding Reset and LoadWithJSON, and VerificationManager routes each reply by its Type.
 */
using System;
using UnityEngine;
using MsgPack;


namespace Garvolix.Verification
{
	public class VerificationBaseResponse
	{
    	public const int STATUS_UNDEFINED = 0;
    	public const int STATUS_SUCCESS = 1;
    	public const int STATUS_FAILED = 2;
    	public const int STATUS_CONNECTION_FAILED = 100;
    	public const int STATUS_RUNTIME_EXCEPTION = 101;
    	public const int STATUS_UNKNOWN_ERROR = 102;

    	/// <summary>
    	/// Reset is virtual, so on a subclass instance its override runs here, before the subclass
    	/// constructor body.
    	/// </summary>
    	public VerificationBaseResponse()
		{
			Reset ();
		}

        public const int TYPE_UNKNOWN = 0;
    	public const int TYPE_VERIFICATION = 1;
	    public const int TYPE_TOKEN_GENERATE = 2;
	    public const int TYPE_TOKEN_CONSUME = 3;

		public int Status { get; set; }
		public int Type { get; set; }

		public void LoadWithResponse(string jsonString)
		{
			JSONObject json = new JSONObject (jsonString);
			LoadWithJSON (json);
		}

		public virtual void LoadWithJSON(JSONObject jsonObject)
		{
			int status;
			// A missing field falls back to 0, so a reply without Status or Type reads as
			// undefined and unknown.
			jsonObject.GetField(out status, "Status", STATUS_UNDEFINED);
			Status = status;

			int type;
			jsonObject.GetField(out type, "Type", TYPE_UNKNOWN);
			Type = type;
		}

		public virtual void Reset()
		{
			Status = STATUS_UNDEFINED;
			Type = TYPE_UNKNOWN;
		}

		public override string ToString ()
		{
			return "{ status: " + Status + ", type: " + Type + " }";
		}
	}
}
