/*
 * Store cell for a regular gems or cash pack. InitWithInApp stores the profile and buy callback,
 * shows the best-offer and most-popular markers, and switches the layout by pack type. Cash packs
 * show a gem price, a gem icon on the button and a cash reward. Gems packs show the localized
 * money price and a gem reward, plus a bonus ribbon when the reward differs from the base amount
 * rounded down to a multiple of five. Tapping buy hands the cell and profile back to the menu.
 */
using System;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class InAppMenuInAppCell : InAppMenuBaseInAppCell
{
    [SerializeField]
    private Text rewardLabel;
    [SerializeField]
    private Image rewardIcon;

    [SerializeField]
    private GameObject bestOfferMarker;
    [SerializeField]
    private GameObject mostPopularMarker;

    [SerializeField]
    private Text rewardCostDollarsLabel;
    [SerializeField]
    private Text rewardCostGemsLabel;

    [SerializeField]
    private GameObject buttonGemsIcon;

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
       
        bestOfferMarker.SetActive(profile.IsBest);
        mostPopularMarker.SetActive(profile.IsMostPopular);

        bool cash = profile.Type == InAppType.Cash;
        rewardIcon.sprite = cash ? GameResource.Cash.Sprite : GameResource.Gems.Sprite;
        rewardCostGemsLabel.text = string.Format("{0:n0}", _profile.PriceInGems);
        rewardCostGemsLabel.gameObject.SetActive(cash);
        rewardCostDollarsLabel.text = localizedPrice;
        rewardCostDollarsLabel.gameObject.SetActive(!cash);

        buttonGemsIcon.SetActive(cash);

        RewardImage.sprite = IconUtility.ImageForInAppProfileId(profile.ProfileId);
        discountRibbon.SetActive(false);

        // Only gems packs compute a bonus; cash packs keep the ribbon hidden as set just above.
        if (!cash)
        {
            var baseGemsAmount = GameProfile.Instance.GetBaseGemsAmountForInApp(this.profile);
            var baseGemsAmountRounded = (baseGemsAmount/5)*5;

            rewardLabel.text = string.Format("{0:n0}", reward.Gems);

            if (baseGemsAmountRounded != reward.Gems)
            {
                this.discountRibbon.SetActive(true);
                // Uses the same formula as the daily offer cell: a reward of 130 over a rounded
                // base of 100 gives 30, shown as "30% BONUS".
                var discountPercentage = (((float) reward.Gems/baseGemsAmountRounded) - 1f)*100f;
                
                this.discountLabel.text = string.Format("{0:n0}% BONUS", discountPercentage);
                this.discountIcon.sprite = GameResource.Gems.Sprite;
            }
        }
        else
        {
            rewardLabel.text = string.Format("{0:n0}", reward.Cash);
        }
        
    }

    public override void ButtonClicked_Buy()
    {
        buyAction(this, profile);
    }
}
