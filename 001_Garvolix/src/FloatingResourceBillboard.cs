using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A resource amount (such as -20 HR or +5 residents) with its icon that rises and fades out,
/// then destroys itself: under a UI element, or over a house as a billboard.
/// </summary>
public class FloatingResourceBillboard : BillboardBaseMenu {
	private const float RiseDuration = 1.5f;
	private const float WorldRise = 1.5f;
	private const float UIRise = 100f;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private Text amountLabel;

	private LevelObjectController targetObject;
	private Vector3 baseOffset;
	private float rise;
	private Sequence riseSequence;

	public override int ZOffset { get { return -12000; } }

	/// <summary>
	/// The amount under the UI element (its icon and signed value), rising at once.
	/// </summary>
	public static FloatingResourceBillboard CreateAsChild(GameResource resource, int amount, Transform parent) {
		FloatingResourceBillboard billboard = Load<FloatingResourceBillboard>();
		billboard.Setup(resource, amount);
		billboard.transform.SetParent(parent, false);
		billboard.transform.localPosition = Vector3.zero;
		billboard.baseOffset = Vector3.zero;
		billboard.gameObject.SetActive(true);
		billboard.Rise(value => {
			billboard.transform.localPosition = billboard.baseOffset + Vector3.up * value;
		}, UIRise);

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
		billboard.BillboardType = BillboardType.AlwaysShown;
		billboard.Setup(resource, amount);
		billboard.targetObject = building;
		billboard.baseOffset = building.GetTopPosition();
		billboard.Offset = billboard.baseOffset;
		billboard.TrackedObject = building.gameObject;

		return billboard;
	}

	private void Start() {
		if (targetObject != null) {
			IsPrioritized = true;
			Rise(value => {
				Offset = baseOffset + Vector3.up * value;
			}, WorldRise);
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

	/// <summary>
	/// Raises the amount by the height over RiseDuration (fading it out in the second half), then
	/// destroys it.
	/// </summary>
	private void Rise(DG.Tweening.Core.DOSetter<float> apply, float height) {
		riseSequence = DOTween.Sequence()
			.Append(DOTween.To(() => rise, value => { rise = value; apply(value); }, height, RiseDuration).SetEase(Ease.OutCubic));
		if (amountLabel != null) {
			riseSequence.Join(amountLabel.DOFade(0f, RiseDuration * 0.5f).SetDelay(RiseDuration * 0.5f));
		}
		riseSequence.AppendCallback(() => {
			if (this != null) {
				DestroySelf();
			}
		});
	}

	/// <summary>
	/// An amount destroyed with its parent stops rising.
	/// </summary>
	private void OnDestroy() {
		if (riseSequence != null) {
			riseSequence.Kill();
		}
	}

	public override void SetVisible(bool isVisible) {
		gameObject.SetActive(true);
	}

	public override void RefreshOffset() {
		if (targetObject != null) {
			baseOffset = targetObject.GetTopPosition();
		}
		Offset = baseOffset + Vector3.up * rise;
	}
}
