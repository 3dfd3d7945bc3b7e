

/// <summary>
/// Lists gameplay features alphabetically after None; values are implicit, so inserting a member
/// renumbers every later member.
/// </summary>
public enum Feature
{
    /// <summary>
    /// None is 0, so an unset Feature field defaults to it.
    /// </summary>
    None,

    Achievements,
    AirportRequests,
    AvatarMenu,
    BuildingConstruction,
    BuildingEditing,
    BusinessOpen,
    BusinessUpgrade,
    BusinessUpgradePopup,
    CityEvents,
    CityStats,
    CityStatus,
    Contracts,
    Coop,
    CruiserRequests,
    DailyRewards,
    Expansion,
    FindCollectible,
    HumanResources,
    HumanResourcesMenu,
    Managers,
    Market,
    MaterialShops,
    Moodlets,
    MoodletTutorial,
    PlayerMenu,
    Population,
    Quests,
    ResidentialUpgrade,
    RoadConstruction,
    RoadConstructionTutorial,
    Services,
    Social,
    Storage,
    StorageUpgrade,
    Taxes,
    TouristCap,
    TouristDrop,
    TouristResorts,
    Tourists,
    TrainRequests,
    Tweets,
    Visit,
}
