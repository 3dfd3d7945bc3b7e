using UnityEngine;

/// <summary>
/// Base of the animated planes on the map; a plane with its own landing jingle overrides LandingSound.
/// </summary>
public class PlaneController : MonoBehaviour {
	protected virtual string LandingSound {
		get {
			return Sound.PlaneLanding;
		}
	}
}
