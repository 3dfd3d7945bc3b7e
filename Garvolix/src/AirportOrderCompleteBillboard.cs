/*
 * Billboard pinned to the top of an airport building. Create loads it and binds the building, a
 * click plays the quest-pin sound and passes the tap on to the building, and RefreshOffset
 * re-reads the top position.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AirportOrderCompleteBillboard : BillboardBaseMenu {
	protected AirportBuildingController targetBuilding;

	public static AirportOrderCompleteBillboard Create(AirportBuildingController building) {
		AirportOrderCompleteBillboard billboard = Load<AirportOrderCompleteBillboard>();
		billboard.TrackedObject = building.gameObject;
		billboard.Offset = building.GetTopPosition();
		billboard.targetBuilding = building;

		return billboard;
	}

	public void OnClick() {
		// Unity's null check also covers a destroyed building, so a stale billboard neither plays
		// the sound nor forwards the tap.
		if(targetBuilding != null) {
			SoundManager.Instance.PlaySoundEffect("mycity_quest_tap_new_quest_pin", false, 0f, false);
			targetBuilding.OnTap();
		}
	}

    public override void RefreshOffset() {
        Offset = targetBuilding.GetTopPosition();
    }
}
