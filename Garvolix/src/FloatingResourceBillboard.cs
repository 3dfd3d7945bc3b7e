using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A resource amount (such as -20 HR or +5 residents) with its icon that rises and fades out,
/// then destroys itself: under a UI element, or over a house as a billboard.
/// </summary>
public class FloatingResourceBillboard : FloatingBillboard {
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Text amountLabel;

	private LevelObjectController targetObject;

	protected override Text FadingLabel { get { return amountLabel; } }

	/// <summary>
	/// The amount under the UI element (its icon and signed value), rising at once.
	/// </summary>
	public static FloatingResourceBillboard CreateAsChild(GameResource resource, int amount, Transform parent) {
		FloatingResourceBillboard billboard = Load<FloatingResourceBillboard>();
		billboard.Setup(resource, amount);
		billboard.ShowAsChild(parent, Vector3.zero);

		return billboard;
	}

	public static FloatingResourceBillboard CreateAsChild(GameResource resource, int amount, RectTransform parent) {
		return CreateAsChild(resource, amount, (Transform)parent);
	}

	/// <summary>
	/// The amount over the house; the caller adds it to the billboards. It rises once started.
	/// </summary>
	public static FloatingResourceBillboard CreateOnBuilding(GameResource resource, int amount, ResidentialBuildingController building) {
		FloatingResourceBillboard billboard = Load<FloatingResourceBillboard>();
		billboard.Setup(resource, amount);
		billboard.targetObject = building;
		billboard.TrackAbove(building.gameObject, building.GetTopPosition());

		return billboard;
	}

	private void Start() {
		if (targetObject != null) {
			IsPrioritized = true;
			RiseOverObject();
		}
	}

	private void Setup(GameResource resource, int amount) {
		if (icon != null) {
			icon.sprite = resource.Sprite;
		}
		if (amountLabel != null) {
			amountLabel.text = (amount > 0 ? "+" : "") + amount;
		}
	}

	public override void RefreshOffset() {
		if (targetObject != null) {
			baseOffset = targetObject.GetTopPosition();
		}
		base.RefreshOffset();
	}
}
