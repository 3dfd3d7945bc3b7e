/*
 * Drives a ship's docking and departure animations, its per-instance shaded material and the cargo
 * containers shown on deck. Start copies the shared material and marks the component started; all
 * animator work waits until both Start has run and the animator reports initialized.
 * ExecuteWhenInitialized defers an action with a coroutine on NanoScheduler that waits for that
 * condition, keeping only the latest pending action. Init and Setup choose between jumping to a
 * finished arrival, playing the arrival and firing the static ShipArrived event when its clip
 * ends, or playing the departure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShipController : MonoBehaviour {

	[SerializeField] Animator animator;
	[SerializeField] Material material;
	[SerializeField] GameObject pinHolder;

	public int Index;

	private Material assignedMaterial;

	private const string ARRIVAL = "Arrival";
	private const string DEPARTURE = "Departure";

	public delegate void ShipArrivedHandler ();
	/// <summary>
	/// Static and parameterless, so every ship raises the same event and listeners cannot tell
	/// which ship docked.
	/// </summary>
	public static event ShipArrivedHandler ShipArrived;

	[SerializeField] GameObject [] containers;

	/// <summary>
	/// A value of -1 means not yet read; the clip length is looked up once and cached.
	/// </summary>
	private float dockingAnimationDuration = -1f;
	public float DockingAnimationDuration {
		get {
			if (dockingAnimationDuration < 0f) {
				// A missing "Arrival" clip yields 0, so SetupArrival then fires the arrival with
				// no wait.
				dockingAnimationDuration = GetAnimationLength (ARRIVAL);
			}
			return dockingAnimationDuration;
		}
	}

	private bool started = false;

	private IEnumerator endOfFrameTicker = null;

	public bool IsArriving() {
		return animator.GetBool (ARRIVAL);
	}
    
	private float lastLightFactor = -1f;

	/// <summary>
	/// Gives this ship its own material copy so that changing its light factor does not affect
	/// other objects sharing the original.
	/// </summary>
	void Start() {

        if ( assignedMaterial == null ) {
            Material material = new Material ( this.material );
            NanoUtils.Utility.SwapMaterials ( gameObject, this.material, material );
            assignedMaterial = material;
        }
        
        started = true;
	}

	/// <summary>
	/// Passing false does nothing. Passing true jumps the arrival animation to its end and raises
	/// ShipArrived at once, with no docking delay.
	/// </summary>
	public void Init ( bool docked ) {

		if ( docked ) {
			
			if ( !gameObject.activeInHierarchy ) {
				gameObject.SetActive ( true );
			}

			ExecuteWhenInitialized ( InitArrived );
		}
	}

	public void Setup ( bool docked ) {

		if ( !gameObject.activeInHierarchy ) {
			gameObject.SetActive ( true );
		}

		if ( docked ) {
			ExecuteWhenInitialized ( SetupArrival );
		} else {
			ExecuteWhenInitialized ( SetupDeparture );
		}
	}

	/*
	 * Used only for init
	 */
	public void InitArrived() {
		animator.SetBool(ARRIVAL, true);
		animator.SetBool(DEPARTURE, false);
		// A normalized time of 1 starts the clip at its last frame.
		animator.Play(ARRIVAL, 0, 1f);

		OnArrival();
	}

	/*
	 * Used for setup
	 */
	private void SetupArrival() {
		SetArrival ();
		animator.Play(ARRIVAL, 0, 0f);
		Invoke("OnArrival", DockingAnimationDuration);
	}

	/*
	 * Used for setup
	 */
	private void SetupDeparture() {
		SetDeparture();
		animator.Play(DEPARTURE, 0, 0f);
		CancelInvoke("OnArrival");
	}

	/// <summary>
	/// Puts the ship at the end of its departure. If the animator is not ready, it retries later,
	/// but only while the object is active, because an inactive object never runs Start.
	/// </summary>
	public void SetupInactive() {
		CancelInvoke("OnArrival");
		SetDeparture();

		if (IsAnimatorInitialized ()) {
			animator.Play(DEPARTURE, 0, 1f);
		} else if ( gameObject.activeInHierarchy ) {
			ExecuteWhenInitialized(SetupInactive);
		}
	}

	/// <summary>
	/// Shows the first level containers and hides the rest. Zero or less hides all of them, and a
	/// value past the array length shows all.
	/// </summary>
	public void SetContainersLevel(int level) {
		for (int containerIndex = 0; containerIndex < containers.Length; containerIndex++) {
			containers[containerIndex].SetActive(containerIndex < level);
		}
	}

	void Update() {
		UpdateShading ();
	}

    public void UpdateShading() {
        float newFactor = DayNightController.Instance.GetLightFactorForOffset (0f);
        SetLightFactor( newFactor);
	}
    
	/// <summary>
	/// Writes to the material only when the factor changed and the copy exists. Before Start
	/// nothing is written and the cached value stays unchanged, so the first real value still gets
	/// applied.
	/// </summary>
	public void SetLightFactor( float factor) {
		if ( assignedMaterial != null && factor != lastLightFactor) {
			assignedMaterial.SetFloat("_LightFactor", factor);
			lastLightFactor = factor;
		}
	}

	/// <summary>
	/// Retries itself once the animator is ready; on an inactive object the call is dropped.
	/// </summary>
	void SetArrival() {
		if (IsAnimatorInitialized ()) {
			animator.SetBool (ARRIVAL, true);
			animator.SetBool (DEPARTURE, false);
		} else if (gameObject.activeInHierarchy) {
			ExecuteWhenInitialized(SetArrival);
		}
	}

	public void SetDeparture() {
		if (IsAnimatorInitialized ()) {
			animator.SetBool(ARRIVAL, false);
			animator.SetBool(DEPARTURE, true);
		} else if (gameObject.activeInHierarchy) {
			ExecuteWhenInitialized(SetDeparture);
		}
	}

	private void OnArrival() {
		if (ShipArrived != null) {
			ShipArrived ();
		}
	}

	private float GetAnimationLength(string clipName) {
		AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
		foreach (AnimationClip clip in clips) {
			if (clip.name == clipName) {
				return clip.length;
			}
		}
		return 0f;
	}

	/// <summary>
	/// Only one deferred action can be pending: a new call stops the previous coroutine, so an
	/// earlier SetupArrival can be replaced by a later SetupDeparture. The coroutine runs on
	/// NanoScheduler rather than on this object.
	/// </summary>
	void ExecuteWhenInitialized ( System.Action function) {
		if ( endOfFrameTicker != null) {
			NanoScheduler.Instance.StopCoroutine (endOfFrameTicker);
		}
		endOfFrameTicker = InitCoroutine ( function );
		NanoScheduler.Instance.StartCoroutine ( endOfFrameTicker );
	}

	private IEnumerator InitCoroutine ( System.Action function ) {
		yield return new WaitUntil ( IsAnimatorInitialized );
		function();
	}

	private bool IsAnimatorInitialized() {
		return started && animator.isInitialized;
	}

	/// <summary>
	/// Falls back to the ship's own object when no pin holder is assigned.
	/// </summary>
	public GameObject GetPinHolderObject() {
		if(pinHolder != null) {
			return pinHolder;
		}

		return gameObject;
	}
}
