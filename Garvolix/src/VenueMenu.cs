using UnityEngine;

/// <summary>
/// Represents a celebrity venue menu info decorator.
/// </summary>
public class VenueMenu : BaseMenu {
    #region Inspectors

    /// <summary>
    /// The upgrade button.
    /// </summary>
    [Header("Header")]
    [SerializeField] private UnityEngine.UI.Button upgradeButton;

    /// <summary>
    /// The images of the stars which show the building level.
    /// </summary>
    [SerializeField] private System.Collections.Generic.List<UnityEngine.UI.Image> upgradeStars;

    /// <summary>
    /// The progress bar of the next level.
    /// </summary>
    [Header("Central Panel")]
    [SerializeField] private ProgressBar nextLevelProgress;

    /// <summary>
    /// The tourist gain label.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text touristGainLabel;

    #endregion

    #region Fields

    /// <summary>
    /// The menu's data state.
    /// </summary>
    private AirportState state;

    /// <summary>
    /// The menu's reference building.
    /// </summary>
    private CelebrityVenueBuildingController building;

    /// <summary>
    /// The next upgrade of the building.
    /// </summary>
    private UpgradeProfile upgrade;

    #endregion

    /// <summary>
    /// Create the specified bc.
    /// </summary>
    /// <param name="bc">Bc.</param>
    public static VenueMenu Create (CelebrityVenueBuildingController bc) {
        VenueMenu m = BaseMenu.Load<VenueMenu>();
        m.building = bc;
        m.state = GameState.Instance.TasksState.Airport;
        // Unlike the resort menu, bc must not be null here.
        LevelObjectProfile.LevelObjectUpgrade currentLevel = bc.State.GetCurrentUpgradeLevel();
        if (currentLevel.UpgradeIds.Count > 0) {
            m.upgrade = currentLevel.GetUpgradeForIndex(0);
        }

        return m;
    }

    protected override void Initialize () {
        this.InitHeader();
        this.InitCenter();
    }

    private void InitHeader () {
        for (int i = 0; i < this.upgradeStars.Count; ++i) {
            this.upgradeStars[i].gameObject.SetActive(i < this.building.State.Level);
        }

        this.upgradeButton.image.material = (this.IsUpgradeAvailable()) 
            ? null : NanoUtils.Utility.GreyscaleUIMaterial;
    }

    private void InitCenter () {
        if (this.upgrade == null) {
            // At max level the bar is full at the completed count and the upgrade button is
            // hidden.
            this.nextLevelProgress.InitMax(this.state.TotalOrdersCompleted);
            this.upgradeButton.gameObject.SetActive(false);
        }
        else {
            int nextStagesRequirement = this.upgrade.Requirement.GetConditionByType<HotelStagesCompletedCondition>(0);
            if (nextStagesRequirement > 0) {
                // Clamped so the bar never goes past its target once more orders are done than
                // required.
                this.nextLevelProgress.Init(Mathf.Min(nextStagesRequirement, this.state.TotalOrdersCompleted), nextStagesRequirement);
            }
            else {
                Debug.LogWarning("Something went wrong, possibly upgrade profile issue");
            }
        }

        this.touristGainLabel.text = NanoText.ToThousandsString(this.building.GetPeriodicTourists());
    }

    private bool IsUpgradeAvailable () {
        return (this.upgrade != null && this.upgrade.Requirement.IsFulfilled());
    }

    //Events

    public void Button_UpgradeClicked () {
        //Upgrade if it is available
        if (this.IsUpgradeAvailable()) {
            StateManager.Instance.StartBuildingUpgradeConstruction (this.building, this.building.State.GetCurrentUpgradeLevel ().Type, this.upgrade,
                null, LevelController.Instance, (ResourceDictionary payment) => {
                    this.ExitMenu();
                }, null
            );
        } else if (this.upgrade != null) {
            // Assumes the upgrade needs completed stages; if the condition is zero, the count
            // shown can be zero or negative.
            int stagesUntilNextLevel = this.upgrade.Requirement.GetConditionByType<HotelStagesCompletedCondition>(0) - this.state.TotalOrdersCompleted;
            FloatingTextBillboard.CreateAsChild("Complete " + stagesUntilNextLevel + " more events to unlock!", this.upgradeButton.transform);
        }
    }
}
