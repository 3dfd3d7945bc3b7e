/*
 * Shows one warehouse contract cell: it hides itself for a null profile, otherwise shows the
 * reward icon, sets the tooltip id, dims and lock-marks locked contracts, and shows the duration
 * when drag-and-drop is on and the cell is non-empty. The selection marker appears on focus only
 * if unlocked, and is cleared on unfocus, restore, drag start and each Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarehouseContractCell : ContractCell {
    [SerializeField] protected Image backgroundImage;
    [SerializeField] protected Image lockImage;
    [SerializeField] protected WarehouseTooltipTarget tooltipTarget;

    [SerializeField] private Image selectedMarker;
    [SerializeField] private GameObject timeObject;
    [SerializeField] private Text timeLabel;

    public override void Refresh(ContractProfile contract, bool unlocked, Transform liftedCellParent) {
        // The base refresh runs first, before Contract and dragAndDrop are read below.
        base.Refresh(contract, unlocked, liftedCellParent);

        if (contract == null) {
            gameObject.SetActive(false);
            return;
        } else {
            gameObject.SetActive(true);
        }

        collectibleImage.sprite = IconUtility.Collectible(contract.Reward.GetFirstCollectible());
        tooltipTarget.ContractId = contract.ProfileId;

        // Locked contracts are drawn at 0.6 alpha on both background and icon.
        var tint = new Color(1f, 1f, 1f, unlocked ? 1f : 0.6f);
        backgroundImage.color = tint;
        collectibleImage.color = tint;

        lockImage.gameObject.SetActive(!unlocked);

        // A cell counts as empty with no Contract or with a first collectible of 0, and then shows
        // no time.
        var isEmpty = Contract == null || Contract.Reward.GetFirstCollectible() == 0;
        timeObject.gameObject.SetActive(dragAndDrop && !isEmpty);
        if (!isEmpty) {
            var time = Contract.Duration;
            timeLabel.text = NanoTime.TimeToVerboseString((int)time);
        }

        Select(false);
    }

    protected override void OnFocus() {
        if (IsUnlocked) {
            Select(true);
        }
    }

    protected override void OnUnfocus() {
        Select(false);
    }

    protected override void OnRestore() {
        Select(false);
    }

    protected override void OnCellDragBegan() {
        Select(false);
    }

    private void Select(bool isSelected) {
        selectedMarker.gameObject.SetActive(isSelected);
    }
}
