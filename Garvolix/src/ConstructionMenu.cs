/*
 * Drives an in-game construction menu: for one category it builds a page of building cells for
 * each subcategory, switches pages with a slide animation, and hands a chosen building to a
 * BuildingConstructionManager for placement. The static Create methods fill Properties and
 * contentMap, which Initialize and the layout code then read. Initialize wraps each root building
 * of the category in a BuildingMenuObject, groups these by subcategory in menuObjects and sorts
 * them, and SetupBuildingLayout creates or reuses one cell per object on the matching page.
 * Dropping a building sets editModeEntered, which blocks exit taps and page switches until the
 * manager's ConstructionCompleted event runs ResetMenu to refresh, resort and deselect. ExitMenu
 * stops coroutines, kills the tweens tagged with this menu and unsubscribes the tap and manager
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ConstructionMenu : BaseMenu
{
    /// <summary>
    /// Inactive prototype that SetupBuildingLayout clones once per building, under the content of
    /// that building's subcategory page.
    /// </summary>
    [Header("Construction Menu")]
    [SerializeField]
    private ConstructionMenuCell templateCell;

    /// <summary>
    /// Prototype page; Get(category) clones it once per subcategory as a sibling and then
    /// deactivates it.
    /// </summary>
    [SerializeField]
    private ConstructionMenuContent templateContent;

    /// <summary>
    /// Set to alpha 0 while a building is selected for placement and back to 1 one frame after
    /// deselection.
    /// </summary>
    [SerializeField]
    private CanvasGroup contentCanvas;

    [SerializeField]
    private GameObject contentHolder;

    [SerializeField]
    private TooltipComponent Tooltip;

	[SerializeField]
	private ConstructionMenuSidePicker picker;

    [Header("Construction Info")]
	[SerializeField]
	private GameObject constructionInfo;

    [SerializeField]
    private Text buildingNameLabel;

    [SerializeField]
    private Text buildingCostInfo;

    [SerializeField]
    private ResourceLayout buildingCostLayout;

    [Header("Region Header")]
    [SerializeField]
    private Animator regionHeaderAnimator;

    [SerializeField]
    private Image regionHeaderIcon;

    [SerializeField]
    private Text regionHeaderLabel;

    [Header("Category Header")]
	[SerializeField]
	private RectTransform categoryHeader;

    [SerializeField]
    private Text headerLabel;

    [SerializeField]
    private Text subHeaderLabel;

    /// <summary>
    /// Anchored X offsets applied by SpecialSetupForOrientation when the menu runs in iPhone X
    /// compatibility mode.
    /// </summary>
    [Header("iPhone X Adjustments")]
    [SerializeField]
    private RectTransform[] rightOffsetItems;

    [SerializeField]
    private RectTransform[] leftOffsetItems;

    private BuildingConstructionManager buildingManager;
    private TransactionManager transactionManager;
    private CityManager cityManager;
    private GameState gameState;
    private HudMainMenu hud;
    private IComparer<BuildingMenuObject> menuSorter;

    /// <summary>
    /// Menu objects keyed by subcategory; a key exists only once Initialize has added at least one
    /// building to it.
    /// </summary>
    private readonly Dictionary<ConstructionMenuSubcategory, List<BuildingMenuObject>> menuObjects = new Dictionary<ConstructionMenuSubcategory, List<BuildingMenuObject>>();
    /// <summary>
    /// One page per subcategory of the current category, rebuilt each time Get(category) runs.
    /// </summary>
    private readonly Dictionary<ConstructionMenuSubcategory, ConstructionMenuContent> contentMap = new Dictionary<ConstructionMenuSubcategory, ConstructionMenuContent>();
    /// <summary>
    /// True while a building is selected for placement; it turns AutoClose off, so StateOfHUD
    /// becomes ShowTop.
    /// </summary>
    private bool buildingSelected;
	private bool autoclose = true;
    /// <summary>
    /// Set when a building is dropped on the level and cleared in ResetMenu; while true, exit taps,
    /// page switches and page rebuilds in Refresh are ignored.
    /// </summary>
    private bool editModeEntered;

    public ConstructionMenuProperties Properties;

    public override bool AutoClose => autoclose && !buildingSelected;
    public override HUDState StateOfHUD => AutoClose ? HUDState.HideAll : HUDState.ShowTop;

    /// <summary>
    /// ToggleHeader maps TypeHeaderShown to the menu's own animator and PositionHeaderShown to the
    /// region header animator; AllHeadersHidden clears both flags.
    /// </summary>
    private enum ConstructionMenuHeaderStatus
    {
        AllHeadersHidden,
        TypeHeaderShown,
        PositionHeaderShown
    }

    /// <summary>
    /// Snapshot of one root building's menu state. The constructor computes all fields, and
    /// RefreshForBuildings recomputes all of them except Condition,
    /// ConditionBuildingRequirementLevel and Subcategory.
    /// </summary>
    public class BuildingMenuObject
    {
        public readonly BuildingProfile Profile;
        public ICondition Condition;
        public int ConditionBuildingRequirementLevel;
        public bool IsUnlocked;
        public bool IsBuildable;
        public bool IsMaxAmountReached;
        public bool IsMaxPlotAmountReached;
        public int UnlockLevel;
        public ResourceDictionary Cost;
        public bool IsHidden;
        public ConstructionMenuSubcategory Subcategory;

        public BuildingMenuObject(BuildingProfile profile, GameProfile gameProfile, GameState state, TransactionManager manager)
        {
            Profile = profile;
            Init(gameProfile, state, manager);
        }

        private void Init(GameProfile gameProfile, GameState state, TransactionManager manager)
        {
            // A building already in storage counts as unlocked and, if it has a cost, as buildable
            // whatever the requirements and funds, because it is being placed again rather than
            // bought.
            bool alreadyPlaced = state.LevelState.ExistsInStorage(Profile.ProfileId);
            int existingAmount = state.LevelState.AmountOfBuildingsWithBaseProfileId(Profile.ProfileId);
            // Example: a maximum of 3 at the current player level with 3 already built gives
            // amountLeft 0, so IsMaxAmountReached is true.
            int amountLeft = Profile.GetMaximumAmount(state.PlayerState.Level) - existingAmount;
            IsMaxAmountReached = amountLeft <= 0;
            IsMaxPlotAmountReached = false;
            // Only buildings with an opening cost are checked against the per-level plot limit;
            // for all others the flag stays false.
            if (Profile.HasOpeningCost)
            {
                IsMaxPlotAmountReached = state.LevelState.GetAmountOfPlots() >= Parameters.Instance.GetMaximumPlotsForLevel(state.PlayerState.Level);
            }

            // The placement cost depends on how many copies already exist, so each extra copy can
            // be priced differently.
            Cost = Profile.Cost.GeneratePlacement(existingAmount);

            // Calculate and set buildable state
            bool canAfford = manager.CanTake(Cost);

            // Reward buildings ignore the amount cap and instead need the player to afford them;
            // other buildings ignore funds here and are blocked only by the cap.
            if (Profile.IsReward)
            {
                IsUnlocked = Profile.Requirement.IsFulfilled() && canAfford;
            }
            else
            {
                IsUnlocked = Profile.Requirement.IsFulfilled() && !IsMaxAmountReached;
            }

            IsUnlocked = alreadyPlaced || IsUnlocked;
            if (IsUnlocked)
            {
                // A cost with neither gold nor stars is buildable as soon as the building is
                // unlocked; otherwise the player must afford it unless the building is already
                // placed.
                if (Cost.Gold > 0 || Cost.Stars > 0)
                {
                    IsBuildable = canAfford || alreadyPlaced;
                }
                else
                {
                    IsBuildable = true;
                }
            }

            // When the level requirement is met but the cap is reached, UnlockLevel shows the next
            // level that raises the cap. Example: requirement 5, player level 8 and cap reached
            // gives the level from GetNextAmountIncreaseLevel; requirement 10 at level 8 gives 10.
            int currentLevelRequirement = Profile.Requirement.GetConditionByType<LevelCondition>(ConditionType.Level);
            if (currentLevelRequirement <= state.PlayerState.Level && IsMaxAmountReached)
            {
                UnlockLevel = Profile.GetNextAmountIncreaseLevel(state.PlayerState.Level);
            }
            else
            {
                UnlockLevel = currentLevelRequirement;
            }

            // Only the first requirement condition is kept for display. When it is a
            // BuildingUpgradedCondition, the level requirement of the building it depends on is
            // looked up in the game profile.
            if (!Profile.Requirement.IsEmpty)
            {
                Condition = Profile.Requirement.Conditions[0];

                var condition = Condition as BuildingUpgradedCondition;

                if (condition != null)
                {
                    var dependencyProfile = gameProfile.GetProfile<BuildingProfile>(condition.buildingId);
                    ConditionBuildingRequirementLevel = dependencyProfile.Requirement.GetConditionByType<LevelCondition>(ConditionType.Level);
                }
            }

            // Buildings flagged as hidden in the menu still appear once a copy sits in storage.
            IsHidden = Profile.IsHiddenInMenu && !alreadyPlaced;

            Subcategory = ConstructionMenuCategoryUtil.GetMenuSubcategory(Profile);
        }

        /// <summary>
        /// Recomputes the state that changes as buildings are placed and resources spent;
        /// SetupBuildingLayout calls it for every object before it sets up that object's cell.
        /// </summary>
        public void RefreshForBuildings(GameState state, TransactionManager manager)
        {
            bool alreadyPlaced = state.LevelState.ExistsInStorage(Profile.ProfileId);
            int existingAmount = state.LevelState.AmountOfBuildingsWithBaseProfileId(Profile.ProfileId);
            int amountLeft = Profile.GetMaximumAmount(state.PlayerState.Level) - existingAmount;
            IsMaxAmountReached = amountLeft <= 0;
            IsMaxPlotAmountReached = false;
            if (Profile.HasOpeningCost)
            {
                IsMaxPlotAmountReached = state.LevelState.GetAmountOfPlots() >= Parameters.Instance.GetMaximumPlotsForLevel(state.PlayerState.Level);
            }

            Cost = Profile.Cost.GeneratePlacement(existingAmount);

            // Calculate and set buildable state
            bool canAfford = manager.CanTake(Cost);
            
			if (Profile.IsReward)
			{
				IsUnlocked = Profile.Requirement.IsFulfilled() && canAfford;
			}
			else
			{
				IsUnlocked = Profile.Requirement.IsFulfilled() && !IsMaxAmountReached;
			}

			IsUnlocked = alreadyPlaced || IsUnlocked;
			if (IsUnlocked)
			{
				if (Cost.Gold > 0 || Cost.Stars > 0)
				{
					IsBuildable = canAfford || alreadyPlaced;
				}
				else
				{
					IsBuildable = true;
				}
			}

            int currentLevelRequirement = Profile.Requirement.GetConditionByType<LevelCondition>(ConditionType.Level);
            if (currentLevelRequirement <= state.PlayerState.Level && IsMaxAmountReached)
            {
                UnlockLevel = Profile.GetNextAmountIncreaseLevel(state.PlayerState.Level);
            }
            else
            {
                UnlockLevel = currentLevelRequirement;
            }

            IsHidden = Profile.IsHiddenInMenu && !alreadyPlaced;
        }
    }

    /// <summary>
    /// Selection state for one open category: its fixed, ordered subcategory list, the index of the
    /// current one and the building to focus or lock the menu on.
    /// </summary>
    [Serializable]
    public class ConstructionMenuProperties
    {
        public readonly ConstructionMenuCategory Category;
        public readonly List<ConstructionMenuSubcategory> Subcategories;
        public int SelectedBuilding;
        public bool BlockMenu;
        /// <summary>
        /// Optional callbacks run with the selected building's cell when GoToBuilding(content,
        /// immediate) finds it.
        /// </summary>
        public Action<ConstructionMenuCell> ShowArrow;
        public Action<ConstructionMenuCell> ShowShadow;

        /// <summary>
        /// Index into Subcategories; it stays 0, the first subcategory, until Select is called with
        /// a listed value.
        /// </summary>
        private int index;

        public ConstructionMenuProperties(ConstructionMenuCategory category, List<ConstructionMenuSubcategory> subcategories)
        {
            Category = category;
            Subcategories = subcategories;
        }

        /// <summary>
        /// Falls back to None when the list is empty or shorter than the index.
        /// </summary>
        public ConstructionMenuSubcategory Current => (Subcategories.Count > index) ? Subcategories[index] : ConstructionMenuSubcategory.None;

        public void Select(ConstructionMenuSubcategory newCategory)
        {
            // Subcategories not in the list are ignored, so the current one stays as it was.
            if (Subcategories.Contains(newCategory)) index = Subcategories.IndexOf(newCategory);
        }

        /// <summary>
        /// Clears the blocking flag and both callbacks; it leaves the category, subcategories and
        /// selected building untouched.
        /// </summary>
        public void CleanUp()
        {
            BlockMenu = false;
            ShowArrow = null;
            ShowShadow = null;
        }
    }

    /// <summary>
    /// Loads the menu and caches the HUD, which Initialize and SetBuildingSelected use.
    /// </summary>
    private static ConstructionMenu StandardCreate()
    {
        var menu = Load<ConstructionMenu>();
        menu.hud = (HudMainMenu)MenuManager.Instance.HudMenu;
        return menu;
    }

    public static ConstructionMenu CreateOnSubcategory(ConstructionMenuSubcategory type)
    {
        ConstructionMenu menu = StandardCreate();
        menu.Properties = menu.Get(type);
        return menu;
    }

    public static ConstructionMenu CreateOnCategory(ConstructionMenuCategory type)
    {
        ConstructionMenu menu = StandardCreate();
        menu.Properties = menu.Get(type);
        return menu;
    }

    /// <summary>
    /// Opens the building's subcategory and preselects the building, so SetupBuildingLayout scrolls
    /// to its cell once the cell exists.
    /// </summary>
    public static ConstructionMenu CreateOnBuilding(BuildingProfile building)
    {
        ConstructionMenu menu = StandardCreate();
        menu.Properties = menu.Get(ConstructionMenuCategoryUtil.GetMenuSubcategory(building));
        menu.Properties.SelectedBuilding = building.ProfileId;
        return menu;
    }
    
    protected override void Initialize()
    {
        // Properties must already be set by a Create method, since the picker and the building
        // lookup both read its category and subcategories.
        hud.ConstructionPanel.ConstructionMenuShown(Properties.Category);

        picker.Init(Properties.Category, Properties.Subcategories, Properties.Current);

        transactionManager = TransactionManager.Instance;
	    gameState = GameState.Instance;
        cityManager = GameController.Instance.CityManager;
        cityManager.ShouldDisplayConstructionMark = false;
        menuSorter = new ConstructionMenuUtils.SimplifiedConstructionMenuSorter(gameState);

        GameProfile gameProfile = GameProfile.Instance;

		// Only root profiles are listed. A profile hidden in the menu still gets an object when a
		// copy sits in storage, which matches the IsHidden rule in BuildingMenuObject.
		var buildings = hud.ConstructionPanel.GetBuildings()[Properties.Category];
        foreach (var profile in buildings)
        {
            if (!profile.IsRoot) continue;

            if (!profile.IsHiddenInMenu || gameState.LevelState.ExistsInStorage(profile.ProfileId))
            {
                BuildingMenuObject obj = new BuildingMenuObject(profile, gameProfile, gameState, transactionManager);

                if (!menuObjects.ContainsKey(obj.Subcategory))
                {
                    menuObjects.Add(obj.Subcategory, new List<BuildingMenuObject>());
                }

                menuObjects[obj.Subcategory].Add(obj);
            }
        }

	    templateCell.gameObject.SetActive(false);
        // Tapping the level outside the menu closes it through OnExitAreaClicked until
        // DisableExit, GoToBuilding with BlockMenu or ExitMenu removes this handler.
        LevelTouchController.Instance.LevelTap += OnExitAreaClicked;

        // Init manager
        buildingManager = new BuildingConstructionManager();
        // A completed or cancelled placement comes back through ResetMenu with the accept flag.
        buildingManager.ConstructionCompleted += ResetMenu;
        buildingManager.ConstructionValidityChanged += OnConstructionValidityChanged;

        // Build menu
        SortMenuObjects();
        // Sorting comes before layout because SetupBuildingLayout adds new cells in list order.
        SetupCategory(Properties);

        // The orientation handler is added only in compatibility mode, and OnDestroy removes it
        // under the same check. It is applied once at once with the last known orientation.
        if (MenuManager.Instance.IsIphoneXCompatibilityMode)
        {
            DeviceOrientationReporter.OrientationChanged += SpecialSetupForOrientation;
            SpecialSetupForOrientation(MenuManager.Instance.OrientationReporter.LastRelevantOrientation);
        }
    }

    /// <summary>
    /// The Road category has no building list: the menu closes and the road relocation menu opens
    /// instead. For any other category, every page has its scroll reset and only the current
    /// subcategory's page stays active before the cells are built.
    /// </summary>
    private void SetupCategory(ConstructionMenuProperties type, bool animate = true)
    {
		if (type.Category == ConstructionMenuCategory.Road)
		{
			ExitMenu();
			MenuManager.Instance.ShowMenu(RoadRelocationMenu.Create(null), MenuManager.MenuDisplayMode.Instant);
		}
		else
		{
			ToggleHeader(ConstructionMenuHeaderStatus.TypeHeaderShown);
            Properties = type;

            headerLabel.text = GetHeaderString(Properties.Category);
            subHeaderLabel.text = GetSubHeaderString(Properties.Current);

            LevelController.Instance.EnterEditingMode(null);

            constructionInfo.gameObject.SetActive(false);
            contentHolder.gameObject.SetActive(true);
            foreach (var pair in contentMap)
            {
                pair.Value.ScrollRect.normalizedPosition = Vector2.zero;
                pair.Value.SetActive(pair.Key == type.Current);
            }

			StartCoroutine(SetupBuildingLayout(animate));
		}
    }

    /// <summary>
    /// Coroutine that fills every page, not only the current one. Each subcategory needs an entry
    /// in both contentMap and menuObjects, or the dictionary lookup throws KeyNotFoundException.
    /// </summary>
    private IEnumerator SetupBuildingLayout(bool animate = true)
    {
        foreach (var subcategory in Properties.Subcategories)
        {
            ConstructionMenuContent currentContent = contentMap[subcategory];

            // Iterates a copy, so changes to the stored list while the coroutine is suspended
            // leave this enumeration as it was.
            List<BuildingMenuObject> menuObjectsCopy = new List<BuildingMenuObject>(menuObjects[subcategory]);
            int counter = 0;
            foreach (var menuObject in menuObjectsCopy)
            {
				menuObject.RefreshForBuildings(gameState, transactionManager);
                bool waitFrame = false;

                ConstructionMenuCell cell;
                // Cells are kept by profile id and reused on later rebuilds; only new cells make
                // the current page wait a frame.
                if (!currentContent.BuildingCells.TryGetValue(menuObject.Profile.ProfileId, out cell))
                {
                    cell = Instantiate(templateCell, currentContent.Content);
                    currentContent.BuildingCells.Add(menuObject.Profile.ProfileId, cell);
                    cell.ParentContent = currentContent;
                    waitFrame = true;
                }

                cell.Setup(this, menuObject, gameState);
                cell.gameObject.SetActive(!menuObject.IsHidden);
                // With BlockMenu set, every cell except the selected building's is blocked.
                cell.Blocked = Properties.BlockMenu && !(Properties.SelectedBuilding == menuObject.Profile.ProfileId);

                // Only the first six cells pop in, each one 0.05 s later than the one before: cell
                // 0 starts at 0.1 s and cell 5 at 0.35 s.
                if (animate && counter < 6)
                {
                    cell.transform.localScale = Vector3.zero;
                    cell.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack).SetDelay(0.1f + 0.05f * counter);
                }

                counter++;

                // Waiting for the end of the frame after a new cell on the visible page lets it be
                // scrolled to before GoToBuilding runs.
                if (waitFrame && subcategory == Properties.Current)
                {
                    yield return new WaitForEndOfFrame();
                }

                if (subcategory == Properties.Current && cell.MenuObject.Profile.ProfileId == Properties.SelectedBuilding)
                {
                    GoToBuilding(currentContent, false);
                }

	            // The counter is already incremented here, so OnScroll runs after each of the
	            // first five cells only (counter 1 to 5).
	            if (counter < 6)
	            {
		            contentMap[subcategory].OnScroll();
	            }
            }

			// StartCoroutine needs an active GameObject, so the select or deselect step is skipped
			// when the menu is inactive.
			if (gameObject.activeInHierarchy)
			{
				StartCoroutine(PostContentInit(subcategory));
			}
		}

		EventManager.Instance.CallEvent(EventData.Create(GameEvent.CategoryTabOpened).Add("objectType", Properties.ToString()));
    }

    /// <summary>
    /// Waits one frame, then marks each page selected or deselected against the subcategory current
    /// at that point, so a switch made in between is respected.
    /// </summary>
    private IEnumerator PostContentInit(ConstructionMenuSubcategory subcategory)
	{
		yield return null;

		if (subcategory == Properties.Current)
		{
			contentMap[subcategory].OnSelected();
		}
		else
		{
			contentMap[subcategory].OnDeselected();
		}
	}

	public void OnCategoryChanged(ConstructionMenuSubcategoryCell cell)
	{
		SwitchSubcategory(cell.Subcategory);
	}
	
	public void OnAcceptConstructionClicked()
	{
		// Leave edit mode
		if (buildingManager != null && buildingManager.IsCurrentPositionLegal())
		{
			buildingManager.Exit(true);
		}
	}

	public void OnAreaWarningClicked()
	{
		// Move camera to region
		buildingManager.PositionCameraWithinRegion();
	}

	/// <summary>
	/// Ignored while a building is being placed. Otherwise it marks the pointer event used, plays
	/// the close sound and exits the menu.
	/// </summary>
	private void OnExitAreaClicked(PointerEventData data)
	{
        if (editModeEntered) return;
		data.Use();
		SoundManager.Instance.PlaySoundEffect("mycity_hud_close_build_menu");
		ExitMenu();
	}

	private void OnConstructionValidityChanged(bool isValid)
	{
		// The region warning header shows only when the position is invalid, lies outside the
		// region bounds and the target region is displayed; any other change hides both headers.
		bool showWarningHeader = !isValid
		                         && !buildingManager.IsCurrentPositionWithinRegionBounds()
		                         && buildingManager.IsTargetRegionDisplayed;

		ToggleHeader(showWarningHeader ? ConstructionMenuHeaderStatus.PositionHeaderShown : ConstructionMenuHeaderStatus.AllHeadersHidden);
	}

    private void SpecialSetupForOrientation(DeviceOrientation orientation)
    {
        // LandscapeLeft moves left items to x = 80 and LandscapeRight moves right items to x =
        // -80; every other orientation puts both groups at x = 0. Y is kept and null entries are
        // skipped.
        float left = orientation == DeviceOrientation.LandscapeLeft ? 80 : 0;
        float right = orientation == DeviceOrientation.LandscapeRight ? -80 : 0;

        foreach (var leftOffset in leftOffsetItems)
        {
            if (leftOffset != null)
                leftOffset.anchoredPosition = new Vector2(left, leftOffset.anchoredPosition.y);
        }

        foreach (var rightOffset in rightOffsetItems)
        {
            if (rightOffset != null)
                rightOffset.anchoredPosition = new Vector2(right, rightOffset.anchoredPosition.y);
        }
    }

	/// <summary>
	/// Searches only the current page. On a hit it scrolls to the cell and, when blockMenu is true,
	/// blocks every other cell on that page. The picker's blocked state is set to blockMenu on a
	/// hit, which can also unblock it; on a miss nothing changes and false is returned.
	/// </summary>
	public bool GoToBuilding(int building, bool blockMenu, out ConstructionMenuCell cell)
    {
        if (contentMap[Properties.Current].GetCell(building, out cell))
        {
            Utility.AnimatedSnapTo(contentMap[Properties.Current].ScrollRect, cell.Transform, 0.75f, new Vector2(500, 0));

            if (blockMenu)
            {
                foreach (var content in contentMap[Properties.Current].BuildingCells)
                {
                    if (content.Value != cell)
                    {
                        content.Value.Blocked = true;
                    }
                }
            }
            picker.Blocked = blockMenu;
            return true;
		}

        return false;
    }

    /// <summary>
    /// Scrolls to Properties.SelectedBuilding on the given page. With BlockMenu set it also removes
    /// the exit tap handler, so the menu can't be closed by tapping the level, and then passes the
    /// cell to the arrow and shadow callbacks.
    /// </summary>
    private void GoToBuilding(ConstructionMenuContent content, bool immediate)
	{
		if (content.GetCell(Properties.SelectedBuilding, out ConstructionMenuCell cell))
		{
			if (immediate)
			{
				Utility.SnapTo(content.ScrollRect, cell.Transform, new Vector2(500, 0));
			}
			else
			{
				Utility.AnimatedSnapTo(content.ScrollRect, cell.Transform, 0.75f, new Vector2(500, 0));
			}
			if (Properties.BlockMenu)
			{
				LevelTouchController.Instance.LevelTap -= OnExitAreaClicked;
			}

            picker.Blocked = Properties.BlockMenu;

            Properties.ShowArrow?.Invoke(cell);
            Properties.ShowShadow?.Invoke(cell);
		}
	}

    /// <summary>
    /// Looks only on the current page; an unknown id does nothing.
    /// </summary>
    public void ForceShowTooltip(int profileId)
    {
        if (contentMap[Properties.Current].GetCell(profileId, out ConstructionMenuCell cell))
        {
            cell.ForceShowTooltip();
        }
    }

    public void ShowTooltip(BuildingProfile profile, Transform holder)
	{
		Tooltip.Open(profile, holder);
	}

	/// <summary>
	/// Compares profile references: a second request for the building whose tooltip is open closes
	/// it, and any other building reopens the tooltip for that building.
	/// </summary>
	public void ShowOrToggleTooltip(BuildingProfile profile, Transform holder)
	{
		if (Tooltip.IsOpened && Tooltip.TargetBuilding == profile)
		{
			HideTooltip();
		}
		else
		{
			ShowTooltip(profile, holder);
		}
	}

	/// <summary>
	/// Puts the tooltip back under the menu's own transform, keeping local values;
	/// SwitchSubcategory calls it before each page change.
	/// </summary>
	public void ResetTooltip()
    {
        Tooltip.Reset();
		Tooltip.transform.SetParent(transform, false);
	}

	public void HideTooltip()
	{
		Tooltip.Close();
	}

    /// <summary>
    /// Changes only the selected index; the visible pages stay as they are until SetupCategory or
    /// Refresh runs.
    /// </summary>
    public void SetSubcategory(ConstructionMenuSubcategory category)
    {
	    Properties.Select(category);
    }

    /// <summary>
    /// Selecting fades the whole content canvas out, shows the building name and either its cost
    /// (not yet placed) or the cost info object (already placed), and fills the region header.
    /// Deselecting brings back the type header and content holder and restores the canvas alpha one
    /// frame later.
    /// </summary>
    private void SetBuildingSelected(bool selected, int profileId = 0)
    {
	    buildingSelected = selected;
        Properties.SelectedBuilding = profileId;
		hud.SetUpperHUDHidden(selected);
		constructionInfo.gameObject.SetActive(selected);

		if (selected && profileId > 0)
		{
            EventManager.Instance.CallEvent(EventData.Create(GameEvent.BuildingSelectedInMenu).Add("profileId", profileId));

			contentCanvas.alpha = 0;
            // Find returns the first match across all groups.
            BuildingMenuObject obj = Find(profileId);
            bool alreadyPlaced = gameState.LevelState.ExistsInStorage(profileId);

			buildingNameLabel.text = obj.Profile.Name;
			buildingCostLayout.gameObject.SetActive(!alreadyPlaced);
			buildingCostInfo.gameObject.SetActive(alreadyPlaced);
			regionHeaderLabel.text = string.Format("required position - {0}", obj.Profile.Region.Name);
			regionHeaderIcon.sprite = obj.Profile.Region.Icon;
			if (!alreadyPlaced)
			{
				buildingCostLayout.InitWithCost(obj.Cost);
			}
		}
		else
		{
			ToggleHeader(ConstructionMenuHeaderStatus.TypeHeaderShown);
			contentHolder.gameObject.SetActive(true);

			ExecuteNextFrame(() => contentCanvas.alpha = 1);
		}

		// The chosen cell is hidden through its CanvasGroup while selected and made visible again
		// on deselection, matched by the same profile id.
		if (contentMap[Properties.Current].GetCell(profileId, out ConstructionMenuCell cell))
		{
			CanvasGroup cg = cell.GetComponent<CanvasGroup>();
			if (cg != null)
			{
				cg.alpha = selected ? 0 : 1;
			}
		}

		picker.RefreshIcons();
    }

    /// <summary>
    /// Handler for ConstructionCompleted. When accepted, it rebuilds the pages without animation,
    /// resorts the lists, moves the placed building's cell to its new sorted position and jumps
    /// straight to it if more copies can be built; when cancelled, it only asks the current page to
    /// refresh.
    /// </summary>
    private void ResetMenu(bool isAccepted)
    {
        editModeEntered = false;
        if (isAccepted)
        {
            SetupCategory(Properties, false);
            
			// Reads SelectedBuilding before it is cleared further down; group is the list that
			// holds the object, so its index after sorting is the new sibling position.
			BuildingMenuObject obj = Find(Properties.SelectedBuilding, out List<BuildingMenuObject> group);
            if (obj != null)
            {
                SortMenuObjects();
                if (contentMap[Properties.Current].GetCell(Properties.SelectedBuilding, out ConstructionMenuCell cell))
                {
                    cell.transform.SetSiblingIndex(group.IndexOf(obj));
                }

                if (!obj.IsMaxAmountReached)
                {
                    GoToBuilding(contentMap[Properties.Current], true);
                    contentMap[Properties.Current].OnScroll();
                }
            }
        }
        else
        {
            contentMap[Properties.Current].OnRefreshNeeded();
        }
        
        if (Properties.Category != ConstructionMenuCategory.Road)
        {
            // Road is skipped because SetupCategory opens a separate menu for it. The profile id
            // is passed so the cell's alpha is restored; SelectedBuilding is set to 0 only after
            // this call.
            SetBuildingSelected(false, Properties.SelectedBuilding);
        }

        foreach (var content in contentMap[Properties.Current].BuildingCells)
        {
            content.Value.InvalidateTap();
        }
       
        Properties.SelectedBuilding = 0;

        // Editing mode is entered again only while the building list is visible.
        if (contentHolder.gameObject.activeSelf)
        {
            LevelController.Instance.EnterEditingMode(null);
        }
    }

    /// <summary>
    /// Refused while placing a building or while the picker is blocked. Example: moving from index
    /// 0 to index 2 is forward, so change = -300; the old page slides to y = -300 and fades out
    /// while the new page starts at y = +300, transparent, and moves to y = 0. Going back reverses
    /// both signs.
    /// </summary>
    private void SwitchSubcategory(ConstructionMenuSubcategory subcategory)
	{
		if (editModeEntered)
		{
			return;
		}

		if (picker.Blocked)
		{
			return;
		}

		ResetTooltip();
        int nextIndex = Properties.Subcategories.IndexOf(subcategory);
        int currentIndex = Properties.Subcategories.IndexOf(Properties.Current);
        bool forward = nextIndex > currentIndex;

        ConstructionMenuContent next = contentMap[subcategory];
		ConstructionMenuContent current = contentMap[Properties.Current];

		float duration = 0.25f;
		float change = 300 * (forward ? -1 : 1);
		float startOffset = -change;

		// Setup pages
		next.SetActive(true);
		next.CanvasGroup.alpha = 0;
		next.Transform.anchoredPosition = next.Transform.anchoredPosition.SetY(startOffset);

		// Change category
        SetSubcategory(subcategory);
		
		// Tagging both sequences with this menu lets ExitMenu stop them with DOTween.Kill(this).
		Sequence s = DOTween.Sequence().SetId(this);
		s.Append(current.Transform.DOAnchorPosY(change, duration).SetEase(Ease.InSine));
		s.Join(current.CanvasGroup.DOFade(0, duration).SetEase(Ease.OutSine));
		s.Join(next.Transform.DOAnchorPosY(0, duration));
		s.Join(next.CanvasGroup.DOFade(1, duration).SetEase(Ease.InSine));
		s.AppendCallback(Refresh);

		// Animate category title
		Sequence header = DOTween.Sequence().SetId(this);
		header.Append(categoryHeader.DOScaleY(0, duration).SetEase(Ease.InBack));
		header.Append(categoryHeader.DOScaleY(1, duration).SetEase(Ease.OutBack));
		header.Join(subHeaderLabel.rectTransform.DOAnchorPosX(0, duration).SetEase(Ease.InOutSine));

        picker.SetSelected(subcategory);

		EventManager.Instance.CallEvent(GameEvent.MenuChanged);
	}

	/// <summary>
	/// Runs when the page slide ends: it moves the subheader to x = -50 and rebuilds the pages
	/// unless a building is being placed.
	/// </summary>
	private void Refresh()
	{
		subHeaderLabel.rectTransform.anchoredPosition = subHeaderLabel.rectTransform.anchoredPosition.SetX(-50);

        if (!editModeEntered)
        {
            SetupCategory(Properties, false);
        }
	}

	/// <summary>
	/// All groups are sorted with the same comparer, built from the game state in Initialize.
	/// </summary>
	private void SortMenuObjects()
	{
		foreach (var group in menuObjects)
        {
            group.Value.Sort(menuSorter);
        }
	}

    private BuildingMenuObject Find(int profileId)
    {
        foreach (var group in menuObjects)
        {
            foreach (var obj in group.Value)
            {
                if (obj.Profile.ProfileId == profileId)
                {
                    return obj;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as Find(int), also returning the list that holds the match; both results are
    /// null when nothing matches.
    /// </summary>
    private BuildingMenuObject Find(int profileId, out List<BuildingMenuObject> group)
    {
        foreach (var sub in menuObjects)
        {
            foreach (var obj in sub.Value)
            {
                if (obj.Profile.ProfileId == profileId)
                {
                    group = sub.Value;
                    return obj;
                }
            }
        }
        group = null;
        return null;
    }

    /// <summary>
    /// Clears contentMap and clones one page per subcategory of the category. Each page is named
    /// after its subcategory, and the template is then deactivated.
    /// </summary>
    private ConstructionMenuProperties Get(ConstructionMenuCategory category)
    {
        contentMap.Clear();

        List<ConstructionMenuSubcategory> subcategories = ConstructionMenuCategoryUtil.ToMenuSubCategories(category);
        
        foreach (ConstructionMenuSubcategory subcategory in subcategories)
        {
            var content = Instantiate(templateContent, templateContent.transform.parent);
            contentMap.Add(subcategory, content);
	        content.gameObject.name = subcategory.ToString();
        }

        templateContent.SetActive(false);
        return new ConstructionMenuProperties(category, subcategories);
    }

    /// <summary>
    /// Builds the pages for the subcategory's parent category and preselects the subcategory;
    /// Select ignores it if the category's list does not contain it.
    /// </summary>
    private ConstructionMenuProperties Get(ConstructionMenuSubcategory subcategory)
    {
        var cat = Get(ConstructionMenuCategoryUtil.ToMenuCategory(subcategory));
        cat.Select(subcategory);
        return cat;
    }

	public void SetAutoclose(bool value)
	{
		autoclose = value;
	}

	public void DisableExit()
	{
		LevelTouchController.Instance.LevelTap -= OnExitAreaClicked;
	}

	public void DisableContentHolder()
	{
		contentHolder.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides the headers, hands the building and position to the construction manager, then selects
	/// it. editModeEntered is set last and stays true until ResetMenu runs.
	/// </summary>
	public void DropBuildingOnPosition(int buildingId, Vector3 position, bool approximate = false)
    {
        ToggleHeader(ConstructionMenuHeaderStatus.AllHeadersHidden);

        buildingManager.Refresh(buildingId, position, approximate);
        SetBuildingSelected(true, buildingId);
        editModeEntered = true;
    }

    private void ToggleHeader(ConstructionMenuHeaderStatus headerStatus)
	{
		animator.SetBool("ShowHeader", headerStatus == ConstructionMenuHeaderStatus.TypeHeaderShown);
		regionHeaderAnimator.SetBool("ShowHeader", headerStatus == ConstructionMenuHeaderStatus.PositionHeaderShown);
	}

	private static string GetHeaderString(ConstructionMenuCategory category)
	{
		return GameController.Instance.Strings.Get("ConstructionMenu.Header." + category);
	}

    private static string GetSubHeaderString(ConstructionMenuSubcategory category)
    {
        return GameController.Instance.Strings.Get("ConstructionMenu.Header.Sub." + category);
    }

	/// <summary>
	/// Stops the layout coroutines and tagged tweens first, so no rebuild or Refresh callback runs
	/// after teardown. It then cancels any placement in progress and unsubscribes the manager and
	/// tap events. Editing mode is left only when the current tap handler is a StandardTapHandler.
	/// </summary>
	public override void ExitMenu()
	{
		ToggleHeader(ConstructionMenuHeaderStatus.AllHeadersHidden);

        StopAllCoroutines();
        DOTween.Kill(this);

        if (buildingManager != null)
        {
            buildingManager.Exit(false);
            buildingManager.ConstructionCompleted -= ResetMenu;
            buildingManager.ConstructionValidityChanged -= OnConstructionValidityChanged;
        }

        hud.ConstructionPanel.ConstructionMenuHidden();
		LevelTouchController.Instance.LevelTap -= OnExitAreaClicked;
		if (LevelTouchController.Instance.TapHandler is StandardTapHandler)
		{
			LevelController.Instance.ExitEditingMode();
		}
        base.ExitMenu();
    }

    private void OnDestroy()
    {
        if (MenuManager.Instance.IsIphoneXCompatibilityMode)
        {
            DeviceOrientationReporter.OrientationChanged -= SpecialSetupForOrientation;
        }
    }
}
