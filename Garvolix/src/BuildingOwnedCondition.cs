/*
 * Checks whether the player owns at least one matching building, re-checked on BuildingFinished.
 * Parameter is either a building profile id or an object type number.
 */
using NanoUtils;

public sealed class BuildingOwnedCondition : BooleanCondition
{
    public override GameEvent Event
    {
        get { return GameEvent.BuildingFinished; }
    }

    public override int Progress(GameState gameState)
    {
        int profileId = Parameter.ParseInt();
        // A valid profile id counts objects with that profile, placed or stored. Any other number
        // is cast to ObjectType and counts buildings of that type.
        return Utility.IsValidProfileId(profileId)
            ? gameState.LevelState.AmountOfLevelAndStoredObjectsWithProfileId(profileId)
            : gameState.LevelState.AmountOfLevelAndStoredBuildingsWithObjectType((LevelObjectProfile.ObjectType) profileId);
    }

    public override string Description(GameState gameState)
    {
        BuildingProfile buildingProfile = GameProfile.Instance.GetProfile<BuildingProfile>(Parameter.ParseInt());
        // Falls back to the raw Parameter text when no BuildingProfile has that id.
        string buildingName = buildingProfile != null ? buildingProfile.Name : Parameter;
        return string.Format("Own {0}", buildingName);
    }
}
