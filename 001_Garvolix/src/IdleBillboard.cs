using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 'Idle' marker over a business or material shop with nothing to do; a tap forwards to the
/// building, which opens its contracts.
/// </summary>
public class IdleBillboard : BillboardBaseMenu {
	/// <summary>
	/// The pin (the billboard's first child); a tap on it calls OnClick.
	/// </summary>
	[SerializeField]
	private Button pin;

	protected BuildingController targetBuilding;

	public static IdleBillboard Create(BusinessBuildingController building) {
		return Create((BuildingController)building);
	}

	public static IdleBillboard Create(MaterialShopBuildingController building) {
		return Create((BuildingController)building);
	}

	private static IdleBillboard Create(BuildingController building) {
		IdleBillboard billboard = Load<IdleBillboard>();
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
