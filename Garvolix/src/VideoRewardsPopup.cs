using UnityEngine;

/// <summary>
/// Video rewards popup.
/// </summary>
public class VideoRewardsPopup : BaseMenu
{
    #region Private details

    /// <summary>
    /// Image of the gem progress.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Image gemImage;

    /// <summary>
    /// Amount of gems in the progress.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text amountLabel;

    /// <summary>
    /// Resource layout.
    /// </summary>
    [SerializeField] private ResourceLayout rewardLayout;

    /// <summary>
    /// The transactionId.
    /// </summary>
    private string transactionId;

    /// <summary>
    /// The rewardType.
    /// </summary>
    private FyberRewardType rewardType;

    /// <summary>
    /// The rewardData.
    /// </summary>
    private ResourceInfo rewardData;

    /// <summary>
    /// The ResourceDictionary reward.
    /// </summary>
    private ResourceDictionary reward;

    #endregion

    #region Public methods

    public static VideoRewardsPopup Create (string transactionId, FyberRewardType rewardType)
    {
        VideoRewardsPopup window = Load<VideoRewardsPopup>();
        window.transactionId = transactionId;
        window.rewardType = rewardType;
        window.reward = null;
        return window;
    }

    #endregion

    #region Private methods
    
    /// <summary>
    /// Initialize the popup.
    /// </summary>
    protected override void Initialize ()
    {
        // This transaction id selects the fixed reward; every other id draws a random reward for
        // the player's level.
        if (this.transactionId == "appOnBoard")
        {
            this.reward = Parameters.Instance.AppOnBoardReward();
        }
        else
        {
            CommercialMenuReward commercialReward = Parameters.Instance.GetRandomCommercialMenuRewardForLevel(GameState.Instance.PlayerState.Level);
            this.reward = commercialReward.Reward;
        }

        this.rewardLayout.InitWithReward(this.reward);
    }
    
    /// <summary>
    /// The ClaimRewards
    /// </summary>
    private void ClaimReward ()
    {
        // Gems and market refresh rewards are not consumed here; only the animation below runs for
        // them.
        switch (this.rewardType) {
            case FyberRewardType.GemsReward:
                break;

            case FyberRewardType.MarketRefresh:
                break;

            case FyberRewardType.BillboardReward:
                StateManager.Instance.BillboardVideoRewardConsume (this.transactionId, this.reward);
                break;

            case FyberRewardType.ZeppelinReward:
                StateManager.Instance.ZeppelinVideoRewardConsume (this.transactionId, this.reward);
                break;

            case FyberRewardType.IapMenuReward:
                StateManager.Instance.IAPMenuVideoRewardConsume (this.transactionId, this.reward);
                break;

            default:
                break;
        }

        // The reward animation always plays from the gem image, whatever the reward type.
        AnimationData data = AnimationData.Create (
            this.reward,
            NanoUtils.Utility.SetZ(GameController.Instance.UICamera.WorldToViewportPoint (this.gemImage.transform.position), 0)
        );
        data.Play ();
    }

    //Public Event methods

    /// <summary>
    /// Raises the claim clicked event.
    /// </summary>
    public void OnClaimClicked ()
    {
        this.ClaimReward ();
        this.ExitMenu ();
    }

    /// <summary>
    /// Raises the exit clicked event.
    /// </summary>
    public void OnExitClicked ()
    {
        // Exiting claims the reward the same way as the claim button.
        this.ClaimReward ();
        this.ExitMenu ();
    }

    #endregion
}
