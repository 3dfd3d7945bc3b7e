/*
 * Drives the residential upgrade screen for one building at a time. Create stores the building.
 * Initialize switches global visuals into menu mode, reads the building's current upgrade step,
 * picks a starting option and calls Refresh. Refresh fills the header, the cost and reward
 * layouts, the option cells and the footer, or closes the menu when no option applies. Dropping an
 * addon or colour cell selects it, previews it on the building mesh and recomputes costs and
 * buttons. The footer buttons hand off to StateManager, and the arrow buttons move the camera to
 * another upgradeable building of the same type, then rebuild all per-building state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Residential upgrade menu: handles the upgrading of residential buildings.
/// </summary>
public class ResidentialUpgradeMenu : BuildingMenu
{
	[Header("Header")]
	[SerializeField]
	private Text upgradeTitle;
	[SerializeField]
	private Text levelLabel;
	[SerializeField]
	private Text upgradeLevelLabel;

	[Header("Addon")]
	[SerializeField]
	private List<ResidentialAddonCell> addonCells;

	[Header("Color")]
	[SerializeField]
	private List<ResidentialColorCell> leftShiftColorCells;
	[SerializeField]
	private List<ResidentialColorCell> rightShiftColorCells;

	[Header("Shape")]
	[SerializeField]
	private GameObject lightsNode;

	[Header("Footer")]
	[SerializeField]
	private GameObject upgradeNode;
	[SerializeField]
	private GameObject[] hiddenDuringFinalUpgrade;
	[SerializeField]
	private GameObject[] displayedDuringFinalUpgrade;
	[SerializeField]
	private GameObject[] displayedDuringStarsFinalUpgrade;
	[SerializeField]
	private GameObject finalUpgradeCostAndRewardsNode;
	[SerializeField]
	private GameObject upgradeCostAndRewardsNode;
	[Header("Upgrade")]
	[SerializeField]
	private Text upgradeShortDescription;
	[SerializeField]
	private Image upgradeImage;
	[SerializeField]
	private Sprite addonIcon;
	[SerializeField]
	private Sprite colorIcon;
	[SerializeField]
	private Sprite shapeIcon;
	[SerializeField]
	private Sprite buildIcon;
	[SerializeField]
	private Sprite finalUpgradeIcon;
	[SerializeField]
	private ResourceLayout finalUpgradeLayout;
	[SerializeField]
	private ResourceLayout rewardLayout;
	[SerializeField]
	private ResourceLayout costLayout;
	[SerializeField]
	private Button gemsUpgradeButton;
	[SerializeField]
	private Text gemsUpgradeAmount;
	[SerializeField]
	private Button otherUpgradeButton;
	[SerializeField]
	private Button disabledUpgradeButton;
	[SerializeField]
	private Button openButton;

	[SerializeField]
	private GameObject rewardSpeechbubbleContent;
	[SerializeField]
	private Transform rewardSpeechbubbleAnchor;

	[Header("Other")]
	[SerializeField]
	private Image mask;
	[SerializeField]
	private RectTransform dropoffArea;
	[SerializeField]
	private MenuRotateTouchController touchController;

	// Option selection
	protected UpgradeProfile selectedUpgrade;
	/// <summary>
	/// The building's current upgrade step. Its Type decides which cells are shown, which cost
	/// source is used and which footer button can appear.
	/// </summary>
	protected LevelObjectProfile.LevelObjectUpgrade upgradeLevel;
	protected ResidentialBuildingController building;
	/// <summary>
	/// Exists only while a Shape step is shown. It is rebuilt on every RefreshShapes call and
	/// removed in ExitMenu.
	/// </summary>
	protected ConstructionSite constructionSite;

	// Reward speechbubble
	private GameObject rewardSpeechbubbleContentInstance;

	// Transition
	private bool isTransitioning;

	/// <summary>
	/// The whole HUD is hidden while this menu is open.
	/// </summary>
	public override HUDState StateOfHUD
	{
		get
		{
			return HUDState.HideAll;
		}
	}

	public override bool ClosesOnDrag
	{
		get
		{
			return true;
		}
	}

	public static ResidentialUpgradeMenu Create(ResidentialBuildingController building)
	{
		var menu = BaseMenu.Load<ResidentialUpgradeMenu>();
		// target is the base-class field; RefreshAddonSelection reads its profile id, so it must
		// always point at the same building as the building field.
		menu.target = building;
		menu.building = building;
		return menu;
	}

	protected override void Initialize()
	{
		DayNightController.Instance.HighlightMode = true;

		// Set mask texture
		mask.material = Instantiate(mask.material);
		// The Y scale is (16/9) × height / width. At 1920×1080 that gives 1.0, and at 2340×1080 it
		// gives about 0.82, so the mask tiles as on a 16:9 screen.
		mask.material.SetTextureScale("_MaskTex", new Vector2(1f, 16f / 9f / Screen.width * Screen.height));

		// Hide all billboards
		MenuManager.Instance.BillboardManager.BillboardsVisible = false;

		// Setup option selection
		upgradeLevel = building.State.GetCurrentUpgradeLevel();
		// upgradeLevel must be assigned first, because the starting option is chosen from its
		// Type.
		SetupStartingSelectedOption();

		Refresh();

		SoundManager.Instance.FadeOutBackgroundForMenus();
	}

	private void SetupStartingSelectedOption()
	{
		// Addon and Color start on the step's first upgrade id. Shape prefers the shape already
		// generated for this building, where 0 means none. Place uses the building's own profile.
		// Any other type leaves no option, and Refresh then closes the menu.
		switch (upgradeLevel.Type)
		{
			case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Addon:
			case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Color:
				selectedUpgrade = GameProfile.Instance.GetProfile<UpgradeProfile>(upgradeLevel.UpgradeIds[0]);
				break;
			case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Shape:
				int upgradeId = building.State.GetGeneratedShape();
				// With no generated shape and an empty id list, upgradeId stays 0 and that id is
				// looked up.
				if (upgradeId == 0 && upgradeLevel.UpgradeIds.Count > 0) { upgradeId = upgradeLevel.UpgradeIds[0]; }
				selectedUpgrade = GameProfile.Instance.GetProfile<UpgradeProfile>(upgradeId);
				break;
			case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Place:
				selectedUpgrade = building.Profile;
				break;
			default:
				selectedUpgrade = null;
				break;
		}
	}

	private void Refresh()
	{
		// Order matters. RefreshSelectedOption sets the cost and buttons, RefreshControlButtons
		// may preselect an addon, which changes selectedUpgrade and reruns RefreshSelectedOption,
		// and RefreshFooter re-evaluates the buttons last.
		if (selectedUpgrade != null)
		{
			RefreshInfo();
			RefreshSelectedOption();
			RefreshControlButtons();
			RefreshFooter();

			EnableFadingMode();
		}
		else
		{
			ExitMenu();
		}
	}

	private void RefreshInfo()
	{
		upgradeTitle.text = building.Profile.Name;
		levelLabel.text = building.State.Level.ToString();
		// The label is optional and shows the level being reached, for example level 3 shows "4".
		if (upgradeLevelLabel != null) { upgradeLevelLabel.text = (building.State.Level + 1).ToString(); }

		ShowCharacter(CharacterConfiguration.Instance.ResidentialUpgradeCharacter).AnimationHello(false);
	}

	private void RefreshSelectedOption()
	{
		ResourceDictionary cost;
		// Place steps charge the building's opening cost; other steps charge the selected
		// upgrade's cost. Both are generated from a value the building state keeps per upgrade id.
		// Rewards are scaled by the player's level instead.
		if (upgradeLevel.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Place)
		{
			cost = building.Profile.OpeningCost.Generate(building.State.GetGeneratedUpgradeCost(selectedUpgrade.ProfileId));
		}
		else { cost = selectedUpgrade.Cost.Generate(building.State.GetGeneratedUpgradeCost(selectedUpgrade.ProfileId)); }

		ResourceDictionary reward = selectedUpgrade.Reward.Generate(GameState.Instance.PlayerState.Level);

		// Any upgrade that is not the building's last one counts as regular.
		bool regularUpgrade = !building.State.IsNextUpgradeFinal();

		if (upgradeCostAndRewardsNode != null) { upgradeCostAndRewardsNode.SetActive(regularUpgrade); }
		if (finalUpgradeCostAndRewardsNode != null) { finalUpgradeCostAndRewardsNode.SetActive(!regularUpgrade); }
		for (int i = 0; i < hiddenDuringFinalUpgrade.Length; i++) { hiddenDuringFinalUpgrade[i].SetActive(regularUpgrade); }
		for (int i = 0; i < displayedDuringFinalUpgrade.Length; i++) { displayedDuringFinalUpgrade[i].SetActive(!regularUpgrade); }

		// A final upgrade paid in stars with no gems uses the regular cost and reward nodes plus
		// star-only extras. For example, Gems 0 and Stars 5 give the star path, while Gems 10
		// keeps the final-only reward layout with no cost layout.
		bool starsUpgrade = !regularUpgrade && cost.Gems <= 0 && cost.Stars > 0;
		if (starsUpgrade)
		{
			if (upgradeCostAndRewardsNode != null) { upgradeCostAndRewardsNode.SetActive(true); }
			if (finalUpgradeCostAndRewardsNode != null) { finalUpgradeCostAndRewardsNode.SetActive(false); }
			for (int i = 0; i < displayedDuringStarsFinalUpgrade.Length; i++) { displayedDuringStarsFinalUpgrade[i].SetActive(true); }
		}

		if (regularUpgrade)
		{
			costLayout.InitWithRequirements(TransactionManager.Instance.CreatePlayerResourceDictionary(), cost);
			rewardLayout.InitWithReward(reward);
			int populationBonus = LevelState.GetPopulationDifferenceForUpgrade(selectedUpgrade, building.State);
			// The population change is the first reward cell on regular and star upgrades, but the
			// last cell in the final layout.
			if (populationBonus != 0) { rewardLayout.AddCell(GameResource.Population, populationBonus).transform.SetAsFirstSibling(); }
		}
		else if (starsUpgrade)
		{
			costLayout.InitWithRequirements(TransactionManager.Instance.CreatePlayerResourceDictionary(), cost);
			rewardLayout.InitWithReward(reward);
			int populationBonus = LevelState.GetPopulationDifferenceForUpgrade(selectedUpgrade, building.State);
			if (populationBonus != 0) { rewardLayout.AddCell(GameResource.Population, populationBonus).transform.SetAsFirstSibling(); }
		}
		else
		{
			finalUpgradeLayout.InitWithReward(reward);
			int populationBonus = LevelState.GetPopulationDifferenceForUpgrade(selectedUpgrade, building.State);
			if (populationBonus != 0) { finalUpgradeLayout.AddCell(GameResource.Population, populationBonus).transform.SetAsLastSibling(); }
		}

		if (regularUpgrade || starsUpgrade)
		{
			// Fill speechbubble
			MenuManager.Instance.CharacterLayer.SetCustomSpeechBubble(GetRewardSpeechContainer(), DialogueSegment.CharacterPosition.Left, rewardSpeechbubbleAnchor);
		}
		else
		{
			// Remove speechbubble
			MenuManager.Instance.CharacterLayer.RemoveCustomSpeechBubble(DialogueSegment.CharacterPosition.Left);
		}

		// Only one upgrade button should be active at a time
		if (upgradeLevel.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Place)
		{
			openButton.gameObject.SetActive(true);
			gemsUpgradeButton.gameObject.SetActive(false);
			otherUpgradeButton.gameObject.SetActive(false);
			disabledUpgradeButton.gameObject.SetActive(false);
		}
		else
		{
			openButton.gameObject.SetActive(false);
			// Affordability is checked only when the cost contains stars; otherwise the cost
			// counts as payable. For example, Gems 20 and Stars 0 with the requirement met shows
			// the gems button, while Gems 0 and Stars 3 that the player cannot pay shows the
			// disabled one.
			bool fulfilled = selectedUpgrade.Requirement.IsFulfilled();

			bool starsActive = cost.Stars > 0;
			bool canTake = !starsActive || TransactionManager.Instance.CanTake(cost);
			gemsUpgradeButton.gameObject.SetActive(cost.Gems > 0 && fulfilled && canTake);
			otherUpgradeButton.gameObject.SetActive(cost.Gems <= 0 && fulfilled && canTake);
			disabledUpgradeButton.gameObject.SetActive(!fulfilled || !canTake);
			// Set even when the gems button is hidden.
			gemsUpgradeAmount.text = cost.Gems.ToString();
		}
	}

	private RectTransform GetRewardSpeechContainer()
	{
		return rewardSpeechbubbleContent.GetComponent<RectTransform>();
	}

	private void RemoveSpeechBubble()
	{
		MenuManager.Instance.CharacterLayer.RemoveCustomSpeechBubble(DialogueSegment.CharacterPosition.Left);
	}

	private void RefreshControlButtons()
	{
		// Each refresher is told whether its type is the current step, so the two that don't match
		// hide and unsubscribe their cells.
		RefreshAddons(upgradeLevel.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Addon);
		RefreshColors(upgradeLevel.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Color);
		RefreshShapes(upgradeLevel.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Shape);
		// Points the rotate controller at the building being upgraded, so drags rotate around it.
		touchController.Track(building.MeshInfo.transform.position);
	}

	private void RefreshFooter()
	{
		// A final upgrade overrides the type-specific icon and text.
		if (building.State.IsNextUpgradeFinal())
		{
			upgradeImage.sprite = finalUpgradeIcon;
			upgradeShortDescription.text = "Final upgrade";
		}
		else
		{
			switch (upgradeLevel.Type)
			{
				case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Addon:
					upgradeImage.sprite = addonIcon;
					upgradeShortDescription.text = "Choose a shape";
					break;
				case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Color:
					upgradeImage.sprite = colorIcon;
					upgradeShortDescription.text = "Choose 2 colors";
					break;
				case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Shape:
					upgradeImage.sprite = shapeIcon;
					upgradeShortDescription.text = "Mystery upgrade!";
					break;
				case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Place:
					upgradeImage.sprite = buildIcon;
					upgradeShortDescription.text = "Finish Construction";
					break;
			}
		}

		// refresh interactability of button
		RefreshUpgradeButtonInteractability();
	}

	private void RefreshAddons(bool active)
	{
		for (int i = 0; i < addonCells.Count; i++)
		{
			// Cell i is shown only on Addon steps that have at least i+1 upgrade ids. Extra cells
			// are hidden.
			bool activeCell = upgradeLevel.UpgradeIds.Count > i && active;
			addonCells[i].gameObject.SetActive(activeCell);
			if (activeCell)
			{
				addonCells[i].Refresh(upgradeLevel.GetUpgradeForIndex<AddonUpgradeProfile>(i), i == 0);
			}

			// Subscriptions follow visibility, and the IsSubscribed checks keep a cell from being
			// subscribed twice.
			if (!addonCells[i].IsSubscribed && activeCell)
			{
				// Subscribe
				addonCells[i].Subscribe(OnCellFocused, OnCellReleased);
			}

			if (addonCells[i].IsSubscribed && !activeCell)
			{
				// Unsubscribe
				addonCells[i].Unsubscribe(OnCellFocused, OnCellReleased);
			}
		}

		// Preselects the first addon, in cell order, whose generated cost the player can pay. If
		// none is payable, cell 0 is used. For example, if addons 0 and 1 are unaffordable and
		// addon 2 is affordable, cell 2 is selected.
		if (active && upgradeLevel.UpgradeIds.Count > 0)
		{
			ResidentialAddonCell cellToSelect = addonCells[0];
			for (int i = 0; i < addonCells.Count && i < upgradeLevel.UpgradeIds.Count; i++)
			{
				AddonUpgradeProfile addon = addonCells[i].Addon;
				ResourceDictionary cost = addon.Cost.Generate(building.State.GetGeneratedUpgradeCost(addon.ProfileId));
				if (TransactionManager.Instance.CanTake(cost))
				{
					cellToSelect = addonCells[i];
					break;
				}
			}
			RefreshAddonSelection(cellToSelect);
		}
	}

	private void RefreshColors(bool active)
	{
		// Colors is indexed by shift, with 1 for the left pool and 2 for the right pool. On a
		// non-Color step, or when the first upgrade is not a colour profile, both lists are empty
		// and every colour cell hides.
		ColorUpgradeProfile colorProfile = upgradeLevel.GetUpgradeForIndex(0) as ColorUpgradeProfile;
		active = active && colorProfile != null;
		List<ColorUpgradeProfile.BuildingColor> leftShiftColors = active ? colorProfile.Colors[1] : new List<ColorUpgradeProfile.BuildingColor>();
		List<ColorUpgradeProfile.BuildingColor> rightShiftColors = active ? colorProfile.Colors[2] : new List<ColorUpgradeProfile.BuildingColor>();

		for (int i = 0; i < leftShiftColorCells.Count; i++)
		{
			bool activeCell = active && leftShiftColors.Count > i;
			leftShiftColorCells[i].gameObject.SetActive(activeCell);
			if (activeCell)
			{
				leftShiftColorCells[i].Refresh(leftShiftColors[i], false);
			}

			if (!leftShiftColorCells[i].IsSubscribed && activeCell)
			{
				// Subscribe
				leftShiftColorCells[i].Subscribe(OnCellFocused, OnCellReleased);
			}

			if (leftShiftColorCells[i].IsSubscribed && !activeCell)
			{
				// Unsubscribe
				leftShiftColorCells[i].Unsubscribe(OnCellFocused, OnCellReleased);
			}
		}

		for (int i = 0; i < rightShiftColorCells.Count; i++)
		{
			bool activeCell = active && rightShiftColors.Count > i;
			rightShiftColorCells[i].gameObject.SetActive(activeCell);
			if (activeCell)
			{
				rightShiftColorCells[i].Refresh(rightShiftColors[i], false);
			}

			if (!rightShiftColorCells[i].IsSubscribed && activeCell)
			{
				// Subscribe
				rightShiftColorCells[i].Subscribe(OnCellFocused, OnCellReleased);
			}

			if (rightShiftColorCells[i].IsSubscribed && !activeCell)
			{
				// Unsubscribe
				rightShiftColorCells[i].Unsubscribe(OnCellFocused, OnCellReleased);
			}
		}

		if (active)
		{
			// A random cell is preselected from each pool. This picks only from cells that show a
			// colour of the pool.
			RefreshColorSelection(leftShiftColorCells[UnityEngine.Random.Range(0, Mathf.Min(leftShiftColors.Count, leftShiftColorCells.Count))]);
			RefreshColorSelection(rightShiftColorCells[UnityEngine.Random.Range(0, Mathf.Min(rightShiftColors.Count, rightShiftColorCells.Count))]);
		}
	}

	private void RefreshShapes(bool active)
	{
		// Any previous site is removed first, so switching buildings or steps never leaves two
		// sites.
		if (constructionSite != null) { constructionSite.Remove(true, false, false); constructionSite = null; }
		if (active)
		{
			// A fresh site is placed on the building for Shape steps only. The lights node follows
			// the same condition.
			constructionSite = ConstructionSite.Create(null, "Buildings/ConstructionSites/26002-prefab");
			constructionSite.Initialize(building);
		}

		lightsNode.SetActive(active);
	}

	/// <summary>
	/// Cancels any drag in progress on every cell, so no lifted item carries over when the menu
	/// switches buildings.
	/// </summary>
	private void ResetAllLiftedItems()
	{
		for (int i = 0; i < addonCells.Count; i++)
		{
			addonCells[i].ResetLiftedItemAndCancelTouch();
		}

		for (int i = 0; i < leftShiftColorCells.Count; i++)
		{
			leftShiftColorCells[i].ResetLiftedItemAndCancelTouch();
		}

		for (int i = 0; i < rightShiftColorCells.Count; i++)
		{
			rightShiftColorCells[i].ResetLiftedItemAndCancelTouch();
		}
	}

	/// <summary>
	/// Occurs when a cell is focused
	/// </summary>
	/// <param name="cell">Cell.</param>
	public void OnCellFocused(ResidentialUpgradeCell cell)
	{
	}

	/// <summary>
	/// Occurs when a cell is released
	/// </summary>
	/// <param name="cell">Cell.</param>
	public void OnCellReleased(ResidentialUpgradeCell cell, Vector2 releasePosition)
	{
		// A release counts as a choice when it lands on the drop-off area or back on the cell
		// itself.
		if (RectTransformUtility.RectangleContainsScreenPoint(dropoffArea, releasePosition, GameController.Instance.UICamera)
		    || RectTransformUtility.RectangleContainsScreenPoint(cell.transform as RectTransform, releasePosition, GameController.Instance.UICamera))
		{
			SoundManager.Instance.PlaySoundEffect("select_colours_upgrade");
			// Only one cast succeeds, and each selection method returns early on null, so a single
			// call path serves both cell kinds.
			RefreshColorSelection(cell as ResidentialColorCell);
			RefreshAddonSelection(cell as ResidentialAddonCell);
		}
	}

	/// <summary>
	/// Occurs when the footer 'Upgrade' button is clicked
	/// </summary>
	public void OnUpgradeClicked()
	{
		// The colours are read at click time. On Shape steps this also randomises the building's
		// base colours as a side effect.
		StateManager.Instance.StartBuildingUpgradeConstruction(
			building,
			upgradeLevel.Type,
			selectedUpgrade,
			GetSelectedColors(),
			LevelController.Instance,

			// On Construction Complete
			reward =>
			{
				var billboard = building.GetBillboard<UpgradeableBillboard>();

				SoundManager.Instance.PlaySoundEffect("upgrade_button");

				if (billboard != null) { billboard.Close(); }

				// The collection animation plays only when the construction returns a reward.
				if (reward != null) { building.PlayConstructionResourcesCollectionAnimation(selectedUpgrade, reward); }

				ExitMenu();
			},

			// On Construction Started
			null
		);
	}

	/// <summary>
	/// Occurs when the footer 'Open' button is clicked
	/// </summary>
	public void OnOpenClicked()
	{
		// Used for Place steps, where the Open button is the only one shown.
		StateManager.Instance.PayBuildingConstruction(
			building,

			// On Construction Complete
			reward =>
			{
				var billboard = building.GetBillboard<UpgradeableBillboard>();

				SoundManager.Instance.PlaySoundEffect("upgrade_button");

				if (billboard != null) { billboard.Close(); }

				ExitMenu();
			},

			// On Construction Started
			null
		);
	}

	/// <summary>
	/// Occurs when the footer 'Upgrade unavailable' button is clicked
	/// </summary>
	public void OnUpgradeUnavailableClicked()
	{
		// Check level condition
		if (!selectedUpgrade.Requirement.IsFulfilled())
		{
			// Checks run in order: unmet level condition, unaffordable star cost, uncollected
			// rewards, then a generic message. An unmet requirement without a LevelCondition falls
			// through to the later checks.
			var condition = selectedUpgrade.Requirement.GetConditionByType<LevelCondition>();
			if (condition != null)
			{
				FloatingTextBillboard.CreateAsChild("Level up to level " + condition.Parameter + "!", disabledUpgradeButton.transform);
				return;
			}
		}

		// Check cash condition
		ResourceDictionary cost = selectedUpgrade.Cost.Generate(building.State.GetGeneratedUpgradeCost(selectedUpgrade.ProfileId));
		bool starsConstraint = cost.Stars > 0;
		bool canTake = !starsConstraint || TransactionManager.Instance.CanTake(cost);
		if (!canTake)
		{
			// When stars are short, the camera goes to the first airport found; with no airport
			// the click does nothing.
			var airport = LevelController.Instance.Grid.GetAllLevelObjectsWithType<AirportBuildingController>().FirstOrDefault();
			if (airport != null)
			{
				ExitMenu();
				CamCinematicController.MoveToBuilding(airport);
			}

			return;
		}

		// Check collection condition
		if (!building.CanUpgrade)
		{
			FloatingTextBillboard.CreateAsChild(
				"Collect the rewards before upgrading!",
				disabledUpgradeButton.transform);
			return;
		}

		FloatingTextBillboard.CreateAsChild("Please satisfy all of the requirements first!", disabledUpgradeButton.transform);
	}

	/// <summary>
	/// Occurs when the right building button is clicked
	/// </summary>
	public void OnRightButtonClicked()
	{
		RefreshMenuForAnotherBuilding(GetNextBuilding(true));
	}

	/// <summary>
	/// Occurs when the left building button is clicked
	/// </summary>
	public void OnLeftButtonClicked()
	{
		RefreshMenuForAnotherBuilding(GetNextBuilding(false));
	}

	/// <summary>
	/// Gets the next upgradeable building of the same type
	/// </summary>
	/// <returns>The next residential building controller.</returns>
	/// <param name="forward">If set to <c>true</c>, move forward.</param>
	protected virtual ResidentialBuildingController GetNextBuilding(bool forward)
	{
		// Query the list of upgradeable buildings.
		List<long> possibleRewards = GameState.Instance.LevelState.ListOfUpgradeableBuildings;
		List<ResidentialBuildingController> validBuildings = new List<ResidentialBuildingController>();

		LevelObjectProfile.ObjectType type = building.Profile.Type;

		for (int i = 0; i < possibleRewards.Count; i++)
		{
			ResidentialBuildingController buildingController = LevelController.Instance.Grid.GetLevelObjectWithObjectId(possibleRewards[i]) as ResidentialBuildingController;
			// Keeps only residential buildings of the same profile type that are powered and not
			// under construction.
			if (buildingController != null && buildingController.State.Construction == null && buildingController.State.IsPowered && type == buildingController.Profile.Type)
			{
				validBuildings.Add(buildingController);
			}
		}

		// Get the next building relative to the current one
		int index = validBuildings.FindIndex(b => b.State.ObjectId == building.State.ObjectId);
		// Returns null when the current building is not in the filtered list, and the caller then
		// ignores the switch.
		if (index < 0) { return null; }
		// Adding Count before the modulo keeps the index non-negative. With 3 buildings, stepping
		// back from index 0 gives (0-1+3)%3 = 2. With one building it returns the same building,
		// which the caller ignores.
		int next = (index + (forward ? 1 : -1) + validBuildings.Count) % validBuildings.Count;
		return validBuildings[next];
	}

	/// <summary>
	/// Focuses the camera on the chosen building.
	/// Then updates the complete menu interface with the chosen building.
	/// </summary>
	public void RefreshMenuForAnotherBuilding(ResidentialBuildingController chosen)
	{
		// isTransitioning blocks further switches until the callback below runs.
		if (chosen == null || isTransitioning || chosen == building) { return; }

		DisableFadingMode();
		ResetAllLiftedItems();

		isTransitioning = true;
		CamCinematicController.Instance.FocusOnBuilding(chosen, false, false, 1f, () =>
		{
			isTransitioning = false;
			// Both buildings refresh their state. This lets the old one drop its preview changes,
			// such as colour shifts or addons, before the menu rebinds to the new one.
			chosen.RefreshState();
			building.RefreshState();
			target = chosen;
			building = chosen;
			// Repeats the per-building part of Initialize for the new building.
			upgradeLevel = chosen.State.GetCurrentUpgradeLevel();
			SetupStartingSelectedOption();
			Refresh();
			// The trigger fires only when the animator is not already in the Transition state.
			if (!animator.GetCurrentAnimatorStateInfo(0).IsName("Transition")) { animator.SetTrigger("Transition"); }
		}, 0.6f);
	}

	public override void ExitMenu()
	{
		// Reverses the global changes made in Initialize: speech bubble, fading, highlight,
		// background sound and billboards.
		RemoveSpeechBubble();
		DisableFadingMode();
		DayNightController.Instance.HighlightMode = false;

		SoundManager.Instance.FadeInBackgroundForMenus();
		MenuManager.Instance.BillboardManager.BillboardsVisible = true;
		// The first argument is true only when the building has no construction in progress.
		if (constructionSite != null) { constructionSite.Remove(building.State.Construction == null, false, false); }
		building.RefreshState();

		base.ExitMenu();
	}

	/// <summary>
	/// Gets the colors of the currently selected upgrade with colors.
	/// </summary>
	/// <returns>The dictionary for the selected colors.</returns>
	private Dictionary<int, Vector3> GetSelectedColors()
	{
		// Shape steps get freshly randomised base colours for the chosen shape profile, returned
		// as the state's own dictionary.
		if (upgradeLevel.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Shape)
		{
			building.State.SetRandomBaseColors(selectedUpgrade as BuildingProfile);
			return building.State.Colors;
		}

		if (upgradeLevel.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Color)
		{
			// Key 1 holds the selected left-pool colour and key 2 the selected right-pool colour.
			// A pool with no selected cell leaves its key out, and other step types return null.
			Dictionary<int, Vector3> colors = new Dictionary<int, Vector3>();

			for (int i = 0; i < leftShiftColorCells.Count; i++)
			{
				if (leftShiftColorCells[i].IsSelected) { colors.Add(1, leftShiftColorCells[i].Color.ObjectColor); break; }
			}

			for (int i = 0; i < rightShiftColorCells.Count; i++)
			{
				if (rightShiftColorCells[i].IsSelected) { colors.Add(2, rightShiftColorCells[i].Color.ObjectColor); break; }
			}

			return colors;
		}

		return null;
	}

	private void RefreshUpgradeButtonInteractability()
	{
		// Only one upgrade button should be active at a time
		if (upgradeLevel.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Place)
		{
			openButton.gameObject.SetActive(true);
			gemsUpgradeButton.gameObject.SetActive(false);
			otherUpgradeButton.gameObject.SetActive(false);
			disabledUpgradeButton.gameObject.SetActive(false);
		}
		else
		{
			ResourceDictionary cost = selectedUpgrade.Cost.Generate(building.State.GetGeneratedUpgradeCost(selectedUpgrade.ProfileId));
			bool starsConstraint = cost.Stars > 0;
			bool canTake = !starsConstraint || TransactionManager.Instance.CanTake(cost);
			openButton.gameObject.SetActive(false);
			// Besides the requirement, this check also needs the building to be upgradeable, for
			// example with its rewards already collected.
			bool fulfilled = selectedUpgrade.Requirement.IsFulfilled() && building.CanUpgrade;
			// The gems branch is chosen from the profile's base cost info, not from the generated
			// cost.
			if (selectedUpgrade.Cost.Info.Gems > 0)
			{
				gemsUpgradeButton.gameObject.SetActive(fulfilled && canTake);
			}
			else
			{
				otherUpgradeButton.gameObject.SetActive(fulfilled && canTake);
			}
			disabledUpgradeButton.gameObject.SetActive(!fulfilled || !canTake);
		}
	}

	/// <summary>
	/// Occurs whenever the isSelected state of a color cell has changed
	/// </summary>
	/// <param name="cell">Cell.</param>
	private void RefreshColorSelection(ResidentialColorCell cell)
	{
		// Also absorbs the null passed when an addon cell is released.
		if (cell == null) { return; }

		// Check which pool the color is from
		bool leftPool = leftShiftColorCells.Contains(cell);
		// Shift 1 is the left pool and shift 2 is the right pool, matching the keys used in
		// GetSelectedColors.
		int shift = leftPool ? 1 : 2;
		List<ResidentialColorCell> pool = leftPool ? leftShiftColorCells : rightShiftColorCells;

		for (int i = 0; i < pool.Count; i++)
		{
			if (pool[i] == cell)
			{
				pool[i].Select();
			}
			else
			{
				if (pool[i].IsSelected) { pool[i].Deselect(); }
			}
		}

		// Activate new color on building model
		building.MeshInfo.SetColorShift(shift, cell.Color.ObjectColor);

		RefreshUpgradeButtonInteractability();
	}

	/// <summary>
	/// Occurs whenever the isSelected state of an addon cell has changed
	/// </summary>
	/// <param name="cell">Cell.</param>
	private void RefreshAddonSelection(ResidentialAddonCell cell)
	{
		// Also absorbs the null passed when a colour cell is released.
		if (cell == null) { return; }

		// Select the given addon and deselect the others
		for (int i = 0; i < addonCells.Count; i++)
		{
			// Cells without an addon are skipped and keep their state.
			if (addonCells[i].Addon == null) { continue; }

			if (addonCells[i] == cell)
			{
				addonCells[i].Select();
			}
			else
			{
				if (addonCells[i].IsSelected) { addonCells[i].Deselect(); }
			}

			// Every cell that has an addon pushes its selected state to the mesh, so the model
			// shows exactly the selected addon.
			building.MeshInfo.ActivateAddon(addonCells[i].Addon, addonCells[i].IsSelected, target.Profile.ProfileId);
		}

		// The chosen addon becomes the selected upgrade, so its own cost and rewards are
		// recomputed right away.
		selectedUpgrade = cell.Addon;
		RefreshSelectedOption();
	}
}
