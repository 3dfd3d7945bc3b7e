/*
 * Billboard pinned above an airport building. Create instantiates the prefab, tracks the building
 * and starts it at the building's top, and a tap asks StateManager to open construction for that
 * airport.
 */
using UnityEngine;

public class AirportConstructionBillboard : BillboardBaseMenu {

	private AirportBuildingController airport;
	private AirportState state;

	public static AirportConstructionBillboard Create(AirportBuildingController _airport) {
        AirportConstructionBillboard prefab = Assets.Load<AirportConstructionBillboard>("Menus/AirportConstructionBillboard", null);
        AirportConstructionBillboard billboard = Instantiate(prefab);

		billboard.TrackedObject = _airport.gameObject;
		billboard.airport = _airport;
		// Offset is the building's top point, which RefreshOffset recomputes on demand.
		billboard.Offset = _airport.GetTopPosition();

		return billboard;
	}

	public void OnTap() {
		StateManager.Instance.AirportConstructionOpen(this.airport);
	}

    public override void RefreshOffset() {
        Offset = airport.GetTopPosition();
    }
}
