/*
 * Drives the construction category buttons. It groups all building profiles by menu category on
 * first request and caches the result. It raises and enlarges the button of the open category
 * while the menu is shown and returns it when the menu is hidden. It staggers hide animations
 * across the buttons and computes each button's badge count. The opened flag, set by
 * ConstructionMenuShown and cleared by ConstructionMenuHidden, decides whether HideCoroutine also
 * resets each button's Activate flag and material.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ConstructionPanel : BaseUIElement
{
	[SerializeField]
	private ConstructionPanelButton[] buttons;

	[SerializeField]
	private Material aboveMaterial;

	/// <summary>
	/// Filled by GetBuildings on its first call; once it is non-empty, later calls return it
	/// unchanged.
	/// </summary>
	private readonly Dictionary<ConstructionMenuCategory, List<BuildingProfile>> buildingDictionary = new Dictionary<ConstructionMenuCategory, List<BuildingProfile>>();

	private bool opened;

	/// <summary>
	/// Button sizes applied through sizeDelta: unscaled when idle, scaled while the button's
	/// category menu is open.
	/// </summary>
	private readonly Vector3 unscaledVector = new Vector3(150f, 150f, 1f);

	private readonly Vector3 scaledVector = new Vector3(200f, 200f, 1f);

	public Dictionary<ConstructionMenuCategory, List<BuildingProfile>> GetBuildings()
	{
		// Every enum value gets a list before any profile is added, so a lookup by any category
		// succeeds even when that category has no buildings.
		if (buildingDictionary.Count == 0)
		{
			foreach (object value in Enum.GetValues(typeof(ConstructionMenuCategory)))
			{
				buildingDictionary.Add((ConstructionMenuCategory)value, new List<BuildingProfile>());
			}
			foreach (Profile profile in GameProfile.Instance.GetAllProfiles<BuildingProfile>())
			{
				// The as-cast skips any returned entry that is not a BuildingProfile.
				BuildingProfile buildingProfile = profile as BuildingProfile;
				if (buildingProfile != null)
				{
					buildingDictionary[ConstructionMenuCategoryUtil.ToMenuCategory(buildingProfile.Type)].Add(buildingProfile);
				}
			}
		}
		return buildingDictionary;
	}

	public ConstructionPanelButton GetButton(ConstructionMenuCategory category)
	{
		ConstructionPanelButton[] array = buttons;
		foreach (ConstructionPanelButton constructionPanelButton in array)
		{
			if (constructionPanelButton.Type == category)
			{
				return constructionPanelButton;
			}
		}
		// When no button has the category, the first button is returned, which requires a
		// non-empty array.
		return buttons[0];
	}

	public Vector3 GetSink(ConstructionMenuCategory category = ConstructionMenuCategory.Residential)
	{
		ConstructionPanelButton button = GetButton(category);
		// Returns the world position of the button's resting place, taken from DefaultPosition in
		// its parent's space rather than from its current animated position.
		return button.transform.parent.TransformPoint(button.DefaultPosition);
	}

	public void ConstructionMenuHidden()
	{
		ConstructionPanelButton[] array = buttons;
		foreach (ConstructionPanelButton constructionPanelButton in array)
		{
			// Only buttons with Activate set are moved back. The flag stays set until
			// HideCoroutine runs while the menu is closed.
			if (constructionPanelButton.Animator.GetBool("Activate"))
			{
				// Tweens use the button as their id, so Kill stops earlier move and size tweens
				// before new ones start.
				DOTween.Kill(constructionPanelButton);
				constructionPanelButton.transform.DOLocalMoveY(constructionPanelButton.DefaultPosition.y, 0.3f).SetEase(Ease.InOutBack).SetId(constructionPanelButton);
				constructionPanelButton.RectTransform.DOSizeDelta(unscaledVector, 0.3f).SetEase(Ease.OutBack).SetId(constructionPanelButton);
			}
		}
		opened = false;
	}

	public void ConstructionMenuShown(ConstructionMenuCategory category)
	{
		ConstructionPanelButton[] array = buttons;
		foreach (ConstructionPanelButton constructionPanelButton in array)
		{
			if (constructionPanelButton.Type == category)
			{
				DOTween.Kill(constructionPanelButton);
				constructionPanelButton.Animator.SetBool("Activate", true);
				constructionPanelButton.Image.material = aboveMaterial;
				constructionPanelButton.transform.DOLocalMoveY(-210f, 0.4f).SetEase(Ease.InOutBack).SetId(constructionPanelButton);
				constructionPanelButton.RectTransform.DOSizeDelta(scaledVector, 0.3f).SetEase(Ease.OutBack).SetId(constructionPanelButton);
			}
		}
		opened = true;
	}

	public void SetHidden(bool hidden)
	{
		// Stopping earlier coroutines keeps two staggered passes from interleaving their Hide
		// values.
		StopAllCoroutines();
		StartCoroutine(HideCoroutine(hidden));
	}

	private IEnumerator HideCoroutine(bool hidden)
	{
		ConstructionPanelButton[] array = buttons;
		foreach (ConstructionPanelButton button in array)
		{
			button.Animator.SetBool("Hide", hidden);
			if (!opened)
			{
				button.Animator.SetBool("Activate", false);
				button.Image.material = null;
			}
			// Each button waits 0.02 seconds after the previous one, so five buttons finish in
			// about 0.1 seconds.
			yield return new WaitForSeconds(0.02f);
		}
	}

	public void RefreshIcons()
	{
		CityManager cityManager = GameController.Instance.CityManager;
		GameState gameState = GameState.Instance;
		Dictionary<ConstructionMenuCategory, List<BuildingProfile>> buildings = GetBuildings();
		ConstructionPanelButton[] array = buttons;
		foreach (ConstructionPanelButton constructionPanelButton in array)
		{
			int badgeCount = 0;
			switch (constructionPanelButton.Type)
			{
			case ConstructionMenuCategory.Residential:
				badgeCount = Parameters.Instance.GetMaximumPlotsForLevel(gameState.PlayerState.Level) - gameState.LevelState.GetAmountOfPlots();
				constructionPanelButton.Setup(badgeCount);
				// The residential badge shows free plots. The button bounces only at player levels
				// 2 to 9 and only when at least one plot is free.
				constructionPanelButton.Animator.SetBool("ShouldBounce", gameState.PlayerState.Level >= 2 && gameState.PlayerState.Level <= 9 && badgeCount > 0);
				break;
			case ConstructionMenuCategory.Decorations:
				// A decoration counts only when its capacity increase is unseen or it is unlocked
				// but not yet animated.
				foreach (BuildingProfile item in buildings[constructionPanelButton.Type])
				{
					if (cityManager.IsCapacityIncreaseUnseen(item.ProfileId) || cityManager.IsUnlockedAndUnanimated(item.ProfileId))
					{
						badgeCount++;
					}
				}
				constructionPanelButton.Setup(badgeCount);
				break;
			case ConstructionMenuCategory.City:
			case ConstructionMenuCategory.Production:
				foreach (BuildingProfile item in buildings[constructionPanelButton.Type])
				{
					// City and Production use the same counting rule as the side picker's business
					// tabs.
					if (!item.CostsCash(gameState.LevelState))
					{
						if (cityManager.IsCapacityIncreaseUnseen(item.ProfileId) || cityManager.IsUnlockedAndUnanimated(item.ProfileId))
						{
							badgeCount++;
						}
						continue;
					}
					if (item.IsHiddenInMenu || !item.Requirement.IsFulfilled())
					{
						continue;
					}
					int ownedAmount = gameState.LevelState.AmountOfLevelAndStoredObjectsWithProfileId(item.ProfileId);
					if (ownedAmount == 0 || item.GetMaximumAmount(gameState.PlayerState.Level) > ownedAmount)
					{
						badgeCount++;
					}
				}
				constructionPanelButton.Setup(badgeCount);
				break;
			case ConstructionMenuCategory.Road:
			case ConstructionMenuCategory.None:
				break;
			}
		}
	}
}
