/*
 * Checks whether the moodlet's own object sits within a decoded distance of any other object with
 * a decoded profile id. Building moved and finished events re-run that check only when the event
 * concerns a building of that profile or the moodlet's own object. Distance is measured as the gap
 * between footprints by the base class helper. Fulfillability also needs the profile's own
 * requirement met and the distance condition not yet met.
 */
using System;
using System.Collections.Generic;

public class DistanceFromIdMoodlet : MoodletRequirement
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

        // The negated test lets the check run when the moved building has the watched profile or
        // is the moodlet's own object; any other move returns false without checking.
        return !(controller.Profile.ProfileId != this.profileId && controller.State.ObjectId != data.ObjectId) && this.IsFulfilled(data);
    }

    bool OnBuildingPlaced(MoodletDataSource data)
    {
        int eventProfileId = data.EventData.Get<int>("profileId", -1);
        long objectId = data.EventData.Get<long>("objectId", -1);

        return !(eventProfileId != this.profileId && objectId != data.ObjectId) && this.IsFulfilled(data);
    }

    protected override bool IsFulfilled(MoodletDataSource data)
    {
        var levelObject = data.GameState.LevelState.GetLevelObject(data.ObjectId);
        if (levelObject == null)
            return false;

        // Find all buildings of the relevant type.
        var objects = data.GameState.LevelState.GetAllLevelObjectsWithProfileId<LevelObjectState>(this.profileId);

        // Then check if there's a building within the distance given.
        for (int i = 0; i < objects.Count; ++i)
        {
            // Skipping the object itself stops an object of the watched profile from satisfying
            // its own requirement.
            if (objects[i] == levelObject)
                continue;

            // The helper subtracts both half sizes from the centre distance on each axis, so it
            // measures the footprint gap: centres 5 apart on x with widths 2 and 2 give a gap of
            // 3, which passes a limit of 4 only if the y gap is also under 4.
            if (IsDistanceBetweenBuildingsUnderLimit(objects[i], levelObject, distance))
                return true;
        }

        return false;
    }

    protected override bool IsDerivationFulfillable(MoodletDataSource data)
    {
        var profile = GameProfile.Instance.GetProfile<LevelObjectProfile>(this.profileId);

        return profile != null && profile.Requirement.IsFulfilled() && !this.IsFulfilled(data);
    }

    protected override bool DerivedDecode(IDecoder coder)
    {
        // Both keys are required; && stops at the first failure, so a missing distance leaves
        // profileId unread.
        return coder.Get("distance", out this.distance, 0) && coder.Get("profileId", out this.profileId, 0);
    }

    int distance;
    int profileId;
}
