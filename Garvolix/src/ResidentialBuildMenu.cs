/*
 * Build menu for a residential plot that can step through the other plots still waiting to be
 * bought. GetNextBuilding gathers candidates from the level's buildable plot ids and returns the
 * neighbour of the current building, wrapping at both ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ResidentialBuildMenu : ResidentialUpgradeMenu
{
    /// <summary>
    /// GetNextBuilding finds the current position through building, so it must point at the same
    /// controller as target.
    /// </summary>
    public static ResidentialBuildMenu Create(ResidentialBuildingController building)
    {
        var menu = Load<ResidentialBuildMenu>();
        menu.target = building;
        menu.building = building;
        return menu;
    }

    protected override ResidentialBuildingController GetNextBuilding(bool forward)
    {
        var buildable = GameState.Instance.LevelState.ListOfBuildablePlots;
        var buildableBuildings = new List<ResidentialBuildingController>();
        for (int i = 0; i < buildable.Count; i++)
        {
            var b = LevelController.Instance.Grid.GetLevelObjectWithObjectId(buildable[i]) as ResidentialBuildingController;
            // The construction check is on each candidate b, so only plots still in placement are
            // admitted.
            if (b != null && b.Profile.HasOpeningCost && !b.State.IsPaid && b.State.Construction is PlacementConstructionState && b.State.IsPowered)
                buildableBuildings.Add(b);
        }

        var index = buildableBuildings.FindIndex(b => b.State.ObjectId == building.State.ObjectId);
        // Also covers an empty list, where FindIndex gives -1, so the modulo below never divides
        // by zero.
        if (index < 0)
            return null;
        // Adding Count keeps the sum non-negative: with 3 candidates, index 0 going backward gives
        // (0 - 1 + 3) % 3 = 2. A single candidate returns itself.
        var nextIndex = (index + (forward ? 1 : -1) + buildableBuildings.Count) % buildableBuildings.Count;
        return buildableBuildings[nextIndex];

    }


}
