/*
 * Counts how many of the four sides of the moodlet's object border road and is met when that count
 * equals the decoded neighbours value. It checks again on every road traffic change and whenever
 * the object itself moves. Fulfillability also requires the count not to be met already and the
 * default road profile's region to equal the region of the object's base profile.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class RoadSurroundingMoodlet : MoodletRequirement
{
    public override Dictionary<GameEvent, Func<MoodletDataSource, bool>> GetSubs(MoodletState state)
    {
        return new Dictionary<GameEvent, Func<MoodletDataSource, bool>> {
                    { GameEvent.RoadsChangedTraffic, OnRoadsChanged },
                    { GameEvent.BuildingMoved, OnBuildingMoved }
                };
    }

    bool OnRoadsChanged(MoodletDataSource data)
    {
        // This check is not filtered by location, so any road change re-evaluates every subscribed
        // object.
        return this.IsFulfilled(data);
    }

    bool OnBuildingMoved(MoodletDataSource data)
    {
        var controller = data.EventData.Get<BuildingController>("building");

        return controller.State.ObjectId == data.ObjectId && IsFulfilled(data);
    }

    protected override bool IsFulfilled(MoodletDataSource data)
    {
        var levelObject = data.GameState.LevelState.GetLevelObject(data.ObjectId);
        if (levelObject == null)
            return false;

        var grid = LevelController.Instance.Grid;

        // Each side probes a strip one cell thick along the full edge. For example, a 2x3 object
        // at (4,5) probes the top at (4,8) with size 2x1, the bottom at (4,4) with 2x1, the right
        // at (6,5) with 1x3 and the left at (3,5) with 1x3.
        int numSurroundingRoads = 0;
        // Check for Top
        if (grid.IsGridPositionObjectType(typeof(RoadController), new Vector2(levelObject.PositionOnGrid.x, levelObject.PositionOnGrid.y + levelObject.SizeOnGrid.y), new Vector2(levelObject.SizeOnGrid.x, 1)))
            ++numSurroundingRoads;

        // Bottom
        if (grid.IsGridPositionObjectType(typeof(RoadController), 
            new Vector2(levelObject.PositionOnGrid.x, levelObject.PositionOnGrid.y - 1), new Vector2(levelObject.SizeOnGrid.x, 1)))
            ++numSurroundingRoads;

        // Right
        if (grid.IsGridPositionObjectType(typeof(RoadController), 
            new Vector2(levelObject.PositionOnGrid.x + levelObject.SizeOnGrid.x, levelObject.PositionOnGrid.y), new Vector2(1, levelObject.SizeOnGrid.y)))
            ++numSurroundingRoads;

        // Left
        if (grid.IsGridPositionObjectType(typeof(RoadController), 
            new Vector2(levelObject.PositionOnGrid.x - 1, levelObject.PositionOnGrid.y), new Vector2(1, levelObject.SizeOnGrid.y)))
            ++numSurroundingRoads;

        // This is an exact match, not a minimum: with neighbours set to 2, an object with road on
        // three sides fails.
        return numSurroundingRoads == this.neighbours;
    }

    protected override bool IsDerivationFulfillable(MoodletDataSource data)
    {
        var levelObject = data.GameState.LevelState.GetLevelObject(data.ObjectId);
        // Returns false once the count is already met, so it reports true only for an object whose
        // road surroundings still need to change.
        return levelObject != null && !this.IsFulfilled(data)
            && GameProfile.Instance.GetProfile<RoadProfile>(RoadProfile.Default).Region == GameProfile.Instance.GetProfile<LevelObjectProfile>(levelObject.BaseProfileId).Region;
    }

    protected override bool DerivedDecode(IDecoder coder)
    {
        return coder.Get("neighbours", out this.neighbours, 0);
    }

    int neighbours;
}
