/*
 * Builds the rate prompt from its prefab, with both buttons shown and the localised prompt text.
 * Each button passes the choice to RatePopupManager and then closes the menu.
 */
using UnityEngine.UI;

public class RatePopup : BaseMenu
{
    public Text mainText;
    public Button rateLaterButton;
    public Button rateNowButton;

    public static RatePopup Create()
    {
        RatePopup popup = Load<RatePopup>();
        var strings = GameController.Instance.Strings;
        var parameters = Parameters.Instance;

        popup.rateLaterButton.gameObject.SetActive(true);
        popup.rateNowButton.gameObject.SetActive(true);

        popup.mainText.text = NanoText.Format(strings.Get("RatePopup.RateText"));

        return popup;
    }

    public void Button_RateLater()
    {
        GameController.Instance.RatePopupManager.RateLater();
        ExitMenu();
    }
    
    public void Button_RateNow()
    {
        GameController.Instance.RatePopupManager.RateNow();
        ExitMenu();
    }
}
