/*
 * Met when the footprint of the moodlet's own object overlaps a decoded region, and checked again
 * only when that object itself moves. It counts as fulfillable when the object is not yet in the
 * region but the region meets the area of the object's profile region.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class RegionMoodlet : MoodletRequirement
{
    public override Dictionary<GameEvent, Func<MoodletDataSource, bool>> GetSubs(MoodletState state)
    {
        return new Dictionary<GameEvent, Func<MoodletDataSource, bool>> {
                { GameEvent.BuildingMoved, OnBuildingMoved }
            };
    }

    bool OnBuildingMoved(MoodletDataSource data)
    {
        var controller = data.EventData.Get<BuildingController>("building");

        return controller.State.ObjectId == data.ObjectId && IsFulfilled(data);
    }

    protected override bool IsFulfilled(MoodletDataSource data)
    {
        var levelObject = data.GameState.LevelState.GetLevelObject(data.ObjectId);

        if (levelObject != null)
        {
            var region = GameProfile.Instance.GetProfile<RegionProfile>(regionId);

            if (region != null)
            {
                // Unity's Rect.Overlaps needs shared area, so a partial overlap is enough but
                // edges that only touch do not count.
                return region.Area.Overlaps(new Rect(levelObject.PositionOnGrid, levelObject.SizeOnGrid));
            }
        }

        return false;
    }

    protected override bool IsDerivationFulfillable(MoodletDataSource data)
    {
        var levelObject = data.GameState.LevelState.GetLevelObject(data.ObjectId);

        if (levelObject != null)
        {
            var region = GameProfile.Instance.GetProfile<RegionProfile>(regionId);

            if (region != null)
            {
                // Overlaps with the region we're looking for, so it's already fulfilled.
                if (region.Area.Overlaps(new Rect(levelObject.PositionOnGrid, levelObject.SizeOnGrid)))
                    return false;

                // Overlaps with the region of the object's profile.
                if (region.Area.Overlaps(levelObject.Profile.Region.Area))
                    return true;

                // The target region does not meet the profile's region, so this object cannot be
                // placed where the requirement would hold.
                return false;
            }
        }

        // A missing object or region counts as fulfillable here, whereas IsFulfilled returns false
        // in the same case.
        return true;
    }

    protected override bool DerivedDecode(IDecoder coder)
    {
        return coder.Get("profileId", out this.regionId, 0);
    }

    int regionId;
}
