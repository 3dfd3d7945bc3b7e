/*
 * Decides at game start whether to ask the player for a rating. On the first intro-animation
 * event, outside visits, it takes the first configured rate level above the last level at which
 * the prompt was shown. If the player has reached that level, it opens the native review request
 * or a queued rate popup. The last level shown and app version are stored in prefs, so each
 * threshold prompts at most once across sessions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Garvolix;

public class RatePopupManager
{
	public static string AppId = "YOUR_APP_ID";
    private GameState gameState;
    private PlayerState playerState;

    /// <summary>
    /// Scanned in list order; the first entry above LastLevelShown becomes the next threshold.
    /// </summary>
    private List<int> rateShowLevels;

    private int LastLevelShown
    {
        // Defaults to 0 before any prompt, so the first configured level above 0 applies.
        get { return NanoPrefs.GetInt(PreferenceParameters.RateLastLevelShown, 0); }
        set { NanoPrefs.SetInt(PreferenceParameters.RateLastLevelShown, value); }
    }

    private string LastRatedVersion
    {
        get { return NanoPrefs.GetString(PreferenceParameters.RateLastVersion, string.Empty); }
        set { NanoPrefs.SetString(PreferenceParameters.RateLastVersion, value); }
    }

    public RatePopupManager(StateManager stateManager)
    {
        this.gameState = stateManager.GameState;
        playerState = gameState.PlayerState;

        rateShowLevels = Parameters.Instance.GetRateShowLevels();

        EventManager.Instance.Subscribe(
        EventSubscription.Create(GameEvent.IntroAnimationFinished, GameOpened), false);
    }

    public static string AppStoreLink
    {
        get { return "market://details?id=" + Application.identifier; }
    }

    public static RatePopupManager Instance
    {
        get { return GameController.Instance.RatePopupManager; }
    }

    public void Clean()
    {
        EventManager.Instance.Unsubscribe(
        EventSubscription.Create(GameEvent.IntroAnimationFinished, GameOpened));
    }

    private void GameOpened(EventData eventData)
    {
        bool isFirst = eventData.Get<bool>("isFirst");

        if (isFirst &&
            !GameController.Instance.VisitManager.IsVisiting)
            RefreshRateState();
    }

    private void RefreshRateState()
    {
        var lastLevel = LastLevelShown;
        // int.MaxValue when no entry is above the last level, so no prompt opens. For example,
        // levels 5, 15 and 30 with last shown 5 and player level 17 give 15 and a prompt;
        // afterwards the last level shown is 17, so the next is 30.
        var nextRateLevel = int.MaxValue;
        foreach (var showLevel in rateShowLevels)
        {
            if (showLevel > lastLevel)
            {
                nextRateLevel = showLevel;
                break;
            }
        }

        if (playerState.Level >= nextRateLevel)
        {
            OpenRatePopup();
        }
        
        Debug.Log("RatePopupManager - lastRatedVersion: " + LastRatedVersion + ", lastLevelShown: " + LastLevelShown + ", nextRateLevel: " + nextRateLevel);
    }

    private void OpenRatePopup()
    {
        bool noTutorialPlaying = string.IsNullOrEmpty(gameState.TutorialState.CurrentTutorial);
        // While a tutorial runs, nothing is shown or stored, so the next start checks again.
        if (noTutorialPlaying)
        {
            // Prefs are written before showing, so the threshold counts as used whatever the
            // player does.
            LastRatedVersion = Application.version;
            LastLevelShown = playerState.Level;

			if (NativeReviewRequest.CanShowNativeReviewRequest())
			{
				NativeReviewRequest.RequestReview();
			}
			else
			{
				MenuManager.Instance.ShowMenu(RatePopup.Create(), MenuManager.MenuDisplayMode.Queued);
			}
        }
    }

    public void RateNow()
    {
        Application.OpenURL(AppStoreLink);
    }

    public void RateLater()
    {
    }
}
