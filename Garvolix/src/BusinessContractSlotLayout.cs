/*
 * Builds and keeps current a row of contract slots: one active slot, queued slots, inactive slots,
 * and a locked slot that sells one more slot for gems. Initialize binds a SequentialContractList
 * and the player's HR change event, and Refresh then destroys and re-creates every queued and
 * inactive clone from the list's current state. While a contract is active, a repeating invoke
 * updates its timer, gem price and fill bar every half second. A speed-up sets isRefreshing, which
 * holds back list-, HR- and capacity-driven refreshes while the fill tween and Disappear trigger
 * play. The animation listener's callback is Refresh, which clears the flag again. The button
 * handlers only forward to the callbacks given to Initialize.
 */
using UnityEngine;
using System.Collections.Generic;
using NanoUtils;
using DG.Tweening;
using UnityEngine.UI;

[System.Serializable]
public class BusinessContractSlotLayout : BaseUIElement
{
    /// <summary>
    /// Source of the active, queued and inactive contracts and of the slot capacity; set by
    /// Initialize, which must run before any refresh or event handler.
    /// </summary>
    private SequentialContractList contractList;

    [Header("Active")]
    [SerializeField]
    private Image activeCellImage;
    [SerializeField]
    private Text activeCellTimer;
    [SerializeField]
    private Text activeCellSpeedupGems;
    [SerializeField]
    private Image activeCellGemImage;
    [SerializeField]
    private GameObject activeCellActivityItems;
    [SerializeField]
    private GameObject activeCellInactivityItems;
    [SerializeField]
    private Image activeCellFill;
    [SerializeField]
    private GameObject activeCell;
    [SerializeField]
    private Animator activeCellActivityAnimator;
    [SerializeField]
    private ManualAnimatorListener activeCellAnimationListener;
    [SerializeField]
    private Button activeCellButton;

    /// <summary>
    /// Clones made by Refresh, kept so the next Refresh can destroy them before building new ones;
    /// queuedCells holds the contract cells first, then the empty slot cells.
    /// </summary>
    private readonly List<GameObject> queuedCells = new List<GameObject>();
    private readonly List<GameObject> inactiveCells = new List<GameObject>();
    /// <summary>
    /// Contract whose ContractSpedUp event is subscribed and whose timer is ticking; Refresh swaps
    /// it so only one contract is subscribed through this field at a time.
    /// </summary>
    private ContractState activeContract;

    [Header("Queued")]
    [SerializeField]
    private GameObject queuedCellTemplate;
    [SerializeField]
    private Text queuedCellEmptyText;
    [SerializeField]
    private Image queuedCellCollectibleImage;

    [Header("First Inactive")]
    [SerializeField]
    private GameObject firstInactiveCell;
    [SerializeField]
    private Image firstInactiveCellCollectibleImage;
    [SerializeField]
    private Image firstInactiveCellDisabledBackground;
    [SerializeField]
    private Image firstInactiveCellEnabledBackground;

    [Header("Inactive")]
    [SerializeField]
    private GameObject inactiveCellTemplate;
    [SerializeField]
    private Image inactiveCellCollectibleImage;
    [SerializeField]
    private Image inactiveDisabledBackground;
    [SerializeField]
    private Image inactiveEnabledBackground;

    [Header("Locked")]
    [SerializeField]
    private GameObject lockedCell;
    [SerializeField]
    private Text lockedCellGemCost;

    private System.Action OnCapacityIncreased;
    private System.Action OnContractSpeedup;
    private System.Action OnContractActivated;

    private GameState gameState;
    /// <summary>
    /// Set by OnContractSpedUp and cleared at the end of Refresh; while set, list, HR and capacity
    /// events skip their Refresh, so a rebuild does not cut into the speed-up animation.
    /// </summary>
    private bool isRefreshing;

    public delegate void LastContractFinishedHandler();
    public event LastContractFinishedHandler LastContractFinished;

    public void Initialize(GameState gs, SequentialContractList cList, System.Action onCapacityIncreased, System.Action onContractSpeedup, System.Action onContractActivated)
    {
        // Handlers from an earlier call are removed before new ones are added, so calling again
        // with the same objects does not double them.
        if (contractList != null)
        {
            contractList.ContractListChanged -= OnContractListChanged;
            contractList.ContractListCapacityIncreased -= OnContractListCapacityIncreased;
            gs.PlayerState.HRChanged -= OnHRChanged;
        }

        contractList = cList;
        contractList.ContractListChanged += OnContractListChanged;
        contractList.ContractListCapacityIncreased += OnContractListCapacityIncreased;
        gs.PlayerState.HRChanged += OnHRChanged;

        OnCapacityIncreased = onCapacityIncreased;
        OnContractSpeedup = onContractSpeedup;
        OnContractActivated = onContractActivated;

        gameState = gs;

        // Refresh runs again whenever the listener fires, which is how the layout is rebuilt and
        // isRefreshing cleared after a speed-up.
        activeCellAnimationListener.TriggeredAction = Refresh;

        Refresh();
    }

    protected void Refresh()
    {
        // Shown by default; it is hidden below only when nothing is active but inactive contracts
        // exist.
        activeCell.SetActive(true);

        // Detach from the previous active contract before reading the new one, so an old contract
        // no longer ticks or reaches OnContractSpedUp.
        if (activeContract != null)
        {
            activeContract.ContractSpedUp -= OnContractSpedUp;
            CancelInvoke("TickActiveContract");
        }

        activeContract = contractList.Active;
        if (activeContract != null)
        {
            activeCellImage.sprite = IconUtility.Collectible(activeContract.Profile.Reward.GetFirstCollectible());
            // Tick once now so the timer is correct before the first repeat half a second later.
            TickActiveContract();
            InvokeRepeating("TickActiveContract", 0.5f, 0.5f);

            activeCellInactivityItems.SetActive(false);
            activeCellActivityItems.SetActive(true);
            activeCellButton.interactable = true;
            activeContract.ContractSpedUp += OnContractSpedUp;

            // Removes a floating billboard left under the active cell; GetComponentInChildren
            // returns only the first one, so one billboard is removed per Refresh.
            FloatingResourceBillboard billboard = activeCell.GetComponentInChildren<FloatingResourceBillboard>();
            if (billboard != null)
            {
                Destroy(billboard.gameObject);
            }
        }
        else if (contractList.Inactive.Count > 0)
        {
            // No running contract but some waiting to start: the first inactive cell set up below
            // takes this slot's place.
            activeCell.SetActive(false);
        }
        else
        {
            activeCellInactivityItems.SetActive(true);
            activeCellActivityItems.SetActive(false);
        }

        for (int i = 0; i < queuedCells.Count; i++)
        {
            Destroy(queuedCells[i]);
        }
        queuedCells.Clear();
        // The template is hidden so each clone starts hidden and is switched on by itself; the
        // template never counts as a slot.
        queuedCellTemplate.SetActive(false);

        for (int i = 0; i < contractList.Queued.Count; i++)
        {
            queuedCells.Add(CreateQueuedCell(contractList.Queued[i].Profile.Reward.GetFirstCollectible()));
        }

        for (int i = 0; i < inactiveCells.Count; i++)
        {
            Destroy(inactiveCells[i]);
        }
        inactiveCells.Clear();
        inactiveCellTemplate.SetActive(false);

        // HR is the budget for starting inactive contracts. Each one is available only if the
        // running sum of HR costs up to and including it fits. Example: hr 5 and costs 2, 2, 3
        // give sums 2, 4, 7, so the first two are available and the third is not.
        List<ContractProfile> inactiveProfiles = GameProfile.Instance.GetProfiles<ContractProfile>(contractList.Inactive);
        int hr = gameState.PlayerState.GetCurrentHR(gameState.CityState.Residents);

        int cumulativeCost = 0;
        int offset = 0;

        // The first inactive contract gets its own cell only when nothing is active; offset then
        // skips it in the loop below and adds it back in the empty-slot count.
        firstInactiveCell.SetActive(activeContract == null && inactiveProfiles.Count > 0);
        if (activeContract == null && inactiveProfiles.Count > 0)
        {
            cumulativeCost += inactiveProfiles[0].Cost.Info.HR;
            bool isAvailable = cumulativeCost <= hr;

            firstInactiveCellCollectibleImage.sprite = IconUtility.Collectible(inactiveProfiles[0].Reward.GetFirstCollectible());
            firstInactiveCellCollectibleImage.color = firstInactiveCellCollectibleImage.color.SetA(isAvailable ? 1f : 0.5f);

            firstInactiveCellDisabledBackground.gameObject.SetActive(!isAvailable);
            firstInactiveCellEnabledBackground.gameObject.SetActive(isAvailable);

            offset++;
        }
        for (int i = offset; i < inactiveProfiles.Count; i++)
        {
            cumulativeCost += inactiveProfiles[i].Cost.Info.HR;
            inactiveCells.Add(CreateInactiveCell(inactiveProfiles[i].Reward.GetFirstCollectible(),
                                                 cumulativeCost <= hr));
        }

        // Pads queued slots up to the capacity left after the active slot and the inactive cells.
        // Example: capacity 4, an active contract, 1 queued and 1 inactive give a bound of 4 - 1 -
        // 1 + 0 = 2, so one empty cell. With nothing active, 0 queued and 2 inactive, offset 1
        // gives 3 - 2 + 1 = 2, so two empty cells beside the first inactive cell and one inactive
        // cell.
        for (int i = contractList.Queued.Count; i < (contractList.Capacity - 1) - contractList.Inactive.Count + offset; i++)
        {
            queuedCells.Add(CreateQueuedCell(0));
        }

        // The locked cell offers the next slot while capacity is below the maximum. Its price is
        // looked up for the current capacity, and it is moved last so it follows every new clone.
        if (contractList.Capacity < contractList.MaxCapacity)
        {
            lockedCell.SetActive(true);
            lockedCellGemCost.text = Parameters.Instance.GetGemCostForContractSlot(contractList.Capacity).ToString();
            lockedCell.transform.SetAsLastSibling();
        }
        else
        {
            lockedCell.SetActive(false);
        }

        isRefreshing = false;
    }

    protected void TickActiveContract()
    {
        // Seconds left, clamped at 0 so an overdue contract shows zero rather than a negative
        // time.
        int remaining = Mathf.Max((int)(activeContract.EndTime - NanoTime.CurrentTime), 0);
        activeCellTimer.text = NanoTime.TimeToString(remaining, true);

        // A held contract speed-up makes the speed-up free, so the gem price and icon are hidden.
        if (GameState.Instance.PlayerState.GetSpeedupsOfType(SpeedupType.Contract) > 0)
        {
            activeCellSpeedupGems.text = "Free";
            activeCellGemImage.gameObject.SetActive(false);
        }
        else
        {
            activeCellSpeedupGems.text = Parameters.Instance.GetSpeedupGemsCostForDuration(remaining).ToString();
            activeCellGemImage.gameObject.SetActive(true);
        }

        // The fill grows as time passes: with ScaledDuration 100 and 25 seconds left it is 1 -
        // 0.25 = 0.75.
        activeCellFill.fillAmount = 1f - (remaining / (float)activeContract.ScaledDuration);
    }

    /// <summary>
    /// Sets the template's icon or empty text before cloning, so the clone copies that state; a
    /// collectible id of 0 or less means an empty slot.
    /// </summary>
    protected GameObject CreateQueuedCell(int collectible)
    {
        if (collectible > 0)
        {
            queuedCellEmptyText.gameObject.SetActive(false);
            queuedCellCollectibleImage.gameObject.SetActive(true);
            queuedCellCollectibleImage.sprite = IconUtility.Collectible(collectible);
        }
        else
        {
            queuedCellEmptyText.gameObject.SetActive(true);
            queuedCellCollectibleImage.gameObject.SetActive(false);
        }

        GameObject obj = (GameObject)Instantiate(queuedCellTemplate);
        obj.SetActive(true);
        // Parented next to the template with local values kept, so the clone lays out in the same
        // container.
        obj.transform.SetParent(queuedCellTemplate.transform.parent, false);
        return obj;
    }

    /// <summary>
    /// Same template-then-clone pattern; an unavailable contract is drawn with its icon at half
    /// alpha and the disabled background.
    /// </summary>
    protected GameObject CreateInactiveCell(int collectible, bool isAvailable)
    {
        inactiveCellCollectibleImage.gameObject.SetActive(true);
        inactiveCellCollectibleImage.sprite = IconUtility.Collectible(collectible);
        inactiveCellCollectibleImage.color = inactiveCellCollectibleImage.color.SetA(isAvailable ? 1f : 0.5f);

        inactiveDisabledBackground.gameObject.SetActive(!isAvailable);
        inactiveEnabledBackground.gameObject.SetActive(isAvailable);

        GameObject obj = (GameObject)Instantiate(inactiveCellTemplate);
        obj.SetActive(true);
        obj.transform.SetParent(inactiveCellTemplate.transform.parent, false);
        return obj;
    }

    protected void OnContractSpedUp()
    {
        // Only the first speed-up event acts until Refresh clears isRefreshing.
        if (!isRefreshing)
        {
            isRefreshing = true;

            CancelInvoke("TickActiveContract");
            activeCellTimer.text = NanoTime.TimeToString(0, true);

            // Tween length scales with the part of the bar still empty: at fill 0.5 it takes 0.2 ×
            // 0.5 = 0.1 seconds, and at fill 1 it takes none.
            activeCellFill.DOFillAmount(1f, 0.2f * (1f - activeCellFill.fillAmount)).OnComplete(ContractSpedupCompletion);
        }
    }

    protected void ContractSpedupCompletion()
    {
        if (activeCellActivityAnimator.gameObject.activeSelf)
        {
            activeCellActivityAnimator.SetTrigger("Disappear");
        }

        SpeedupAnimatorController.Create(activeCellFill.rectTransform, null);
    }

    protected void OnContractListChanged()
    {
        if (!isRefreshing)
        {
            Refresh();
        }

        // Raised on any list change that leaves the list not busy, even when the refresh above was
        // skipped.
        if (!contractList.IsBusy && LastContractFinished != null)
        {
            LastContractFinished();
        }
    }

    /// <summary>
    /// The diff value is not used; any HR change triggers a full refresh.
    /// </summary>
    protected void OnHRChanged(int diff = 0)
    {
        if (!isRefreshing)
        {
            Refresh();
        }
    }

    protected void OnContractListCapacityIncreased()
    {
        if (!isRefreshing)
        {
            Refresh();
        }

        // Animates the last entry of queuedCells. Refresh adds empty slots after the contract
        // cells, so when any empty slot exists this is the last one.
        if (queuedCells.Count > 0)
        {
            queuedCells[queuedCells.Count - 1].GetComponent<Animator>().SetTrigger("Animate");
        }
    }

    public void DisplayHRAnimationOnLastContractAdded()
    {
        // Shows the HR cost as a negative amount over the newest queued contract when its cell
        // exists, otherwise over the active cell image.
        if (contractList.Queued.Count > 0 && queuedCells.Count >= contractList.Queued.Count)
        {
            FloatingResourceBillboard.CreateAsChild(GameResource.HR, -contractList.Queued[contractList.Queued.Count - 1].Profile.Cost.Info.HR, queuedCells[contractList.Queued.Count - 1].transform);
        }
        else if (contractList.Active != null)
        {
            FloatingResourceBillboard.CreateAsChild(GameResource.HR, -contractList.Active.Profile.Cost.Info.HR, activeCellImage.rectTransform);
        }
    }

    public void DisplayRewardAnimationOnSpeedup(ResourceDictionary reward)
    {
        // The active cell's world position is turned into a UI-camera viewport point, with z set
        // to 0, as the start of the reward animation.
        AnimationData.Create(reward, GameController.Instance.UICamera.WorldToViewportPoint(activeCell.transform.position).SetZ(0f)).Play();
        EventManager.Instance.CallEvent(GameEvent.ContractRewardCollected);
    }

    /// <summary>
    /// Removes every handler added by Initialize and Refresh, so the destroyed layout receives no
    /// more events.
    /// </summary>
    protected void OnDestroy()
    {
        if (contractList != null)
        {
            contractList.ContractListChanged -= OnContractListChanged;
            contractList.ContractListCapacityIncreased -= OnContractListCapacityIncreased;
        }

        if (activeContract != null)
        {
            activeContract.ContractSpedUp -= OnContractSpedUp;
        }

        if (gameState != null)
        {
            gameState.PlayerState.HRChanged -= OnHRChanged;
        }
    }

    #region UI Handlers

    protected void OnSpeedUpClicked()
    {
        // The button stays off until a Refresh with an active contract turns it on again, so
        // repeated taps do not send several speed-up requests.
        activeCellButton.interactable = false;

        if (OnContractSpeedup != null)
        {
            OnContractSpeedup();
        }
    }

    protected void OnUnlockSlotClicked()
    {
        if (OnCapacityIncreased != null)
        {
            OnCapacityIncreased();
        }
    }

    protected void OnStartInactiveContract()
    {
        if (OnContractActivated != null)
        {
            OnContractActivated();
        }
    }

    #endregion
}
