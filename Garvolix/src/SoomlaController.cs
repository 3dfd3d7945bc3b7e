/*
 * Thin static wrapper that starts the traceback SDK with a user id and consent flag and forwards
 * tags and consent changes to it.
 */
using System.Collections.Generic;

public class SoomlaController {

	private const string appKey = "YOUR_SOOMLA_APP_KEY";

	/// <summary>
	/// Initializes with debug off, then applies the consent flag right after.
	/// </summary>
	public static void StartSoomla(string userId, bool gdprConsentGiven)
	{
		bool isDebug = false;

		Soomla.Traceback.SoomlaTraceback.Initialize(appKey, userId, isDebug);
		SetUserGdprConsent(gdprConsentGiven);
	}

	/// <summary>
	/// Wraps the single tag in a new list for the SDK call.
	/// </summary>
	public static void AddTag(string tag)
	{
		Soomla.Traceback.SoomlaTraceback.AddTags(new List<string>() {tag});
	}

	public static void AddTags(List<string> tags)
	{
		Soomla.Traceback.SoomlaTraceback.AddTags(tags);
	}

	public static void SetUserGdprConsent(bool gdprConsentGiven)
	{
		Soomla.Traceback.SoomlaTraceback.SetUserConsent(gdprConsentGiven);
	}
}
