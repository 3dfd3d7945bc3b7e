/*
 * Store cell for the daily flow offer. It shows the localized price and the gem reward, and
 * borrows the image of the nearest regular gems pack. A percent-more ribbon appears when the
 * reward differs from the base amount rounded down to a multiple of five. Tapping buy hands the
 * cell and profile back to the menu.
 */
using System;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class InAppMenuDailyOfferCell : InAppMenuBaseInAppCell
{
    [SerializeField]
    private Text rewardLabel;
    [SerializeField]
    private Text rewardCostDollarsLabel;

    [SerializeField]
    private GameObject discountRibbon;
    [SerializeField]
    private Text discountLabel;
    [SerializeField]
    private Image discountIcon;

    private InAppProfile profile;
    private Action<InAppMenuBaseInAppCell, InAppProfile> buyAction;

    public void InitWithInApp(InAppProfile _profile, string localizedPrice, ResourceDictionary reward, Action<InAppMenuBaseInAppCell, InAppProfile> _buyAction, int _orderNumber)
    {
        this.profile = _profile;
        this.buyAction = _buyAction;
        this.orderNumber = _orderNumber;
       
        rewardCostDollarsLabel.text = localizedPrice;

        var baseInAppProfile = GameProfile.Instance.GetNearestInApp(InAppType.Gems, reward.Gems, GameState.Instance.PlayerState.Level);
        RewardImage.sprite = IconUtility.ImageForInAppProfileId(baseInAppProfile.ProfileId);
        discountRibbon.SetActive(false);

        var baseGemsAmount = GameProfile.Instance.GetBaseGemsAmountForInApp(this.profile);
        // Integer division floors to a multiple of 5, so 123 becomes 120.
        var baseGemsAmountRounded = (baseGemsAmount/5)*5;

        rewardLabel.text = string.Format("{0:n0}", reward.Gems);

        if (baseGemsAmountRounded != reward.Gems)
        {
            this.discountRibbon.SetActive(true);
            // Example: a reward of 150 against a base of 120 gives (150/120 - 1) * 100 = 25, shown
            // as "25% more".
            var discountPercentage = (((float) reward.Gems/baseGemsAmountRounded) - 1f)*100f;
            this.discountLabel.text = string.Format("{0:n0}% more", discountPercentage);
            this.discountIcon.sprite = GameResource.Gems.Sprite;
        }
    }

    public override void ButtonClicked_Buy()
    {
        buyAction(this, profile);
    }
}
