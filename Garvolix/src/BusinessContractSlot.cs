/*
 * Drives one contract slot of a building in the UI, switching between empty, running and
 * ready-to-collect views based on the city's active contract at a fixed slot index. Initialize
 * stores the slot, building and city state and must run before Refresh, which uses all three.
 * Refresh rereads the contract, moves the ContractSpedUp subscription onto it, and starts a
 * half-second repeating Tick while the contract runs. Tick updates the countdown, speedup price
 * and fill bar, and calls Refresh once the contract ends. Speedup and collect clicks go through
 * StateManager with callbacks, and a collected event for the same building and slot also plays the
 * reward animation.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using NanoUtils;

public class BusinessContractSlot : BaseUIElement {

    [SerializeField] private Image collectibleIcon;

    [SerializeField] private Text timerLabel;
    [SerializeField] private Text speedupLabel;
    [SerializeField] private Image gemIcon;

    [SerializeField] private Image fillImage;
    [SerializeField] private Animator activeAnimator;
    [SerializeField] private ManualAnimatorListener activeAnimationListener;

    [SerializeField] private Button speedupButton;
    [SerializeField] private Button collectButton;

    [SerializeField] private GameObject activeNode;
    [SerializeField] private GameObject unfilledNode;
    [SerializeField] private GameObject collectNode;
    [SerializeField] private GameObject filledNode;

    [SerializeField] public RectTransform DropNode;
    [SerializeField] private RectTransform floatingTextLocation;

    /// <summary>
    /// Null when the slot is empty; every Refresh replaces it with the contract currently at this
    /// slot.
    /// </summary>
    public ActiveContractState ActiveContract;

    private int slot;
    private bool buttonsActive = true;
    private BuildingState building;
    private CityState cityState;

    public BusinessContractSlot Duplicate() {
        var dupe = Instantiate(this, transform.parent);
        dupe.gameObject.SetActive(true);
        return dupe;
    }

    public void Initialize(int slotNumber, BuildingState bldg) {
        slot = slotNumber;
        building = bldg;
        cityState = GameState.Instance.CityState;
        Refresh();
        // The animator listener also calls Refresh, so a triggered animation event rebuilds the
        // view from current state.
        activeAnimationListener.TriggeredAction = Refresh;
        EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.ContractSlotCollected, OnContractSlotCollected));
    }
    
    public void Refresh() {
        // Unsubscribe from the previous contract before reassigning, so a slot whose contract
        // changes stops reacting to the old contract's speedups.
        if(ActiveContract != null) {
            ActiveContract.ContractSpedUp -= OnActiveContractSpedUp;
        }
        ActiveContract = cityState.GetBusinessContracts(building.ObjectId, ContractState.ContractType.ACTIVE).ContractAt(slot) as ActiveContractState;
        if(ActiveContract != null) {
            ActiveContract.ContractSpedUp += OnActiveContractSpedUp;
        }

        var hasActiveContract = (ActiveContract != null);
        var contractEnded = hasActiveContract && ActiveContract.IsEnded;
        if(hasActiveContract) {
            collectibleIcon.sprite = IconUtility.Collectible(ActiveContract.Profile.Reward.GetFirstCollectible());
            if(!contractEnded) {
                Tick();
                // The guard keeps repeated refreshes from stacking a second repeating Tick.
                if(!IsInvoking("Tick")) {
                    InvokeRepeating("Tick", 0.5f, 0.5f);
                }
            }
        }

        unfilledNode.SetActive(!hasActiveContract);
        activeNode.SetActive(hasActiveContract && !contractEnded);
        collectNode.SetActive(contractEnded);
        filledNode.SetActive(hasActiveContract);
        RefreshButtonInteractability();

        // Each refresh destroys any leftover floating billboard under this slot.
        var billboard = GetComponentInChildren<FloatingResourceBillboard>();
        if(billboard != null) {
            Destroy(billboard.gameObject);
        }

        name = (ActiveContract == null) ? "Empty" : ActiveContract.ProfileId.ToString();
    }

    public void SetButtonsActive(bool active) {
        buttonsActive = active;
        RefreshButtonInteractability();
        gemIcon.material = active ? null : Utility.GreyscaleUIMaterial;
    }

    private void RefreshButtonInteractability() {
        speedupButton.interactable = buttonsActive;
        collectButton.interactable = buttonsActive;
    }

    private void Tick() {
        // Remaining seconds are clamped at zero; with EndTime 100 and current time 130 this gives
        // 0 rather than -30.
        var timeRemaining = Mathf.Max((int)(ActiveContract.EndTime - NanoTime.CurrentTime), 0);

        timerLabel.text = NanoTime.TimeToString(timeRemaining, true);
        // Holding any contract speedup makes the speedup free, so the gem price and icon are
        // hidden.
        if(GameState.Instance.PlayerState.GetSpeedupsOfType(SpeedupType.Contract) > 0) {
            speedupLabel.text = "Free";
            gemIcon.gameObject.SetActive(false);
        } else {
            speedupLabel.text = Parameters.Instance.GetSpeedupGemsCostForDuration(timeRemaining).ToString();
            gemIcon.gameObject.SetActive(true);
        }
        // With ScaledDuration 60 and 15 seconds left, the fill is 1 - 15/60 = 0.75.
        fillImage.fillAmount = 1 - ((float)timeRemaining / ActiveContract.ScaledDuration);

        // Stop ticking before Refresh; because the contract has ended, Refresh does not restart
        // the timer.
        if(ActiveContract.IsEnded) {
            CancelInvoke("Tick");
            Refresh();
        }
    }

    protected void OnActiveContractSpedUp() {
        CancelInvoke("Tick");

        timerLabel.text = NanoTime.TimeToString(0, true);
        // Tween time scales with the unfilled part: at fill 0.75 it lasts 0.2 × 0.25 = 0.05 s.
        fillImage.DOFillAmount(1.0f, 0.2f * (1.0f - fillImage.fillAmount)).OnComplete(ContractSpedupCompletion);
    }

    protected void ContractSpedupCompletion() {
        if(activeAnimator.gameObject.activeSelf) {
            activeAnimator.SetTrigger("Disappear");
        }
        SpeedupAnimatorController.Create(fillImage.rectTransform, null);
    }

    public void OnSpeedUpClicked() {
        // Disabled to block repeat clicks; failure re-enables it, otherwise the next Refresh
        // resets it to buttonsActive.
        speedupButton.interactable = false;

        // The slot index sent is looked up from the contract itself rather than taken from the
        // slot field.
        StateManager.Instance.SpeedupContract(building,
            cityState.GetContracts(building, ContractState.ContractType.ACTIVE).SlotForContract(ActiveContract),
            OnSpeedupSuccess,
            OnSpeedupFailure);
    }

    private void OnSpeedupSuccess() {
        CancelInvoke("Tick");
    }

    private void OnSpeedupFailure() {
        speedupButton.interactable = true;
    }

    public void OnCollectClicked() {
        // The slot is renamed and refreshed right after the request, before any result callback
        // runs, and a success callback refreshes again.
        name = "Empty";
        StateManager.Instance.CollectContractSlot(building,
            cityState.GetContracts(building, ContractState.ContractType.ACTIVE).SlotForContract(ActiveContract),
            OnCollectSuccess,
            OnCollectTouristFailure,
            OnCollectStorageFailure);
        Refresh();
    }

    private void OnContractSlotCollected(EventData data) {
        // Only events for this building's id and this slot index trigger the reward animation.
        if(data.Get<long>("objectId") == building.ObjectId && data.Get<int>("slot") == slot) {
            OnCollectSuccess(data.Get<ResourceDictionary>("resources"));
        }
    }

    private void OnCollectSuccess(ResourceDictionary reward) {
        // The reward animation starts at the icon's viewport position, with z forced to zero.
        var viewport = Utility.SetZ(GameController.Instance.UICamera.WorldToViewportPoint(collectibleIcon.transform.position), 0.0f);

        var animation = AnimationData.Create(reward, viewport);
        animation.Play();
        Refresh();
    }

    private void OnCollectStorageFailure() {
        // Failure feedback is shown only when the HUD menu is a HudMainMenu.
        var menu = MenuManager.Instance.HudMenu as HudMainMenu;
        if(menu != null) {
            menu.AnimateInsufficientStorage(floatingTextLocation, Vector3.zero);
        }
    }

    private void OnCollectTouristFailure() {
        var menu = MenuManager.Instance.HudMenu as HudMainMenu;
        if(menu != null) {
            menu.AnimateInsufficientTouristLimit(floatingTextLocation, Vector3.zero);
        }
    }

    /// <summary>
    /// Undoes the subscriptions made in Refresh and Initialize.
    /// </summary>
    private void OnDestroy() {
        if(ActiveContract != null) {
            ActiveContract.ContractSpedUp -= OnActiveContractSpedUp;
        }
        EventManager.Instance.Unsubscribe(EventSubscription.Create(GameEvent.ContractSlotCollected, OnContractSlotCollected));
    }
}
