using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marker over the market building while offers are on sale; a tap forwards to the building,
/// which opens the market.
/// </summary>
public class MarketBillboard : BillboardBaseMenu {
	/// <summary>
	/// The pin (the billboard's first child); a tap on it calls OnClick.
	/// </summary>
	[SerializeField]
	private Button pin;

	protected MarketBuildingController targetBuilding;

	public static MarketBillboard Create(MarketBuildingController building) {
		MarketBillboard billboard = Load<MarketBillboard>();
		billboard.TrackedObject = building.gameObject;
		billboard.Offset = building.GetTopPosition();
		billboard.targetBuilding = building;

		return billboard;
	}

	private void Start() {
		pin.onClick.AddListener(OnClick);
	}

	public void OnClick() {
		if (targetBuilding != null) {
			SoundManager.Instance.PlaySoundEffect("mycity_quest_tap_new_quest_pin", false, 0f, false);
			targetBuilding.OnTap();
		}
	}

	public override void RefreshOffset() {
		Offset = targetBuilding.GetTopPosition();
	}
}
