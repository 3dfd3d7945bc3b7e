/*
 * Met by any move of the moodlet's own object, with no condition on where it ends up, and always
 * counted as fulfillable.
 */
using System;
using System.Collections.Generic;

public class RelocationMoodlet : MoodletRequirement 
{
    public override Dictionary<GameEvent, Func<MoodletDataSource, bool>> GetSubs(MoodletState state)
    {
        return new Dictionary<GameEvent, Func<MoodletDataSource, bool>> {
                    { GameEvent.BuildingMoved, OnBuildingMoved }
                };
    }

    bool OnBuildingMoved(MoodletDataSource data)
    {
        var building = data.EventData.Get<BuildingController>("building");

        // IsFulfilled is not overridden, so the base returns false; this event path is the only
        // one that reports success.
        return building != null && building.State.ObjectId == data.ObjectId;
    }

    protected override bool IsDerivationFulfillable(MoodletDataSource data)
    {
        return true;
    }
}
