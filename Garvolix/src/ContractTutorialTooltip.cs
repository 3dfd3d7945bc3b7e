using DG.Tweening;
using UnityEngine;

/// <summary>
/// Tutorial hint over a contract cell: a hand that keeps dragging the cell upward, toward the
/// contract slots, until the contract is started (the menu then destroys it). Flipped, the hand
/// is mirrored.
/// </summary>
public class ContractTutorialTooltip : MonoBehaviour {
	private const float SwipeDistance = 200f;
	private const float SwipeDuration = 1f;

	[SerializeField]
	private RectTransform hand;

	public ContractCell Target { get; private set; }

	private bool flipped;
	private Sequence swipe;

	public static ContractTutorialTooltip Create(ContractCell cell, bool flipped) {
		ContractTutorialTooltip tooltip = Instantiate(Assets.Load<ContractTutorialTooltip>("Prefabs/ContractTutorialTooltip"));
		tooltip.Target = cell;
		tooltip.flipped = flipped;
		tooltip.transform.position = cell.transform.position;
		return tooltip;
	}

	private void Start() {
		Transform animated = hand != null ? (Transform)hand : transform;
		if (flipped) {
			animated.localScale = new Vector3(-1, 1, 1);
		}

		Vector3 start = animated.localPosition;
		swipe = DOTween.Sequence()
			.Append(animated.DOLocalMove(start + Vector3.up * SwipeDistance, SwipeDuration).SetEase(Ease.InOutQuad))
			.AppendInterval(0.3f)
			.Append(animated.DOLocalMove(start, 0f))
			.SetLoops(-1);
	}

	/// <summary>
	/// Stays on the cell while the list scrolls.
	/// </summary>
	private void Update() {
		if (Target != null) {
			transform.position = Target.transform.position;
		}
	}

	private void OnDestroy() {
		if (swipe != null) {
			swipe.Kill();
		}
	}
}
