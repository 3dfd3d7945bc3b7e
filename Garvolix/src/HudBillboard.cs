using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A pin on the HUD standing for a tracked billboard or building while it is out of view. It
/// carries a copy of the target's HUD pin and, when tapped, moves the camera to the target.
/// </summary>
public class HudBillboard : BaseUIElement {
	private const float AnimationDuration = 0.2f;

	[SerializeField]
	private Transform content;

	public BillboardBaseMenu TargetBillBoard { get; private set; }

	public LevelObjectController TargetBuilding { get; private set; }

	private GameObject pinObject;

	public void SetupWithBillboard(BillboardBaseMenu billboard) {
		TargetBillBoard = billboard;
		TargetBuilding = billboard.TrackedObject != null ? billboard.TrackedObject.GetComponent<LevelObjectController>() : null;
		SetPin(billboard.HudPinPrefab);
	}

	public void SetupWithBuilding(BuildingController building, GameObject hudPinPrefab) {
		TargetBillBoard = null;
		TargetBuilding = building;
		SetPin(hudPinPrefab);
	}

	private void SetPin(GameObject prefab) {
		if (pinObject != null) {
			Destroy(pinObject);
			pinObject = null;
		}
		if (prefab != null) {
			pinObject = Instantiate(prefab, content != null ? content : transform, false);
		}
	}

	/// <summary>
	/// Pops the pin in.
	/// </summary>
	public void Show() {
		transform.DOKill();
		gameObject.SetActive(true);
		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one, AnimationDuration).SetEase(Ease.OutBack);
	}

	/// <summary>
	/// Shrinks the pin away and deactivates it, then calls onHidden; a pin already hidden calls it
	/// at once.
	/// </summary>
	public void Hide(Action onHidden) {
		transform.DOKill();
		if (!gameObject.activeSelf) {
			if (onHidden != null) {
				onHidden();
			}
			return;
		}

		transform.DOScale(Vector3.zero, AnimationDuration).SetEase(Ease.InBack).OnComplete(() => {
			gameObject.SetActive(false);
			if (onHidden != null) {
				onHidden();
			}
		});
	}

	/// <summary>
	/// A tap on the pin brings the target back into view.
	/// </summary>
	public void OnClick() {
		GameObject target = TargetBuilding != null
			? TargetBuilding.gameObject
			: (TargetBillBoard != null ? TargetBillBoard.TrackedObject : null);
		if (target != null) {
			CamCinematicController.Instance.MoveTo(target.transform.position, 0.5f);
		}
	}

	public override void DestroySelf() {
		transform.DOKill();
		base.DestroySelf();
	}
}
