/// <summary>
/// Marker over the market building while offers are on sale; a tap plays the pin sound (the
/// tooltip stays) and forwards to the building, which opens the market.
/// </summary>
public class MarketBillboard : BuildingPinBillboard<MarketBuildingController> {
	public static MarketBillboard Create(MarketBuildingController building) {
		return CreateOver<MarketBillboard>(building);
	}

	protected override string TapSound {
		get { return "mycity_quest_tap_new_quest_pin"; }
	}
}
