using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short message that rises and fades out, then destroys itself: over a world object (as a
/// billboard tracking it) or over a UI element (as its child).
/// </summary>
public class FloatingTextBillboard : FloatingBillboard {
	[SerializeField]
	private Text label;

	protected override Text FadingLabel { get { return label; } }

	/// <summary>
	/// Shows the text over the target, at the offset from its position, and adds it to the
	/// billboards.
	/// </summary>
	public static FloatingTextBillboard CreateAsBillboard(string text, GameObject target, Vector3 offset) {
		FloatingTextBillboard billboard = Load<FloatingTextBillboard>();
		billboard.SetText(text);
		billboard.TrackAbove(target, offset);
		MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard);

		billboard.IsPrioritized = true;
		billboard.gameObject.SetActive(true);
		billboard.RiseOverObject();

		return billboard;
	}

	/// <summary>
	/// Shows the text as a child of the UI element, at the offset from its centre.
	/// </summary>
	public static FloatingTextBillboard CreateAsChild(string text, Transform parent, Vector3 offset = default(Vector3)) {
		FloatingTextBillboard billboard = Load<FloatingTextBillboard>();
		billboard.SetText(text);
		billboard.ShowAsChild(parent, offset);

		return billboard;
	}

	private void SetText(string text) {
		if (label != null) {
			label.text = text;
		}
	}
}
