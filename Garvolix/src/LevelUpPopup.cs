/*
 * Shows a level-up popup that adds up the rewards and newly unlocked buildings for every level
 * since the player's last collected one. Create binds it to a PlayerState and subscribes to its
 * level changes. Initialize then builds the reward and unlock cells with their icons hidden, and
 * DisplayReward reveals them. Level-ups that arrive while the popup is open extend the same reward
 * and cells. Clicking collects the reward through StateManager, plays a fly-out animation and
 * closes. OnDestroy unsubscribes and clears the static Active flag.
 */
using System.Collections.Generic;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class LevelUpPopup : BaseMenu {
	private bool initialized = false;
	/// <summary>
	/// Set by Create and cleared in OnDestroy, so other code can tell whether a popup exists.
	/// </summary>
	public static bool Active = false;
	private PlayerState ps;
	[SerializeField] private Text levelLabel;
	private int level = 1;
	private ResourceDictionary reward = ResourceDictionary.Create();
	[SerializeField] private ResourceLayout rewardLayout;
	[SerializeField] private Button acceptButtonUpper;
	[SerializeField] private Button acceptButtonLower;
	[SerializeField] private Animator starAnimator;
	[SerializeField] LayoutElement templateBuildingCell;
	[SerializeField] private RectTransform rewardsBackground;
	[SerializeField] private GameObject unlocksBackground;
	/// <summary>
	/// Keyed by building profile id, so a building reached through several levels gets only one
	/// cell.
	/// </summary>
	Dictionary<int, LayoutElement> unlockedCells = new Dictionary<int, LayoutElement>();

	public override HUDState StateOfHUD {
		get {
			return HUDState.HideAll;
		}
	}

	public static LevelUpPopup Create(PlayerState state) {
		var popup = Load<LevelUpPopup>();
		Active = true;
		popup.ps = state;
		popup.level = state.Level;
		popup.ps.PlayerLevelChanged += popup.OnLevelChanged;
		return popup;
	}

	protected override void Initialize() {
		levelLabel.text = this.level.ToString();
		SetupReward();

		SoundManager.Instance.PlaySoundEffect("mycity_levelup");
	}

	public void SetupReward() {
		// Walks from the level after the last collected one up to the current level. For example,
		// with last collected 3 and level 5, levels 4 and 5 are summed into one reward.
		for (int i = ps.LastCollectedLevel + 1; i <= level; i++) {
			this.reward.Add(ps.GetRewardForLevel(i));
			AddNewBuildingsForLevel(i);
		}

		rewardLayout.InitWithReward(this.reward);
		// Until this is set, OnLevelChanged only updates the level. The loop above covers those
		// levels anyway, because it runs up to the updated level.
		initialized = true;

		// Icons and texts start hidden here; DisplayReward turns them back on, presumably
		// once the star animation reaches that point.
		var cells = rewardLayout.Cells;
		foreach (var item in cells) {
			item.Value.Icon.gameObject.SetActive(false);
			item.Value.Icon.enabled = false;
			item.Value.Text.enabled = false;
		}
		
		foreach (KeyValuePair<int, LayoutElement> cell in unlockedCells) {
			var image = cell.Value.gameObject.GetComponentInChildren<Image>();
			image.enabled = false;
			image.gameObject.SetActive(false);
		}
	}

	public void DisplayReward() {
		var cells = rewardLayout.Cells;
		foreach (var item in cells) {
			item.Value.Icon.gameObject.SetActive(true);
			item.Value.Icon.enabled = true;
			item.Value.Text.enabled = true;
		}
		
		foreach (KeyValuePair<int, LayoutElement> cell in unlockedCells) {
			// Passing true finds the image even though SetupReward deactivated its object.
			var image = cell.Value.gameObject.GetComponentInChildren<Image>(true);
			image.gameObject.SetActive(true);
			image.enabled = true;
		}
	}

	private void OnLevelChanged() {
		// Only increases are handled. The loop starts after the last shown level, so no level's
		// reward is added twice.
		if (ps.Level > level) {
			if (initialized) {
				for (int i = level + 1; i <= ps.Level; i++) {
					this.reward.Add(ps.GetRewardForLevel(i));
					
					AddNewBuildingsForLevel(i);
				}
				rewardLayout.InitWithReward(this.reward);
			}
			level = ps.Level;

			levelLabel.text = this.level.ToString();
		}
	}

	private void AddNewBuildingsForLevel(int level) {
		List<BuildingProfile> unlockedBuildings = GetAllBuildingsUnlockedOnLevel(level);
		for (int i = 0; i < unlockedBuildings.Count; i++) {
			CreateBuildingCell(unlockedBuildings[i].ProfileId);
		}

		// With no unlocks, the rewards panel is moved down by 40 units and the upper accept button
		// replaces the lower one.
		rewardsBackground.anchoredPosition = unlockedCells.Count > 0 ? Vector2.zero : Vector2.zero.SetY(-40);
		unlocksBackground.SetActive(unlockedCells.Count > 0);
		acceptButtonUpper.gameObject.SetActive(unlockedCells.Count == 0);
		acceptButtonLower.gameObject.SetActive(unlockedCells.Count > 0);
	}

	private void CreateBuildingCell(int profileId) {
		if (!unlockedCells.ContainsKey(profileId)) {
			LayoutElement buildingAddCell = Instantiate(templateBuildingCell);
			// Passing false keeps the template's local layout values under the shared parent.
			buildingAddCell.transform.SetParent(templateBuildingCell.transform.parent, false);
			buildingAddCell.gameObject.GetComponentInChildren<Image>().sprite = IconUtility.Building(profileId);
			buildingAddCell.gameObject.GetComponentInChildren<LevelUpTooltipTarget>().BuildingId = profileId;
			buildingAddCell.gameObject.SetActive(true);
			this.unlockedCells.Add(profileId, buildingAddCell);
		}
	}

	List<BuildingProfile> GetAllBuildingsUnlockedOnLevel(int level) {
		List<Profile> profiles = GameProfile.Instance.GetAllProfiles<BuildingProfile>();
		List<BuildingProfile> buildings = new List<BuildingProfile>();
		for (int i = 0; i < profiles.Count; i++) {
			BuildingProfile buildingProfile = (BuildingProfile)profiles[i];
			// Takes only root buildings that are not hidden in the menu and whose level
			// requirement equals this level.
			if (buildingProfile.IsRoot && !buildingProfile.IsHiddenInMenu && buildingProfile.Requirement.GetConditionByType<LevelCondition>(ConditionType.Level) == level) {
				buildings.Add(buildingProfile);
			}
		}
		return buildings;
	}

	public void OnClick() {
		ResourceDictionary res;
		StateManager.Instance.CollectLevelUpReward(out res);

		// The reward is already collected before this check, so when the game is not loaded the
		// popup stays open without any animation.
		if (!GameController.Instance.GameLoaded) {
			return;
		}
		if (res != null) {
			AnimationData.Create(res, rewardLayout.GetViewportPositions()).Play();
		}

		acceptButtonUpper.interactable = false;

		ExitMenu();
	}

	public override void ExitMenu() {
		starAnimator.SetBool("Opened", false);

		base.ExitMenu();
	}

	private void OnDestroy() {
		// Without this, the PlayerState would keep calling into a destroyed popup.
		ps.PlayerLevelChanged -= this.OnLevelChanged;
		Active = false;
	}
}
