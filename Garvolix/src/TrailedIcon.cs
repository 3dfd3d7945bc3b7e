using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A resource icon that flies from where a reward was collected to the resource's place on the
/// HUD. On arrival it plays the resource's sound, hands the new value to the HUD and ends the
/// resource's icon animation.
/// </summary>
public class TrailedIcon : MonoBehaviour {
	public static string Path = "Prefabs/TrailedIcon";

	protected const float PopDuration = 0.2f;
	protected const float FlightDuration = 0.6f;

	[SerializeField]
	protected Image icon;

	[SerializeField]
	protected Text amountLabel;

	protected GameResource resource;
	protected int newValue;
	protected int byValue;
	protected float delay;
	protected Vector3 startPosition;
	protected Vector3 endPosition;

	/// <summary>
	/// The start is a viewport position, the end a position in the parent (the menus' special
	/// layer).
	/// </summary>
	public virtual void Init(GameResource resource, int newValue, int byValue, float delay, Vector2 startingViewportPosition, Vector3 endPosition) {
		this.resource = resource;
		this.newValue = newValue;
		this.byValue = byValue;
		this.delay = delay;
		this.startPosition = ViewportToLocal(transform.parent as RectTransform, startingViewportPosition);
		this.endPosition = endPosition;

		if (icon != null) {
			icon.sprite = resource.Sprite;
		}
		if (amountLabel != null) {
			amountLabel.text = (byValue > 0 ? "+" : "") + byValue;
		}

		transform.localPosition = startPosition;
		transform.localScale = Vector3.zero;
	}

	/// <summary>
	/// After the delay the icon pops up where it starts, then flies to its end.
	/// </summary>
	public virtual void BeginAnimation() {
		DOTween.Sequence()
			.AppendInterval(delay)
			.Append(transform.DOScale(Vector3.one, PopDuration).SetEase(Ease.OutBack))
			.Append(transform.DOLocalMove(endPosition, FlightDuration).SetEase(Ease.InCubic))
			.AppendCallback(Arrive);
	}

	protected void Arrive() {
		if (!string.IsNullOrEmpty(resource.SFX)) {
			SoundManager.Instance.PlaySoundEffect(resource.SFX);
		}

		MenuManager.Instance.IconAnimationEnded(resource);
		if (MenuManager.Instance.HudMenu != null) {
			MenuManager.Instance.HudMenu.UpdateResource(resource, newValue);
		}

		Destroy(gameObject);
	}

	/// <summary>
	/// A viewport point (0..1 across the screen) as a position in the rectangle.
	/// </summary>
	protected static Vector3 ViewportToLocal(RectTransform parent, Vector2 viewportPosition) {
		if (parent == null) {
			return new Vector3(viewportPosition.x, viewportPosition.y, 0);
		}
		Rect rect = parent.rect;
		return new Vector3(
			(viewportPosition.x - parent.pivot.x) * rect.width,
			(viewportPosition.y - parent.pivot.y) * rect.height,
			0);
	}
}
