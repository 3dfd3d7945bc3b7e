/*
 * Runs a warehouse's contract picker. Cells show the building's contracts, and a tap toggles an
 * info tooltip. Dragging a cell onto a footer slot or the central area, or double-tapping it, asks
 * the state manager to start that contract. Create must set the building, its contract list and
 * the game state before Initialize runs, and Refresh rebuilds cells, footer, logo and sounds from
 * them. The left and right buttons move the camera to another finished, powered shop, then swap
 * those fields and refresh. ExitMenu undoes the billboard, sound and event changes that Initialize
 * made.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using NanoUtils;

public class WarehouseContractsMenu : BuildingMenu, ICollectibleGenerator
{
	[SerializeField] private AudioSource menuAudio;
	[SerializeField] private Animator mainAnimator;

	[Header("Header")]
	[SerializeField] private Image logo;

	[Header("Central Controls")]
	[SerializeField] private List<WarehouseContractCell> cells;
	[SerializeField] private RectTransform centralDropLocation;
	[SerializeField] private RectTransform floatingTextLocation;
	[SerializeField] private CanvasGroup leftCellGroup;
	[SerializeField] private CanvasGroup rightCellGroup;

	[Header("Info Submenu")]
	[SerializeField] private ContractsInfoTooltip infoTooltipLeft;
	[SerializeField] private ContractsInfoTooltip infoTooltipRight;
	[SerializeField] private GameObject releasePanel;

	[Header("Footer")]
	[SerializeField] private SimultaneousContractSlotLayout layout;

	[Header("Layers")]
	[SerializeField] private Transform topLayerNode;
	[SerializeField] private Image mask;

	[Header("Fading")]
	[SerializeField] private List<Image> fadedUponSelection;

	/// <summary>
	/// The tutorial drag hint now shown, or null. It is reused while it points at the requested
	/// contract.
	/// </summary>
	private ContractTutorialTooltip tutorialSwiper;
	private ContractCell liftedCell;
	private MaterialShopBuildingController building;
	private ContractList contracts;
	private Transform originalLiftedCellParent;
	private TutorialArrow cellPointer;

	private GameState gs;

	/// <summary>
	/// Reads the building set by Create or by a building switch. Writes only reach the base class.
	/// </summary>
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

	#region Operations
	/// <summary>
	/// Sets both the base target and the typed building field, so the base class and this menu
	/// refer to the same building. The contract list is the warehouse-type list for that building's
	/// object id.
	/// </summary>
	public static WarehouseContractsMenu Create(MaterialShopBuildingController targetBuilding)
	{
		WarehouseContractsMenu menu = Load<WarehouseContractsMenu>();
		menu.target = targetBuilding;

		menu.building = targetBuilding;
		menu.gs = GameState.Instance;
		menu.contracts = menu.gs.CityState.GetMaterialShopContracts(targetBuilding.State.ObjectId,
			ContractList.ContractType.WAREHOUSE);

		return menu;
	}

	protected override void Initialize()
	{
		// instantiate mask, since it will change UVs.
		mask.material = Instantiate(mask.material);
		// The y scale is (16/9)·height/width. A 1920×1080 screen gets 1, and a 2340×1080 screen
		// gets about 0.82.
		mask.material.SetTextureScale("_MaskTex", new Vector2(1, (16f / 9f) / Screen.width * Screen.height));

		MenuManager.Instance.BillboardManager.BillboardsVisible = false;
		// ExitMenu removes this handler again, so a closed menu stops reacting.
		layout.LastContractFinished += OnLastContractFinished;

		Refresh();

		SoundManager.Instance.FadeOutBackgroundForMenus();
	}

	private void Refresh()
	{
		RefreshCenter();
		RefreshFooter();
		RefreshHeader();

		HideInfoSubmenu();
		EnableFadingMode();

		PlayMenuSound();
		PlayTapSound();
	}

	private void RefreshHeader()
	{
		logo.sprite = IconUtility.BusinessLogo(building.Profile.ProfileId);
	}

	/// <summary>
	/// Shows one cell per contract, up to the number of cells, and hides the rest. Contracts are
	/// given in order until the first one whose reward requirements fail. That cell still gets its
	/// contract, marked locked, and every later cell gets a null contract. With contracts A
	/// unlocked, B locked and C unlocked, the cells hold A, locked B and null.
	/// </summary>
	private void RefreshCenter()
	{
		List<int> unlockedContracts = building.Profile.GetAllContracts();
		int contractsToUse = Mathf.Clamp(unlockedContracts.Count, 0, cells.Count);

		bool unlockDone = true;
		for (int i = 0; i < contractsToUse; i++)
		{
			// Refresh runs again after each building switch, and this flag keeps a cell's handlers
			// from being added twice.
			if (!cells[i].Subscribed)
			{
				cells[i].CellFocused += OnCellFocused;
				cells[i].CellReleased += OnCellReleased;
				cells[i].CellTapped += OnCellTapped;
				cells[i].CellDragBegan += OnCellDragBegan;
				cells[i].CellDoubleTapped += OnCellDoubleTapped;

				cells[i].Subscribed = true;
			}

			cells[i].gameObject.SetActive(true);
			ContractProfile contract = GameProfile.Instance.GetProfile<ContractProfile>(unlockedContracts[i]);
			CollectibleProfile reward = GameProfile.Instance.GetProfile<CollectibleProfile>(contract.Reward.GetFirstCollectible());

			bool isUnlocked = reward.Requirements.IsFulfilled();
			cells[i].Refresh(unlockDone ? contract : null, isUnlocked, topLayerNode);

			if (unlockDone && !isUnlocked) unlockDone = false;
		}

		for (int i = contractsToUse; i < cells.Count; i++)
		{
			cells[i].gameObject.SetActive(false);
		}
	}

	private void RefreshFooter()
	{
		layout.Initialize(gs, contracts, building.State);
	}

	/// <summary>
	/// True when either tooltip is open on this profile. ShowInfoSubmenu uses this so that tapping
	/// the same cell again closes the info.
	/// </summary>
	private bool IsContractInfoDisplayed(ContractProfile profile)
	{
		return (infoTooltipLeft.IsActive() && infoTooltipLeft.Contract == profile) ||
				(infoTooltipRight.IsActive() && infoTooltipRight.Contract == profile);
	}

	private void RefreshInfoSubmenuAndAttach(ContractCell cell)
	{
		// The side comes from the cell's object name. A name containing Left puts the tooltip on
		// the right and fades the right cell group out, and any other name does the mirror. Listed
		// images are greyed and their buttons disabled while the release panel shows.
		bool isLeftCell = cell.name.Contains("Left");
		SetImagesActive(false);
		releasePanel.SetActive(true);

		if (isLeftCell)
		{
			infoTooltipLeft.Reset();
			infoTooltipRight.Setup(rewards: false, requirements: true);
			infoTooltipRight.Refresh(building.State, cell.Contract);

			ToggleCellSides(rightSide: false, leftSide: true);
		}
		else
		{
			infoTooltipRight.Reset();
			infoTooltipLeft.Setup(rewards: false, requirements: true);
			infoTooltipLeft.Refresh(building.State, cell.Contract);

			ToggleCellSides(rightSide: true, leftSide: false);
		}
	}

	/// <summary>
	/// Each flag fades its group to full opacity when true, or to transparent when false, over 0.2
	/// seconds.
	/// </summary>
	private void ToggleCellSides(bool rightSide = false, bool leftSide = false)
	{
		float fadeToRight = rightSide ? 1f : 0f;
		float fadeToLeft = leftSide ? 1f : 0f;

		rightCellGroup.DOFade(fadeToRight, 0.2f);
		leftCellGroup.DOFade(fadeToLeft, 0.2f);
	}

	private void HideInfoSubmenu()
	{
		SetImagesActive(true);

		infoTooltipLeft.Reset();
		infoTooltipRight.Reset();
		releasePanel.SetActive(false);

		ToggleCellSides(true, true);
	}

	private void ShowInfoSubmenu(ContractCell cell)
	{
		if (IsContractInfoDisplayed(cell.Contract))
		{
			HideInfoSubmenu();

			for (int i = 0; i < cells.Count; i++)
			{
				cells[i].Restore();
			}
		}
		else
		{
			RefreshCellFocusTo(cell);
		}
	}

	/// <summary>
	/// Active clears the material override and re-enables buttons. Inactive applies the greyscale
	/// UI material and disables any Button on those images.
	/// </summary>
	private void SetImagesActive(bool active)
	{
		Material material = active ? null : Utility.GreyscaleUIMaterial;

		for (int i = 0; i < fadedUponSelection.Count; i++)
		{
			fadedUponSelection[i].material = material;

			Button button = fadedUponSelection[i].GetComponent<Button>();
			if (button != null)
			{
				button.interactable = active;
			}
		}
	}

	protected void KillAllCellTouches()
	{
		for (int i = 0; i < cells.Count; i++)
		{
			cells[i].KillTouch();
		}
	}

	/// <summary>
	/// Starts the contract in the slot only when the building reports a free slot. On success the
	/// first callback plays the start sound, animates the slot with the negated cash cost and fades
	/// the menu sound. On failure the second callback shows a resources message.
	/// </summary>
	private void QueueItem(ContractCell cell, int slot)
	{
		if (building.Contracts.IsAvailable)
		{
			StateManager.Instance.StartContract(building.State, cell.Contract, slot,
			() =>
			{
				SoundManager.Instance.PlaySoundEffect("mycity_factory_production_started", false, 0);
				layout.DisplayAnimationOnContractAdded(slot, -cell.Contract.Cost.Info.Cash);

				FadeOutMenuSound();
			},
			() =>
			{
				FloatingTextBillboard.CreateAsChild("Insufficient resources!", floatingTextLocation);
			});
		}
		else
		{
			FloatingTextBillboard.CreateAsChild("Free your contract slots!", floatingTextLocation);
		}
	}

	private void QueueItemAutomatic(ContractCell cell)
	{
		QueueItem(cell, building.Contracts.FirstUnusedSlot());
	}

	/// <summary>
	/// A drop on the central area, or on a slot that already holds a contract, uses the first
	/// unused slot. A drop on an empty slot uses that slot. A negative slot queues nothing.
	/// </summary>
	private void QueueItemAtPosition(ContractCell cell, Vector2 screenPosition)
	{
		int slot = layout.GetDropSlot(screenPosition);
		bool autoSelect = RectTransformUtility.RectangleContainsScreenPoint(centralDropLocation, screenPosition, GameController.Instance.UICamera) ||
			building.Contracts.ContractAt(slot) != null;

		if (autoSelect)
		{
			QueueItemAutomatic(cell);
		}
		else if (slot >= 0)
		{
			QueueItem(cell, slot);
		}
	}

	#endregion

	#region Panel Interactions

	private void OnCellFocused(ContractCell cell)
	{
	}

	private void OnCellDragBegan(ContractCell cell)
	{
		RefreshCellFocusTo(cell);
	}

	private void OnCellReleased(ContractCell cell, Vector2 screenPosition)
	{
		// Queuing needs a contract, an unlocked cell and a touch not marked dirty. The info
		// release runs in every case.
		if (cell.Contract != null && cell.IsUnlocked && !cell.touchDirty)
		{
			QueueItemAtPosition(cell, screenPosition);
		}

		OnInfoRelease();
	}

	private void OnCellTapped(ContractCell cell)
	{
		// A locked cell shows the level its reward requires instead of opening the info.
		if (!cell.IsUnlocked)
		{
			ContractProfile contract = cell.Contract;
			if (contract == null)
			{
				// Cells after the first locked reward hold no contract; look it up by the cell's index.
				contract = GameProfile.Instance.GetProfile<ContractProfile>(
					building.Profile.GetAllContracts()[cells.FindIndex(x => x == cell)]);
			}
			CollectibleProfile reward = GameProfile.Instance.GetProfile<CollectibleProfile>(
				contract.Reward.GetFirstCollectible());
			int requiredLevel = reward.Requirements.GetConditionByType<LevelCondition>(-1);
			FloatingTextBillboard.CreateAsChild("Reach level " + requiredLevel + " to unlock!", cell.transform);
		}
		else
		{
			ShowInfoSubmenu(cell);
		}
	}

	private void OnCellDoubleTapped(ContractCell cell)
	{
		if (cell.Contract != null && cell.IsUnlocked)
		{
			QueueItemAutomatic(cell);
		}
	}
	#endregion

	#region Info Interactions

	/// <summary>
	/// Restores every cell first, so only the given cell ends up focused, with the info attached to
	/// it.
	/// </summary>
	private void RefreshCellFocusTo(ContractCell cell)
	{
		// Make the necessary animations.
		for (int i = 0; i < cells.Count; i++)
		{
			cells[i].Restore();
			if (cells[i] == cell)
			{
				cells[i].Focus();
				RefreshInfoSubmenuAndAttach(cells[i]);
			}
		}
	}

	public void OnInfoRelease()
	{
		// Nothing is hidden while any cell is still touched.
		if (!IsAnyCellBeingTouched())
		{
			for (int i = 0; i < cells.Count; i++)
			{
				cells[i].Restore();
			}
			HideInfoSubmenu();
		}
	}

	private bool IsAnyCellBeingTouched()
	{
		for (int i = 0; i < cells.Count; i++)
		{
			if (cells[i].IsBeingTouched) return true;
		}
		return false;
	}

	#endregion

	#region Contract FSM events

	private void OnLastContractFinished()
	{
		PlayMenuSound();
	}

	#endregion

	#region Navigation
	public void OnRightButtonClicked()
	{
		RefreshMenuForAnotherBuilding(GetNextBuilding(true));
	}

	public void OnLeftButtonClicked()
	{
		RefreshMenuForAnotherBuilding(GetNextBuilding(false));
	}

	/// <summary>
	/// Returns the next shop in object-id order, ascending for forward and descending otherwise,
	/// wrapping around and skipping shops under construction or unpowered. It returns null with one
	/// shop or fewer, or when none qualifies. With ids 3, 5 and 9 and current id 5, forward gives 9
	/// and backward gives 3. A current building not in the list counts as index 0.
	/// </summary>
	private MaterialShopBuildingController GetNextBuilding(bool forward)
	{
		List<MaterialShopBuildingController> buildings = LevelController.Instance.Grid.GetAllLevelObjectsWithType<MaterialShopBuildingController>();
		if (buildings.Count <= 1) return null;

		// Sort the buildings
		if (forward)
		{
			buildings.Sort((x, y) => x.State.ObjectId.CompareTo(y.State.ObjectId));
		}
		else
		{
			buildings.Sort((x, y) => -x.State.ObjectId.CompareTo(y.State.ObjectId));
		}

		// Get the index of the current building.
		int currentBuilding = 0;
		for (int i = 0; i < buildings.Count; i++)
		{
			if (building == buildings[i])
			{
				currentBuilding = i;
				break;
			}
		}

		// Loop over to look for the next available building.
		int index = (currentBuilding + 1) % buildings.Count;
		// Stops after one full lap, back at the current index.
		while (index != currentBuilding)
		{
			if (buildings[index].State.Construction == null && buildings[index].State.IsPowered)
			{
				return buildings[index];
			}
			index = (index + 1) % buildings.Count;
		}

		return null;
	}

	/// <summary>
	/// Null changes nothing. Otherwise the fields are swapped and the menu refreshed only after the
	/// 0.6-second camera move ends. The transition trigger fires only from the Opened state.
	/// </summary>
	private void RefreshMenuForAnotherBuilding(MaterialShopBuildingController nextBuilding)
	{
		if (nextBuilding != null)
		{
			DisableFadingMode();
			FadeOutMenuSound();

			CamCinematicController.Instance.FocusOnBuilding(nextBuilding, false, false, cinematicHorizontalInterpolation: 1, onTranslationFinished: () =>
			{
				target = nextBuilding;
				building = nextBuilding;
				contracts = gs.CityState.GetMaterialShopContracts(building.State.ObjectId, ContractList.ContractType.WAREHOUSE);
				Refresh();

				if (mainAnimator.GetCurrentAnimatorStateInfo(0).IsName("Opened"))
				{
					mainAnimator.SetTrigger("Transition");
				}
			}, duration: 0.6f);
		}
	}

	#endregion

	#region Sound stuff

	/// <summary>
	/// Skipped while the contract list is busy. The clip restarts at full volume only if it differs
	/// from the current clip or a fade has lowered the volume, and DOKill stops that fade first.
	/// </summary>
	private void PlayMenuSound()
	{
		if (contracts.IsBusy) return; // Do not play on busy.

		AudioClip clip = SoundLoader.SoundEffect(building.Profile.MenuSound);
		if (menuAudio.clip != clip || menuAudio.volume < 1)
		{
			menuAudio.DOKill();
			menuAudio.volume = 1f;
			menuAudio.clip = clip;
			menuAudio.Play();
		}
	}

	private void FadeOutMenuSound()
	{
		if (menuAudio.clip != null)
		{
			menuAudio.DOFade(0f, 0.8f);
		}
	}

	private void PlayTapSound()
	{
		if (!string.IsNullOrEmpty(building.Profile.TapSound))
		{
			SoundManager.Instance.PlaySoundEffect(building.Profile.TapSound, false, 0, true);
		}
	}
	#endregion

	#region Exit Menu
	/// <summary>
	/// Reverses Initialize: it restores background music and billboards and removes the
	/// contract-finished handler before the base exit.
	/// </summary>
	public override void ExitMenu()
	{
		DisableFadingMode();
		HideInfoSubmenu();
		FadeOutMenuSound();
		SoundManager.Instance.FadeInBackgroundForMenus();
		layout.LastContractFinished -= OnLastContractFinished;

		MenuManager.Instance.BillboardManager.BillboardsVisible = true;

		base.ExitMenu();
	}
	#endregion

	#region Tutorial methods

	/// <summary>
	/// Waits the delay, then builds the hint through the other overload and discards the result.
	/// </summary>
	public IEnumerator CreateTutorialDragAndDropAnimation(int contractId, float delay)
	{
		yield return new WaitForSeconds(delay);
		CreateTutorialDragAndDropAnimation(contractId);
	}

	public ContractTutorialTooltip CreateTutorialDragAndDropAnimation(int contractId)
	{
		// A hint already aimed at this contract is returned unchanged. Otherwise a hint is made on
		// the cell holding the contract, other subscribed cells are disabled, and that cell's
		// canvas group ignores parent groups so the side fades leave it visible. If no cell
		// matches, the previous hint or null is returned.
		if (tutorialSwiper == null || tutorialSwiper.Target.Contract.ProfileId != contractId)
		{
			for (int i = 0; i < cells.Count; i++)
			{
				if (cells[i].Contract != null && cells[i].Contract.ProfileId == contractId)
				{
					tutorialSwiper = ContractTutorialTooltip.Create(cells[i], true);
					tutorialSwiper.transform.SetParent(topLayerNode, false);
					SetInteractableAllCellsWithException(cells[i], false);

					CanvasGroup cellGroup = cells[i].GetComponent<CanvasGroup>();
					if (cellGroup == null)
					{
						cellGroup = cells[i].gameObject.AddComponent<CanvasGroup>();
					}
					cellGroup.ignoreParentGroups = true;
				}
			}
		}
		return tutorialSwiper;
	}

	public void KillTutorialDragAndDropAnimation()
	{
		if (tutorialSwiper != null)
		{
			SetInteractableAllCellsWithException(tutorialSwiper.Target, true);
			Destroy(tutorialSwiper.gameObject);
			tutorialSwiper = null;
		}

		// Removes every CanvasGroup found on the cells, not only the one the hint added.
		for (int i = 0; i < cells.Count; i++)
		{
			CanvasGroup cellGroup = cells[i].gameObject.GetComponent<CanvasGroup>();
			if (cellGroup != null)
			{
				cellGroup.ignoreParentGroups = false;
				Destroy(cellGroup);
			}
		}
	}

	/// <summary>
	/// Only subscribed cells are toggled, and the given cell is left unchanged.
	/// </summary>
	private void SetInteractableAllCellsWithException(ContractCell cell, bool isInteractable)
	{
		for (int i = 0; i < cells.Count; i++)
		{
			if (cells[i].Subscribed && cells[i] != cell)
			{
				cells[i].enabled = isInteractable;
			}
		}
	}

	#region ICollectibleGenerator implementation	
	/// <summary>
	/// Bounces the first cell whose unlocked contract rewards that collectible. If there is none,
	/// nothing happens.
	/// </summary>
	public void MarkCollectible(int collectibleId)
	{
		WarehouseContractCell specificCell = cells.Find(x => (x.Contract != null && x.IsUnlocked && x.Contract.Reward.Info.Collectibles.ContainsKey(collectibleId)));
		if (specificCell != null)
		{
			specificCell.BounceCollectible();
		}
	}

	/// <summary>
	/// Unlike MarkCollectible, a locked cell holding the contract still bounces.
	/// </summary>
	public void MarkContract(int contractId)
	{
		WarehouseContractCell specificCell = cells.Find(x => (x.Contract != null && x.Contract.ProfileId == contractId));
		if (specificCell != null)
		{
			specificCell.BounceCollectible();
		}
	}

	/// <summary>
	/// Returns null when no cell holds the contract, including the cells left with a null contract
	/// after a locked one.
	/// </summary>
	public Transform GetCellForContract(int contractId)
	{
		for (int i = 0; i < cells.Count; i++)
		{
			if (cells[i].Contract != null && cells[i].Contract.ProfileId == contractId)
			{
				return cells[i].transform;
			}
		}
		return null;
	}
	#endregion
	#endregion 
}
