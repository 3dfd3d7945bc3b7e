using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Scripted camera moves: to a position or a building over time (then a callback), the short
/// shots after a building is finished, at the start of a visit and at the first intro, and the
/// steeper view used while roads are edited. It drives the level's CameraController.
/// </summary>
public class CamCinematicController : MonoBehaviour {
	public static CamCinematicController Instance { get; private set; }

	#region Serialized

	/// <summary>
	/// Zoom the camera takes when it focuses on a building.
	/// </summary>
	public float FocusZoom = 35f;

	/// <summary>
	/// Tilt the camera takes while roads are edited.
	/// </summary>
	public float RoadEditTilt = 70f;

	public float IntroDuration = 3f;
	public float VisitDuration = 1.5f;

	#endregion

	/// <summary>
	/// Zoom stored before a building menu's focus, restored when the menu closes (0 when none).
	/// </summary>
	public float RegisteredZoom { get; set; }

	private float roadEditPreviousTilt;
	private float roadEditPreviousZoom;
	private bool isInRoadEditMode;
	private Coroutine pendingCallback;

	private CameraController Cam {
		get { return LevelTouchController.Instance.CameraController; }
	}

	void Awake() {
		// The newest instance wins, like the other scene singletons.
		Instance = this;
	}

	void OnDestroy() {
		if (Instance == this) {
			Instance = null;
		}
	}

	#region Moves

	/// <summary>
	/// Moves the camera pivot to the position over the duration, then calls onComplete.
	/// </summary>
	public void MoveTo(Vector3 position, float duration, Action onComplete = null) {
		Cam.PositionTo(position, duration, true);
		CallAfter(duration, onComplete);
	}

	/// <summary>
	/// Moves the camera toward the building's centre over the duration (the interpolation is the
	/// share of the way it goes, 1 for all of it), zooming in to FocusZoom unless keepZoom; with
	/// face the camera also turns to the building's front. onTranslationFinished runs at the end.
	/// </summary>
	public void FocusOnBuilding(BuildingController building, bool face, bool keepZoom, float cinematicHorizontalInterpolation, Action onTranslationFinished, float duration = 1f) {
		LevelGrid grid = LevelController.Instance.Grid;
		Vector3 center = grid.GetCentralPosition(building.State.PositionOnGrid, building.State.SizeOnGrid);
		Vector3 target = Vector3.Lerp(Cam.Position, center, cinematicHorizontalInterpolation);

		float rotation = face ? building.State.Rotation * 90f : Cam.Rotation;
		float zoom = keepZoom ? Cam.PivotDistance : FocusZoom;

		Cam.RotateTiltZoomTo(rotation, Cam.TiltForZoom(zoom), zoom, duration, Ease.InOutQuad, null, false);
		Cam.PositionTo(target, duration, false);
		CallAfter(duration, onTranslationFinished);
	}

	/// <summary>
	/// Moves the camera to the building (a friend's business to speed up, the airport).
	/// </summary>
	public static void MoveToBuilding(BuildingController building) {
		Instance.FocusOnBuilding(building, false, true, 1f, null, 1f);
	}

	#endregion

	#region Animations

	/// <summary>
	/// A finished building: the camera flies to it and zooms in.
	/// </summary>
	public void PlayBuildingFinishedAnimation(BuildingController building) {
		FocusOnBuilding(building, false, false, 1f, null, 1f);
	}

	/// <summary>
	/// Entering a friend's city: the camera starts far out and zooms down over VisitDuration. The
	/// city is in place by then, so its intro counts as finished (not the first).
	/// </summary>
	public void PlayVisitAnimation() {
		ZoomInFromFar(VisitDuration, null);
		IntroFinished(false);
	}

	/// <summary>
	/// Back in the own city: the same shot ends there. Its managers are new, so for them this is
	/// the first intro, as at a start.
	/// </summary>
	public void VisitAnimationEnded() {
		ZoomInFromFar(VisitDuration, null);
		IntroFinished(true);
	}

	private void IntroFinished(bool isFirst) {
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.IntroAnimationFinished, StateManager.Instance).Add("isFirst", isFirst));
	}

	/// <summary>
	/// The first intro: movie mode while the camera zooms down onto the city.
	/// </summary>
	public void RunFirstIntroAnimation() {
		MenuManager.Instance.ToggleMovieMode(true);
		ZoomInFromFar(IntroDuration, () => MenuManager.Instance.ToggleMovieMode(false));
	}

	private void ZoomInFromFar(float duration, Action onComplete) {
		CameraController cam = Cam;
		float far = cam.pivotDistanceMax;
		float near = (cam.pivotDistanceMin + cam.pivotDistanceMax) * 0.5f;
		cam.RotateTiltZoomTo(cam.Rotation, cam.TiltForZoom(far), far, 0f, Ease.Linear, null, true);
		cam.RotateTiltZoomTo(cam.Rotation, cam.TiltForZoom(near), near, duration, Ease.OutCubic, onComplete, true);
	}

	/// <summary>
	/// Road editing looks down at RoadEditTilt (moving to the position when one is given); leaving
	/// it brings back the tilt and zoom from before.
	/// </summary>
	public void ToggleRoadEditMode(bool on) {
		CameraController cam = Cam;
		if (on) {
			if (!isInRoadEditMode) {
				roadEditPreviousTilt = cam.Tilt;
				roadEditPreviousZoom = cam.PivotDistance;
				isInRoadEditMode = true;
			}
			cam.RotateTiltZoomTo(cam.Rotation, RoadEditTilt, cam.PivotDistance, 0.5f, Ease.InOutQuad, null, true);
		} else if (isInRoadEditMode) {
			isInRoadEditMode = false;
			cam.RotateTiltZoomTo(cam.Rotation, roadEditPreviousTilt, roadEditPreviousZoom, 0.5f, Ease.InOutQuad, null, true);
		}
	}

	public void ToggleRoadEditMode(bool on, Vector3 position) {
		ToggleRoadEditMode(on);
		if (on) {
			Cam.PositionTo(position, 0.5f, true);
		}
	}

	#endregion

	/// <summary>
	/// Runs the callback once the move's duration has passed; a newer move replaces a pending one.
	/// </summary>
	private void CallAfter(float delay, Action callback) {
		if (pendingCallback != null) {
			StopCoroutine(pendingCallback);
			pendingCallback = null;
		}
		if (callback == null) {
			return;
		}
		if (delay <= 0f) {
			callback();
			return;
		}
		pendingCallback = StartCoroutine(CallAfterCoroutine(delay, callback));
	}

	private IEnumerator CallAfterCoroutine(float delay, Action callback) {
		yield return new WaitForSeconds(delay);
		pendingCallback = null;
		callback();
	}
}
