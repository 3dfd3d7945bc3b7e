/*
 * Drives the factory's contract menu: a grid of contract cells the player taps, drags or
 * double-taps to start production, a footer of contract slots, and an upgrade button for the
 * building. Create stores the target building, then Initialize subscribes to footer and game
 * events and calls Refresh, which rebuilds every section from the building's state. Cell events go
 * through the focus and info-tooltip helpers and end in QueueItem, which asks StateManager to
 * start a contract. The upgrade path runs through CheckIfUpgradableAndRespond, a confirmation
 * popup and TryUpgradingImmediate. Tutorial helpers add overlays on cells and block input to the
 * other cells until they are removed.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NanoUtils;

public class FactoryContractsMenu : BuildingMenu, ICollectibleGenerator, IEventListener {
	// ----------------------------------------------
	// Editor connections
	// ----------------------------------------------
	
	[SerializeField] private AudioSource menuAudio;

	// Header
	[Header("Header")]
	[SerializeField] private Image logo;

	[Header("Central Controls")]
	[SerializeField] private List<BusinessContractCell> cells;
	/// <summary>
	/// A drag released over any of these rects counts as a drop that queues the contract.
	/// </summary>
	[SerializeField] private List<RectTransform> dropLocations;
	[SerializeField] private RectTransform floatingTextLocation;
	/// <summary>
	/// Faded by ToggleCellSides while an info tooltip is open.
	/// </summary>
	[SerializeField] private CanvasGroup leftCellGroup;
	[SerializeField] private CanvasGroup rightCellGroup;
	
	[Header("Info Submenu")]
	[SerializeField] private ContractsInfoTooltip infoTooltipLeft;
	[SerializeField] private ContractsInfoTooltip infoTooltipRight;
	/// <summary>
	/// Shown only while an info tooltip is open.
	/// </summary>
	[SerializeField] private GameObject releasePanel;

	[Header("Upgrade Button")]
	[SerializeField] private Button activeUpgradeButton;
	[SerializeField] private Button inactiveUpgradeButton;

	// Footer
	[Header("Footer")]
	[SerializeField] private SequentialContractSlotLayout layout;

	// Layers
	[Header("Layers")]
	[SerializeField] private Transform topLayerNode;
	[SerializeField] private Image mask;

	[SerializeField] private Animator mainAnimator;

	// Tabs
	[Header("Tab Nodes")]
	[SerializeField] private GameObject[] mainTab;
	
	// Faded images
	[Header("Fading")]
	[SerializeField] private List<Image> fadedUponSelection;

	// ----------------------------------------------
	// Private Data Members
	// ----------------------------------------------

	private FactoryBuildingController building;

	// Drag state
	private ContractCell liftedCell;
	private Transform originalLiftedCellParent;
	
	/// <summary>
	/// Drag-and-drop tutorial overlay; while set, cells other than its target are disabled.
	/// </summary>
	private ContractTutorialTooltip tutorialSwiper;

	/// <summary>
	/// Long-tap tutorial overlay, created once and reused until KillLongTapAnimation clears it.
	/// </summary>
	private RectTransform longTap;

	/// <summary>
	/// Tutorial arrow that HideTutorialPointer destroys when the player interacts with the thing it
	/// marks.
	/// </summary>
	private TutorialArrow cellPointer;

	/// <summary>
	/// Set by RefreshUpgradability and read by SetUpgradeButtonImageActive to choose which upgrade
	/// button shows.
	/// </summary>
	private bool isUpgradable;
	
	// ----------------------------------------------
	// Public Member Properties
	// ----------------------------------------------
	
	public override BuildingController Target { 
		get { return this.building; }
		// The setter writes only the base target and leaves building untouched, so Create and
		// RefreshMenuForAnotherBuilding assign both fields.
		set { base.Target = value; }
	}
	
	public override HUDState StateOfHUD { get { return HUDState.HideAll; } }
	public override bool ClosesOnDrag { get { return true; } }
	
	// ----------------------------------------------
	// Initialization
	// ----------------------------------------------

	private GameState gs;

	/// <summary>
	/// Sets target, building and gs on the loaded menu; Refresh and the upgrade checks read all
	/// three.
	/// </summary>
	public static FactoryContractsMenu Create (FactoryBuildingController targetBuilding)
	{
		FactoryContractsMenu menu = BaseMenu.Load<FactoryContractsMenu>();
		
		menu.target = targetBuilding;
		menu.building = targetBuilding;

		menu.gs = GameState.Instance;
		
		return menu;
	}
	
	protected override void Initialize ()
	{
		// Works on a copy of the material so the texture scale below applies to this mask only and
		// not to the shared asset.
		this.mask.material = Instantiate (this.mask.material);
		// The vertical scale is 1.7777778 times the screen's height-to-width ratio: a 1920x1080
		// screen gives about 1.0, and a 1080x1920 screen gives about 3.16.
		this.mask.material.SetTextureScale ("_MaskTex", new Vector2 (1.0f, (1.7777778f / Screen.width) * Screen.height));

		// Billboards stay hidden while the menu is open; ExitMenu shows them again.
		MenuManager.Instance.BillboardManager.BillboardsVisible = false;
		
		// Both subscriptions are removed in DestroySelf.
		layout.LastContractFinished += OnLastContractFinished;
		EventManager.Instance.Subscribe(this);

		Refresh ();
		
		SoundManager.Instance.FadeOutBackgroundForMenus();
	}
	
	// ----------------------------------------------
	// Private Methods
	// ----------------------------------------------

	private void Refresh ()
	{
		// RefreshButtons must run before HideInfoSubmenu, because HideInfoSubmenu reaches
		// SetUpgradeButtonImageActive, which reads the isUpgradable value that RefreshButtons
		// sets.
		RefreshCenter ();
		RefreshFooter ();
		RefreshHeader ();
		RefreshButtons ();

		HideInfoSubmenu();

		EnableFadingMode();

		HideTutorialPointer ();

		PlayMenuSound();
		PlayTapSound();
	}

	private void RefreshHeader ()
	{
		this.logo.sprite = IconUtility.BusinessLogo(this.building.Profile.ProfileId);
	}

	private void RefreshButtons ()
	{
		RefreshUpgradability();

		// The upgrade tutorial is triggered only for the building whose profile ID is 13010.
		if (isUpgradable && building.State.ProfileId == 13010) {
			TriggerTutorial(Feature.BusinessUpgrade, false);
		}
	}

	private void RefreshUpgradability ()
	{
		// The final value depends only on the first upgrade of the current upgrade level: true
		// when its requirement is fulfilled, false when that level lists no upgrade IDs.
		isUpgradable = building.State.Construction == null && building.Contracts.Count == 0;

		bool hasUpgrade = true;

		LevelObjectProfile.LevelObjectUpgrade maxLevel = building.State.GetCurrentUpgradeLevel();
		if (maxLevel.UpgradeIds.Count > 0) {
			UpgradeProfile upgrade = maxLevel.GetUpgradeForIndex(0);
			isUpgradable = upgrade.Requirement.IsFulfilled();
		}
		else {
			isUpgradable = false;
			hasUpgrade = false;
		}

		// The whole upgrade button group is hidden when the current level offers no further
		// upgrade.
		activeUpgradeButton.transform.parent.gameObject.SetActive(hasUpgrade);
	}

	private void RefreshCenter ()
	{
		List<int> contracts = building.State.GetAllContracts();

		// Contracts beyond the number of cells are not shown.
		int count = Mathf.Clamp(contracts.Count, 0, cells.Count);

		bool canQueueNext = true;
		for (int i = 0; i < count; ++i) {
			// Subscribed stops the handlers from being added again on each refresh, so one gesture
			// fires each handler once.
			if (!cells[i].Subscribed) {
				cells[i].CellFocused += OnCellFocused;
				cells[i].CellReleased += OnCellReleased;
				cells[i].CellTapped += OnCellTapped;
				cells[i].CellDoubleTapped += OnCellDoubleTapped;
				cells[i].CellDragBegan += OnCellDragBegan;
				cells[i].Subscribed = true;
			}

			cells[i].gameObject.SetActive(true);
			cells[i].Building = this.building;

			ContractProfile contract = GameProfile.Instance.GetProfile<ContractProfile>(contracts[i]);

			CollectibleProfile rewardItem = GameProfile.Instance.GetProfile<CollectibleProfile> (contract.Reward.GetFirstCollectible ());
			bool meetsLevelRequirements = rewardItem.Requirements.IsFulfilled ();

			// Once a contract's reward requirement is unmet, every later cell gets a null
			// contract. With contracts A (met), B (unmet) and C, the cells get A, B and null,
			// because B is shown before the flag changes.
			cells[i].Refresh(canQueueNext ? contract : null, meetsLevelRequirements, topLayerNode);
			if (canQueueNext && !meetsLevelRequirements) {
				canQueueNext = false;
			}
		}
		
		for (int i = count; i < cells.Count; ++i) {
			cells[i].gameObject.SetActive(false);
		}
	}

	private void RefreshFooter ()
	{
		// The footer gets the shared game state plus callbacks for unlocking a slot and speeding
		// up a contract.
		layout.Initialize(gs, building.Contracts, this.OnCapacityIncreased, this.OnContractSpeedup);
	}

	private void OnCapacityIncreased() {
		StateManager.Instance.UnlockContractSlot(this.building.State, null, null);
	}

	private void OnContractSpeedup() {
		// Always asks to speed up the contract at index 0.
		StateManager.Instance.SpeedupContract(this.building.State, 0, null, null);
	}

	private bool IsContractInfoDisplayed(ContractProfile profile) {
		bool leftCellActive = infoTooltipLeft.IsActive() && infoTooltipLeft.Contract == profile;
		bool rightCellActive = infoTooltipRight.IsActive() && infoTooltipRight.Contract == profile;
		return leftCellActive || rightCellActive;
	}

	private void RefreshInfoSubmenuAndAttach(BusinessContractCell cell) {
		List<string> rightSideCells = new List<string>(){"4", "5", "6"};
		// The side is chosen by the last character of the cell's GameObject name: names ending in
		// 4, 5 or 6 count as right-side cells.
		var isRightSideCell = rightSideCells.Contains(cell.name.Substring(cell.name.Length - 1));

		SetImagesActive(false);

		releasePanel.SetActive(true);
		// Only one tooltip is active at a time; the other is reset before this one is filled with
		// the contract's requirements.
		if (isRightSideCell) {
			infoTooltipLeft.Reset();
			infoTooltipRight.Setup(rewards: false, requirements: true);
			infoTooltipRight.Refresh(this.building.State, cell.Contract);

			ToggleCellSides(false, true);
		}
		else {
			infoTooltipRight.Reset();
			infoTooltipLeft.Setup(rewards: false, requirements: true);
			infoTooltipLeft.Refresh(this.building.State, cell.Contract);
			
			ToggleCellSides(true, false);
		}
	}

	/// <summary>
	/// The first argument sets the right group's opacity and the second the left group's, so a
	/// right-side cell fades the right group out and keeps the left group visible. Both fades take
	/// 0.2 seconds.
	/// </summary>
	private void ToggleCellSides(bool rightSide = false, bool leftSide = false){
		var rightCellsOpacity = rightSide ? 1.0f : 0.0f;
		var leftCellsOpacity = leftSide ? 1.0f : 0.0f;

		rightCellGroup.DOFade(rightCellsOpacity, 0.2f);
		leftCellGroup.DOFade(leftCellsOpacity, 0.2f);
	}

	/// <summary>
	/// Undoes RefreshInfoSubmenuAndAttach: removes the greyscale, resets both tooltips, shows both
	/// cell groups and raises MenuChanged.
	/// </summary>
	private void HideInfoSubmenu ()
	{
		SetImagesActive(true);

		infoTooltipLeft.Reset();
		infoTooltipRight.Reset();

		releasePanel.SetActive(false);

		ToggleCellSides(true, true);

		EventManager.Instance.CallEvent(GameEvent.MenuChanged);
	}

	/// <summary>
	/// Acts as a toggle: tapping the cell whose contract is already shown closes the tooltip and
	/// restores all cells, and tapping any other cell moves focus to it.
	/// </summary>
	private void ShowInfoSubmenu (ContractCell cell)
	{
		if (IsContractInfoDisplayed(cell.Contract)) {
			HideInfoSubmenu();

			for (int j = 0; j < cells.Count; ++j) {
				cells[j].Restore();
			}
		} else {
			RefreshCellFocusTo(cell);
		}
	}

	private void SetImagesActive (bool active)
	{
		// Passing inactive applies the greyscale UI material and disables any Button on each
		// listed image; passing active clears the material and enables the buttons again.
		Material material = active ? null : NanoUtils.Utility.GreyscaleUIMaterial;
		for (int i = 0; i < fadedUponSelection.Count; ++i) {
			fadedUponSelection[i].material = material;
			var button = fadedUponSelection[i].GetComponent<Button>();
			if(button != null) {
				button.interactable = active;
			}
		}

		SetUpgradeButtonImageActive(active);
	}

	private void SetUpgradeButtonImageActive (bool active)
	{
		// The active button appears only when the building is upgradable and the menu is not
		// dimmed. Otherwise the inactive button shows and can be clicked only when not dimmed.
		activeUpgradeButton.gameObject.SetActive(isUpgradable && active);
		inactiveUpgradeButton.gameObject.SetActive(!isUpgradable || !active);
		inactiveUpgradeButton.interactable = active;
	}

	private void HideTutorialPointer (Transform parent = null)
	{
		if (cellPointer != null) {
			// With no parent given the pointer is always destroyed; with a parent it is destroyed
			// only when it is attached to that transform.
			if(parent == null || cellPointer.transform.parent == parent) {
				Destroy(cellPointer.gameObject);
			}
		}
	}

	private void KillAllCellTouches ()
	{
		for (int i = 0; i < cells.Count; ++i) {
			cells[i].KillTouch();
		}
	}

	private void QueueItem (ContractCell cell)
	{
		// When no slot is free, a floating message appears instead and nothing is started.
		if (building.Contracts.IsAvailable) {
			StateManager.Instance.StartContract(building.State, cell.Contract, 0, () => { 
				SoundManager.Instance.PlaySoundEffect("mycity_factory_production_started");
				FadeOutMenuSound();

				// Once the contract has started, the upgrade button is re-evaluated and the footer
				// plays its added-contract animation with the new count and the contract's cost.
				RefreshUpgradability();
				layout.DisplayAnimationOnContractAdded(building.Contracts.Count, cell.Contract.Cost.Info.GetResourceMap());
				SetUpgradeButtonImageActive(true);
			}, null);
		}
		else {
			FloatingTextBillboard.CreateAsChild ("Free your contract slots!", floatingTextLocation);
		}

		// Dropping the tutorial's target cell ends the swiper and re-enables the other cells,
		// whether or not the contract started.
		if (tutorialSwiper != null && cell == tutorialSwiper.Target) {
			SetInteractableAllCellsWithException(tutorialSwiper.Target, true);
			Destroy (tutorialSwiper.gameObject);
		}
	}

	// ----------------------------------------------
	// Event Handlers 
	// ----------------------------------------------

	// Cell Events

	private void OnCellFocused (ContractCell cell)
	{
		HideTutorialPointer (cell.transform);
	}

	private void OnCellDragBegan (ContractCell cell) {
		RefreshCellFocusTo (cell);
	}

	private void OnCellReleased (ContractCell cell, Vector2 screenPosition) {
		// A release queues the contract only for an unlocked cell with a contract, when touchDirty
		// is false and the screen point is inside one of the drop rects as seen by the UI camera.
		// The info tooltip is released in every case.
		if (cell.Contract != null && cell.IsUnlocked && !cell.touchDirty && dropLocations.Exists(drop => RectTransformUtility.RectangleContainsScreenPoint (drop, screenPosition, GameController.Instance.UICamera ))) {
			QueueItem (cell);
		}

		OnInfoRelease ();
	}

	private void OnCellDoubleTapped (ContractCell cell)
	{
		if (cell.Contract != null && cell.IsUnlocked) {
			QueueItem (cell);
		}
	}

	private void OnCellTapped (ContractCell cell) {
		if (!cell.IsUnlocked){
			if(cell.Contract != null){
				CollectibleProfile rewardItem = GameProfile.Instance.GetProfile<CollectibleProfile> (cell.Contract.Reward.GetFirstCollectible ());
				// The level shown is read from the reward item's level condition.
				int level = rewardItem.Requirements.GetConditionByType<LevelCondition> (-1);
				FloatingTextBillboard.CreateAsChild ("Reach level " + level + " to unlock!", cell.transform);
			} else {
				FloatingTextBillboard.CreateAsChild ("Upgrade building to unlock!", cell.transform);
			}
		}
		else {
			ShowInfoSubmenu(cell);
		}
		
	}

	private void RefreshCellFocusTo(ContractCell cell) {
		for (int i = 0; i < cells.Count; ++i) {
			// Every cell is restored first, so only the given cell stays focused with its tooltip
			// attached.
			cells[i].Restore();
			
			if (cells[i] == cell) {
				cells[i].Focus();

				RefreshInfoSubmenuAndAttach(cells[i]);
			}
		}		
	}

	public void OnInfoRelease() {
		// While any finger still holds a cell, the focus and tooltip are kept; the last release
		// clears them.
		if (!IsAnyCellBeingTouched()) {
			for (int j = 0; j < cells.Count; ++j) {
				cells[j].Restore();
			}
			
			HideInfoSubmenu();
		}
	}

	private bool IsAnyCellBeingTouched() {
		for (int i = 0; i < cells.Count; ++i) {
			if(cells[i].IsBeingTouched) {
				return true;
			}
		}

		return false;
	}

	private void TryUpgradingImmediate () {
		// The checks run again here because this method is also called later as the confirm
		// callback of the upgrade and speedup popups.
		if (!CheckIfUpgradableAndRespond ()) {
			return;
		}

		LevelObjectProfile.LevelObjectUpgrade maxLevel = building.State.GetCurrentUpgradeLevel();
		UpgradeProfile upgrade = maxLevel.GetUpgradeForIndex(0);

		// On success the resource animation plays only when a reward is returned, then the menu
		// and building refresh and the menu closes. On failure only an insufficient-resources
		// message appears.
		StateManager.Instance.StartBuildingUpgradeConstruction (building, maxLevel.Type, upgrade, null, LevelController.Instance, (reward) => {
			if (reward != null) {
				building.PlayConstructionResourcesCollectionAnimation (upgrade, reward);
			}

			Refresh ();

			building.RefreshState ();
			
			ExitMenu ();

			SoundManager.Instance.PlaySoundEffect ("mycity_hud_business_upgrade_button");
		}, () => {
			FloatingTextBillboard.CreateAsChild ("Insufficient resources!", floatingTextLocation);
		});
	}

	private void TryUpgradingIndirect () {
		LevelObjectProfile.LevelObjectUpgrade maxLevel = building.State.GetCurrentUpgradeLevel();
		UpgradeProfile upgrade = maxLevel.GetUpgradeForIndex(0);

		// The popup calls TryUpgradingImmediate when confirmed.
		MenuManager.Instance.ShowMenu(BusinessUpgradePopup.Create(building.State.Level, upgrade, building.Profile, TryUpgradingImmediate), MenuManager.MenuDisplayMode.Instant);
	}

	/// <summary>
	/// Runs its checks in this order: an upgrade exists, its requirement is met, no contract is
	/// running, the building is idle, and no contract is left uncollected. The first failing check
	/// shows its message and returns false.
	/// </summary>
	private bool CheckIfUpgradableAndRespond () {
		LevelObjectProfile.LevelObjectUpgrade maxLevel = building.State.GetCurrentUpgradeLevel();
		if(maxLevel.UpgradeIds.Count == 0) {
			FloatingTextBillboard.CreateAsChild ("Reached max level!", floatingTextLocation);
			return false;
		}
		
		UpgradeProfile upgrade = maxLevel.GetUpgradeForIndex(0);
		if (upgrade != null) {
			if(!upgrade.Requirement.IsFulfilled()) {
				LevelCondition condition = upgrade.Requirement.GetConditionByType<LevelCondition>();
				// A missing or fulfilled level condition means another requirement is blocking, so
				// a general message is shown.
				if(condition != null && !condition.IsFulfilled(gs)) {
					FloatingTextBillboard.CreateAsChild ("Level up to level " + condition.Parameter + " to unlock!", floatingTextLocation);
				} else {
					FloatingTextBillboard.CreateAsChild ("Play more to unlock!", floatingTextLocation);
				}
				return false;
			}
		} else {
			FloatingTextBillboard.CreateAsChild ("Reached max level!", floatingTextLocation);
			return false;
		}

		if (building.Contracts.IsBusy) {
			// Running contracts open a speedup popup that can resume the upgrade through
			// TryUpgradingImmediate.
			MenuManager.Instance.ShowMenu (SpeedupContractsPopup.Create (building, TryUpgradingImmediate, () => {
				FloatingTextBillboard.CreateAsChild ("Upgrade unavailable!\nWait for contracts to end.", floatingTextLocation);
			}), MenuManager.MenuDisplayMode.Instant);

			return false;
		}
		
		if (building.IsBusy) {
			FloatingTextBillboard.CreateAsChild ("Please wait for building activities to end.", floatingTextLocation);
			return false;
		}
	
		if (building.Contracts.Count > 0) {
			FloatingTextBillboard.CreateAsChild ("Pick up the remaining contracts before upgrading!", floatingTextLocation);
			return false;
		}

		return true;
	}
	
	public void OnInactiveUpgradeButtonClicked () {
		HideTutorialPointer (activeUpgradeButton.transform);
		HideTutorialPointer (inactiveUpgradeButton.transform);
		
		KillAllCellTouches ();

		// The inactive button goes on only when isUpgradable is false and the fresh check passes;
		// otherwise the check's own message is the only response.
		if (!isUpgradable && CheckIfUpgradableAndRespond ()) {
			TryUpgradingIndirect ();
		}
	}

	public void OnUpgradeButtonClicked () {
		HideTutorialPointer (activeUpgradeButton.transform);
		HideTutorialPointer (inactiveUpgradeButton.transform);
		
		KillAllCellTouches ();

		TryUpgradingIndirect ();
	}
	
	public void OnRightButtonClicked() {
		RefreshMenuForAnotherBuilding(GetNextBuilding(true));
	}
	
	public void OnLeftButtonClicked() {
		RefreshMenuForAnotherBuilding(GetNextBuilding(false));
	}
	
	public void OnBackButtonClicked() {
		Refresh ();
	}

	private void OnLastContractFinished () {
		PlayMenuSound();
	}
	
	// Helpers
	
	private FactoryBuildingController GetNextBuilding(bool forward)
	{
		// Only factory buildings are kept, picked by their type prefab path, and the menu's
		// building is expected to be among them.
		List<BusinessBuildingController> previousBuildings = LevelController.Instance.Grid.GetAllLevelObjectsWithType<BusinessBuildingController>();
		
		previousBuildings = previousBuildings.Where(b => b.Profile.TypePrefabName == "Buildings/BuildingTypePrefabs/FactoryBuildingPrefab").ToList();
		
		// With zero or one factory there is nowhere to switch to, so null is returned.
		if (previousBuildings.Count <= 1) {
			return null;
		}
		
		if (forward) {
			// Backward travel reuses the same forward walk over a list sorted in descending
			// ObjectId order.
			previousBuildings.Sort((x, y) => x.State.ObjectId.CompareTo(y.State.ObjectId));
		}
		else {
			previousBuildings.Sort((x, y) => - x.State.ObjectId.CompareTo(y.State.ObjectId));
		}
		
		// Stays 0 when the current building is not found in the list.
		int index = 0;
		for (int j = 0; j < previousBuildings.Count; ++j) {
			if (building == previousBuildings[j])
			{
				index = j;
				break;
			}
		}
		
		// Walks the list circularly from the building after the current one and returns the first
		// with no construction that is powered. With IDs 3, 7 and 9, current 7 and forward travel,
		// 9 is checked, then 3, and the walk stops on reaching 7 again.
		int nextIndex = (index + 1) % previousBuildings.Count;
		while (nextIndex != index)
		{
			if (previousBuildings[nextIndex].State.Construction == null && previousBuildings[nextIndex].State.IsPowered)
			{
				return previousBuildings[nextIndex] as FactoryBuildingController;
			}
			nextIndex = (nextIndex + 1) % previousBuildings.Count;
		}
		
		return null;
	}

	private void RefreshMenuForAnotherBuilding(FactoryBuildingController nextBuilding)
	{
		// A null building, as GetNextBuilding returns when there is no candidate, leaves the menu
		// unchanged.
		if (nextBuilding != null) {
			DisableFadingMode();
			
			FadeOutMenuSound();
			// The menu switches to the new building only after the camera has finished moving to
			// it.
			CamCinematicController.Instance.FocusOnBuilding (nextBuilding, false, false, cinematicHorizontalInterpolation: 1f, onTranslationFinished: () => {
				target = nextBuilding;
				building = nextBuilding;
				
				Refresh ();

				// The transition animation is triggered only when the animator's base layer is in
				// the Opened state.
				if (mainAnimator.GetCurrentAnimatorStateInfo(0).IsName("Opened")) {
					mainAnimator.SetTrigger("Transition");
				}
			}, duration: 0.6f);
		}
	}
	
	// ----------------------------------------------
	// Effects
	// ----------------------------------------------
	
	private void PlayMenuSound ()
	{
		// No menu sound starts while the building's contracts are busy.
		if (building.Contracts.IsBusy) {
			return;
		}
		
		AudioClip mainMenuSound = SoundLoader.SoundEffect (building.Profile.MenuSound);
		// The clip restarts only when it differs or a fade has lowered the volume; DOKill stops
		// any fade still running from FadeOutMenuSound.
		if (menuAudio.clip != mainMenuSound || menuAudio.volume < 1.0f) {
			menuAudio.DOKill ();
			menuAudio.volume = 1.0f;
			menuAudio.clip = mainMenuSound;
			menuAudio.Play ();
		}
	}
	
	private void FadeOutMenuSound ()
	{
		if (menuAudio.clip != null) {
			menuAudio.DOFade (0.0f, 0.8f);
		}
	}
	
	private void PlayTapSound ()
	{
		if (!string.IsNullOrEmpty(building.Profile.TapSound)) {
			SoundManager.Instance.PlaySoundEffect(building.Profile.TapSound, unique: true);
		}
	}
	
	// ----------------------------------------------
	// ExitMenu
	// ----------------------------------------------
	
	public override void ExitMenu ()
	{
		// Undoes what Initialize and Refresh set up: fading, tooltip, menu sound, background music
		// and billboards.
		DisableFadingMode();

		HideInfoSubmenu();

		FadeOutMenuSound ();
		
		SoundManager.Instance.FadeInBackgroundForMenus();
		
		MenuManager.Instance.BillboardManager.BillboardsVisible = true;
		
		base.ExitMenu ();
	}

	public override void DestroySelf ()
	{
		layout.LastContractFinished -= OnLastContractFinished;

		EventManager.Instance.Unsubscribe (this);
		base.DestroySelf ();
	}

	// ----------------------------------------------
	// Collectible Implementation
	// ----------------------------------------------

	public void MarkCollectible (int collectibleId)
	{
		// Picks the first unlocked cell whose contract reward contains the collectible; when none
		// does, an arrow points at the upgrade button.
		var cell = cells.Find(x => {
			return x.Contract != null && x.IsUnlocked && x.Contract.Reward.Info.Collectibles.ContainsKey(collectibleId);
		});

		if (cell != null) {
			cell.BounceCollectible ();
		} else {
			SetArrowOnUpgradeButton ();
		}
	}

	public void MarkContract (int contractId)
	{
		var cell = cells.Find(x => {
			return x.Contract != null && x.Contract.ProfileId == contractId;
		});
		
		if (cell != null) {
			cell.BounceCollectible ();
		}
	}

	/// <summary>
	/// Returns null when no cell shows the contract.
	/// </summary>
	public Transform GetCellForContract (int contractId)
	{
		for (int i = 0; i < cells.Count; ++i) {
			if (cells[i].Contract != null && cells[i].Contract.ProfileId == contractId) {
				return cells[i].transform;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Coroutine overload that waits the given number of seconds before creating the overlay.
	/// </summary>
	public IEnumerator CreateTutorialDragAndDropAnimation (int contractId, float delay)
	{
		yield return new WaitForSeconds (delay);
		CreateTutorialDragAndDropAnimation (contractId);
	}

	public ContractTutorialTooltip CreateTutorialDragAndDropAnimation (int contractId)
	{
		// An existing swiper for the same contract is returned unchanged. Otherwise a new one is
		// made for each matching cell, and the field keeps the last one.
		if (tutorialSwiper == null || tutorialSwiper.Target.Contract.ProfileId != contractId) {
			for (int i = 0; i < cells.Count; ++i) {
				if (cells[i].Contract != null && cells[i].Contract.ProfileId == contractId) {
					tutorialSwiper = ContractTutorialTooltip.Create(cells[i], flipped: true);
					tutorialSwiper.transform.SetParent(topLayerNode, worldPositionStays: false);

					SetInteractableAllCellsWithException (cells[i], false);

					CanvasGroup group = cells[i].GetComponent<CanvasGroup>();
					if (group == null) {
						group = cells[i].gameObject.AddComponent<CanvasGroup>();
					}

					// The highlighted cell ignores its parent canvas groups, so fading those
					// groups does not affect it. The kill method removes the added group again.
					group.ignoreParentGroups = true;
				}

			}
		
			return tutorialSwiper;
		}
		
		return tutorialSwiper;
	}
	
	/// <summary>
	/// Clears the swiper, re-enables the other cells, and removes the CanvasGroup from every cell
	/// that has one, including groups not added by the tutorial.
	/// </summary>
	public void KillTutorialDragAndDropAnimation ()
	{
		if (tutorialSwiper != null) {
			SetInteractableAllCellsWithException (tutorialSwiper.Target, true);
			Destroy (tutorialSwiper.gameObject);
			tutorialSwiper = null;
		}

		for (int i = 0; i < cells.Count; ++i) {
			CanvasGroup group = cells[i].GetComponent<CanvasGroup>();
			if (group != null) {
				group.ignoreParentGroups = false;
				Destroy(group);
			}
		}
	}

	public RectTransform CreateLongTapAnimation (int contractId)
	{
		// While an overlay already exists, it is returned and no new one is created.
		if (longTap == null) {
			for (int i = 0; i < cells.Count; ++i) {
				if (cells[i].Contract != null && cells[i].Contract.ProfileId == contractId) {
					
					longTap = Instantiate (Assets.Load<RectTransform> ("Menus/LongTap"), cells[i].transform.position, Quaternion.identity, topLayerNode);

					SetInteractableAllCellsWithException (cells[i], false);

					// Marks the cell's drag as taken over by the tutorial; KillLongTapAnimation
					// clears this on all cells.
					cells[i].DragHijacked = true;

					var group = cells[i].GetComponent<CanvasGroup>();
					if(group == null) {
						group = cells[i].gameObject.AddComponent<CanvasGroup>();
					}
					group.ignoreParentGroups = true;
				}
			}

			return longTap;
		}

		return longTap;
	}

	public void KillLongTapAnimation ()
	{
		if (longTap != null) {
			Destroy (longTap.gameObject);
			longTap = null;

			// A null exception re-enables every subscribed cell.
			SetInteractableAllCellsWithException (null, true);
		}
		
		for (int i = 0; i < cells.Count; ++i) {
			CanvasGroup group = cells[i].GetComponent<CanvasGroup>();
			if (group != null) {
				group.ignoreParentGroups = false;
				Destroy(group);
			}

			cells[i].DragHijacked = false;
		}
	}

	private void SetInteractableAllCellsWithException (ContractCell cell, bool isInteractable)
	{
		for (int i = 0; i < cells.Count; ++i) {
			// Only subscribed cells, the ones that RefreshCenter has shown at least once, are
			// changed; the excepted cell keeps its current state.
			if (cells[i].Subscribed && cells[i] != cell) {
				cells[i].enabled = isInteractable;
			}
		}
	}

	private void SetArrowOnUpgradeButton ()
	{
		// The arrow is parented to whichever upgrade button is visible, so clicking that button
		// can destroy it through HideTutorialPointer.
		cellPointer = TutorialArrow.Create();

		if (activeUpgradeButton.gameObject.activeSelf) {
			cellPointer.AnchorArrow(activeUpgradeButton.transform, TutorialArrow.ArrowDirection.Up, new Vector2(0, -100), TutorialArrow.ArrowColor.Yellow, false, 0f, false);
			cellPointer.transform.SetParent(activeUpgradeButton.transform);
		}

		if (inactiveUpgradeButton.gameObject.activeSelf) {
			cellPointer.AnchorArrow(activeUpgradeButton.transform, TutorialArrow.ArrowDirection.Up, new Vector2(0, -100), TutorialArrow.ArrowColor.Yellow, false, 0f, false);
			cellPointer.transform.SetParent(inactiveUpgradeButton.transform);
		}
	}
	
	// ----------------------------------------------
	// IEventListener implementation
	// ----------------------------------------------
	
	public List<EventSubscription> GetSubscriptions ()
	{
		// Slot collection and leftover collection are handled by the same method.
		return new List<EventSubscription>() {
			EventSubscription.Create(GameEvent.ContractFinished, OnContractFinished),
			EventSubscription.Create(GameEvent.ContractSlotCollected, OnContractCollected),
			EventSubscription.Create(GameEvent.ContractLeftoversCollected, OnContractCollected)
		};
	}

	private void OnContractFinished (EventData data)
	{
		RefreshUpgradability();
		SetUpgradeButtonImageActive(true);
	}

	private void OnContractCollected(EventData data)
	{
		// The reward animation plays only when the event belongs to the building on screen; the
		// upgrade button is refreshed either way.
		if (data.Get<long>("objectId") == this.building.State.ObjectId) {
			layout.DisplayRewardAnimationOnSpeedup(data.Get<ResourceDictionary>("resources"));
		}	

		RefreshUpgradability();
		SetUpgradeButtonImageActive(true);
	}
}
