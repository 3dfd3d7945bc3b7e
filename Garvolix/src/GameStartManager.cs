/*
 * Hooks two handlers onto the intro-animation-finished event: one shows a legal notice popup, the
 * other queues a one-time like-us popup. For stores in the EU country list the notice is the GDPR
 * text and stays due until consent is recorded. Elsewhere it is a warning shown until a preference
 * flag is set. Text is looked up under a base key plus the upper-cased device country code,
 * falling back to the base key. When the popup reports it was shown, the callback records both the
 * flag and consent.
 */
using System.Linq;

public class GameStartManager
{
    private const string baseGameWarningMessageKey = "GameStartWarningMessage";
    private const string baseGdprGameWarningMessageKey = "LegalNoticePopup.GdprPrivacyPolicy";

    public static void Init()
    {
        EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.IntroAnimationFinished, ShowWarningIfNeeded), false);
        EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.IntroAnimationFinished, ShowLikeUsPopup), false);
    }

    private static void ShowWarningIfNeeded(EventData data)
    {
        if (GameController.Instance.VisitManager.IsVisiting)
        {
            return;
        }

        // The EU decision uses the store country code, while the message text below is chosen by
        // the device locale's country code, so the two can differ.
        bool isEUInstalled = NanoUtils.Utility.EU_COUNTRY_CODES.Contains(Garvolix.DeviceLocale.StoreCountryCode);
        bool isLegalNoticeNeeded = isEUInstalled
            ? !GameState.Instance.UserState.GdprConsentGiven
            : !NanoPrefs.GetBool(PreferenceParameters.GameStartWarningMessageShown);
        string text = isEUInstalled ? GetGdprMessage() : GetWarningMessage();

        // An empty or missing text suppresses the popup even when a notice is still needed, and
        // nothing is recorded in that case.
        if (isLegalNoticeNeeded && !string.IsNullOrEmpty(text))
        {
            MenuManager.Instance.ShowMenu(LegalNoticePopup.Create(isEUInstalled, text, WarningMessageShown), MenuManager.MenuDisplayMode.Instant);
        }
    }

    private static void ShowLikeUsPopup(EventData data)
    {
        // Runs only on the first intro finish, outside visits, at or above the configured level,
        // and only if it has never been shown before.
        if (data.Get<bool>("isFirst")
            && !GameController.Instance.VisitManager.IsVisiting
            && GameState.Instance.PlayerState.Level >= Parameters.Instance.FacebookLikeUsPopupMinLevel()
            && !NanoPrefs.GetBool(PreferenceParameters.LikeUsPopupShown))
        {
            MenuManager.Instance.ShowMenu(LikeUsPopup.Create(), MenuManager.MenuDisplayMode.Queued);
            // The flag is set as soon as the popup is queued, so it counts as shown even if the
            // queued menu has not appeared yet.
            NanoPrefs.SetBool(PreferenceParameters.LikeUsPopupShown, true);
        }
    }

    private static string GetGdprMessage()
    {
        string countryCode = Garvolix.DeviceLocale.CountryCode;
        string textKey = baseGdprGameWarningMessageKey;
        if (countryCode != null)
        {
            // A country code of "de" gives the key "LegalNoticePopup.GdprPrivacyPolicyDE"; a null
            // code keeps the base key.
            textKey += countryCode.ToUpper();
        }

        string message = GameController.Instance.Strings.Get(textKey);
        if (string.IsNullOrEmpty(message))
        {
            message = GameController.Instance.Strings.Get(baseGdprGameWarningMessageKey);
        }

        // Turns literal backslash-n pairs into real newlines and backslash-quote pairs into plain
        // quotes. Only the GDPR text gets this treatment.
        message = message.Replace("\\n", "\n").Replace("\\\"", "\"");

        return message;
    }

    private static string GetWarningMessage()
    {
        string countryCode = Garvolix.DeviceLocale.CountryCode;
        string textKey = baseGameWarningMessageKey;
        if (countryCode != null)
        {
            textKey += countryCode.ToUpper();
        }

        string message = GameController.Instance.Strings.Get(textKey);
        if (string.IsNullOrEmpty(message))
        {
            message = GameController.Instance.Strings.Get(baseGameWarningMessageKey);
        }

        return message;
    }

    private static void WarningMessageShown()
    {
        // The same callback serves both popup kinds, so it sets the non-EU flag and records GDPR
        // consent whichever one was shown.
        NanoPrefs.SetBool(PreferenceParameters.GameStartWarningMessageShown, true);
        StateManager.Instance.GdprConsentGiven();
        GameController.Instance.OnGdprConsentGiven();
    }
}
