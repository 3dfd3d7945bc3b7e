// Stand-in for the Helpshift SDK (Helpshift.HelpshiftSdk): keeps the user identifier and logs the
// calls; there is no support UI here.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		static HelpshiftSdk instance;
		string userIdentifier;

		HelpshiftSdk()
		{
		}

		public static HelpshiftSdk getInstance()
		{
			if (instance == null) instance = new HelpshiftSdk();
			return instance;
		}

		public void setUserIdentifier(string identifier)
		{
			userIdentifier = identifier;
			Debug.Log("Helpshift: user identifier " + identifier);
		}

		public void updateMetaData(Dictionary<string, object> metaData)
		{
			Debug.Log("Helpshift: meta data updated (" + metaData.Count + " entries)");
		}

		public void showFAQs(Dictionary<string, object> configMap)
		{
			Debug.Log("Helpshift: FAQs asked for user " + userIdentifier + "; no support UI is available here.");
		}
	}
}
