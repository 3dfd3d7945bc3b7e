/// <summary>
/// New port order pin, beside its airport twin: anchored at the port's top position, a tap plays
/// the pin sound and forwards to the port while it exists.
/// </summary>
public class PortOrderNewBillboard : BuildingPinBillboard<CityPortBuildingController> {
	public static PortOrderNewBillboard Create(CityPortBuildingController building) {
		return CreateOver<PortOrderNewBillboard>(building);
	}

	protected override string TapSound {
		get { return "mycity_quest_tap_new_quest_pin"; }
	}
}
