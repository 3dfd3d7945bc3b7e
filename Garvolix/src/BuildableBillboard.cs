/*
 * Builds an upgradeable billboard for a residential building; it tracks the building's GameObject
 * at its top position and keeps the building as its target.
 */
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class BuildableBillboard : UpgradeableBillboard
{
    public static BuildableBillboard Create(ResidentialBuildingController building)
    {
        var menu = Load<BuildableBillboard>();
        menu.TrackedObject = building.gameObject;
        menu.Offset = building.GetTopPosition();
        menu.targetBuilding = building;

        return menu;
    }
}
