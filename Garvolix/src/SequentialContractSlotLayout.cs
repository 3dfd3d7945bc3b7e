/*
 * Displays a sequential contract queue: an active cell with countdown, speedup price and fill bar,
 * one cell per queued contract, empty cells up to Capacity - 1, and a locked cell priced for the
 * next slot. Initialize subscribes to the list's events and calls Refresh, which rebuilds
 * everything. A speedup sets isRefreshing, tweens the fill to full, then plays Disappear. The
 * animation listener calls Refresh at its end, which clears the flag. Until then, list-change
 * events skip rebuilding.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class SequentialContractSlotLayout : BaseUIElement {
    private ContractList contractList;

    [Header("Active")]
    [SerializeField] private Image activeCellImage;
    [SerializeField] private Text activeCellTimer;
    [SerializeField] private Text activeCellSpeedupGems;
    [SerializeField] private Image activeCellGemImage;
    [SerializeField] private GameObject activeCellActivityItems;
    [SerializeField] private GameObject activeCellInactivityItems;
    [SerializeField] private Image activeCellFill;
    [SerializeField] private GameObject activeCell;
    [SerializeField] private Animator activeCellActivityAnimator;
    [SerializeField] private ManualAnimatorListener activeCellAnimationListener;
    [SerializeField] private Button activeCellButton;

    /// <summary>
    /// Kept so the next Refresh can unsubscribe its SpedUp handler and cancel its ticking.
    /// </summary>
    private ContractState activeContract;

    [Header("Queued")]
    [SerializeField] private GameObject queuedCellTemplate;
    [SerializeField] private Text queuedCellEmptyText;
    [SerializeField] private Image queuedCellCollectibleImage;
    /// <summary>
    /// Clones of the template, destroyed and recreated on each Refresh.
    /// </summary>
    private readonly List<GameObject> queuedCells = new List<GameObject>();

    [Header("Locked")]
    [SerializeField] private GameObject lockedCell;
    [SerializeField] private Text lockedCellCostAmount;
	[SerializeField] private Image lockedCellCostResourceIcon;

    public delegate void LastContractFinishedHandler();

    public event LastContractFinishedHandler LastContractFinished;

    private System.Action OnCapacityIncreased;
    private System.Action OnContractSpeedup;
    /// <summary>
    /// True from the first speedup event until the next Refresh finishes.
    /// </summary>
    private bool isRefreshing;

    private const float tickingPeriod = 0.5f;

    public void Initialize(GameState gs, ContractList cList, System.Action onCapacityIncreased, System.Action onContractSpeedup) {
        // Dropping the old list's handlers keeps a re-initialised layout from reacting to two
        // lists.
        if (contractList != null) {
            contractList.ContractListChanged -= OnContractListChanged;
            contractList.ContractListCapacityIncreased -= OnContractListCapacityIncreased;
        }

        contractList = cList;
        contractList.ContractListChanged += OnContractListChanged;
        contractList.ContractListCapacityIncreased += OnContractListCapacityIncreased;

        OnCapacityIncreased = onCapacityIncreased;
        OnContractSpeedup = onContractSpeedup;

        // The listener fires when the Disappear animation ends, so the layout is rebuilt only
        // after it plays.
        activeCellAnimationListener.TriggeredAction = Refresh;

        Refresh();
    }

    protected void Refresh() {
        activeCell.SetActive(true);
        // Detach from the previous active contract before it is replaced.
        if (activeContract != null) {
            activeContract.ContractSpedUp -= OnActiveContractSpedUp;
            CancelInvoke("TickActiveContract");
        }

        activeContract = contractList.Active;
        if (activeContract != null) {
            activeCellImage.sprite = IconUtility.Collectible(activeContract.Profile.Reward.GetFirstCollectible());
            // Ticking once now fills the labels before the first repeat, which comes 0.5 s later.
            TickActiveContract();
            InvokeRepeating("TickActiveContract", tickingPeriod, tickingPeriod);
            RefreshFillTicker();
            activeCellInactivityItems.SetActive(false);
            activeCellActivityItems.SetActive(true);
            activeCellButton.interactable = true;
            activeContract.ContractSpedUp += OnActiveContractSpedUp;
            // Clears a billboard left on the active cell by DisplayAnimationOnContractAdded.
            var bb = activeCell.GetComponentInChildren<FloatingResourceBillboard>();
            if (bb != null) {
                Destroy(bb.gameObject);
            }
        } else {
            activeCellInactivityItems.SetActive(true);
            activeCellActivityItems.SetActive(false);
        }

        for (int i = 0, len = queuedCells.Count; i < len; ++i) {
            Destroy(queuedCells[i]);
        }
        queuedCells.Clear();

        // The template stays hidden; CreateQueuedCell activates each clone.
        queuedCellTemplate.SetActive(false);
        for (int i = 0, len = contractList.Queued.Count; i < len; ++i) {
            queuedCells.Add(CreateQueuedCell(contractList.Queued[i].Profile.Reward.GetFirstCollectible()));
        }

        // Capacity includes the active cell, so queued cells fill Capacity - 1: with Capacity 4
        // and 1 queued contract, 1 filled and 2 empty cells are made.
        for (int i = contractList.Queued.Count; i < contractList.Capacity - 1; ++i) {
            queuedCells.Add(CreateQueuedCell(0));
        }

        if (contractList.Capacity < contractList.MaxCapacity) {
            lockedCell.SetActive(true);
            var cost = Parameters.Instance.GetUnlockCostForContractSlot(ContractType.Sequential, contractList.Capacity).GetResourceMap();
			// Only the first entry of the cost map is shown; an empty map leaves Gems with amount
			// 0.
			var resource = GameResource.Gems;
            var amount = 0;
            foreach (var kvp in cost) {
				resource = kvp.Key;
                amount = kvp.Value;
                break;
            }
            lockedCellCostAmount.text = NanoText.ToThousandsString(amount);
            lockedCellCostResourceIcon.sprite = Assets.Load<Sprite>(resource.IconPath);

            // Moved to the end so it follows the newly created queued cells.
            lockedCell.transform.SetAsLastSibling();
        } else {
            lockedCell.SetActive(false);
        }

        isRefreshing = false;
    }

    protected void TickActiveContract() {
        // Clamped at zero so an overdue contract reads 0 and prices the speedup for no time.
        var timeLeft = Mathf.Max((int)(activeContract.EndTime - NanoTime.CurrentTime), 0);
        activeCellTimer.text = NanoTime.TimeToString(timeLeft);

		// Owning any contract speedup item makes the speedup free, so the gem price and icon are
		// hidden.
		if (GameState.Instance.PlayerState.GetSpeedupsOfType(SpeedupType.Contract) > 0) {
			activeCellSpeedupGems.text = "Free";
			activeCellGemImage.gameObject.SetActive(false);
		} else {
			activeCellSpeedupGems.text = Parameters.Instance.GetSpeedupGemsCostForDuration(timeLeft).ToString();
			activeCellGemImage.gameObject.SetActive(true);
		}
    }
        
    protected void RefreshFillTicker() {
        activeCellFill.DOKill();
        // Fill starts at the elapsed fraction and tweens linearly to full over the remaining
        // seconds: ScaledDuration 100 with 40 left starts at 0.6 and takes 40 s.
        activeCellFill.fillAmount = 1f - (Mathf.Max((int)(activeContract.EndTime - NanoTime.CurrentTime), 0) / (float)activeContract.ScaledDuration);
        activeCellFill.DOFillAmount(1f, Mathf.Max((int)(activeContract.EndTime - NanoTime.CurrentTime), 0)).SetEase(Ease.Linear);
    }

    protected GameObject CreateQueuedCell(int collectible) {
        // The template itself is configured and then cloned, so the clone inherits this state; 0
        // means an empty slot.
        if (collectible > 0) {
            queuedCellEmptyText.gameObject.SetActive(false);
            queuedCellCollectibleImage.gameObject.SetActive(true);
            queuedCellCollectibleImage.sprite = IconUtility.Collectible(collectible);
		} else {
			queuedCellEmptyText.gameObject.SetActive(true);
			queuedCellCollectibleImage.gameObject.SetActive(false);
		}

        var go = Instantiate(queuedCellTemplate);
        go.SetActive(true);
        go.transform.SetParent(queuedCellTemplate.transform.parent, false);
        return go;
    }

    public void DisplayAnimationOnContractAdded(int contractsCount, Dictionary<GameResource, int> dict) {
        Transform target;
        // Count 1 targets the active cell; count n > 1 targets queued cell n - 2, capped at the
        // last one, so count 3 targets queuedCells[1].
        if (contractsCount > 1) {
            target = queuedCells[Mathf.Min(queuedCells.Count - 1, contractsCount - 2)].transform;
        } else {
            target = activeCell.transform;
        }

        StartCoroutine(DisplayAnimationOnContractAdded(target, dict));
    }

    private IEnumerator DisplayAnimationOnContractAdded(Transform target, Dictionary<GameResource, int> dict) {
        var i = 0;
        foreach (var kvp in dict) {
            var bb = FloatingResourceBillboard.CreateAsChild(kvp.Key, -kvp.Value, target);
            // Each billboard is moved i places earlier among its siblings, and they appear 0.3 s
            // apart; values are negated to show a cost.
            bb.transform.SetSiblingIndex(bb.transform.GetSiblingIndex() - i++);
            yield return new WaitForSeconds(0.3f);
        }
    }

    protected void OnActiveContractSpedUp() {
        // Only the first SpedUp event until the next Refresh starts the finishing animation.
        if (!isRefreshing) {
            isRefreshing = true;
            CancelInvoke("TickActiveContract");
            activeCellTimer.text = NanoTime.TimeToString(0);
            // Finishing time scales with the unfilled part: a fill of 0.6 completes in 0.08 s.
            activeCellFill.DOFillAmount(1f, 0.2f * (1f - activeCellFill.fillAmount)).OnComplete(ContractSpedupCompletion);
        }
    }

    protected void ContractSpedupCompletion() {
        // Disappear plays only on an active object; its listener then calls Refresh.
        if (activeCellActivityAnimator.gameObject.activeSelf) {
            activeCellActivityAnimator.SetTrigger("Disappear");
        }
        SpeedupAnimatorController.Create(activeCellFill.rectTransform, null);
        activeCellFill.DOKill();
        // Emptied so the next active contract's fill starts from zero.
        activeCellFill.fillAmount = 0f;
    }

    protected void OnContractListChanged() {
        if (!isRefreshing) {
            Refresh();
        }
        // Fires on every change that leaves the list idle, even when the rebuild was skipped.
        if (!contractList.IsBusy && LastContractFinished != null) {
            LastContractFinished();
        }
    }

    protected void OnContractListCapacityIncreased() {
        if (!isRefreshing) {
            Refresh();
        }
        if (queuedCells.Count > 0) {
            // plays the new unlock animation on the latest cell
            queuedCells[queuedCells.Count - 1].GetComponent<Animator>().SetTrigger("Animate");
        }
    }

    public void DisplayRewardAnimationOnSpeedup(ResourceDictionary reward) {
        // The active cell's position is converted to UI viewport coordinates with z zeroed for the
        // reward animation.
        AnimationData.Create(reward, GameController.Instance.UICamera.WorldToViewportPoint(activeCell.transform.position).SetZ(0)).Play();
    }

    protected void OnDestroy() {
        // Stops any billboard coroutine and detaches from the list and active contract.
        StopAllCoroutines();
        if (contractList != null) {
            contractList.ContractListChanged -= OnContractListChanged;
            contractList.ContractListCapacityIncreased -= OnContractListCapacityIncreased;
        }
        if (activeContract != null) {
            activeContract.ContractSpedUp -= OnActiveContractSpedUp;
        }
    }

    public void OnSpeedUpClicked() {
        // Stays disabled until a Refresh with an active contract enables it again.
        activeCellButton.interactable = false;
        if (OnContractSpeedup != null) {
            OnContractSpeedup();
        }
    }

    public void OnUnlockSlotClicked() {
        if (OnCapacityIncreased != null) {
            OnCapacityIncreased();
        }
    }
}
