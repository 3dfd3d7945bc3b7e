using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu corresponding to a tourist resport upgrade and info
/// </summary>
public class TouristResortMenu : BaseMenu, ILinkedMenu {
    #region Inspectors

    #region Info

    /// <summary>
    /// The info tab
    /// </summary>
    [Header("Info tab")]
    [SerializeField] private UnityEngine.GameObject infoTab;

    /// <summary>
    /// The label showing the current amount of tourists
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text touristsLabel;

    /// <summary>
    /// The label showing the tourist limit for your resort
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text resortTouristLimitLabel;

    /// <summary>
    /// The label showing the tourist limit for your city.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text totalTouristLimitLabel;

    /// <summary>
    /// Tourist graph
    /// </summary>
    [SerializeField] private GraphRenderer graph;

    /// <summary>
    /// The move to upgrade tab button
    /// </summary>
    [SerializeField] private BouncyShinyButton upgradeTabButton;

    /// <summary>
    /// The hotel stars.
    /// </summary>
    [SerializeField] private System.Collections.Generic.List<UnityEngine.UI.Image> upgradeStars;

    /// <summary>
    /// The text which is displayed in place of the upgrade button if the building
    /// ir at max level.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text maxLevelReachedLabel;

    /// <summary>
    /// The label showing the tax in tourists
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text tourismTaxLabel;

    #endregion Info

    #region Upgrade

    /// <summary>
    /// The upgrade tab
    /// </summary>
    [Header("Upgrade tab")]
    [SerializeField] private UnityEngine.GameObject upgradeTab;

    /// <summary>
    /// The label showing the old tourist earning amount
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text oldAmountLabel;

    /// <summary>
    /// The label showing the old tourist earning resort level
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text oldLevelLabel;

    /// <summary>
    /// The label showing the amount of tourists you gain with the upgrade
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text newAmountLabel;

    /// <summary>
    /// The label showing the resort level required
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text newLevelLabel;

    /// <summary>
    /// The cell used to display the cost of an upgrade
    /// </summary>
    [SerializeField] private ObjectMap costCell;

    /// <summary>
    /// The upgrade button to start upgrading
    /// </summary>
    [SerializeField] private UnityEngine.UI.Button upgradeButton;

    /// <summary>
    /// The sprite to show if the player meets parts of the upgrade requirements
    /// </summary>
    [SerializeField] protected UnityEngine.Sprite SatisfiedSprite;

    /// <summary>
    /// The sprite to show if the player does not meet requirements
    /// </summary>
    [SerializeField] protected UnityEngine.Sprite UnsatisfiedSprite;

    /// <summary>
    /// The background sprite to show if the player meets parts of the upgrade requirements
    /// </summary>
    [SerializeField] protected UnityEngine.Sprite SatisfiedBackgroundSprite;

    /// <summary>
    /// The background sprite to show if the player does not meet any requirements
    /// </summary>
    [SerializeField] protected UnityEngine.Sprite UnsatisfiedBackgroundSprite;

    #endregion Upgrade

    /// <summary>
    /// The audio source, which plays menu specific audio (intro and ambient sounds)
    /// </summary>
    [SerializeField] private UnityEngine.AudioSource menuAudio;

    #endregion Inspectors

    #region Fields

    /// <summary>
    /// The building which the menu is inspecting
    /// </summary>
    private TouristResortBuildingController building;

    /// <summary>
    /// The current upgrade
    /// </summary>
    private UpgradeProfile upgrade;

    /// <summary>
    /// The upgrade cost.
    /// </summary>
    private ResourceDictionary upgradeCost;

    #endregion Fields


    /// <summary>
    /// Returns a fresh menu with no building, so the tabs fall back to the no-building values.
    /// </summary>
    public ILinkedMenu CreateLinked () {
        TouristResortMenu m = BaseMenu.Load<TouristResortMenu>();
        return m;
    }

    public static TouristResortMenu Create (TouristResortBuildingController bc) {
        TouristResortMenu m = BaseMenu.Load<TouristResortMenu>();
        if (bc != null) {
            m.building = bc;
            LevelObjectProfile.LevelObjectUpgrade objectUpgrade = bc.State.GetCurrentUpgradeLevel();
            // Only the first upgrade of the current level is offered; with no upgrade ids, upgrade
            // stays null and the menu treats the resort as at max level.
            if (objectUpgrade.UpgradeIds.Count > 0) {
                m.upgrade = objectUpgrade.GetUpgradeForIndex(0);
            }
            if (m.upgrade != null) {
                // The cost is generated from the values stored for this upgrade on the building
                // state, so it matches what was generated earlier for this building.
                m.upgradeCost = m.upgrade.Cost.Generate(bc.State.GeneratedUpgradeCosts.Get(m.upgrade.ProfileId));
            }
        }
        return m;
    }

    protected override void Initialize () {
        this.LoadStars();
        this.LoadInfoTab();
        this.LoadUpgradeTab();
        // Both tabs are filled before any is shown, so switching tabs needs no reload.
        this.DisplayInfoTab();

        this.menuAudio.clip = SoundLoader.SoundEffect("mycity_amb_searesort_generic_loop");
        this.menuAudio.Play();

        ShowCharacter(CharacterConfiguration.Instance.TouristManager).AnimationHello (false);

    }

    /// <summary>
    /// Goes through all the required elements of the upgrade depending on the requirement state and sets them accordingly.
    /// </summary>
    private void RefreshUpgradeButton () {
        this.upgradeButton.image.material = this.IsUpgradeAvailable() 
            ? null : NanoUtils.Utility.GreyscaleUIMaterial;
    }

    /// <summary>
    /// Goes throught all the required elements of the button and sets them accordingly.
    /// </summary>
    private void RefreshUpgradeTabButton() {
        if (this.upgrade != null) {
            this.upgradeTabButton.SetBouncyAnimation(false);
            // Greyscale material and shine follow availability; bouncing is always off.
            this.upgradeTabButton.SetMaterialEnabled(this.IsUpgradeAvailable());
            this.upgradeTabButton.SetShinyAnimation(this.IsUpgradeAvailable());
        }
        this.upgradeTabButton.gameObject.SetActive(this.upgrade != null);
        this.maxLevelReachedLabel.gameObject.SetActive(this.upgrade == null);
    }

    /// <summary>
    /// Is the upgrade available
    /// </summary>
    /// <returns><c>true</c>, if upgrade is available, <c>false</c> otherwise.</returns>
    private bool IsUpgradeAvailable () {
        // With no building an upgrade is never available, even if one is set.
        return (this.building != null && this.upgrade != null && this.upgrade.Requirement.IsFulfilled());
    }

    /// <summary>
    /// Adds the required ammount of stars
    /// </summary>
    private void LoadStars() {
        // Without a building, int.MaxValue turns on every star.
        int steps = (this.building != null) ? this.building.State.Level : int.MaxValue;

        for (int i = 0; i < this.upgradeStars.Count; ++i) {
            this.upgradeStars[i].gameObject.SetActive(i < steps);
        }
    }

    /// <summary>
    /// Loads the info tab
    /// </summary>
    private void LoadInfoTab() {
        CityState city = GameState.Instance.CityState;
        this.touristsLabel.text = NanoText.ToThousandsString(city.Tourists);
        // Tax cash is scaled by the tax interval as a fraction of a day (86400 seconds); for
        // example an interval of 21600 s shows a quarter of the daily total.
        this.tourismTaxLabel.text = NanoText.ToThousandsString((int)(
            TransactionManager.Instance.GetTotalTouristTax(0, NanoTime.CurrentTime).Cash * (Parameters.Instance.GetTimeBetweenTouristTax() / 86400f)
        ));
        if (this.building != null) {
            CityBuildingState bs = this.building.State;
            // A missing state or a limit of zero or less is shown as "0".
            if (bs != null && bs.TouristLimit > 0) {
                this.resortTouristLimitLabel.text = NanoText.ToThousandsString(bs.TouristLimit);
            } else {
                this.resortTouristLimitLabel.text = "0";
            }
        } else {
            this.resortTouristLimitLabel.text = NanoText.ToThousandsString(Parameters.Instance.GetBaseTouristLimit());
        }
        this.totalTouristLimitLabel.text = NanoText.ToThousandsString(city.TouristLimit);
        this.graph.SetupGraph(city.GetTotalTouristsForThePastWeek());

        this.RefreshUpgradeTabButton();
    }

    /// <summary>
    /// Loads the upgrade tab depending on the resort data
    /// </summary>
    private void LoadUpgradeTab() {
        if (this.building != null) {
            this.oldAmountLabel.text = NanoText.ToThousandsString(this.building.State.TouristLimit);
            this.oldLevelLabel.text = "Level " + this.building.State.Level;
            this.newAmountLabel.text = (this.upgrade != null) ? NanoText.ToThousandsString(this.upgrade.TouristLimit) : "N/A";
            // The next level is always current plus one, even when upgrade is null and the amount
            // shows "N/A".
            this.newLevelLabel.text = "Level " + (this.building.State.Level + 1);

            LoadUpgradeCostCells ();
        }
        this.RefreshUpgradeButton ();
    }

    /// <summary>
    /// Displays the info tab (and hids the upgrade tab)
    /// </summary>
    private void DisplayInfoTab () {
        this.infoTab.SetActive(true);
        this.upgradeTab.SetActive(false);
    }

    /// <summary>
    /// Displays the upgrade tab (and hids the info tab)
    /// </summary>
    private void DisplayUpgradeTab () {
        this.infoTab.SetActive(false);
        this.upgradeTab.SetActive(true);
    }

    /// <summary>
    /// Loads the cell displaying the cost of the upgrade
    /// </summary>
    private void LoadUpgradeCostCells () {
        // The template must be active while clones are made so they start active; it is hidden
        // again afterwards so only the clones show.
        this.costCell.gameObject.SetActive (true);
        if (this.upgrade != null) {
            //Display the cost
            foreach (KeyValuePair<int, int> pair in this.upgradeCost.Collectibles) {
                CreateCell (pair.Key, pair.Value);
            }
        }
        this.costCell.gameObject.SetActive (false);
    }

    /// <summary>
    /// Creates a cell.
    /// </summary>
    /// <param name="collectibleId">Collectible to display</param>
    /// <param name="amount">Amount required of the collectible</param>
    protected void CreateCell (int collectibleId, int amount) {
        // The clone is made before the profile lookup, so an unknown collectible id leaves an
        // unparented clone behind.
        ObjectMap cellMap = (ObjectMap)Instantiate (this.costCell);
        CollectibleProfile collectible = GameProfile.Instance.GetProfile<CollectibleProfile> (collectibleId);
        if (null == cellMap || null == collectible) {
            return;
        }
        this.RefreshCell (collectible, cellMap);
        cellMap.transform.SetParent (this.costCell.transform.parent, false);
    }

    /// <summary>
    /// Refreshes the cell.
    /// </summary>
    /// <param name="collectible">Collectible.</param>
    /// <param name="cellMap">Cell map.</param>
    protected void RefreshCell (CollectibleProfile collectible, ObjectMap cellMap) {
        Image image = cellMap.Get<Image>("Image");
        image.sprite = IconUtility.Collectible(collectible.ProfileId);
        cellMap.Get<ResourceLayoutCell>("Image").Resource = GameResource.Collectible (collectible);

        int currentCollectibleAmount = GameState.Instance.CityState.GetCollectibleAmount (collectible.ProfileId);
        int requiredAmount = this.upgradeCost.GetCollectibleAmount (collectible.ProfileId);
        
        Text amountText = cellMap.Get<Text>("Amount");
        // Format puts the required amount first in bold and the owned amount second in faded
        // brackets; for example owned 3 and required 5 shows "5 (3)".
        amountText.text = string.Format("<b>{1}</b> <color=#FFFFFF80>({0})</color>", currentCollectibleAmount, requiredAmount);

        Image background = cellMap.Get<Image>("Background");
        Image backgroundInner = cellMap.Get<Image>("AmountBackground");

        // Owned counts as enough when equal to required; satisfied cells are faded and show a
        // tick.
        if (currentCollectibleAmount >= requiredAmount) {
            background.color = NanoUtils.Utility.ColorFromHTML("#FFFFFF80");
            background.sprite = this.SatisfiedBackgroundSprite;

            image.color = NanoUtils.Utility.ColorFromHTML("#FFFFFF80");
            backgroundInner.sprite = this.SatisfiedSprite;

            cellMap.Get("Tick").SetActive(true);
        } else {
            background.color = NanoUtils.Utility.ColorFromHTML("#FFFFFFFF");
            background.sprite = this.UnsatisfiedBackgroundSprite;

            image.color = NanoUtils.Utility.ColorFromHTML("#FFFFFFFF");
            backgroundInner.sprite = this.UnsatisfiedSprite;
            cellMap.Get("Tick").SetActive(false);
        }
    }

    /// <summary>
    /// Displays the application wide unavailable message based on the state of the requirement.
    /// </summary>
    /// <param name="targetTransform">The object to show the billboard relative to.</param>
    private void DisplayAppropriateUpgradeBlockedMessage(Transform targetTransform) {
        string msg = "Upgrade unavailable!";

        if (this.upgrade == null) {
            msg = "Upgrade unavailable,\nmax level reached!";
        } else if (!this.upgrade.Requirement.IsFulfilled()) {
            int touristsNeeded = this.upgrade.Requirement.GetConditionByType<RecordTouristsCondition>(0);
            if (touristsNeeded > 0) {
                msg = "Have " + NanoText.ToThousandsString(touristsNeeded) + " tourists visiting you to upgrade!";
            }
            // Checked after the tourist condition, so when both apply the level message is the one
            // shown.
            int levelNeeded = this.upgrade.Requirement.GetConditionByType<LevelCondition>(ConditionType.Level);
            if (levelNeeded > 0) {
                msg = "Reach level " + levelNeeded + " to upgrade!";
            }
        }

        FloatingTextBillboard.CreateAsChild(msg, targetTransform);
    }

    //Button clicks

    public void OnUpgradeTabClicked () {
        if (this.IsUpgradeAvailable ()) {
            this.DisplayUpgradeTab();
        } else {
            this.DisplayAppropriateUpgradeBlockedMessage(this.upgradeTabButton.transform);
        }
    }

    public void OnUpgradeClicked () {
        if (IsUpgradeAvailable ()) {
            StateManager.Instance.StartBuildingUpgradeConstruction (
                this.building, this.building.State.GetCurrentUpgradeLevel ().Type, this.upgrade, null, 
                LevelController.Instance, (ResourceDictionary payment) => {
                    // The menu closes only through this callback from the upgrade start.
                    ExitMenu ();
                }, null
            );
        } else {
            this.DisplayAppropriateUpgradeBlockedMessage(this.upgradeButton.transform);
        }
    }

    public override void ExitMenu () {
        // The fade is started before the base exit; it is not awaited.
        this.menuAudio.DOFade (0f, 0.8f);
        base.ExitMenu ();
    }
}
