using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short message that rises and fades out, then destroys itself: over a world object (as a
/// billboard tracking it) or over a UI element (as its child).
/// </summary>
public class FloatingTextBillboard : BillboardBaseMenu {
	/// <summary>
	/// How long the text rises before it is gone.
	/// </summary>
	private const float RiseDuration = 1.5f;

	/// <summary>
	/// World units a billboard rises over its object.
	/// </summary>
	private const float WorldRise = 1.5f;

	/// <summary>
	/// UI units a child text rises over its parent.
	/// </summary>
	private const float UIRise = 100f;

	[SerializeField]
	private Text label;

	private Vector3 baseOffset;
	private float rise;
	private Sequence riseSequence;

	public override int ZOffset { get { return -12000; } }

	/// <summary>
	/// Shows the text over the target, at the offset from its position, and adds it to the
	/// billboards.
	/// </summary>
	public static FloatingTextBillboard CreateAsBillboard(string text, GameObject target, Vector3 offset) {
		FloatingTextBillboard billboard = Load<FloatingTextBillboard>();
		billboard.BillboardType = BillboardType.AlwaysShown;
		billboard.SetText(text);
		billboard.baseOffset = offset;
		billboard.Offset = offset;
		billboard.TrackedObject = target;
		MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard);

		billboard.IsPrioritized = true;
		billboard.gameObject.SetActive(true);
		billboard.Rise(value => {
			billboard.Offset = billboard.baseOffset + Vector3.up * value;
		}, WorldRise);

		return billboard;
	}

	/// <summary>
	/// Shows the text as a child of the UI element, at the offset from its centre.
	/// </summary>
	public static FloatingTextBillboard CreateAsChild(string text, Transform parent, Vector3 offset = default(Vector3)) {
		FloatingTextBillboard billboard = Load<FloatingTextBillboard>();
		billboard.SetText(text);
		billboard.transform.SetParent(parent, false);
		billboard.transform.localPosition = offset;
		billboard.baseOffset = offset;
		billboard.gameObject.SetActive(true);
		billboard.Rise(value => {
			billboard.transform.localPosition = billboard.baseOffset + Vector3.up * value;
		}, UIRise);

		return billboard;
	}

	private void SetText(string text) {
		if (label != null) {
			label.text = text;
		}
	}

	/// <summary>
	/// Raises the text by the height over RiseDuration (fading it out in the second half), then
	/// destroys it.
	/// </summary>
	private void Rise(DG.Tweening.Core.DOSetter<float> apply, float height) {
		riseSequence = DOTween.Sequence()
			.Append(DOTween.To(() => rise, value => { rise = value; apply(value); }, height, RiseDuration).SetEase(Ease.OutCubic));
		if (label != null) {
			riseSequence.Join(label.DOFade(0f, RiseDuration * 0.5f).SetDelay(RiseDuration * 0.5f));
		}
		riseSequence.AppendCallback(() => {
			if (this != null) {
				DestroySelf();
			}
		});
	}

	/// <summary>
	/// A text destroyed with its parent stops rising.
	/// </summary>
	private void OnDestroy() {
		if (riseSequence != null) {
			riseSequence.Kill();
		}
	}

	/// <summary>
	/// Billboards are hidden and shown by the manager; a floating text shows until it is gone.
	/// </summary>
	public override void SetVisible(bool isVisible) {
		gameObject.SetActive(true);
	}

	public override void RefreshOffset() {
		Offset = baseOffset + Vector3.up * rise;
	}
}
