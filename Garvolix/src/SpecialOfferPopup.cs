using UnityEngine;

/// <summary>
/// Limited time money offer on top of the map popup menu.
/// </summary>
public class SpecialOfferPopup : BaseMenu
{
    #region Inspectors

    /// <summary>
    /// The amount of gems that will be rewarded.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text gemsAmountLabel;

    /// <summary>
    /// The amount of cash that will be rewarded.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text cashAmountLabel;

    /// <summary>
    /// The timer for the offer to last until it shuts down
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text timerLabel;

    /// <summary>
    /// The discounted price for this offer.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text oldPriceLabel;

    /// <summary>
    /// The holder object of the discounted price - enabled in some scenarios to ensure we genuinely have a discount
    /// </summary>
    [SerializeField] private UnityEngine.GameObject oldPriceHolder;

    /// <summary>
    /// The full price for this offer.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text newPriceLabel;

    /// <summary>
    /// The special building that will be rewarded
    /// </summary>
    [SerializeField] private UnityEngine.UI.Image rewardBuildingImage;

    #endregion

    #region Fields

    private ResourceDictionary reward = null;
    private bool purchaseInProgress = false;

    #endregion

    public static SpecialOfferPopup Create() {
        return BaseMenu.Load<SpecialOfferPopup>();
    }

    protected override void Initialize ()
    {
        GameState gameState = GameState.Instance;
        GameProfile gameProfile = GameProfile.Instance;

        FlowOfferState flowOffer = gameState.UserState.GetFlowOffer(FlowOfferType.Flow);
        // Close at once if there is no flow offer or its session has already ended at the current
        // time.
        if (flowOffer == null || !flowOffer.IsSessionActive(NanoTime.CurrentTime))
        {
            UnityEngine.Debug.LogWarning("Flow offer not active.");
            this.ExitMenu();
            return;
        }

        InAppProfile iap = flowOffer.Profile.InAppProfile;

        this.reward = iap.Reward.GenerateInAppPurchaseReward(
            gameState.PlayerState.Level, iap.Reward.Info.Gems, iap.CashFactor,
            flowOffer.RewardBuildings
        );

        // A reward missing any of buildings, cash or gems counts as invalid; this check also
        // guarantees Buildings[0] below exists.
        if (this.reward.Buildings.Count == 0 || this.reward.Cash == 0 || this.reward.Gems == 0) {
            UnityEngine.Debug.LogWarning("Invalid flow offer reward.");
            this.ExitMenu();
            return;
        }

        // Looks up the gems purchase nearest in value to this reward, used to show a higher old
        // price next to the offer price.
        InAppProfile nearestInAppGems = gameProfile.GetNearestInApp(
            InAppType.Gems, TransactionManager.Instance.GetGemsValueOfResources(this.reward),
            gameState.PlayerState.Level, true, true
        );

        // Initialize UI

        this.rewardBuildingImage.sprite = IconUtility.Building(this.reward.Buildings[0]);
        this.gemsAmountLabel.text = NanoText.ToThousandsString(this.reward.Gems);
        this.cashAmountLabel.text = NanoText.ToThousandsString(this.reward.Cash);

        this.newPriceLabel.text = InAppPurchaseManager.Instance.GetLocalizedPriceString(iap);

        // only nicely display the old price if we have actual values to work with
        if (nearestInAppGems != null) {
            this.oldPriceLabel.text = InAppPurchaseManager.Instance.GetLocalizedPriceString(nearestInAppGems);
        } else {
            this.oldPriceHolder.gameObject.SetActive(false);
        }
        
        // First tick runs immediately so the label never shows a blank timer, then once per
        // second.
        this.InvokeRepeating("RefreshTimer", 0f, 1f);

        this.ShowCharacter(CharacterConfiguration.Instance.SecretaryCharacter);
    }

    private void RefreshTimer () {
        // Clamped at zero so an expired session shows zero rather than a negative time.
        long time = (long)UnityEngine.Mathf.Max(GameState.Instance.UserState.GetFlowOffer(FlowOfferType.Flow).GetSessionEndTime() - NanoTime.CurrentTime, 0);
        this.timerLabel.text = NanoTime.TimeToString((int)time, true);

        // If we're at the end of this time and no purchase is in progress, exit the menu.
        if (time <= 0) {
            this.CancelInvoke("RefreshTimer");

            // While a purchase is pending the menu stays open, so the result callback still has a
            // popup to animate or re-enable.
            if(!this.purchaseInProgress)
                this.ExitMenu();
        }
    }


    public void BuyButtonClicked () {
        // Only single-touch taps are accepted, and none while the menu is closing.
        if (UnityEngine.Input.touchCount != 1 || this.menuState == MenuState.Closing) 
            return;

        // Menu touches stay off until failure re-enables them, which blocks repeat buy taps during
        // the purchase.
        MenuManager.Instance.SetMenuTouches(false);

        this.purchaseInProgress = true;
        FlowOfferState flowOffer = GameState.Instance.UserState.GetFlowOffer(FlowOfferType.Flow);
        InAppProfile iap = flowOffer.Profile.InAppProfile;

        InAppPurchaseManager.Instance.Purchase
        (
            iap.ProductId,
            () => SpecialOfferPopup.VerifyPurchaseSuccess(this, this.reward),
            reason => SpecialOfferPopup.VerifyPurchaseFailure(this)
        );
    }

    public void ExitMenuClicked () {
        if (UnityEngine.Input.touchCount != 1 || menuState == MenuState.Closing) 
            return;

        this.CancelInvoke("RefreshTimer");

        this.ExitMenu();
    }

    private static void VerifyPurchaseSuccess (SpecialOfferPopup popup, ResourceDictionary reward) {
        // The popup may already be gone when the store answers, so the callback does nothing then.
        if (popup == null) return;

        AnimationData data = AnimationData.Create(
            reward,
            NanoUtils.Utility.SetZ(GameController.Instance.UICamera.WorldToViewportPoint(popup.rewardBuildingImage.transform.position), 0f)
        );
        data.Play();

        popup.CancelInvoke("RefreshTimer");

        // Delayed exit lets the reward animation start before the menu closes.
        popup.Invoke("ExitMenu", 1.5f);
    }

    private static void VerifyPurchaseFailure (SpecialOfferPopup popup) {
        if (popup == null) return;

        popup.purchaseInProgress = false;

        MenuManager.Instance.SetMenuTouches(true);

        // Re-run the timer check so that if the offer expired during the failed purchase the menu
        // now closes.
        popup.RefreshTimer();
    }
}
