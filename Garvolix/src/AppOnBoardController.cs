/*
 * Wraps the presentation callbacks for an ad provider that reports availability to the billboard.
 * When a presentation begins, audio is paused and the begin and ad-started events are raised; when
 * it completes, audio is resumed and the end and store-visit flags go to StateManager to pay the
 * reward. Each handler detaches itself, so it runs once per registration.
 */
using UnityEngine;

public class AppOnBoardController : IAdAvailabilityStatusProvider {
    private AppOnboard appOnBoard;
   
    private static readonly NanoLog logger = NanoLog.CreateLogger("AppOnBoard", new Color(163f / 255f, 48f / 255f, 255f / 255f));

    private static string APP_ID = "YOUR_APP_ID";
    private static string ZONE_ID_1 = "YOUR_ZONE_ID_1";
    private static string ZONE_ID_2 = "YOUR_ZONE_ID_2";
    private static string ZONE_ID_3 = "YOUR_ZONE_ID_3";

    private static string[] ZONES = {ZONE_ID_1, ZONE_ID_2, ZONE_ID_3};
    
    public void Start() {
    }

    public void ShowAppOnBoard() {
    }

    private void OnAppBoardBegan() {
        // Game audio stays paused until OnAppBoardCompleted resumes it.
        AudioListener.pause = true;

        logger.I("AOB presentation began.");

        if (appOnBoard.OnExperienceBegan != null) {
            appOnBoard.OnExperienceBegan -= OnAppBoardBegan;
        }

        EventManager.Instance.CallEvent(EventData.Create(GameEvent.AOBPresentationBegan));
        EventManager.Instance.CallEvent(EventData.Create(GameEvent.AdStarted));
    }

    private void OnAppBoardCompleted(bool reachedEnd, bool visitedStore) {
        AudioListener.pause = false;

        logger.I("AOB presentation ended.");

        if (appOnBoard.OnExperienceCompleted != null) {
            appOnBoard.OnExperienceCompleted -= OnAppBoardCompleted;
        }
        
        StateManager.Instance.AppOnBoardRewardConsume(reachedEnd, visitedStore);
    }

    /// <summary>
    /// Returns false here, so IsAdReady reports false for every mask.
    /// </summary>
    public bool ArePresentationsAvailable() {
        return false;
    }

    public bool IsAdReady(AdType adTypeMask) {
        // Requires the mask to include AdType.Game as well as available presentations.
        return FlagsHelper.IsSet(adTypeMask, AdType.Game) && ArePresentationsAvailable();
    }
}
