/*
 * One cell of the avatar menu's clothes grid. Setup reads the profile at the cell index from the
 * menu and keeps it both as a ClothesProfile and as an OutfitProfile; at most one cast succeeds,
 * and later code treats a null outfit as a clothes cell. RefreshCell derives the owned, locked,
 * price, New banner and selected states from player state and the menu's avatar. Clicking either
 * swaps the worn outfit or toggles a piece of clothes, then notifies the menu with the cell index.
 * Buying goes through StateManager and refreshes the cell on success.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// AvatarCellController that is used by AvatarOutfit menu to put a outfit profile in a cell.
/// Also used in AvatarOutfit to show owned and buyable clothes. In latter case, the outift variable will be null and it will act differently.
/// </summary>
public class AvatarOutfitCellController : MonoBehaviour, AvatarCellController {
	public GameObject NormalBg;
	public GameObject SelectedBg;
	public GameObject NewBanner;

	public Button CellButton;
	public Button BuyButton;
	public Button RemoveButton;
	public Text CellInfoLabel;
	public GameObject CellCashIcon;
	public GameObject CellGemsIcon;
	public GameObject LockIcon;

	public Image Thumb;

	private AvatarMenu avatarMenu;
	private int index;
	private AvatarPartProfile avatarPart;
	private ClothesProfile clothes;
	private OutfitProfile outfit;
	/// <summary>
	/// Static, so it is shared by every cell. It holds the outfit last selected in any cell so a
	/// click can take that outfit off before putting the new one on.
	/// </summary>
	private static OutfitProfile selectedOutfit = null;
	private bool shouldShowBuyButton = false;

	public void Setup(AvatarMenu target, int cellIndex) {
		this.avatarMenu = target;
		this.index = cellIndex;
		this.avatarPart = target.GetCurrentClothesProfiles()[index];
		this.clothes = avatarPart as ClothesProfile;
		this.outfit = avatarPart as OutfitProfile;
		RefreshCell(true);
	}

	public void RefreshCell(bool reloadThumb) {
		// The thumbnail loads only if missing or when asked. The buy callback passes false to keep
		// the current sprite.
		if(Thumb.sprite == null || reloadThumb)
			Thumb.sprite = IconUtility.ClothesThumb(this.avatarPart.ProfileId);

		PlayerState state = GameState.Instance.PlayerState;
		bool owned = outfit != null ? state.IsOutfitBought(outfit) : state.IsClothesBought(clothes.ProfileId);

		SetBoughtOrLocked(owned, !avatarPart.IsUnlocked());
		SetRemovable(false); // There is no case for this for right now
		int newPlayerLevel = GameState.Instance.PlayerState.Level;
		int unlockLevel = avatarPart.GetUnlockLevel();
		// The banner shows only if the unlock level was crossed since the menu's LastPlayerLevel
		// and the item is not owned. For example, with last level 4, unlock level 5 and level 6 it
		// shows, but with last level 5 it does not.
		SetNew(avatarMenu.LastPlayerLevel < unlockLevel && newPlayerLevel >= unlockLevel && !owned);
		if(outfit != null)
			SetSelected(avatarMenu.avatar.HasOutfit(outfit));
		else  SetSelected(avatarMenu.avatar.HasClothes(clothes));
	}

	/// <summary>
	/// Priority is bought, then locked, then price. A bought item never shows as locked.
	/// </summary>
	public void SetBoughtOrLocked(bool bought, bool locked) {
		if(bought) {
			LockIcon.SetActive(false);
			CellGemsIcon.SetActive(false);
			CellCashIcon.SetActive(false);
			CellInfoLabel.text = "Owned";
			CellInfoLabel.color = new Color32(83, 214, 249, 255);
			CellButton.interactable = true;
		} else if(locked) {
			LockIcon.SetActive(true);
			CellGemsIcon.SetActive(false);
			CellCashIcon.SetActive(false);
			CellInfoLabel.text = "Lvl " + avatarPart.GetUnlockLevel();
			CellInfoLabel.color = new Color32(218, 104, 237, 255);
			CellButton.interactable = false;
		} else {
			LockIcon.SetActive(false);
			// A nonzero gem cost wins and shows the gem icon; otherwise the cash cost and cash
			// icon are shown. Amounts use group separators, e.g. 1200 becomes 1,200.
			CellGemsIcon.SetActive(avatarPart.Cost.Gems > 0);
			CellCashIcon.SetActive(avatarPart.Cost.Gems == 0);
			CellInfoLabel.text = avatarPart.Cost.Gems > 0 ? string.Format("{0:n0}", avatarPart.Cost.Gems) : string.Format("{0:n0}", avatarPart.Cost.Cash);
			CellInfoLabel.color = new Color32(255, 255, 255, 255);
			CellButton.interactable = true;
		}
	}

	public void SetNew(bool isNew) {
		NewBanner.SetActive(isNew);
	}

	public void SetSelected(bool selected) {
		// A clothes cell has a null outfit, so selecting it also resets the shared selectedOutfit
		// to null. Deselecting never changes it.
		if(selected) {
			selectedOutfit = outfit;
		}
		BuyButton.gameObject.SetActive(false);
		NormalBg.SetActive(!selected);
		SelectedBg.SetActive(selected);
	}

	public void SetRemovable(bool removable) {
		RemoveButton.gameObject.SetActive(removable);
	}

	public void OnBuyButtonClicked() {
		// For an outfit cell the list stays empty and the outfit is passed separately.
		List<ClothesProfile> cloth = new List<ClothesProfile>();
		if(clothes != null)
			cloth.Add(clothes);
		// On success the menu's OK button and this cell are refreshed, keeping the thumbnail.
		StateManager.Instance.BuyClothes(cloth, outfit, () => {
			avatarMenu.RefreshOkButton();
			RefreshCell(false);
		}, null);
	}

	public void OnRemoveButtonClicked() {
	}

	public void OnCellClicked() {
		if(outfit != null) { // Outfit
			// Re-clicking the already selected outfit does nothing. Otherwise the previous outfit
			// is removed before the new one is set.
			if(selectedOutfit != outfit) {
				avatarMenu.avatar.RemoveOutfit(selectedOutfit);
				avatarMenu.avatar.SetOutfit(outfit);
				selectedOutfit = outfit;
			}
		} else { // Clothes e.g. shoe, hat, etc
			// Clothes toggle: a worn piece is removed and an unworn one is added.
			if(avatarMenu.avatar.HasClothes(clothes)) {
				avatarMenu.avatar.RemoveClothes(clothes);
			} else {
				avatarMenu.avatar.AddClothes(clothes);
			}
		}
		avatarMenu.OnOutfitCellClicked(index);
	}
}
