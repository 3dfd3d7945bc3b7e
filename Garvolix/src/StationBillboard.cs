/*
 * Pins a billboard above a station building; tapping it forwards to the building's own OnTap, and
 * RefreshOffset follows the building's top position.
 */
using UnityEngine;
using UnityEngine.UI;

public class StationBillboard : BillboardBaseMenu
{
    private StaticCityBuildingController targetBuilding;

    public static StationBillboard Create(StaticCityBuildingController station)
    {
        StationBillboard component = UnityEngine.Object.Instantiate<StationBillboard>(Assets.Load<StationBillboard>("Menus/StationBillboard"));
        component.TrackedObject = station.gameObject;
        component.targetBuilding = station;
        component.Offset = station.GetTopPosition();
        return component;
    }

    public void OnPinTapped()
    {
        this.targetBuilding.OnTap();
    }

    public override void RefreshOffset()
    {
        Offset = targetBuilding.GetTopPosition();
    }
}
