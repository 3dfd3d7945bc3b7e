/// <summary>
/// Completed port order pin, beside its airport twin: keeps the port so a tap forwards to it; a
/// port that has since been destroyed makes the tap do nothing.
/// </summary>
public class PortOrderCompleteBillboard : BuildingPinBillboard<CityPortBuildingController> {
	public static PortOrderCompleteBillboard Create(CityPortBuildingController building) {
		return CreateOver<PortOrderCompleteBillboard>(building);
	}

	protected override string TapSound {
		get { return "mycity_quest_tap_new_quest_pin"; }
	}
}
