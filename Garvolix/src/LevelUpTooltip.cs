/*
 * Fills a building tooltip from its profile with an icon, a name and a localized line naming the
 * construction menu category it is built in. If no profile exists for the target's building id,
 * the fields keep their previous contents.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelUpTooltip : BaseTooltip<LevelUpTooltipTarget>
{
    [SerializeField]
    private Text buildingName;
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text buildingCategory;
    protected override void Init(LevelUpTooltipTarget target)
    {
        var buildingProfile = GameProfile.Instance.GetProfile<BuildingProfile>(target.BuildingId);
        if (buildingProfile == null) return;

        icon.sprite = IconUtility.Building(target.BuildingId);
        icon.SetNativeSize();

        buildingName.text = buildingProfile.Name;
        string category = GetType(buildingProfile);
        // The category's enum name completes the plural string key, which is looked up in the
        // game's strings.
        buildingCategory.text = "Built in " + GameController.Instance.Strings.Get("ObjectType.Plural." + category);
    }

    private string GetType(BuildingProfile buildingProfile)
    {
        return ConstructionMenuCategoryUtil.ToMenuCategory(buildingProfile.Type).ToString();
    }
}
