/*
 * Billboard shown above an airport building with the same wiring as the completed-order one.
 * Create binds the building and its top offset, a click plays the quest-pin sound and forwards the
 * tap, and RefreshOffset follows the building.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AirportOrderNewBillboard : BillboardBaseMenu {
	protected AirportBuildingController targetBuilding;

	public static AirportOrderNewBillboard Create(AirportBuildingController building) {
		AirportOrderNewBillboard billboard = Load<AirportOrderNewBillboard>();
		billboard.TrackedObject = building.gameObject;
		billboard.Offset = building.GetTopPosition();
		billboard.targetBuilding = building;

		return billboard;
	}

	public void OnClick() {
		// Unity's null check also covers a destroyed building, so nothing plays or taps then.
		if(targetBuilding != null) {
			SoundManager.Instance.PlaySoundEffect("mycity_quest_tap_new_quest_pin", false, 0f, false);
			targetBuilding.OnTap();
		}
	}

	public override void RefreshOffset() {
		Offset = targetBuilding.GetTopPosition();
	}
}
