/*
 * Checks whether the moodlet's own object sits within a decoded distance of another building of a
 * decoded object type. Building moved and finished events re-run the check when the event's
 * building has that type or is the moodlet's own object. Footprint gaps come from the base class
 * helper. Landmark types must also be unlocked before the requirement counts as fulfillable, and
 * the base rule then requires that it is not already met.
 */
using System;
using System.Collections.Generic;

public class DistanceFromTypeMoodlet : MoodletRequirement 
{
	public override Dictionary<GameEvent, Func<MoodletDataSource, bool>> GetSubs(MoodletState state)
	{
		return new Dictionary<GameEvent, Func<MoodletDataSource, bool>> {
					{ GameEvent.BuildingMoved, OnBuildingMoved },
					{ GameEvent.BuildingFinished, OnBuildingPlaced }
				};
	}

	bool OnBuildingMoved(MoodletDataSource data)
	{
		var controller = data.EventData.Get<BuildingController>("building");

        // Continues only when the moved building is of the watched type or is the moodlet's own
        // object; any other move returns false.
        return !(controller.Profile.Type != this.objectType && controller.State.ObjectId != data.ObjectId) && this.IsFulfilled(data);
    }

    bool OnBuildingPlaced(MoodletDataSource data)
    {
        var objectType = data.EventData.Get<LevelObjectProfile.ObjectType>("objectType");
        long objectId = data.EventData.Get<long>("objectId", -1);

        // The same filter as for moves, using the event's type and object id instead of a
        // controller.
        return !(this.objectType != objectType && objectId != data.ObjectId) && this.IsFulfilled(data);
    }

    protected override bool IsFulfilled(MoodletDataSource data)
    {
        var levelObject = data.GameState.LevelState.GetLevelObject(data.ObjectId);

        // Find all buildings of the relevant type.
        var buildings = data.GameState.LevelState.GetAllBuildingsWithObjectType(this.objectType);

        // Then check if there's a building within the distance given.
        for (int i = 0; i < buildings.Count; ++i)
        {
            // Excludes the object itself so that it cannot satisfy its own distance requirement.
            if (buildings[i] == levelObject)
                continue;

            // Both axis gaps between the footprints must be below the distance, because the helper
            // tests x and y separately.
            if (IsDistanceBetweenBuildingsUnderLimit(levelObject, buildings[i], distance))
                return true;
        }

        return false;
    }

    protected override bool IsDerivationFulfillable(MoodletDataSource data)
    {
        bool unlocked = true;
        // Only landmarks are gated on being unlocked; every other type counts as unlocked here.
        if (objectType == LevelObjectProfile.ObjectType.Landmark)
            unlocked = GameProfile.Instance.HasUnlockedBuildingOfType(objectType);

        return unlocked && base.IsDerivationFulfillable(data);
    }

    protected override bool DerivedDecode(IDecoder coder)
    {
        if (!coder.Get("distance", out this.distance, 0))
            return false;

        string type;
        if (coder.Get("objectType", out type, string.Empty))
            this.objectType = NanoUtils.Utility.EnumFromString<LevelObjectProfile.ObjectType>(type, LevelObjectProfile.ObjectType.Residential);
        else
            return false;

        return true;
    }

    int distance;
    LevelObjectProfile.ObjectType objectType;
}
