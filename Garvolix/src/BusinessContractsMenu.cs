/*
 * Runs the contracts screen of a business building. The player drags or double-taps an unlocked
 * contract cell to start it through StateManager, and taps a cell to open an info tooltip that
 * greys out the rest of the menu. Create must set the building before Initialize, because
 * Initialize and every Refresh read building.State and building.Profile. ChoosingManagers and
 * isUpgradable are shared flags that decide which tab, buttons and images each refresh shows.
 * Upgrades go through a confirmation popup that calls back into TryUpgradingImmediate, and the
 * left and right buttons move the camera and the menu to another powered business building. Game
 * events for contracts and buffs redraw only the parts they touch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using DG.Tweening;

using NanoUtils;

using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Initialize registers this menu with EventManager and the footer's LastContractFinished event,
/// and DestroySelf removes both, so the two must stay paired.
/// </summary>
public class BusinessContractsMenu : BuildingMenu, ICollectibleGenerator, IEventListener
{
	[SerializeField]
	AudioSource menuAudio;

	[Header("Header")]
	[SerializeField]
	Image logo;
	[SerializeField]
	List<GameObject> stars;

	[Header("Central Controls")]
	[SerializeField]
	List<BusinessContractCell> cells;
	[SerializeField]
	List<RectTransform> dropLocations;
	[SerializeField]
	RectTransform floatingTextLocation;

	[Header("Info Submenu")]
	[SerializeField]
	ContractsInfoTooltip infoTooltip;
	[SerializeField]
	GameObject releasePanel;

	[Header("Manager Button")]
	[SerializeField]
	GameObject managerNode;
	[SerializeField]
	RawImage managerImage;
	[SerializeField]
	Button managerButton;
	[SerializeField]
	Image managerTextBackground;
	[SerializeField]
	ManagerTextNode managerTextNode;

	[Header("Upgrade Button")]
	[SerializeField]
	Button activeUpgradeButton;
	[SerializeField]
	Button inactiveUpgradeButton;

	[Header("Footer")]
	[SerializeField]
	SequentialContractSlotLayout layout;

	[Header("Layers")]
	[SerializeField]
	Transform topLayerNode;
	[SerializeField]
	Image mask;
	[SerializeField]
	Animator mainAnimator;

	[Header("Tab Nodes")]
	[SerializeField]
	GameObject[] mainTab;
	[SerializeField]
	GameObject[] upgradeManagerTab;
	[SerializeField]
	ManagerTab _managerComponent;

	[Header("Fading")]
	[SerializeField]
	List<Image> fadedUponSelection;

	/// <summary>
	/// Typed copy of the base target; Create and RefreshMenuForAnotherBuilding always assign both
	/// together.
	/// </summary>
	BusinessBuildingController building;
	ContractCell liftedCell;
	Transform originalLiftedCellParent;
	/// <summary>
	/// Chooses the tab that Refresh builds: false shows contract cells and footer, true shows the
	/// manager component.
	/// </summary>
	bool ChoosingManagers;
	/// <summary>
	/// While set, every other subscribed cell is disabled so only the tutorial's target cell
	/// responds.
	/// </summary>
	ContractTutorialTooltip tutorialSwiper;
	/// <summary>
	/// Arrow made by SetArrowOnUpgradeButton; HideTutorialPointer destroys it.
	/// </summary>
	TutorialArrow cellPointer;
	/// <summary>
	/// Cached by RefreshUpgradability and read by the upgrade button image logic and by
	/// OnInactiveUpgradeButtonClicked.
	/// </summary>
	bool isUpgradable;
	GameState gs;

	public override BuildingController Target
	{
		get { return building; }
		set { base.Target = value; }
	}

	public override HUDState StateOfHUD
	{
		get { return HUDState.HideAll; }
	}

	public override bool ClosesOnDrag
	{
		get { return true; }
	}

	/// <summary>
	/// Assigns target, building and gs before returning, since the menu's later Initialize and
	/// Refresh calls dereference them.
	/// </summary>
	public static BusinessContractsMenu Create(BusinessBuildingController targetBuilding)
	{
		BusinessContractsMenu menu = BaseMenu.Load<BusinessContractsMenu>();
		menu.target = targetBuilding;
		menu.building = targetBuilding;
        menu.gs = GameState.Instance;
		return menu;
	}

	protected override void Initialize()
	{
		// Works on a copy of the material so changing the texture scale does not alter the shared
		// asset. The y scale is 16/9 × height / width, so 1920×1080 gives 1 and 2340×1080 gives
		// about 0.82.
		mask.material = Instantiate(mask.material) as Material;
		mask.material.SetTextureScale("_MaskTex", new Vector2(1, 16.0f / 9.0f / Screen.width * Screen.height));

		// ExitMenu turns billboards back on.
		MenuManager.Instance.BillboardManager.BillboardsVisible = false;

		layout.LastContractFinished += OnLastContractFinished;
		ChoosingManagers = false;
		Refresh();

		SoundManager.Instance.FadeOutBackgroundForMenus();

		EventManager.Instance.Subscribe(this);
	}

	/// <summary>
	/// RefreshButtons must run before HideInfoSubmenu, because HideInfoSubmenu sets the upgrade
	/// button images from the isUpgradable value that RefreshButtons has just recomputed.
	/// </summary>
	void Refresh()
	{
		RefreshMenuVariant();

		if(ChoosingManagers)
		{
			_managerComponent.Init(building.State);
			managerTextNode.Hide();
		}
		else
		{
			RefreshCenter();
			RefreshFooter();
		}
		RefreshHeader();
		RefreshButtons();
		HideInfoSubmenu();
		EnableFadingMode();

		HideTutorialPointer();

		PlayMenuSound();
		PlayTapSound();
	}

	/// <summary>
	/// Null entries in either array are skipped. The manager tab shows only when it is selected and
	/// the building's manager is unlocked.
	/// </summary>
	void RefreshMenuVariant()
	{
		for(int i = 0; i < mainTab.Length; i++)
		{
			if(mainTab[i] != null)
			{
				mainTab[i].SetActive(!ChoosingManagers);
			}
		}
		bool managerUnlocked = building.State.IsManagerUnlocked;
		for(int i = 0; i < upgradeManagerTab.Length; i++)
		{
			if(upgradeManagerTab[i] != null)
			{
				upgradeManagerTab[i].SetActive(ChoosingManagers && managerUnlocked);
			}
		}
	}

	void RefreshHeader()
	{
		logo.sprite = IconUtility.BusinessLogo(building.Profile.ProfileId);

		// The final upgrade type lights every star; otherwise the count equals the level, so level
		// 2 with five stars shows the first two.
		int starToShow = building.State.GetCurrentUpgradeLevel().Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final ? stars.Count : building.State.Level;
		for(int i = 0; i < stars.Count; i++)
		{
			stars[i].SetActive(i < starToShow);
		}
	}

	void RefreshButtons()
	{
		managerTextNode.Hide();
		managerNode.SetActive(building.State.IsManagerUnlocked && !ChoosingManagers);
		if(building.State.IsManagerUnlocked && !ChoosingManagers)
		{
			AvatarGenerator.Create(managerImage, GameProfile.Instance.GetProfile<ManagerProfile>(building.Profile.ManagerId).Look, true);
			ShowManagerMoodMessageIfAppropriate();
		}

		RefreshUpgradability();

		if(building.State.IsManagerUnlocked)
		{
			// Adds the "_Gems" suffix to the tutorial key only when the building's cost includes
			// gems.
			EventManager.Instance.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial).Add("feature", Feature.Managers).Add("suffix", building.Profile.Cost.Info.Gems == 0 ? string.Empty : "_Gems"));
		}
		else if(isUpgradable && building.State.ProfileId == 13010)
		{
			TriggerTutorial(Feature.BusinessUpgrade, false);
		}

	}

	void RefreshUpgradability()
	{
		LevelObjectProfile.LevelObjectUpgrade currentLevel = building.State.GetCurrentUpgradeLevel();

		// All four conditions must hold. The Count check comes before GetUpgradeForIndex(0), so
		// short-circuiting stops that call when no upgrade exists.
		isUpgradable = building.State.Construction == null && GameState.Instance.PlayerState.IsUnlocked(Feature.BusinessUpgrade) && currentLevel.UpgradeIds.Count > 0 && currentLevel.GetUpgradeForIndex(0).Requirement.IsFulfilled();

		bool hasUpgrades = currentLevel.UpgradeIds.Count > 0;
		if(hasUpgrades)
		{
			SetUpgradeButtonImageActive(true);
		}
		// Hides the whole upgrade button group when the building has no upgrades or the manager
		// tab is open.
		activeUpgradeButton.transform.parent.gameObject.SetActive(hasUpgrades && !ChoosingManagers);
	}

	/// <summary>
	/// Each contract cell gets its event handlers only once, guarded by Subscribed, so repeated
	/// refreshes do not add duplicate handlers. After the first locked contract, later cells
	/// receive a null profile. For example, with contracts A unlocked, B locked and C unlocked, the
	/// cells get A, B and null.
	/// </summary>
	void RefreshCenter()
	{
		List<int> contracts = building.State.GetAllContracts();

		// Extra contracts are dropped: seven contracts and five cells show five.
		int numOfItemsToShow = Mathf.Clamp(contracts.Count, 0, cells.Count);

		bool isNextUnlockable = true;

		for(int i = 0; i < numOfItemsToShow; i++)
		{
			if(!cells[i].Subscribed)
			{
				cells[i].CellFocused += OnCellFocused;
				cells[i].CellReleased += OnCellReleased;
				cells[i].CellTapped += OnCellTapped;
				cells[i].CellDoubleTapped += OnCellDoubleTapped;
				cells[i].CellDragBegan += OnCellDragBegan;
				cells[i].Subscribed = true;
			}

			cells[i].gameObject.SetActive(true);
			cells[i].Building = building;

			ContractProfile contractProfile = GameProfile.Instance.GetProfile<ContractProfile>(contracts[i]);

			CollectibleProfile collectible = GameProfile.Instance.GetProfile<CollectibleProfile>(contractProfile.Reward.GetFirstCollectible());
			
			bool unlocked = collectible.Requirements.IsFulfilled();

			cells[i].Refresh(isNextUnlockable ? contractProfile : null, unlocked, topLayerNode);

			if(isNextUnlockable && !unlocked)
			{
				isNextUnlockable = false;
			}
		}

		// Cells beyond the contract count are hidden.
		for(int i = numOfItemsToShow; i < cells.Count; i++)
		{
			cells[i].gameObject.SetActive(false);
		}
	}

	void RefreshFooter()
	{
		layout.Initialize(gs, building.Contracts, OnCapacityIncreased, OnContractSpeedup);
	}

	void OnCapacityIncreased()
	{
		// No success or failure callbacks are passed.
		StateManager.Instance.UnlockContractSlot(building.State, null, null);
	}

	void OnContractSpeedup()
	{
		StateManager.Instance.SpeedupContract(building.State, 0, null, null);
	}

	bool IsContractInfoDisplayed(ContractProfile profile)
	{
		// Compares the tooltip's contract with the profile by reference.
		return infoTooltip.IsActive() && infoTooltip.Contract == profile;
	}

	void RefreshInfoSubmenuAndAttach(BusinessContractCell cell)
	{
		// Greys out the faded images and disables their buttons while the tooltip is open.
		SetImagesActive(false);
		releasePanel.SetActive(true);
		infoTooltip.Setup(true, true);
		infoTooltip.Refresh(building.State, cell.Contract);
	}

	void HideInfoSubmenu()
	{
		SetImagesActive(true);
		infoTooltip.Reset();
		releasePanel.SetActive(false);
	}

	/// <summary>
	/// Tapping the contract already shown in the tooltip closes it and restores every cell; tapping
	/// any other contract moves focus to that contract.
	/// </summary>
	void ShowInfoSubmenu(ContractCell cell)
	{
		if(IsContractInfoDisplayed(cell.Contract))
		{
			HideInfoSubmenu();
			for(int i = 0; i < cells.Count; i++)
			{
				cells[i].Restore();
			}
		}
		else
		{
			RefreshCellFocusTo(cell);
		}
	}

	void SetImagesActive(bool active)
	{
		// A null material returns the image to the default UI material.
		Material material = active ? null : Utility.GreyscaleUIMaterial;
		for(int i = 0; i < fadedUponSelection.Count; i++)
		{
			fadedUponSelection[i].material = material;
			Button button = fadedUponSelection[i].GetComponent<Button>();
			if(button != null)
			{
				button.interactable = active;
			}
		}

		SetUpgradeButtonImageActive(active);
		SetManagerButtonImageActive(active);
	}

	void SetUpgradeButtonImageActive(bool active)
	{
		// Exactly one of the two upgrade buttons is visible. The active one shows only when the
		// building is upgradable and the menu is not faded.
		activeUpgradeButton.gameObject.SetActive(isUpgradable && active);
		inactiveUpgradeButton.gameObject.SetActive(!isUpgradable || !active);

		// The inactive button stays clickable whenever the menu is not faded, so tapping it can
		// explain why the upgrade is blocked.
		inactiveUpgradeButton.interactable = active;
	}

	void SetManagerButtonImageActive(bool active)
	{
		// The manager button is greyed out when the manager is locked, the building is under
		// construction, or the menu is faded. Whether it can be clicked depends only on the faded
		// state, so a locked manager still shows its unlock message.
		bool managerAvailable = active && building.State.IsManagerUnlocked && building.State.Construction == null;
		Material material = managerAvailable ? null : Utility.GreyscaleUIMaterial;
		managerButton.image.material = material;
		managerTextBackground.material = material;

		managerButton.interactable = active;
	}

	void ShowManagerMoodMessageIfAppropriate()
	{
		if(building.State.IsManagerUnlocked && !ChoosingManagers)
		{
			managerTextNode.ShowMood(GameProfile.Instance.GetProfile<ManagerProfile>(building.State.Profile.ManagerId));
		}
	}

	/// <summary>
	/// With no parent, the arrow is destroyed unconditionally; otherwise it is destroyed only when
	/// it hangs under that transform. Unity's overloaded null check treats the destroyed arrow as
	/// null afterwards.
	/// </summary>
	void HideTutorialPointer(Transform parent = null)
	{
		if(cellPointer != null)
		{
			if(parent == null || cellPointer.transform.parent == parent)
			{
				Destroy(cellPointer.gameObject);
			}
		}
	}

	void KillAllCellTouches()
	{
		for(int i = 0; i < cells.Count; i++)
		{
			cells[i].KillTouch();
		}
	}

	protected override void OnFocus()
	{
		if(building.State.IsManagerUnlocked)
		{
			_managerComponent.SetManagerVisibility(true);
		}
	}

	protected override void OnUnfocus()
	{
		if(building.State.IsManagerUnlocked)
		{
			_managerComponent.SetManagerVisibility(false);
		}
	}

	/// <summary>
	/// Starts the contract only when a slot is free. The success callback plays the sound effect,
	/// fades out the menu sound, recomputes upgradability and animates the footer using the new
	/// contract count and the contract's cost.
	/// </summary>
	void QueueItem(ContractCell cell)
	{
		if(building.Contracts.IsAvailable)
		{
			StateManager.Instance.StartContract(building.State, cell.Contract, 0, delegate()
			{
				SoundManager.Instance.PlaySoundEffect("mycity_factory_production_started");
				FadeOutMenuSound();
				RefreshUpgradability();
				layout.DisplayAnimationOnContractAdded(building.Contracts.Count, cell.Contract.Cost.Info.GetResourceMap());
				SetUpgradeButtonImageActive(true);
			}, null);
		}
		else
		{
			FloatingTextBillboard.CreateAsChild("Free your contract slots!", floatingTextLocation);
		}

		// The tutorial overlay is removed and the other cells re-enabled whenever its target cell
		// is queued, whether or not the contract actually started.
		if(tutorialSwiper != null && cell == tutorialSwiper.Target)
		{
			SetInteractableAllCellsWithException(tutorialSwiper.Target, true);
			Destroy(tutorialSwiper.gameObject);
		}
	}

	void OnCellFocused(ContractCell cell)
	{
		HideTutorialPointer(cell.transform);
	}

	void OnCellDragBegan(ContractCell cell)
	{
		RefreshCellFocusTo(cell);
	}

	void OnCellReleased(ContractCell cell, Vector2 screenPosition)
	{
		// A drop starts the contract only when all four checks pass; the screen point is tested
		// against each drop rect through the UI camera.
		if(cell.Contract != null && cell.IsUnlocked && !cell.touchDirty && dropLocations.Exists(drop => RectTransformUtility.RectangleContainsScreenPoint(drop, screenPosition, GameController.Instance.UICamera)))
		{
			QueueItem(cell);
		}
		// The info view closes on every release, whether the drop succeeded or not.
		OnInfoRelease();
	}

	void OnCellDoubleTapped(ContractCell cell)
	{
		if(cell.Contract != null && cell.IsUnlocked)
		{
			QueueItem(cell);
		}
	}

	void OnCellTapped(ContractCell cell)
	{
		// Locked cells never open the info tooltip. A locked cell with a contract shows its
		// required level; a cell with a null contract is one placed after the first locked
		// contract by RefreshCenter.
		if(!cell.IsUnlocked)
		{
			if(cell.Contract != null)
			{
				CollectibleProfile collectible = GameProfile.Instance.GetProfile<CollectibleProfile>(cell.Contract.Reward.GetFirstCollectible());
				int neededLevel = collectible.Requirements.GetConditionByType<LevelCondition>(-1);
				FloatingTextBillboard.CreateAsChild("Reach level " + neededLevel + " to unlock!", cell.transform);
			}
			else
			{
				FloatingTextBillboard.CreateAsChild("Upgrade building to unlock!", cell.transform);
			}
		}
		else
		{
			ShowInfoSubmenu(cell);
		}
	}

	/// <summary>
	/// Every cell is restored first, so only the chosen cell ends up focused with the tooltip
	/// attached.
	/// </summary>
	void RefreshCellFocusTo(ContractCell cell)
	{
		for(int i = 0; i < cells.Count; i++)
		{
			cells[i].Restore();
			if(cells[i] == cell)
			{
				cells[i].Restore();
				cells[i].Focus();
				RefreshInfoSubmenuAndAttach(cells[i]);
			}
		}
	}

	/// <summary>
	/// Does nothing while any cell is still being touched, so lifting one finger keeps the focus
	/// another touch holds.
	/// </summary>
	public void OnInfoRelease()
	{
		if(!IsAnyCellBeingTouched())
		{
			for(int i = 0; i < cells.Count; i++)
			{
				cells[i].Restore();
			}
			HideInfoSubmenu();
		}
	}

	bool IsAnyCellBeingTouched()
	{
		for(int i = 0; i < cells.Count; i++)
		{
			if(cells[i].IsBeingTouched)
			{
				return true;
			}
		}
		return false;
	}

	public void OnManagerButtonClicked()
	{
		// Acts only when this menu is the top menu. Active touches are cancelled before the tab
		// flips, and Refresh then rebuilds the screen for the new tab.
		if(MenuManager.Instance.TopMenu == (BaseMenu)this)
		{
			if(building.State.IsManagerUnlocked)
			{
				KillAllCellTouches();
				ChoosingManagers = !ChoosingManagers;
				Refresh();
			}
			else
			{
				FloatingTextBillboard.CreateAsChild("Upgrade to level " + Parameters.Instance.GetManagerUnlockBuildingLevel() + "\nto unlock!", managerButton.transform, new Vector3(0, 150, 0));
			}
		}
	}

	/// <summary>
	/// Opens the popup only when the cached flag says the building is not upgradable but a fresh
	/// check passes. Otherwise CheckIfUpgradableAndRespond has already shown the reason.
	/// </summary>
	public void OnInactiveUpgradeButtonClicked()
	{
		HideTutorialPointer(activeUpgradeButton.transform);
		HideTutorialPointer(inactiveUpgradeButton.transform);
		KillAllCellTouches();
		if(!isUpgradable && CheckIfUpgradableAndRespond())
		{
			TryUpgradingIndirect();
		}
	}
	
	/// <summary>
	/// Opens the confirmation popup without checking; the popup's confirm callback runs the checks.
	/// </summary>
	public void OnUpgradeButtonClicked()
	{
		HideTutorialPointer(activeUpgradeButton.transform);
		HideTutorialPointer(inactiveUpgradeButton.transform);
		KillAllCellTouches();
		TryUpgradingIndirect();
	}

	/// <summary>
	/// Checks again at confirmation time. It then starts construction of the first upgrade and, on
	/// success, plays any reward animation, refreshes the menu and building, closes the menu and
	/// plays the upgrade sound. If resources are short, it shows a message instead.
	/// </summary>
	void TryUpgradingImmediate()
	{
		if(!CheckIfUpgradableAndRespond())
		{
			return;
		}

		LevelObjectProfile.LevelObjectUpgrade currentLevel = building.State.GetCurrentUpgradeLevel();

		UpgradeProfile profile = currentLevel.GetUpgradeForIndex(0);
		StateManager.Instance.StartBuildingUpgradeConstruction(building, currentLevel.Type, profile, null, LevelController.Instance, delegate(ResourceDictionary reward)
		{
			if(reward != null)
			{
				building.PlayConstructionResourcesCollectionAnimation(profile, reward);
			}
			Refresh();
			building.RefreshState();
			ExitMenu();

			SoundManager.Instance.PlaySoundEffect("mycity_hud_business_upgrade_button");
		}, delegate()
		{
			FloatingTextBillboard.CreateAsChild("Insufficient resources!", floatingTextLocation);
		});
	}

	void TryUpgradingIndirect()
	{
		LevelObjectProfile.LevelObjectUpgrade currentLevel = building.State.GetCurrentUpgradeLevel();

		UpgradeProfile profile = currentLevel.GetUpgradeForIndex(0);
		// Passes TryUpgradingImmediate as the popup's confirm callback.
		MenuManager.Instance.ShowMenu(BusinessUpgradePopup.Create(building.State.Level, profile, building.Profile, TryUpgradingImmediate), MenuManager.MenuDisplayMode.Instant);
	}

	/// <summary>
	/// Runs the checks in order: feature lock, no upgrade ids, null profile, unmet requirement,
	/// then running construction. Each failure shows a floating message and returns false. A locked
	/// feature with no known unlock level falls through to the later checks.
	/// </summary>
	bool CheckIfUpgradableAndRespond()
	{
		LevelObjectProfile.LevelObjectUpgrade currentLevel = building.State.GetCurrentUpgradeLevel();

		int neededLevel;
		if(!GameState.Instance.PlayerState.IsUnlocked(Feature.BusinessUpgrade) && Parameters.Instance.GetLevelForFeatureIfApplicable(Feature.BusinessUpgrade, out neededLevel))
		{
			FloatingTextBillboard.CreateAsChild("Level up to level " + neededLevel + " to unlock!", floatingTextLocation);
			return false;
		}
		else if(currentLevel.UpgradeIds.Count == 0)
		{
			FloatingTextBillboard.CreateAsChild("Reached max level!", floatingTextLocation);
			return false;
		}
		else
		{
			UpgradeProfile profile = currentLevel.GetUpgradeForIndex(0);
            if (profile != null)
            {
                if (!profile.Requirement.IsFulfilled())
                {
                    LevelCondition condition = profile.Requirement.GetConditionByType<LevelCondition>();
                    // When there is no level condition, or it is already met, the unmet part of
                    // the requirement is something else, so a generic message is shown.
                    if (condition != null && !condition.IsFulfilled(gs))
                    {
                        FloatingTextBillboard.CreateAsChild("Level up to level " + condition.Parameter + " to unlock!", floatingTextLocation);
                    }
                    else
                    {
                        FloatingTextBillboard.CreateAsChild("Play more to unlock!", floatingTextLocation);
                    }
                    return false;
                }
            }
            else
            {
                FloatingTextBillboard.CreateAsChild("Reached max level!", floatingTextLocation);
                return false;
            }

			if(building.IsBusyWithConstruction)
			{
				FloatingTextBillboard.CreateAsChild("Please wait for building activities to end.", floatingTextLocation);
				return false;
			}

			return true;
		}
	}

	public void OnRightButtonClicked()
	{
		RefreshMenuForAnotherBuilding(GetNextBuilding(true));
	}

	public void OnLeftButtonClicked()
	{
		RefreshMenuForAnotherBuilding(GetNextBuilding(false));
	}

	public void OnBackButtonClicked()
	{
		ChoosingManagers = false;
		Refresh();
	}

	void OnLastContractFinished()
	{
		PlayMenuSound();
	}

	/// <summary>
	/// Factory-prefab buildings are skipped, and fewer than two buildings yields null. The list is
	/// sorted ascending for forward and descending for back, so stepping +1 always moves in the
	/// requested direction. For example, with ids 3, 5 and 9 and the current id 5, forward gives 9
	/// and back gives 3.
	/// </summary>
	BusinessBuildingController GetNextBuilding(bool forward)
	{
		List<BusinessBuildingController> buildings = LevelController.Instance.Grid.GetAllLevelObjectsWithType<BusinessBuildingController>();
		buildings = buildings.Where(b => b.Profile.TypePrefabName != "Buildings/BuildingTypePrefabs/FactoryBuildingPrefab").ToList();

		if(buildings.Count <= 1)
		{
			return null;
		}

		if(forward)
		{
			buildings.Sort((BusinessBuildingController x, BusinessBuildingController y) => x.State.ObjectId.CompareTo(y.State.ObjectId));
		}
		else
		{
			buildings.Sort((BusinessBuildingController x, BusinessBuildingController y) => -x.State.ObjectId.CompareTo(y.State.ObjectId));
		}

		// Starts from index 0 if the current building is not in the list.
		int index = 0;
		for(int i = 0; i < buildings.Count; i++)
		{
			if(building == buildings[i])
			{
				index = i;
				break;
			}
		}

		// Walks the list circularly, skipping buildings that are under construction or unpowered,
		// and returns null after a full loop finds none.
		int nextIndex = (index + 1) % buildings.Count;
		while(nextIndex != index)
		{
			if(buildings[nextIndex].State.Construction == null && buildings[nextIndex].State.IsPowered)
			{
				return buildings[nextIndex];
			}
			nextIndex = (nextIndex + 1) % buildings.Count;
		}

		return null;
	}

	void RefreshMenuForAnotherBuilding(BusinessBuildingController nextBuilding)
	{
		if(nextBuilding != null)
		{
			DisableFadingMode();
			FadeOutMenuSound();
			CamCinematicController.Instance.FocusOnBuilding(nextBuilding, false, false, 1f, delegate()
			{
				// The swap happens inside the camera callback, so the menu changes only after the
				// camera has moved.
				target = nextBuilding;
				building = nextBuilding;

				// A building without an unlocked manager cannot stay on the manager tab.
				if(!nextBuilding.State.IsManagerUnlocked)
				{
					ChoosingManagers = false;
				}

				Refresh();
				if(mainAnimator.GetCurrentAnimatorStateInfo(0).IsName("Opened"))
				{
					mainAnimator.SetTrigger("Transition");
				}
			}, 0.6f);
		}
	}

	void PlayMenuSound()
	{
		// Leaves the audio alone while contracts are running.
		if(building.Contracts.IsBusy)
		{
			return;
		}

		AudioClip clip = SoundLoader.SoundEffect(building.Profile.MenuSound);
		// Restarts when the clip differs or a fade has lowered the volume. DOKill stops any
		// pending fade first so it cannot override the reset volume.
		if(menuAudio.clip != clip || menuAudio.volume < 1f)
		{
			menuAudio.DOKill();
			menuAudio.volume = 1f;
			menuAudio.clip = clip;
			menuAudio.Play();
		}
	}

	void FadeOutMenuSound()
	{
		if(menuAudio.clip != null)
		{
			// Fades to silence over 0.8 seconds without stopping playback; PlayMenuSound's volume
			// check later restarts it.
			menuAudio.DOFade(0.0f, 0.8f);
		}
	}

	void PlayTapSound()
	{
		if(!string.IsNullOrEmpty(building.Profile.TapSound))
		{
			SoundManager.Instance.PlaySoundEffect(building.Profile.TapSound, false, 0f, true);
		}
	}

	/// <summary>
	/// Reverses what Initialize set up: billboards become visible and the background sound fades
	/// back in.
	/// </summary>
	public override void ExitMenu()
	{
		DisableFadingMode();
		HideInfoSubmenu();
		managerTextNode.Hide();
		FadeOutMenuSound();

		SoundManager.Instance.FadeInBackgroundForMenus();

		MenuManager.Instance.BillboardManager.BillboardsVisible = true;

		base.ExitMenu();
	}

	public override void DestroySelf()
	{
		layout.LastContractFinished -= OnLastContractFinished;

		EventManager.Instance.Unsubscribe(this);

		base.DestroySelf();
	}

	public void MarkCollectible(int collectibleId)
	{
		// Only unlocked cells count. If none rewards the collectible, an arrow points at the
		// upgrade button instead.
		BusinessContractCell contractCell = cells.Find(x => x.Contract != null && x.IsUnlocked && x.Contract.Reward.Info.Collectibles.ContainsKey(collectibleId));
		if(contractCell != null)
		{
			contractCell.BounceCollectible();
		}
		else
		{
			SetArrowOnUpgradeButton();
		}
	}

	public void MarkContract(int contractId)
	{
		// Unlike MarkCollectible, this also matches locked cells.
		BusinessContractCell contractCell = cells.Find(x => x.Contract != null && x.Contract.ProfileId == contractId);
		if(contractCell != null)
		{
			contractCell.BounceCollectible();
		}
	}

	public Transform GetCellForContract(int contractId)
	{
		// Returns null when no shown cell holds the contract.
		for(int i = 0; i < cells.Count; i++)
		{
			if(cells[i].Contract != null && cells[i].Contract.ProfileId == contractId)
			{
				return cells[i].transform;
			}
		}

		return null;
	}

	/// <summary>
	/// Coroutine wrapper that waits, then calls the overload below and discards the result.
	/// </summary>
	public IEnumerator CreateTutorialDragAndDropAnimation(int contractId, float delay)
	{
		yield return new WaitForSeconds(delay);
		CreateTutorialDragAndDropAnimation(contractId);
	}

	public ContractTutorialTooltip CreateTutorialDragAndDropAnimation(int contractId)
	{
		// Returns the existing overlay unchanged when it already targets this contract.
		if(tutorialSwiper == null || tutorialSwiper.Target.Contract.ProfileId != contractId)
		{
			for(int i = 0; i < cells.Count; i++)
			{
				if(cells[i].Contract != null && cells[i].Contract.ProfileId == contractId)
				{
					tutorialSwiper = ContractTutorialTooltip.Create(cells[i], true);
					tutorialSwiper.transform.SetParent(topLayerNode, false);

					SetInteractableAllCellsWithException(cells[i], false);

					// The cell ignores parent canvas groups, so its alpha and interactivity are
					// not controlled by any CanvasGroup above it.
					CanvasGroup group = cells[i].GetComponent<CanvasGroup>();
					if(group == null)
					{
						group = cells[i].gameObject.AddComponent<CanvasGroup>();
					}
					group.ignoreParentGroups = true;
				}
			}
			return tutorialSwiper;
		}
		return tutorialSwiper;
	}

	/// <summary>
	/// Re-enables the cells and removes every CanvasGroup found on any cell.
	/// </summary>
	public void KillTutorialDragAndDropAnimation()
	{
		if(tutorialSwiper != null)
		{
			SetInteractableAllCellsWithException(tutorialSwiper.Target, true);
			Destroy(tutorialSwiper.gameObject);
			tutorialSwiper = null;
		}
		for(int i = 0; i < cells.Count; i++)
		{
			CanvasGroup group = cells[i].GetComponent<CanvasGroup>();
			if(group != null)
			{
				group.ignoreParentGroups = false;
				Destroy(group);
			}
		}
	}

	void SetInteractableAllCellsWithException(ContractCell cell, bool isInteractable)
	{
		for(int i = 0; i < cells.Count; i++)
		{
			// Only cells that have been shown, which is what Subscribed marks, are toggled; the
			// excepted cell is left as it is.
			if(cells[i].Subscribed && cells[i] != cell)
			{
				cells[i].enabled = isInteractable;
			}
		}
	}

	/// <summary>
	/// The arrow is always anchored to the active button's transform, but it is parented to
	/// whichever upgrade button is visible.
	/// </summary>
	void SetArrowOnUpgradeButton()
	{
		cellPointer = TutorialArrow.Create();
		if(activeUpgradeButton.gameObject.activeSelf)
		{
			cellPointer.AnchorArrow(activeUpgradeButton.transform, TutorialArrow.ArrowDirection.Up, new Vector2(0, -100), TutorialArrow.ArrowColor.Yellow, false, 0f, false);
			cellPointer.transform.SetParent(activeUpgradeButton.transform);
		}
		if(inactiveUpgradeButton.gameObject.activeSelf)
		{
			cellPointer.AnchorArrow(activeUpgradeButton.transform, TutorialArrow.ArrowDirection.Up, new Vector2(0, -100), TutorialArrow.ArrowColor.Yellow, false, 0f, false);
			cellPointer.transform.SetParent(inactiveUpgradeButton.transform);
		}
	}

	public List<EventSubscription> GetSubscriptions()
	{
		// Slot collection and leftover collection share one handler, and the three buff events
		// share another.
		return new List<EventSubscription>
		{
			EventSubscription.Create(GameEvent.ContractFinished, new Action<EventData>(OnContractFinished)),
			EventSubscription.Create(GameEvent.ContractSlotCollected, new Action<EventData>(OnContractCollected)),
			EventSubscription.Create(GameEvent.ContractLeftoversCollected, new Action<EventData>(OnContractCollected)),
			EventSubscription.Create(GameEvent.BuffExpired, new Action<EventData>(OnBuffChanged)),
			EventSubscription.Create(GameEvent.BuffRenewed, new Action<EventData>(OnBuffChanged)),
			EventSubscription.Create(GameEvent.BuffStarted, new Action<EventData>(OnBuffChanged)),
		};
	}

	void OnBuffChanged(EventData data)
	{
		// Ignores buffs on other buildings. The contract cells refresh on either tab.
		if(data.Get<BusinessBuildingState>("buildingState") != building.State)
		{
			return;
		}

		if(ChoosingManagers)
		{
			_managerComponent.Init(building.State);
			managerTextNode.Hide();
		}
		else
		{
			RefreshFooter();
		}
		RefreshCenter();
	}

	/// <summary>
	/// Runs for contracts finished on any building. The upgrade buttons stay faded on the manager
	/// tab.
	/// </summary>
	void OnContractFinished(EventData data)
	{
		RefreshUpgradability();
		SetUpgradeButtonImageActive(!ChoosingManagers);
	}

	void OnContractCollected(EventData data)
	{
		// The reward animation plays only for this building's object id; upgradability is
		// recomputed for every collection.
		if(data.Get<long>("objectId") == building.State.ObjectId)
		{
			layout.DisplayRewardAnimationOnSpeedup(data.Get<ResourceDictionary>("resources"));
		}
		RefreshUpgradability();
		SetUpgradeButtonImageActive(!ChoosingManagers);
	}
}
