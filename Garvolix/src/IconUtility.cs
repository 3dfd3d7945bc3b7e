/*
 * Builds asset paths for game icons from profile ids, enum member names or text, and loads them as
 * Sprites through Assets.Load. Three methods (BuildingPath, CollectiblePath and CityStatusPath)
 * return the path alone, and their loading counterparts call them, so a caller holding a path and
 * a caller holding a Sprite refer to the same asset. The methods keep no state and can be called
 * in any order. The constants give fixed paths for currency and statistic icons for callers to
 * load themselves.
 */
using System;

using UnityEngine;

/// <summary>
/// Provides methods which assist when using various Sprites, Images, Frames etc within the game
/// </summary>
public static class IconUtility
{
    #region Paths
    /// <summary>
    /// Only Cash and Gems have a "-sp" variant next to the plain path.
    /// </summary>
    public const string CashPath = "Icons/GameResourceIcons/Cash-icon";
    public const string CashPathSpecial = "Icons/GameResourceIcons/Cash-icon-sp";
    public const string GemsPath = "Icons/GameResourceIcons/Gems-icon";
    public const string GemsPathSpecial = "Icons/GameResourceIcons/Gems-icon-sp";
    public const string GoldPath = "Icons/GameResourceIcons/Gold-icon";
    public const string StarsPath = "Icons/GameResourceIcons/Stars-icon";
    public const string ExperiencePath = "Icons/GameResourceIcons/Experience-icon";
    public const string PopulationPath = "Icons/GameResourceIcons/Population-icon";
    public const string TouristsPath = "Icons/GameResourceIcons/Tourists-icon";
    public const string WorthPath = "Icons/GameResourceIcons/Worth-icon";
    public const string BusinessBuildingsPath = "Icons/GameResourceIcons/BusinessBuildings-icon";
    #endregion


    #region Interfaced methods
    /// <summary>
    /// Goes through BuildingPath, so profile 12 loads "Icons/BuildingThumbnails/12-main", the same
    /// string BuildingPath hands to other callers.
    /// </summary>
    public static Sprite Building(int profileId)
    {
        return Assets.Load<Sprite>(BuildingPath(profileId));
    }

    public static string BuildingPath(int profileId)
    {
        return $"Icons/BuildingThumbnails/{profileId}-main";
    }

    public static Sprite BusinessLogo(int profileId)
    {
        string path = $"Icons/BusinessLogos/{profileId}-logo";

        Sprite result = Assets.Load<Sprite>(path);

        return result;
    }

    public static Sprite BuildingType(LevelObjectProfile.ObjectType type)
    {
        // The enum member's name becomes part of the path, so renaming a member changes which
        // asset is requested.
        string path = $"Icons/ConstructionIcons/{type}-icon";

        Sprite result = Assets.Load<Sprite>(path);

        return result;
    }

    public static Sprite CategoryType(ConstructionMenuCategory type)
    {
        // This shares the ConstructionIcons folder and "-icon" suffix with BuildingType, so a
        // member name found in both enums resolves to the same file.
        string path = $"Icons/ConstructionIcons/{type}-icon";

        Sprite result = Assets.Load<Sprite>(path);

        return result;
    }

    public static Sprite Character(int profileId)
    {
        // string.Format with {0} yields the same text as interpolation: profile 7 gives
        // "Icons/CharacterThumbnails/7-thumb".
        return Assets.Load<Sprite>(string.Format("Icons/CharacterThumbnails/{0}-thumb", profileId));
    }

    public static Sprite Celebrity(int profileId)
    {
        return Assets.Load<Sprite>(string.Format("Icons/CelebrityThumbnails/{0}-celeb", profileId));
    }

    public static Sprite Collectible(int profileId)
    {
        return Assets.Load<Sprite>(CollectiblePath(profileId));
    }

    public static Sprite BusinessBuff(int profileId)
    {
        return Assets.Load<Sprite>($"Icons/BusinessBuffs/{profileId}-icon");
    }

    public static Sprite HRBoost(int profileId)
    {
        return Assets.Load<Sprite>($"Icons/HRBoosts/{profileId}-icon");
    }

    /// <summary>
    /// Icon of a celebrity's airport stage, by one-based stage index.
    /// </summary>
    public static Sprite AirportStage(int stageIndex)
    {
        // The index is inserted unchanged, so stage 1 requests "stage-1".
        return Assets.Load<Sprite>($"Icons/AirportStages/stage-{stageIndex}");
    }

    public static Sprite ManagerPerk(int profileId)
    {
        return Assets.Load<Sprite>($"Icons/ManagerPerks/{profileId}-perk");
    }

    public static Sprite Newspaper(int profileId)
    {
        return Assets.Load<Sprite>($"Icons/Newspapers/{profileId}-newspaper");   
    }

    public static string CollectiblePath (int profileId)
    {
        return $"Icons/Collectibles/{profileId}-item";
    }

    public static Sprite ClothesThumb(int profileId)
    {
        // The id follows "thumb" with no separator: profile 5 gives "Icons/ClothesThumbs/thumb5".
        string path = $"Icons/ClothesThumbs/thumb{profileId}";

        Sprite result = Assets.Load<Sprite>(path);

        return result;
    }

    public static string CityStatusPath(int profileId)
    {
        // The inactive and framed variants build their own strings instead of reusing this one, so
        // for profile 3 the three paths are city_status_3, city_status_inactive_3 and
        // city_status_framed_3.
        return $"Icons/CityStatus/city_status_{profileId}";
    }

    public static Sprite IconForCityStatus(int profileId)
    {
        return Assets.Load<Sprite>(CityStatusPath(profileId));
    }

    /// <summary>
    /// Same graphic as other, just greyed out
    /// </summary>
    /// <param name="profileId">Profile identifier.</param>
    public static Sprite IconForCityStatusInactive(int profileId)
    {
        return Assets.Load<Sprite>(string.Format("Icons/CityStatus/city_status_inactive_{0}", profileId));
    }

    public static Sprite IconForCityStatusFramed(int profileId)
    {
        return Assets.Load<Sprite>(string.Format("Icons/CityStatus/city_status_framed_{0}", profileId));
    }

    public static Sprite ImageForInAppProfileId(int profileId)
    {
        return Assets.Load<Sprite>(string.Format("Icons/InApp/inapp_{0}", profileId));
    }

    public static Sprite ImageForAchievementProfileId(int profileId)
    {
        return Assets.Load<Sprite>(string.Format("Icons/Achievements/achievement_{0}", profileId));
    }


    public static Sprite PortDestinationPhoto(string destination)
    {
        // Only space characters are removed, so "New York" loads "Cruiser_Photo_NewYork", and
        // other whitespace stays in the name. A null destination throws on the Replace call.
        return Assets.Load<Sprite>(string.Format("Icons/PortPhotos/Cruiser_Photo_{0}", destination.Replace(" ", string.Empty)));
    }

    public static Sprite SubcategoryIcon(ConstructionMenuSubcategory category)
    {
        // The "Sub-" prefix keeps subcategory icons apart from category icons that share this
        // folder.
        return Assets.Load<Sprite>($"Icons/ConstructionIcons/Sub-{category.ToString()}-icon");
    }

    #endregion

}
