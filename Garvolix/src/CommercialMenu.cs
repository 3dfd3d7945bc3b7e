using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// In-game menu of the Ad Station.
/// Displays the countdown time and a button to watch an advertisement
/// and give the player one of its rewards.
/// </summary>
public class CommercialMenu : BaseMenu
{
    public enum CallerType { Billboard, Zeppelin, IapMenu };

    [SerializeField] GameObject availableNode = null;
    [SerializeField] GameObject unavailableNode = null;
    [SerializeField] Image buttonImage = null;
    [SerializeField] Button button = null;
    [SerializeField] Image buttonIcon = null;

    private bool adAvailable;
    private string videoProvider;

    private const string DEFAULT_PROVIDER = "fyber";

    // Billboard, the enum's first value, unless CreateWithCaller sets another.
    private CallerType caller;
 
    /// <summary>
    /// Creates an instance of the menu. 
    /// </summary>
    /// <returns>An instance of the "Commercial Menu".</returns>
    public static CommercialMenu Create()
    {
        return Load<CommercialMenu>();
    }

    /// <summary>
    /// Creates an instance of the menu with an specific caller object.
    /// </summary>
    /// <param name="caller">The object that called the menu.</param>
    /// <returns>An instance of the "Commercial Menu" with an specific caller object.</returns>
    public static CommercialMenu CreateWithCaller(CallerType caller)
    {
        CommercialMenu commercialMenu = Load<CommercialMenu>();
        commercialMenu.SetCaller(caller);

        return commercialMenu;
    }

    /// <summary>
    /// Initialize the menu.
    /// </summary>
    protected override void Initialize()
    {
        Refresh();

        // The handler is also removed for AOBVideoReceived on close, but only the Fyber event is
        // subscribed here.
        EventManager.Instance.Subscribe(EventSubscription.Create(
            GameEvent.FyberVideoReceived, OnVideoReceived, null), false);
    }

    /// <summary>
    /// Sets the object that called the menu
    /// </summary>
    /// <param name="caller">The object that called the menu.</param>
    public void SetCaller(CallerType caller)
    {
        this.caller = caller;
    }

    /// <summary>
    /// Convert the CommercialMenuCaller to its corresponding FyberRewardType.
    /// </summary>
    /// <param name="caller">The reward type type.</param>
    /// <returns>The FyberRewardType</returns>
    private FyberRewardType ConvertCallerToRewardType(CallerType caller)
    {
        switch (caller)
        {
            case CallerType.Billboard:
                return FyberRewardType.BillboardReward;
            case CallerType.Zeppelin:
                return FyberRewardType.ZeppelinReward;
            case CallerType.IapMenu:
                return FyberRewardType.IapMenuReward;
            default:
                // Unknown callers still get a reward, the gems type, rather than failing.
                logger.W("Incorrect caller type. Returning default FyberRewardType [GemsReward]");
                return FyberRewardType.GemsReward;
        }
    }

    /// <summary>
    /// Called when when the watch button has been clicked. 
    /// </summary>
    public void OnWatchButtonClicked()
    {
        if (!adAvailable)
        {
            FloatingTextBillboard.CreateAsChild("No videos available at the moment!", button.transform);
            return;
        }

        // Providers other than the two listed are ignored, but the menu still closes.
        switch (videoProvider)
        {
            case DEFAULT_PROVIDER:
                // Readiness is checked again because the video may have been consumed since the
                // last Refresh.
                if (FyberController.Instance != null && FyberController.Instance.IsRewardedVideoReady())
                {
                    FyberController.Instance.RequestAndShowVideo(ConvertCallerToRewardType(caller));
                }
                break;
            case "appOnBoard":
                AppOnBoardController appOnBoardController = GameController.Instance.AppOnBoardController;
                if (appOnBoardController != null)
                {
                    appOnBoardController.ShowAppOnBoard();
                }
                break;
        }

        // The menu closes whether or not a video was actually shown.
        ExitMenu();
    }
    
    private void OnVideoReceived(EventData data)
    {
        // A notification without a provider key is treated as coming from appOnBoard.
        videoProvider = data.Get<string>("provider", "appOnBoard");
        Refresh();
    }

    /// <summary>
    /// Checks if there is an available video to watch and refresh the information
    /// </summary>
    private void Refresh()
    {
        // Until a provider reports in, Fyber is assumed.
        if (videoProvider == null) { videoProvider = DEFAULT_PROVIDER; }
        bool canShowAd = false;

        switch (videoProvider)
        {
            case DEFAULT_PROVIDER:
                canShowAd = FyberController.Instance != null && FyberController.Instance.IsRewardedVideoReady();

                // Requesting here lets a later FyberVideoReceived event trigger another Refresh
                // with a ready video.
                if (!canShowAd && FyberController.Instance != null)
                {
                    FyberController.Instance.RequestRewardedVideo();
                }
                break;
            case "appOnBoard":
                AppOnBoardController aob = GameController.Instance.AppOnBoardController;
                canShowAd = aob != null && aob.ArePresentationsAvailable();
                break;
        }

        // The available node is always shown; availability is expressed only through the greyed
        // button and adAvailable.
        availableNode.SetActive(true);
        unavailableNode.SetActive(false);
        adAvailable = canShowAd;

        RefreshButton(canShowAd);
    }

    /// <summary>
    /// Refreshes the image of the button according to its current state.
    /// </summary>
    private void RefreshButton(bool enabled)
    {
        buttonImage.material = enabled ? null : NanoUtils.Utility.GreyscaleUIMaterial;
        buttonIcon.material = enabled ? null : NanoUtils.Utility.GreyscaleUIMaterial;
    }

    /// <summary>
    /// Handles the close event.
    /// </summary>
    protected override void OnClose()
    {
        // Unsubscribe events
        EventManager.Instance.Unsubscribe(EventSubscription.Create(
            GameEvent.FyberVideoReceived, OnVideoReceived, null));
        EventManager.Instance.Unsubscribe(EventSubscription.Create(
            GameEvent.AOBVideoReceived, OnVideoReceived, null));

        base.OnClose();
    }
}
