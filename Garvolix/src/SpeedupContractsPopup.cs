using UnityEngine;

/// <summary>
/// The popup for completing contracts work.
/// </summary>
public class SpeedupContractsPopup : BaseMenu {
    #region Inspectors

    /// <summary>
    /// The gem cost label.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Text gemsCostLabel;

    /// <summary>
    /// The gem image for coloring in case it's free or not.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Image gemsImage;

    #endregion

    #region Fields

    private BusinessBuildingController building;
    private System.Action OnSuccess;
    private System.Action OnFailure;

    #endregion

    public override HUDState StateOfHUD {
        get {
            return HUDState.HideAll;
        }
    }

    public static SpeedupContractsPopup Create (BusinessBuildingController building, System.Action onSuccess = null, System.Action onFailure = null) {
        var result = BaseMenu.Load<SpeedupContractsPopup>();
        result.building = building;
        result.OnSuccess = onSuccess;
        result.OnFailure = onFailure;

        return result;
    }
    
    protected override void Initialize() {
        this.Refresh();
        // Initialize already refreshed once, so repeating starts after one second. The cost may
        // drop over time, down to free.
        this.InvokeRepeating("Refresh", 1f, 1f);
    }

    /// <summary>
    /// Refreshes the info about the complete contract action based on the running situation.
    /// </summary>
    protected void Refresh() {
        // Cost includes the player's contract speedups; zero or less is shown as free with no gem
        // icon.
        int gemCost = this.building.Contracts.GetTotalSpeedupGemCost(null, GameState.Instance.PlayerState.GetSpeedupsOfType(SpeedupType.Contract));

        if (gemCost > 0) {
            this.gemsCostLabel.text = gemCost.ToString();
            this.gemsImage.gameObject.SetActive(true);
        } else {
            this.gemsCostLabel.text = "Free";
            this.gemsImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Event handler on buy button click.
    /// </summary>
    public void OnBuyClicked() {
        StateManager.Instance.SpeedupAllContracts(this.building.State, this.OnSuccess, this.OnFailure);
        // Closing does not call OnFailure; only ExitMenuAndSendFailureMessage reports a failure.
        this.ExitMenu();
    }

    public void ExitMenuAndSendFailureMessage() {
        if (this.OnFailure != null) {
            this.OnFailure();
        }
        this.ExitMenu();
    }

    public override void ExitMenu() {
        // Stop the repeating refresh before closing so it does not run against a closing menu.
        this.CancelInvoke("Refresh");
        base.ExitMenu();
    }
}
