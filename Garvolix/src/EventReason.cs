/// <summary>
/// Holds event reason text; UpgradeBuilding is a readable phrase, not a key.
/// </summary>
public static class EventReason
{
    public const string UpgradeBuilding = "upgrade a building";
}
