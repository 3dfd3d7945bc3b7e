/*
 * Drives a billboard that shows its "videos available" screen once a new player has waited long
 * enough, reached the minimum level and is not visiting another city, and opens the commercial
 * menu when tapped in that state. It starts on the "not available" screen and waits for the intro
 * animation to end, then attaches itself to the level and checks the requirements. While they are
 * not met, a coroutine re-checks them every ten seconds and calls Reset again once they hold.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdBillboardController : LevelObjectController {

    /// <summary>
    /// The provider list is built on the first call to ScanAdProviders and reused after that.
    /// </summary>
    private bool adProvidersScanned = false;
    private IAdAvailabilityStatusProvider[] adProviders;
    
    [SerializeField]
    private GameObject VideosAvailableScreen;
    
    [SerializeField]
    private GameObject VideosNotAvailableScreen;

    private System.Collections.IEnumerator ticker;
    
    [SerializeField]
    private bool _debugTickerActive;
	
    private void Awake() {        
        ToggleActive(false);        
        AddSubscriptions();
    }    
    
    private void ToggleActive(bool enabled) {
        VideosAvailableScreen.SetActive(enabled);
        VideosNotAvailableScreen.SetActive(!enabled);
    }    
    
    private bool CheckVisibilityCriteria() {
        ScanAdProviders();
        var mandatoryRequirementsMet = CheckMandatoryRequirements();
        
        var adProviderReady = false;
        foreach (var adProvider in adProviders) {
            // True when at least one non-null provider reports an ad ready for the combined
            // RewardedVideo and Game mask.
            adProviderReady |= adProvider != null && adProvider.IsAdReady(AdType.RewardedVideo | AdType.Game);
        }
        
        return mandatoryRequirementsMet && adProviderReady;
    }    
    
    private bool CheckMandatoryRequirements() {
       return IsNewUserReadyForThis(GameState.Instance.PlayerState.Level, NanoTime.CurrentTime) && !GameController.Instance.VisitManager.IsVisiting;
    }
    
    private void ScanAdProviders() {
        if (adProvidersScanned) {
            return;
        }
        adProviders = new IAdAvailabilityStatusProvider[] { GameController.Instance.AppOnBoardController, GameController.Instance.FyberController };
        adProvidersScanned = true;   
    }
    
    private void AddSubscriptions() {
        EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.IntroAnimationFinished, OnGameStarted));
    }
    
    /// <summary>
    /// Gathers every collider in the children into Colliders, then parents the billboard under the
    /// level root keeping its local transform.
    /// </summary>
    private void AddToLevel() {
        Colliders = new List<Collider>();
        var cols = GetComponentsInChildren<Collider>();
        foreach (var col in cols) {
            Colliders.Add(col);
        }            
        transform.SetParent(LevelController.Instance.transform, false);
    }

    private void OnGameStarted(EventData data) {
        AddToLevel();
        Reset();
    }

    private void StartTicker() {
        ticker = Ticker();
        StartCoroutine(ticker);
    }

    private void StopTicker() {
        if (ticker != null) {
            StopCoroutine(ticker);
        }
    }

    private System.Collections.IEnumerator Ticker() {
        _debugTickerActive = true;

        while (!CheckMandatoryRequirements()) {
            yield return new WaitForSeconds(10f);
        }

        _debugTickerActive = false;

        Reset();
    }

    private void Reset() {
        // Any running ticker is stopped first so that only one polling coroutine is active at a
        // time.
        StopTicker();
        var isReady = CheckMandatoryRequirements();

        ToggleActive(isReady);

        if (!isReady) {
            StartTicker();
        }
    }

    /// <summary>
    /// Both times come from the same game clock; for example, a first start at 1000, a current time
    /// of 5000 and a cooldown of 3600 pass the time check because 4000 &gt; 3600.
    /// </summary>
    private bool IsNewUserReadyForThis(int playerLevel, double currentTime) {
        long gameStartTime = GameState.Instance.UserState.FirstGameStartTime;
        return currentTime - gameStartTime > Parameters.Instance.NewUserFyberVideoCooldown() && playerLevel >= Parameters.Instance.MinimumLevelForFyberVideos();
    }

    private bool IsPayer() {
        return GameState.Instance.UserState.LTV > 0;
    }

    protected override void ReloadModel() {
        
    }
    
    public override void OnTap() {
        // The same requirements are checked again because they can change while the available
        // screen is shown.
        if (!CheckMandatoryRequirements()) {
            return;
        }
        MenuManager.Instance.ShowMenu(CommercialMenu.CreateWithCaller(CommercialMenu.CallerType.Billboard), MenuManager.MenuDisplayMode.Single);
    }
}
