using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Base class for placement goals decoded from data. An optional "region" restricts where the
/// placed object must lie.
/// </summary>
public abstract class MoodletRequirement : IDecodable
{
    private readonly static Dictionary<string, Func<MoodletRequirement>> ConstructorMap = new Dictionary<string, Func<MoodletRequirement>>() {
        { "distanceFromId", Create<DistanceFromIdMoodlet> }, 
        { "distanceFromType", Create<DistanceFromTypeMoodlet> }, 
        { "regionPlacement", Create<RegionMoodlet> }, 
        { "roadSurrounding", Create<RoadSurroundingMoodlet> },
        { "buildingIdBuilt", Create<BuildingIdBuiltMoodlet> },
        { "buildingTypeBuilt", Create<BuildingTypeBuiltMoodlet> },
        { "buildingUpgraded", Create<BuildingUpgradedMoodlet> },
        { "contractCompleted", Create<ContractCompletedMoodlet> },
        { "relocation", Create<RelocationMoodlet> }
    };
	
	private static T Create<T>() where T : MoodletRequirement, new()
	{
		return new T();
	}
	
	/// <summary>
	/// An unknown type, or data that fails to decode, yields null.
	/// </summary>
	public static MoodletRequirement Create(string type, IDecoder coder)
	{
		MoodletRequirement moodlet = null;

		if (ConstructorMap.ContainsKey(type))
		{
			moodlet = ConstructorMap[type]();

            if (moodlet != null && !moodlet.Decode(coder))
                return null;
		}

		return moodlet;
	}

    protected MoodletRequirement()
	{
	}

    /// <summary>
    /// Checks if the current state of the city fulfills the given requirement.
    /// </summary>
    protected virtual bool IsFulfilled(MoodletDataSource data)
    {
        return false;
    }

    /// <summary>
    /// Checks if it's possible to fulfill the given requirement by placing an object in the region.
    /// </summary>
    public bool IsFulfillable(MoodletDataSource data)
    {
        // Check if the object that is to be placed is even in the region we check for.
        if (allowedRegion > 0)
        {
            var otherRegion = GameProfile.Instance.GetProfile<RegionProfile>(allowedRegion);
            if (otherRegion != null)
            {
                var levelObject = data.GameState.LevelState.GetLevelObject(data.ObjectId);
                // Both the object's grid origin and its far corner must lie inside the allowed
                // region.
                if (!otherRegion.Area.Contains(levelObject.PositionOnGrid) || !otherRegion.Area.Contains(levelObject.PositionOnGrid + levelObject.SizeOnGrid - Vector2.one))
                    return false;
            }
        }

        return IsDerivationFulfillable(data);
    }

    /// <summary>
    /// Checks if it's possible to fulfill the given requirement by placing an object in the region.
    /// </summary>
    protected virtual bool IsDerivationFulfillable(MoodletDataSource data)
    {
        // By default a goal can be fulfilled only if it is not already met.
        return !IsFulfilled(data);
    }

    public bool Decode(IDecoder coder)
    {
        coder.Get("region", out this.allowedRegion, 0);

        return this.DerivedDecode(coder);
    }

    protected virtual bool DerivedDecode(IDecoder coder)
    {
        return true;
    }

    protected static bool IsDistanceBetweenBuildingsUnderLimit(LevelObjectState first, LevelObjectState second, int limit)
    {
        // Gap between the edges of two rectangles along each axis. For example, 2x2 objects at x=0
        // and x=5 have centres 5 apart, minus 2 for the half-sizes, giving a gap of 3. Overlapping
        // objects give a negative gap, and both axes must be under the limit.
        Vector2 diff = first.PositionOnGrid + first.SizeOnGrid * 0.5f - (second.PositionOnGrid + second.SizeOnGrid * 0.5f);
        diff = new Vector2(Mathf.Abs(diff.x), Mathf.Abs(diff.y));
        diff -= (first.SizeOnGrid * 0.5f + second.SizeOnGrid * 0.5f);

        return diff.x < limit && diff.y < limit;
    }

    public abstract Dictionary<GameEvent, Func<MoodletDataSource, bool>> GetSubs(MoodletState state);

    private int allowedRegion;
}
