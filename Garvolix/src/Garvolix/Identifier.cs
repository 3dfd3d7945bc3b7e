/*
 * Reads device identifiers through Unity's Java bridge on Android and caches each one in static
 * fields on first read. UDID asks a Java NanoIdentifier class for its ID and keeps at most 256
 * characters. AdvertisingID and LimitAdTracking each ask Google Play services'
 * AdvertisingIdClient, with the current Unity activity as context, through separate calls. The
 * Java calls are made only when a property is read, so the first read of each one pays the bridge
 * cost.
 */
using System.Text;
using UnityEngine;

namespace Garvolix
{
	public class Identifier
	{
	    static string udid = string.Empty;

		public Identifier ()
		{ }

		/// <summary>
		/// Copies the Java ID into buffer, cut to length characters; with length 256, a
		/// 300-character ID keeps its first 256.
		/// </summary>
		static void _LoadUDID(StringBuilder buffer, int length)
		{
		    AndroidJavaClass nanoIdentifier = new AndroidJavaClass("org.garvolix.nanoidentifier.NanoIdentifier");
            string id = nanoIdentifier.CallStatic<string>("getUDID");
            if (id.Length > length)
            {
                buffer.Append(id.Substring(0, length));
            }
            else
            {
                buffer.Append(id);
            }
		}

		public static string UDID
		{
			get
			{
				// An empty string marks "not loaded", so if the Java side returns an empty ID,
				// every read calls Java again.
				if (udid.Length == 0) {
					int length = 256;
					StringBuilder buffer = new StringBuilder (length);
					_LoadUDID (buffer, length);
					udid = buffer.ToString ();
				}
				return udid;
			}
		}
        
        static AndroidJavaObject GetAdvertisingInfo()
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject context = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass advertisingIDClientClass = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");
	        AndroidJavaObject advertisingIdObject = advertisingIDClientClass.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", context);
            return advertisingIdObject;
        }

        static string GetAdId()
        {
            AndroidJavaObject advertisingIdObject = GetAdvertisingInfo();
            return advertisingIdObject.Call<string>("getId").ToString();
        }

        static bool GetLimitAdTracking()
        {
            AndroidJavaObject advertisingIdObject = GetAdvertisingInfo();
            return advertisingIdObject.Call<bool>("isLimitAdTrackingEnabled");
        }

        static string advertisingID;
        static bool didSetupAdId;
		public static string AdvertisingID
        {
            get
            {
                // didSetupAdId guards the cache rather than a null check, because null is a valid
                // cached result.
                if (!didSetupAdId)
                {
					advertisingID = GetAdId ();
					// An ID made only of zeros, with or without hyphens, is cached as null so
					// callers see no ID.
					if (advertisingID == "00000000000000000000000000000000" || advertisingID == "00000000-0000-0000-0000-000000000000") {
						advertisingID = null;
					}
                    didSetupAdId = true;
                }
                return advertisingID;
            }
        }

        static bool limitAdTracking;
        static bool didSetupLimitAdTracking;
        public static bool LimitAdTracking
        {
            get
            {
                if(!didSetupLimitAdTracking)
                {
                    limitAdTracking = GetLimitAdTracking();
                    didSetupLimitAdTracking = true;
                }
                return limitAdTracking;
            }
        }
	}
}
