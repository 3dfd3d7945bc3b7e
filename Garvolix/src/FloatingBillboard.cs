using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base for a billboard that rises and fades out, then destroys itself: over a world object (as a
/// billboard tracking it) or over a UI element (as its child).
/// </summary>
public abstract class FloatingBillboard : BillboardBaseMenu {
	/// <summary>
	/// How long the billboard rises before it is gone.
	/// </summary>
	private const float RiseDuration = 1.5f;

	/// <summary>
	/// World units a billboard rises over its object.
	/// </summary>
	private const float WorldRise = 1.5f;

	/// <summary>
	/// UI units a child billboard rises over its parent.
	/// </summary>
	private const float UIRise = 100f;

	protected Vector3 baseOffset;
	private float rise;
	private Sequence riseSequence;

	public override int ZOffset { get { return -12000; } }

	/// <summary>
	/// The text that fades out in the second half of the rise; none when null.
	/// </summary>
	protected abstract Text FadingLabel { get; }

	/// <summary>
	/// Marks the billboard always shown and has it track the target at the offset from its
	/// position.
	/// </summary>
	protected void TrackAbove(GameObject target, Vector3 offset) {
		BillboardType = BillboardType.AlwaysShown;
		baseOffset = offset;
		Offset = offset;
		TrackedObject = target;
	}

	/// <summary>
	/// Puts the billboard under the UI element at the offset from its centre and starts its rise.
	/// </summary>
	protected void ShowAsChild(Transform parent, Vector3 offset) {
		transform.SetParent(parent, false);
		transform.localPosition = offset;
		baseOffset = offset;
		gameObject.SetActive(true);
		Rise(value => {
			transform.localPosition = baseOffset + Vector3.up * value;
		}, UIRise);
	}

	/// <summary>
	/// Starts the rise over the tracked object.
	/// </summary>
	protected void RiseOverObject() {
		Rise(value => {
			Offset = baseOffset + Vector3.up * value;
		}, WorldRise);
	}

	/// <summary>
	/// Raises the billboard by the height over RiseDuration (fading its label out in the second
	/// half), then destroys it.
	/// </summary>
	private void Rise(DG.Tweening.Core.DOSetter<float> apply, float height) {
		riseSequence = DOTween.Sequence()
			.Append(DOTween.To(() => rise, value => { rise = value; apply(value); }, height, RiseDuration).SetEase(Ease.OutCubic));
		Text label = FadingLabel;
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
	/// A billboard destroyed with its parent stops rising.
	/// </summary>
	private void OnDestroy() {
		if (riseSequence != null) {
			riseSequence.Kill();
		}
	}

	/// <summary>
	/// Billboards are hidden and shown by the manager; a floating billboard shows until it is gone.
	/// </summary>
	public override void SetVisible(bool isVisible) {
		gameObject.SetActive(true);
	}

	public override void RefreshOffset() {
		Offset = baseOffset + Vector3.up * rise;
	}
}
