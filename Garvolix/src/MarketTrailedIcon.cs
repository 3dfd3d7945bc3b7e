using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The collectible put on sale flying from the sale tab to the market's offer slot.
/// </summary>
public class MarketTrailedIcon : MonoBehaviour {
	private const float FlightDuration = 0.5f;

	[SerializeField]
	private Image icon;

	private Vector3 startPosition;
	private Vector3 endPosition;

	/// <summary>
	/// The start is a viewport position, the end a position in the icon's parent.
	/// </summary>
	public void Init(GameResource resource, Vector3 startingViewportPosition, Vector3 endPosition) {
		if (icon != null) {
			icon.sprite = resource.Sprite;
		}

		RectTransform parent = transform.parent as RectTransform;
		if (parent != null) {
			Rect rect = parent.rect;
			startPosition = new Vector3(
				(startingViewportPosition.x - parent.pivot.x) * rect.width,
				(startingViewportPosition.y - parent.pivot.y) * rect.height,
				0);
		} else {
			startPosition = startingViewportPosition;
		}
		this.endPosition = endPosition;
		transform.localPosition = startPosition;
	}

	public void BeginAnimation() {
		DOTween.Sequence()
			.Append(transform.DOLocalMove(endPosition, FlightDuration).SetEase(Ease.InOutQuad))
			.Join(transform.DOScale(Vector3.one * 0.6f, FlightDuration))
			.AppendCallback(() => Destroy(gameObject));
	}
}
