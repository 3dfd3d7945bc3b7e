/*
 * Runs the move, store, remove or sell flow for one placed building. Create stores the building
 * and a flag. Initialize enters level editing mode, picks the popup, and hands the building to a
 * BuildingUpgradeManager. That manager calls back to open the confirmation, to close the menu when
 * the object completes, and to report whether the position is valid. Confirm and ConfirmSale pass
 * the user's choice to the manager, and ExitMenu leaves editing mode, closes the popup and
 * detaches both handlers before the base exit.
 */
using DG.Tweening;
using MsgPack;
using MsgPack.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class BuildingRelocationMenu : BaseMenu
{
	private BuildingController targetBuilding;

	private bool instantShowButtons;

	private BuildingUpgradeManager editManager;

	[SerializeField]
	private Text titleText;

	[SerializeField]
	private Text deletionText;

	[SerializeField]
	private Text buttonText;

	[SerializeField]
	private Animator regionHeaderAnimator;

	[SerializeField]
	private ObjectMap regionHeaderInfo;

	[SerializeField]
	private GameObject storePopup;

	[SerializeField]
	private GameObject sellPopup;

	[SerializeField]
	private ResourceLayout sellLayout;

	public override bool ShouldKillTouches
	{
		get
		{
			return false;
		}
	}

	public override HUDState StateOfHUD
	{
		get
		{
			return HUDState.HideAll;
		}
	}

	public static BuildingRelocationMenu Create(BuildingController building, bool instantShowButtons = false)
	{
		BuildingRelocationMenu buildingRelocationMenu = Load<BuildingRelocationMenu>();
		buildingRelocationMenu.targetBuilding = building;
		buildingRelocationMenu.instantShowButtons = instantShowButtons;
		return buildingRelocationMenu;
	}

	protected override void Initialize()
	{
		EnterEditMode(targetBuilding);
		// Sellable buildings get the sell popup with the global sell value as reward; any other
		// building gets the store popup, retitled for storing or for permanent removal.
		if (targetBuilding.IsSellable)
		{
			sellPopup.SetActive(true);
			storePopup.SetActive(false);
			sellLayout.InitWithReward(Parameters.Instance.GetBuildingSellValue());
		}
		else
		{
			if (targetBuilding.IsStorable)
			{
				titleText.text = "Store building";
				deletionText.text = "Are you sure you want to store this building?";
				buttonText.text = "Store";
			}
			else
			{
				titleText.text = "Remove building";
				deletionText.text = "Are you sure you want to permanently remove this building?";
				buttonText.text = "Remove";
			}
			sellPopup.SetActive(false);
			storePopup.SetActive(true);
		}
		editManager = new BuildingUpgradeManager();
		editManager.Setup(targetBuilding, OpenConfirmation, instantShowButtons);
		// Completing the edited object closes this menu, and both subscriptions are removed again
		// in ExitMenu.
		editManager.ObjectCompletionHandler += ExitMenu;
		editManager.ConstructionValidityChanged += OnConstructionValidityChanged;
		regionHeaderInfo.Get<Text>("Text").text = string.Format("required position - {0}", targetBuilding.Profile.Region.Name);
		regionHeaderInfo.Get<Image>("Icon").sprite = targetBuilding.Profile.Region.Icon;
	}

	private void OnConstructionValidityChanged(bool isValid)
	{
		// The region header appears only for an invalid position that is outside the building's
		// region while that region is displayed; a valid position always hides it.
		bool showHeader = !isValid && !editManager.IsCurrentPositionWithinRegionBounds() && editManager.IsTargetRegionDisplayed;
		regionHeaderAnimator.SetBool("ShowHeader", showHeader);
	}

	private static void EnterEditMode(LevelObjectController target)
	{
		LevelController.Instance.EnterEditingMode(target);
		SoundManager.Instance.PlaySoundEffect("mycity_placebuilding_move_building_02", false, 0f, false);
	}

	private static void ExitEditMode()
	{
		LevelController.Instance.ExitEditingMode();
	}

	private void OpenConfirmation()
	{
		animator.SetBool("Popup Open", true);
	}

	public void Confirm()
	{
		editManager.DeleteSelected();
	}

	public void ConfirmSale()
	{
		// The reward animation starts from the sell layout's viewport positions before the manager
		// sells the building.
		AnimationData.Create(Parameters.Instance.GetBuildingSellValue(), sellLayout.GetViewportPositions()).Play();
		editManager.SellSelected();
	}

	private void CloseConfirmation()
	{
		animator.SetBool("Popup Open", false);
	}

	public override void ExitMenu()
	{
		// Editing mode is left only while the level controller still exists, and editManager is
		// null if the menu exits before Initialize has run.
		if (LevelController.Instance != null)
		{
			ExitEditMode();
		}
		CloseConfirmation();
		if (editManager != null)
		{
			editManager.ObjectCompletionHandler -= ExitMenu;
			editManager.ConstructionValidityChanged -= OnConstructionValidityChanged;
		}
		base.ExitMenu();
	}
}
