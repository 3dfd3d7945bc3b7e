using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Warning over a building that is not connected to the road network (and so has no power); a
/// tap forwards to the building.
/// </summary>
public class PowerBillboard : BillboardBaseMenu {
	/// <summary>
	/// The pin (the billboard's first child); a tap on it calls OnClick.
	/// </summary>
	[SerializeField]
	private Button pin;

	protected BuildingController targetBuilding;

	public static PowerBillboard Create(BuildingController building) {
		PowerBillboard billboard = Load<PowerBillboard>();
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
			MenuManager.Instance.BillboardManager.ClearTooltip();
			targetBuilding.OnTap();
		}
	}

	public override void RefreshOffset() {
		Offset = targetBuilding.GetTopPosition();
	}
}
