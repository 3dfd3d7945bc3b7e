/*
 * Shows the collectibles needed for the next storage upgrade and lets the player buy the missing
 * ones. OnInit clones the upgradeElement template once per cost entry and fills each clone in
 * RefreshUpgradeCell. Buying a unit refreshes only that cell, while a finished upgrade destroys
 * all clones and builds them again from the storage level's cost. OnShow sets the capacity
 * question text, and OnHide stops the button shine that AnimateUpgradeButton starts.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class CollectibleMenuUpgradeTab : CollectibleMenuTab
{
    public delegate void CollectibleBought();

    public delegate void StorageUpgradeSuccessful();

    [SerializeField]
    protected ObjectMap upgradeElement;

    [SerializeField]
    protected Button upgradeButton;

    [SerializeField]
    protected Text upgradeMessage;

    [SerializeField]
    protected Animator upgradeButtonShine;

    [SerializeField]
    protected Sprite SatisfiedSprite;

    [SerializeField]
    protected Sprite UnsatisfiedSprite;

    [SerializeField]
    protected Sprite SatisfiedBackgroundSprite;

    [SerializeField]
    protected Sprite UnsatisfiedBackgroundSprite;

    protected override Feature FeatureTutorial
    {
        get
        {
            return Feature.StorageUpgrade;
        }
    }

    public event CollectibleBought OnCollectibleBought;

    public event StorageUpgradeSuccessful OnStorageUpgradeSuccessful;

    protected override void OnInit()
    {
        CreateUpgradeCells();
    }

    protected override void OnShow()
    {
        if (base.state.CityState.StorageLevel.IsUpgradeable)
        {
            CollectibleStorageLevelProfile profile = GameProfile.Instance.GetProfile<CollectibleStorageLevelProfile>(base.state.CityState.StorageLevel.UpgradeId);
            // When the storage is not upgradeable, the text is left as it was.
            this.upgradeMessage.text = string.Format("Increase storage capacity to {0:n0}?", profile.Limit);
        }
    }

    protected override void OnHide()
    {
        this.upgradeButtonShine.enabled = false;
    }

    private void CreateUpgradeCells()
    {
        // The template is active while it is cloned so the clones start active; it is hidden again
        // afterwards so only the clones show.
        this.upgradeElement.gameObject.SetActive(true);
        Dictionary<int, int> collectibles = base.state.CityState.StorageLevel.Cost.Collectibles;
        foreach (KeyValuePair<int, int> item in collectibles)
        {
            // Each clone is placed next to the template, under the same parent.
            ObjectMap cell = Object.Instantiate(upgradeElement);
            cell.transform.SetParent(upgradeElement.transform.parent, false);
            RefreshUpgradeCell(GameProfile.Instance.GetProfile<CollectibleProfile>(item.Key), cell, item.Value);
        }
        this.upgradeElement.gameObject.SetActive(false);
    }

    private void RefreshUpgradeCell(CollectibleProfile collectible, ObjectMap cellMap, int requiredAmount)
    {
        Image iconImage = cellMap.Get<Image>("Image");
        Text amountsText = cellMap.Get<Text>("Amounts");
        Text costText = cellMap.Get<Text>("Cost");
        Button buyButton = cellMap.Get<Button>("Button");
        GameObject tick = cellMap.Get("Tick");
        Image background = cellMap.Get<Image>("Background");
        Image amountBackground = cellMap.Get<Image>("AmountBackground");
        int collectibleAmount = base.state.CityState.GetCollectibleAmount(collectible.ProfileId);
        iconImage.sprite = GameResource.Collectible(collectible).Sprite;
        amountsText.text = string.Format("<b>{0}/{1}</b>", collectibleAmount, requiredAmount);
        // Below the requirement, for example 2/5, the cell shows the buy button in full colour; at
        // or above it, the icon and background turn half transparent and a tick replaces the
        // button.
        if (collectibleAmount < requiredAmount)
        {
            iconImage.color = NanoUtils.Utility.ColorFromHTML("#FFFFFFFF");
            background.color = NanoUtils.Utility.ColorFromHTML("#FFFFFFFF");
            background.sprite = UnsatisfiedBackgroundSprite;
            amountBackground.sprite = UnsatisfiedSprite;
            buyButton.gameObject.SetActive(true);
            tick.SetActive(false);
        }
        else
        {
            iconImage.color = NanoUtils.Utility.ColorFromHTML("#FFFFFF80");
            background.color = NanoUtils.Utility.ColorFromHTML("#FFFFFF80");
            background.sprite = SatisfiedBackgroundSprite;
            amountBackground.sprite = SatisfiedSprite;
            buyButton.gameObject.SetActive(false);
            tick.SetActive(true);
        }
        costText.text = string.Format("{0:n0}", collectible.GemsCost);
        // Cleared first because the same cell is refreshed after each purchase; without this,
        // every refresh would add another listener.
        buyButton.onClick.RemoveAllListeners();
        buyButton.onClick.AddListener(delegate { Button_BuyCollectibleClicked(collectible, cellMap, requiredAmount); });
    }

    private void ClearUpgradeCells()
    {
        foreach (Transform child in upgradeElement.transform.parent)
        {
            // The hidden template is kept so it can be cloned again.
            if (child != upgradeElement.transform)
            {
                // Object.Destroy takes effect at the end of the frame, so the new clones from
                // CreateUpgradeCells briefly exist alongside the old ones.
                Object.Destroy(child.gameObject);
            }
        }
    }

    public void AnimateUpgradeButton()
    {
        upgradeButtonShine.enabled = true;
    }

    private void RefreshUpgradeCells()
    {
        ClearUpgradeCells();
        // Reads the cost again from the current storage level, so the cells match whatever the
        // state holds after the upgrade.
        CreateUpgradeCells();
    }

    public void Button_Upgrade()
    {
        // The callback runs on success; the cells are refreshed before listeners are told.
        StateManager.Instance.UpgradeStorageLevel(delegate
        {
            SoundManager.Instance.PlaySoundEffect("mycity_sfx_upgrade_storage");
            RefreshUpgradeCells();
            if (this.OnStorageUpgradeSuccessful != null)
            {
                this.OnStorageUpgradeSuccessful();
            }
        }, null);
    }

    public void Button_BuyCollectibleClicked(CollectibleProfile collectible, ObjectMap cellMap, int requiredAmount)
    {
        // Each click buys a single unit, however many are missing.
        ResourceDictionary cost = ResourceDictionary.CreateWithCollectibles(new Pair<int, int>(collectible.ProfileId, 1));
        StateManager.Instance.BuyMissingResources(cost, "StorageTokenBought", delegate
        {
            // Only this cell is rebuilt, using the captured profile, cell and required amount.
            RefreshUpgradeCell(collectible, cellMap, requiredAmount);
            if (this.OnCollectibleBought != null)
            {
                this.OnCollectibleBought();
            }
        }, null);
    }
}
