/*
 * Shows parallel contract slots, one BusinessContractSlot per unit of capacity, each cloned from a
 * template. A locked cell priced for the next slot follows them. Initialize subscribes to the list
 * and builds the slots. Refresh updates existing slots and appends clones only for added capacity.
 * GetDropSlot resolves which slot a dragged contract lands on.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[System.Serializable]
public class SimultaneousContractSlotLayout : UnityEngine.UI.Selectable {
    [SerializeField] private BusinessContractSlot templateSlot;

    private ContractList contracts;

    [Header("Locked")]
    [SerializeField] private GameObject lockedCell;
    [SerializeField] private Text lockedCellCostAmount;
	[SerializeField] private Image lockedCellCostResourceIcon;

    private BuildingState building;

    /// <summary>
    /// Each slot's list index is the index it was initialised with.
    /// </summary>
    private List<BusinessContractSlot> slots = new List<BusinessContractSlot>();
    private bool isRefreshing;

    public delegate void LastContractFinishedHandler();
    public event LastContractFinishedHandler LastContractFinished;

    public void Initialize(
        GameState gs, ContractList cList, BuildingState bldg
    ) {
        if (contracts != null) {
            contracts.ContractListChanged -= OnContractsChanged;
            contracts.ContractListCapacityIncreased -= OnContractsCapacityIncreased;
        }

        contracts = cList;
        contracts.ContractListChanged += OnContractsChanged;
        contracts.ContractListCapacityIncreased += OnContractsCapacityIncreased;

        building = bldg;

        // Re-initialising destroys the old slots so the new building gets freshly initialised
        // ones.
        if (slots.Count > 0) {
            Unload();
        }
        Refresh();
    }

    protected void Unload() {
        for (int i = 0; i < slots.Count; ++i) {
            Destroy(slots[i].gameObject);
        }
        slots.Clear();
    }

    protected void Refresh() {
        // Set during the rebuild so list events raised by it do not start a nested Refresh.
        isRefreshing = true;

        templateSlot.gameObject.SetActive(false);

        for (int i = 0; i < slots.Count; ++i) {
            slots[i].Refresh();
        }

        // Only new capacity gets slots: growing from 2 to 3 adds one slot with index 2.
        for (int i = slots.Count; i < contracts.Capacity; ++i) {
            slots.Add(templateSlot.Duplicate());
            slots[i].Initialize(i, building);
        }

        if (contracts.Capacity < contracts.MaxCapacity) {
            lockedCell.SetActive(true);
            var cost = Parameters.Instance.GetUnlockCostForContractSlot(ContractType.Simultaneous, contracts.Capacity).GetResourceMap();
			var resource = GameResource.Gems;
            // With an empty cost map, 5 Gems is shown; otherwise only the first entry is.
            var amount = 5;
            foreach (var kvp in cost) {
				resource = kvp.Key;
                amount = kvp.Value;
                break;
            }
            lockedCellCostAmount.text = NanoText.ToThousandsString(amount);
            lockedCellCostResourceIcon.sprite = Assets.Load<Sprite>(resource.IconPath);
            
            lockedCell.transform.SetAsLastSibling();
        } else {
            lockedCell.SetActive(false);
        }

        isRefreshing = false;
    }

    public void SetButtonsActive(bool active) {
        for (int i = 0; i < slots.Count; ++i) {
            slots[i].SetButtonsActive(active);
        }
    }

    protected void OnContractsChanged() {
        if (!isRefreshing) {
            Refresh();
        }

        if (!contracts.IsBusy && LastContractFinished != null) {
            LastContractFinished();
        }
    }

    protected void OnContractsCapacityIncreased() {
        if (!isRefreshing) {
            Refresh();
        }
        // After a Refresh, the last slot is the one added for the new capacity.
        if (slots.Count > 0) {
            // plays the new unlock animation on the latest cell
            slots[slots.Count - 1].GetComponent<Animator>().SetTrigger("Animate");
        }
    }

    public void DisplayAnimationOnContractAdded(int slot, int amount) {
        // The slot index must be within the current slot list.
        FloatingResourceBillboard.CreateAsChild(GameResource.Cash, amount, slots[slot].transform);
    }

    protected new void OnDestroy() {
        base.OnDestroy();

        if (contracts != null) {
            contracts.ContractListChanged -= OnContractsChanged;
            contracts.ContractListCapacityIncreased -= OnContractsCapacityIncreased;
        }
    }

    protected void OnUnlockSlotClicked() {
        StateManager.Instance.UnlockContractSlot(building, null, null);
    }

    /// <summary>
    /// When interactable, returns the first slot whose DropNode contains the screen point under the
    /// UI camera; otherwise returns the first slot with no active contract; -1 if none match.
    /// </summary>
    public int GetDropSlot(Vector2 dropPosition) {
        var isInteractable = IsInteractable();
        for (var i = 0; i < slots.Count; ++i) {
            if (isInteractable) {
                if (RectTransformUtility.RectangleContainsScreenPoint(slots[i].DropNode, dropPosition, GameController.Instance.UICamera)) {
                    return i;
                }
            } else {
                if (slots[i].ActiveContract == null) {
                    return i;
                }
            }
        }
        return -1;
    }
}
