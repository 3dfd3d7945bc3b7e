using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Represents a loading state popup when visiting a neighbour.
/// </summary>
public class VisitLoadingMenu : BaseMenu {
    #region Inspectors

    /// <summary>
    /// The image to fill with stars when the progress updates.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Image progress;

    /// <summary>
    /// The message to show at the loading step.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text message;

    #endregion

    #region Fields

    /// <summary>
    /// Event to trigger when loaded.
    /// </summary>
    private System.Action<GameState, string> LoadSaveGame;
    /// <summary>
    /// Held until every asset bundle has loaded, because either event can arrive first.
    /// </summary>
    private GameState saveGameToLoad;
    private string usernameToLoad;

    /// <summary>
    /// Constants for stars magnitude (share).
    /// </summary>
    private const float SaveGameImpact = 0.2f;
    /// <summary>
    /// Save game fills 0.2 and downloads add up to 0.7, so loading tops out at 0.9 before the exit
    /// sets 1; for example 3 of 6 bundles gives 0.55.
    /// </summary>
    private const float DownloadImpact = 0.7f; 

    #endregion

    public static VisitLoadingMenu Create(System.Action<GameState, string> onLoaded = null) {
        VisitLoadingMenu result = Load<VisitLoadingMenu> ();
        result.LoadSaveGame = onLoaded;
        // The answer can come before the menu's first frame (Initialize), so it is listened for from here.
        GameController.Instance.VisitManager.VisitSaveGameReceived += result.VisitSaveGameReceived;
        GameController.Instance.VisitManager.VisitRequestAnswered += result.VisitRequestAnswered;

        return result;
    }
    
    protected override void Initialize () {
        // Every handler added here is removed in ExitMenu, so each path out must go through
        // ExitMenu.
        AssetBundleController.OnSingleAssetBundleLoaded += this.AssetBundleDownloaded;
        AssetBundleController.OnAllAssetBundlesLoaded += this.LoadSaveToLevel;

        // Effects stay muted until OnExitMenu restores the user's sound setting.
        SoundManager.Instance.SFX_ON = false;
        SoundManager.Instance.PlaySplashMusic();
        SoundManager.Instance.AssumeDirectControl ();
    }

    /// <summary>
    /// Refreshes the assetbundle download count.
    /// </summary>
    /// <param name="count">Completed downloads.</param>
    /// <param name="total">Total downloads.</param>
    protected void AssetBundleDownloaded(int count, int total) {
        // The total must be nonzero; the int division count / total is avoided by the float
        // constant, which comes first.
        this.FillProgress(VisitLoadingMenu.SaveGameImpact + VisitLoadingMenu.DownloadImpact * count / total);
        this.SetMessage("Receiving assets... " + Mathf.RoundToInt((float)count / total * 100) + "%");
    }
    /// <summary>
    /// Refreshes the text and parent GameState to load.
    /// </summary>
    public void LoadSaveToLevel() {
        this.SetMessage("Loading world... ");
        // Nothing is loaded until both the callback and the save game are present.
        if(this.LoadSaveGame != null && this.saveGameToLoad != null) {
            this.LoadSaveGame(this.saveGameToLoad, this.usernameToLoad);
        }
    }
    /// <summary>
    /// Event handler for receiving the save game. Refreshes the interface.
    /// </summary>
    /// <param name="save">The Savegame that was received</param>
    /// <param name="username">The name of the user whose city is visited</param>
    public void VisitSaveGameReceived(GameState save, string username) {
        this.saveGameToLoad = save;
        this.usernameToLoad = username;
        this.FillProgress(VisitLoadingMenu.SaveGameImpact);
        this.SetMessage("Okay, found it!");
    }

    /// <summary>
    /// Event handler for receiving the visit answer. Refreshes the progress and message accordingly.
    /// </summary>
    /// <param name="isOk">The Answer that was received</param>
    public void VisitRequestAnswered(bool isOk) {
        // A refused visit closes the menu, which also removes the handlers.
        if (!isOk) {
            ExitMenu();
        } else {
            // sometimes, we can't load assets but have already received all of them - in these cases, we just want to load the level
            // the event won't fire a second time, because let's face it, it's already loaded at this point
            if(!AssetBundleController.Instance.IsLoadingBundles)
                this.LoadSaveToLevel();
        }
    }

    private void FillProgress(float totalAmount) {
        // Duration equals the distance to fill, so the bar moves at a steady rate of one full bar
        // per second.
        this.progress.DOFillAmount(totalAmount, Mathf.Abs(totalAmount - this.progress.fillAmount));
    }
    
    private void SetMessage(string newMessage) {
        this.message.text = newMessage;
    }
    
    public override void ExitMenu() {
        AssetBundleController.OnSingleAssetBundleLoaded -= this.AssetBundleDownloaded;
        AssetBundleController.OnAllAssetBundlesLoaded -= this.LoadSaveToLevel;
        GameController.Instance.VisitManager.VisitSaveGameReceived -= this.VisitSaveGameReceived;
        GameController.Instance.VisitManager.VisitRequestAnswered -= this.VisitRequestAnswered;

        // A coroutine needs an active object; when inactive, the menu closes at once without the
        // one-frame wait.
        if(this.isActiveAndEnabled) {
            StartCoroutine(ReallyExitMenu());
        } else {
            ReallyExitMenuFast();
        }
    }

    public IEnumerator ReallyExitMenu() {
        this.progress.fillAmount = 1;
        // Waits a frame so the full bar is drawn before the menu closes.
        yield return null;
        OnExitMenu();
        base.ExitMenu();
    }

    private void ReallyExitMenuFast() {
        OnExitMenu();
        base.ExitMenu();
    }

    private static void OnExitMenu() {
        SoundManager.Instance.SFX_ON = NanoSettings.Sound;
        SoundManager.Instance.RelinquishDirectControl();
    }
}
