using System.Collections;
using UnityEngine;

/// <summary>
/// One of the airport's order planes: lands with a shipped order's reward (or the VIP gift) and
/// takes off when the next order is shipped. Raises PlaneArrived when its landing clip ends.
/// </summary>
public class OrderPlaneController : PlaneController {
	[SerializeField] Animator animator;
	[SerializeField] GameObject pinHolder;
	[SerializeField] GameObject gift;

	public int Index;

	private const string ARRIVAL = "Arrival";
	private const string DEPARTURE = "Departure";

	public delegate void PlaneArrivedHandler();
	public static event PlaneArrivedHandler PlaneArrived;

	/// <summary>
	/// Negative means not yet read; the clip length is looked up once from the animator and then
	/// cached.
	/// </summary>
	private float dockingAnimationDuration = -1f;
	public float DockingAnimationDuration {
		get {
			if (dockingAnimationDuration < 0f) {
				dockingAnimationDuration = GetAnimationLength(ARRIVAL);
			}
			return dockingAnimationDuration;
		}
	}

	private bool started = false;

	private IEnumerator endOfFrameTicker = null;

	void Start() {
		// IsAnimatorInitialized needs this flag, so delayed actions wait until Start has run.
		started = true;
	}

	/// <summary>
	/// Puts the plane in place at load: the landed plane shows up landed with no animation, the
	/// other one stays away.
	/// </summary>
	public void Init(bool landed) {
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive(true);
		}

		if (landed) {
			ExecuteWhenInitialized(InitArrived);
		} else {
			ExecuteWhenInitialized(InitDeparted);
		}
	}

	/// <summary>
	/// Starts the landing (true) or the take-off (false) of the plane.
	/// </summary>
	public void Setup(bool landing = false) {
		if (!gameObject.activeInHierarchy) {
			gameObject.SetActive(true);
		}

		if (landing) {
			ExecuteWhenInitialized(SetupArrival);
		} else {
			ExecuteWhenInitialized(SetupDeparture);
		}
	}

	/// <summary>
	/// Shows the VIP gift on the plane.
	/// </summary>
	public void DoTheGift() {
		if (gift != null) {
			gift.SetActive(true);
		}
	}

	public void DontDoTheGift() {
		if (gift != null) {
			gift.SetActive(false);
		}
	}

	public GameObject GetPinHolderObject() {
		if (pinHolder != null) {
			return pinHolder;
		}

		return gameObject;
	}

	private void InitArrived() {
		SetAnimatorState(true);
		// Jumps to the last frame of the arrival clip, so a landed plane shows up in place.
		animator.Play(ARRIVAL, 0, 1f);
	}

	private void InitDeparted() {
		SetAnimatorState(false);
		animator.Play(DEPARTURE, 0, 1f);
	}

	private void SetupArrival() {
		SetAnimatorState(true);
		animator.Play(ARRIVAL, 0, 0f);
		// PlaneArrived is raised when the landing clip would end; a take-off set up before then
		// cancels it.
		Invoke("OnArrival", DockingAnimationDuration);
	}

	private void SetupDeparture() {
		SetAnimatorState(false);
		animator.Play(DEPARTURE, 0, 0f);
		CancelInvoke("OnArrival");
		DontDoTheGift();
	}

	private void SetAnimatorState(bool arrival) {
		animator.SetBool(ARRIVAL, arrival);
		animator.SetBool(DEPARTURE, !arrival);
	}

	private void OnArrival() {
		if (PlaneArrived != null) {
			PlaneArrived();
		}
	}

	private float GetAnimationLength(string clipName) {
		if (animator == null || animator.runtimeAnimatorController == null) {
			return 0f;
		}
		AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
		foreach (AnimationClip clip in clips) {
			if (clip.name == clipName) {
				return clip.length;
			}
		}
		// A missing clip gives 0, so the arrival event is raised at once.
		return 0f;
	}

	void ExecuteWhenInitialized(System.Action function) {
		// Only one pending action per plane: a newer request replaces one still waiting for the
		// animator.
		if (endOfFrameTicker != null) {
			NanoScheduler.Instance.StopCoroutine(endOfFrameTicker);
		}
		endOfFrameTicker = InitCoroutine(function);
		NanoScheduler.Instance.StartCoroutine(endOfFrameTicker);
	}

	private IEnumerator InitCoroutine(System.Action function) {
		yield return new WaitUntil(IsAnimatorInitialized);
		function();
	}

	private bool IsAnimatorInitialized() {
		return started && animator.isInitialized;
	}
}
