using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown over a friend's busy business during a visit while speed-ups can still be sent; a tap
/// forwards to the building, whose contracts menu sends the speed-up.
/// </summary>
public class RemoteSpeedupBillboard : BillboardBaseMenu {
	/// <summary>
	/// The pin (the billboard's first child); a tap on it calls OnClick.
	/// </summary>
	[SerializeField]
	private Button pin;

	protected BusinessBuildingController targetBuilding;

	public override bool IsVisit { get { return true; } }

	public static RemoteSpeedupBillboard Create(BusinessBuildingController building) {
		RemoteSpeedupBillboard billboard = Load<RemoteSpeedupBillboard>();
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
