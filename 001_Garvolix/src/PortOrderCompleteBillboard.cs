using UnityEngine;

public class PortOrderCompleteBillboard : BillboardBaseMenu {
	protected CityPortBuildingController targetBuilding;

	/// <summary>
	/// Keeps the building so a tap forwards to it. A building that has since been destroyed makes
	/// the tap do nothing.
	/// </summary>
	public static PortOrderCompleteBillboard Create(CityPortBuildingController building) {
		PortOrderCompleteBillboard billboard = Load<PortOrderCompleteBillboard>();
		billboard.TrackedObject = building.gameObject;
		billboard.Offset = building.GetTopPosition();
		billboard.targetBuilding = building;

		return billboard;
	}

	public void OnClick() {
		if(targetBuilding != null) {
			SoundManager.Instance.PlaySoundEffect("mycity_quest_tap_new_quest_pin", false, 0f, false);
			targetBuilding.OnTap();
		}
	}

    public override void RefreshOffset() {
        Offset = targetBuilding.GetTopPosition();
    }
}
