using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The level camera. The camera hangs under a pivot on the ground: the pivot's yaw is the camera
/// rotation, its pitch the tilt, and the camera sits PivotDistance behind it looking at it. One
/// finger pans the pivot over the ground, two fingers pinch the zoom (the tilt follows the zoom),
/// and the pivot is kept inside the level's bounds.
/// </summary>
public class CameraController : MonoBehaviour {
	/// <summary>
	/// Tween ids of the pivot moves and of the turn/tilt/zoom moves, so a new move of the same kind
	/// or a touch stops the running one.
	/// </summary>
	private const string PositionTweenId = "CameraController.Position";
	private const string ViewTweenId = "CameraController.View";

	#region Serialized

	public Transform pivot;

	public float pivotDistanceMin = 30f;
	public float pivotDistanceMax = 70f;

	/// <summary>
	/// Tilt at the closest and at the farthest zoom.
	/// </summary>
	public float tiltAtMinDistance = 35f;
	public float tiltAtMaxDistance = 55f;

	/// <summary>
	/// Screen margin (as a viewport fraction) in which a held level point pans the camera.
	/// </summary>
	public float holdPanMargin = 0.1f;

	/// <summary>
	/// Units per second the camera pans toward a held point near the screen edge.
	/// </summary>
	public float holdPanSpeed = 15f;

	#endregion

	private Camera cachedCamera;
	private Rect pivotBounds;
	private bool hasPivotBounds;
	private Vector3 holdPoint;
	private bool hasHoldPoint;
	private readonly Dictionary<int, Vector2> touches = new Dictionary<int, Vector2>();

	#region Properties

	public Camera Camera {
		get {
			if (cachedCamera == null) {
				cachedCamera = GetComponent<Camera>();
			}
			return cachedCamera;
		}
	}

	/// <summary>
	/// The pivot (the ground point the camera looks at).
	/// </summary>
	public Vector3 Position {
		get { return Pivot.position; }
	}

	/// <summary>
	/// Yaw of the camera around the pivot, in degrees.
	/// </summary>
	public float Rotation {
		get { return Pivot.eulerAngles.y; }
	}

	/// <summary>
	/// Pitch of the camera above the ground, in degrees.
	/// </summary>
	public float Tilt {
		get { return Pivot.eulerAngles.x; }
	}

	/// <summary>
	/// Distance of the camera from the pivot (the zoom).
	/// </summary>
	public float PivotDistance {
		get { return -transform.localPosition.z; }
		set { transform.localPosition = new Vector3(0, 0, -value); }
	}

	/// <summary>
	/// A level point held by the player (a road being drawn); while held near the screen edge the
	/// camera pans toward it.
	/// </summary>
	public Vector3 levelHoldPoint {
		get { return holdPoint; }
		set {
			holdPoint = value;
			hasHoldPoint = true;
		}
	}

	private Transform Pivot {
		get {
			if (pivot == null) {
				pivot = transform.parent;
			}
			return pivot;
		}
	}

	#endregion

	#region Moves

	/// <summary>
	/// Moves the pivot to the position (on the ground), at once or over the duration.
	/// </summary>
	public void PositionTo(Vector3 position, float duration, bool keepInBounds) {
		Vector3 target = new Vector3(position.x, 0, position.z);
		if (keepInBounds) {
			target = ClampToBounds(target);
		}

		DOTween.Kill(PositionTweenId);
		if (duration <= 0f) {
			Pivot.position = target;
		} else {
			Pivot.DOMove(target, duration).SetId(PositionTweenId);
		}
	}

	/// <summary>
	/// Turns, tilts and zooms the camera to the given values over the duration, then calls
	/// onComplete. With fixPivot the pivot is put back in bounds at the end.
	/// </summary>
	public void RotateTiltZoomTo(float rotation, float tilt, float zoom, float duration, Ease ease, Action onComplete, bool fixPivot) {
		DOTween.Kill(ViewTweenId);

		zoom = Mathf.Clamp(zoom, pivotDistanceMin, pivotDistanceMax);
		Vector3 targetAngles = new Vector3(tilt, rotation, 0);

		if (duration <= 0f) {
			Pivot.eulerAngles = targetAngles;
			PivotDistance = zoom;
			Finish(onComplete, fixPivot);
			return;
		}

		float startDistance = PivotDistance;
		DOTween.Sequence()
			.Append(Pivot.DORotate(targetAngles, duration).SetEase(ease))
			.Join(DOTween.To(() => startDistance, d => { startDistance = d; PivotDistance = d; }, zoom, duration).SetEase(ease))
			.AppendCallback(() => Finish(onComplete, fixPivot))
			.SetId(ViewTweenId);
	}

	private void Finish(Action onComplete, bool fixPivot) {
		if (fixPivot) {
			FixCameraPivot();
		}
		if (onComplete != null) {
			onComplete();
		}
	}

	/// <summary>
	/// The tilt that goes with a zoom: flat near the ground, steep far above it.
	/// </summary>
	public float TiltForZoom(float zoom) {
		float range = pivotDistanceMax - pivotDistanceMin;
		float t = range > 0f ? Mathf.Clamp01((zoom - pivotDistanceMin) / range) : 0f;
		return Mathf.Lerp(tiltAtMinDistance, tiltAtMaxDistance, t);
	}

	/// <summary>
	/// Sets the ground rectangle (x and z) the pivot must stay in, and moves it inside.
	/// </summary>
	public void RefreshPivotBounds(Rect bounds) {
		pivotBounds = bounds;
		hasPivotBounds = true;
		FixCameraPivot();
	}

	/// <summary>
	/// Puts the pivot back on the ground and inside its bounds, and the zoom inside its limits
	/// (after the pivot was turned around another point).
	/// </summary>
	public void FixCameraPivot() {
		Vector3 angles = Pivot.eulerAngles;
		Pivot.eulerAngles = new Vector3(angles.x, angles.y, 0);
		Pivot.position = ClampToBounds(new Vector3(Pivot.position.x, 0, Pivot.position.z));
		PivotDistance = Mathf.Clamp(PivotDistance, pivotDistanceMin, pivotDistanceMax);
	}

	private Vector3 ClampToBounds(Vector3 position) {
		if (!hasPivotBounds) {
			return position;
		}
		return new Vector3(
			Mathf.Clamp(position.x, pivotBounds.xMin, pivotBounds.xMax),
			position.y,
			Mathf.Clamp(position.z, pivotBounds.yMin, pivotBounds.yMax));
	}

	#endregion

	#region Input

	public void OnPointerDown(PointerEventData data) {
		// A touch takes the camera over from any running move.
		DOTween.Kill(PositionTweenId);
		DOTween.Kill(ViewTweenId);
		touches[data.pointerId] = data.position;
	}

	public void OnPointerUp(PointerEventData data) {
		touches.Remove(data.pointerId);
		hasHoldPoint = false;
		FixCameraPivot();
	}

	/// <summary>
	/// One pointer pans the ground under it; two pointers pinch the zoom.
	/// </summary>
	public void OnDrag(PointerEventData data) {
		if (data.used) {
			touches[data.pointerId] = data.position;
			return;
		}

		if (touches.Count >= 2) {
			Pinch(data);
		} else {
			Vector3 from;
			Vector3 to;
			if (ScreenToGround(data.position - data.delta, out from) && ScreenToGround(data.position, out to)) {
				Vector3 move = from - to;
				Pivot.position = ClampToBounds(Pivot.position + new Vector3(move.x, 0, move.z));
			}
		}

		touches[data.pointerId] = data.position;
	}

	private void Pinch(PointerEventData data) {
		Vector2 other = Vector2.zero;
		foreach (KeyValuePair<int, Vector2> touch in touches) {
			if (touch.Key != data.pointerId) {
				other = touch.Value;
				break;
			}
		}

		Vector2 previous = touches.ContainsKey(data.pointerId) ? touches[data.pointerId] : data.position - data.delta;
		float before = Vector2.Distance(previous, other);
		float after = Vector2.Distance(data.position, other);
		if (before <= 0f || after <= 0f) {
			return;
		}

		// Fingers apart zoom in: the distance shrinks by the spread ratio.
		float zoom = Mathf.Clamp(PivotDistance * before / after, pivotDistanceMin, pivotDistanceMax);
		PivotDistance = zoom;
		Vector3 angles = Pivot.eulerAngles;
		Pivot.eulerAngles = new Vector3(TiltForZoom(zoom), angles.y, 0);
	}

	/// <summary>
	/// Called each frame the level is held: a held level point near the screen edge pans the camera
	/// toward it.
	/// </summary>
	public void OnHold() {
		if (!hasHoldPoint || Camera == null) {
			return;
		}

		Vector3 viewport = Camera.WorldToViewportPoint(holdPoint);
		if (viewport.x > holdPanMargin && viewport.x < 1 - holdPanMargin &&
		    viewport.y > holdPanMargin && viewport.y < 1 - holdPanMargin) {
			return;
		}

		Vector3 direction = holdPoint - Pivot.position;
		direction.y = 0;
		if (direction.sqrMagnitude <= 0f) {
			return;
		}
		Pivot.position = ClampToBounds(Pivot.position + direction.normalized * holdPanSpeed * Time.deltaTime);
	}

	/// <summary>
	/// Where the screen point's ray meets the ground (y = 0).
	/// </summary>
	private bool ScreenToGround(Vector2 screenPosition, out Vector3 point) {
		point = Vector3.zero;
		if (Camera == null) {
			return false;
		}

		Ray ray = Camera.ScreenPointToRay(screenPosition);
		if (Mathf.Abs(ray.direction.y) < 0.0001f) {
			return false;
		}

		float distance = -ray.origin.y / ray.direction.y;
		if (distance < 0f) {
			return false;
		}
		point = ray.origin + ray.direction * distance;
		return true;
	}

	#endregion
}
