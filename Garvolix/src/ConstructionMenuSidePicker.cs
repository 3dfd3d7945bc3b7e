/*
 * Builds a row of subcategory tabs for one construction menu category by cloning a template cell
 * for each subcategory. When there is only one subcategory or none, the picker hides itself
 * instead. SetSelected animates the chosen tab to full size and opacity and disables its button,
 * and it dims and re-enables every other tab. It then calls RefreshIcons, which recomputes each
 * tab's badge count from the HUD construction panel's buildings for the current category.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class ConstructionMenuSidePicker : BaseUIElement
{
	[SerializeField]
	private RectTransform holder;

	[SerializeField]
	private ConstructionMenuSubcategoryCell templateCell;

	private readonly List<ConstructionMenuSubcategoryCell> cells = new List<ConstructionMenuSubcategoryCell>();

	private ConstructionMenuCategory currentCategory;

	public bool Blocked;

	public void Init(ConstructionMenuCategory category, List<ConstructionMenuSubcategory> categories, ConstructionMenuSubcategory selected)
	{
		currentCategory = category;
		// Clearing only drops the references; clones from an earlier Init stay in the holder.
		cells.Clear();
		if (categories.Count > 1)
		{
			foreach (ConstructionMenuSubcategory category2 in categories)
			{
				ConstructionMenuSubcategoryCell constructionMenuSubcategoryCell = UnityEngine.Object.Instantiate(templateCell, holder);
				constructionMenuSubcategoryCell.Init(category2);
				// Each new clone becomes the first sibling, so the tabs appear in the reverse
				// order of the list.
				constructionMenuSubcategoryCell.transform.SetAsFirstSibling();
				cells.Add(constructionMenuSubcategoryCell);
				constructionMenuSubcategoryCell.name = category2.ToString();
			}
			// The template stays under the holder but is hidden once the clones exist.
			templateCell.gameObject.SetActive(false);
			SetSelected(selected);
		}
		else
		{
			base.gameObject.SetActive(false);
		}
	}

	public void SetSelected(ConstructionMenuSubcategory selectedCategory)
	{
		foreach (ConstructionMenuSubcategoryCell cell in cells)
		{
			if (cell.Subcategory == selectedCategory)
			{
				cell.Transform.DOScale(1f, 0.2f).SetEase(Ease.OutSine);
				cell.Icon.DOFade(1f, 0.2f);
				cell.Button.enabled = false;
			}
			else
			{
				cell.Transform.DOScale(0.9f, 0.2f).SetEase(Ease.OutBack);
				cell.Icon.DOFade(0.6f, 0.2f);
				cell.Button.enabled = true;
			}
		}
		RefreshIcons();
	}

	public void RefreshIcons()
	{
		CityManager cityManager = GameController.Instance.CityManager;
		GameState gameState = GameState.Instance;
		HudMainMenu hudMainMenu = MenuManager.Instance.HudMenu as HudMainMenu;
		// Without a HudMainMenu there is no building list, so the badges keep their previous
		// values.
		if (!(hudMainMenu != null))
		{
			return;
		}
		// GetBuildings creates a list for every category value, so this lookup always finds one.
		List<BuildingProfile> list = hudMainMenu.ConstructionPanel.GetBuildings()[currentCategory];
		foreach (ConstructionMenuSubcategoryCell cell in cells)
		{
			int badgeCount = 0;
			switch (cell.Subcategory)
			{
			case ConstructionMenuSubcategory.House:
				// The house badge shows free plots: the level maximum minus the plots placed, so
				// 10 allowed with 7 placed shows 3. A result of zero or less hides the badge.
				cell.Setup(Parameters.Instance.GetMaximumPlotsForLevel(gameState.PlayerState.Level) - gameState.LevelState.GetAmountOfPlots());
				break;
			case ConstructionMenuSubcategory.Business:
			case ConstructionMenuSubcategory.Factory:
			case ConstructionMenuSubcategory.BusinessDeco:
			case ConstructionMenuSubcategory.City:
				foreach (BuildingProfile item in list)
				{
					if (ConstructionMenuCategoryUtil.GetMenuSubcategory(item) != cell.Subcategory)
					{
						continue;
					}
					// A building that does not cost cash counts only when its capacity increase is
					// unseen or it is unlocked but not yet animated. A cash building counts when
					// it is visible, its requirement is met, and either none is owned or fewer
					// than the level maximum are owned.
					if (!item.CostsCash(gameState.LevelState))
					{
						if (cityManager.IsCapacityIncreaseUnseen(item.ProfileId) || cityManager.IsUnlockedAndUnanimated(item.ProfileId))
						{
							badgeCount++;
						}
					}
					else if (!item.IsHiddenInMenu && item.Requirement.IsFulfilled())
					{
						int ownedAmount = gameState.LevelState.AmountOfLevelAndStoredObjectsWithProfileId(item.ProfileId);
						if (ownedAmount == 0 || item.GetMaximumAmount(gameState.PlayerState.Level) > ownedAmount)
						{
							badgeCount++;
						}
					}
				}
				cell.Setup(badgeCount);
				break;
			case ConstructionMenuSubcategory.Special:
			case ConstructionMenuSubcategory.Parks:
			case ConstructionMenuSubcategory.Landmarks:
				foreach (BuildingProfile item in list)
				{
					if (ConstructionMenuCategoryUtil.GetMenuSubcategory(item) == cell.Subcategory && (cityManager.IsCapacityIncreaseUnseen(item.ProfileId) || cityManager.IsUnlockedAndUnanimated(item.ProfileId)))
					{
						badgeCount++;
					}
				}
				cell.Setup(badgeCount);
				break;
			// Road and None tabs keep whatever badge they had.
			case ConstructionMenuSubcategory.Road:
			case ConstructionMenuSubcategory.None:
				break;
			}
		}
	}
}
