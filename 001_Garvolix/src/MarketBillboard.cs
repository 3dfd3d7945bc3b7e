/// <summary>
/// Marker over the market building while offers are on sale; a tap forwards to the building,
/// which opens the market.
/// </summary>
public class MarketBillboard : BuildingPinBillboard<MarketBuildingController> {
	public static MarketBillboard Create(MarketBuildingController building) {
		return CreateOver<MarketBillboard>(building);
	}

	/// <summary>
	/// Plays the pin sound (the tooltip stays) and forwards the tap to the building.
	/// </summary>
	public override void OnClick() {
		if (targetBuilding != null) {
			SoundManager.Instance.PlaySoundEffect("mycity_quest_tap_new_quest_pin", false, 0f, false);
			targetBuilding.OnTap();
		}
	}
}
