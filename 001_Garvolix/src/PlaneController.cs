using UnityEngine;

/// <summary>
/// Base of the animated planes on the map. The landing and take-off clips call the sound methods
/// below as animation events; a plane with its own landing jingle overrides LandingSound.
/// </summary>
public class PlaneController : MonoBehaviour {
	protected virtual string LandingSound {
		get {
			return Sound.PlaneLanding;
		}
	}

	protected virtual string TakeOffSound {
		get {
			return Sound.PlaneTakeOff;
		}
	}

	/// <summary>
	/// Animation event of the landing clip.
	/// </summary>
	public void PlayLandingSound() {
		SoundManager.Instance.PlaySoundEffect(LandingSound);
	}

	/// <summary>
	/// Animation event of the take-off clip.
	/// </summary>
	public void PlayTakeOffSound() {
		SoundManager.Instance.PlaySoundEffect(TakeOffSound);
	}
}
