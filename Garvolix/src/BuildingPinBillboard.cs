using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for a pin over a building: anchored at the building's top position, it forwards a tap on
/// its pin to the building.
/// </summary>
public abstract class BuildingPinBillboard<T> : BillboardBaseMenu where T : BuildingController {
	/// <summary>
	/// The pin (the billboard's first child); a tap on it calls OnClick.
	/// </summary>
	[SerializeField]
	private Button pin;

	protected T targetBuilding;

	/// <summary>
	/// Loads the billboard and anchors it at the building's top position.
	/// </summary>
	protected static TBillboard CreateOver<TBillboard>(T building) where TBillboard : BuildingPinBillboard<T> {
		TBillboard billboard = Load<TBillboard>();
		billboard.TrackedObject = building.gameObject;
		billboard.Offset = building.GetTopPosition();
		billboard.targetBuilding = building;

		return billboard;
	}

	private void Start() {
		pin.onClick.AddListener(OnClick);
	}

	/// <summary>
	/// The sound a tap plays; a pin without one clears the tooltip instead.
	/// </summary>
	protected virtual string TapSound {
		get { return null; }
	}

	/// <summary>
	/// Plays the tap sound, or clears the tooltip, and forwards the tap to the building, while it
	/// exists.
	/// </summary>
	public void OnClick() {
		if (targetBuilding != null) {
			if (TapSound != null) {
				SoundManager.Instance.PlaySoundEffect(TapSound, false, 0f, false);
			} else {
				MenuManager.Instance.BillboardManager.ClearTooltip();
			}
			targetBuilding.OnTap();
		}
	}

	public override void RefreshOffset() {
		Offset = targetBuilding.GetTopPosition();
	}
}
