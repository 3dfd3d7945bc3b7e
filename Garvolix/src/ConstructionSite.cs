using DG.Tweening;
using UnityEngine;

/// <summary>
/// The scaffold animation shown on a building while it is being built or upgraded. Created from
/// its prefab for the building, placed over the building's mesh, and removed when the
/// construction ends.
/// </summary>
public class ConstructionSite : MonoBehaviour {
	/// <summary>
	/// Length of the shrink played by an animated removal.
	/// </summary>
	private const float RemoveDuration = 0.3f;

	private BuildingController building;
	private bool isRemoving;

	/// <summary>
	/// Loads the site prefab (from the building's bundle when a profile is given) and makes an
	/// instance of it; null when the prefab can't be found.
	/// </summary>
	public static ConstructionSite Create(BuildingProfile profile, string prefabPath) {
		ConstructionSite prefab = Assets.LoadBuildingConstructionSite(profile, prefabPath);
		if (prefab == null) {
			return null;
		}

		ConstructionSite site = Instantiate(prefab);
		site.name = prefabPath.Substring(prefabPath.LastIndexOf('/') + 1);
		return site;
	}

	/// <summary>
	/// Puts the site on the building: under its transform, at the mesh node's place on the ground
	/// and turned like it.
	/// </summary>
	public void Initialize(BuildingController building) {
		this.building = building;

		Transform meshTransform = building.MeshInfo != null ? building.MeshInfo.transform : building.transform;
		transform.SetParent(building.transform, false);
		transform.localEulerAngles = meshTransform.localEulerAngles;
		transform.localPosition = new Vector3(meshTransform.localPosition.x, 0, meshTransform.localPosition.z);
		gameObject.SetActive(true);

		ResumeAnimations();
	}

	/// <summary>
	/// Freezes the scaffold (a finished construction waiting for payment).
	/// </summary>
	public void PauseAnimations() {
		foreach (Animator animator in GetComponentsInChildren<Animator>(true)) {
			animator.speed = 0;
		}
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true)) {
			particles.Pause();
		}
		foreach (AudioSource source in GetComponentsInChildren<AudioSource>(true)) {
			source.Pause();
		}
	}

	public void ResumeAnimations() {
		foreach (Animator animator in GetComponentsInChildren<Animator>(true)) {
			animator.speed = 1;
		}
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true)) {
			particles.Play();
		}
		foreach (AudioSource source in GetComponentsInChildren<AudioSource>(true)) {
			source.UnPause();
		}
	}

	/// <summary>
	/// Removes the site. Animated, it shrinks away before it is destroyed; with dust, the building
	/// puffs its placement dust; with stopSound, the site's sounds stop at once instead of with
	/// the object.
	/// </summary>
	/// <returns>False when the site was already being removed.</returns>
	public bool Remove(bool animated, bool withDust, bool stopSound) {
		if (isRemoving) {
			return false;
		}
		isRemoving = true;

		if (stopSound) {
			foreach (AudioSource source in GetComponentsInChildren<AudioSource>(true)) {
				source.Stop();
			}
		}

		if (withDust && building != null) {
			building.ShowPlacementDust();
		}

		if (animated && gameObject.activeInHierarchy) {
			transform.DOKill();
			transform.DOScale(Vector3.zero, RemoveDuration)
				.SetEase(Ease.InBack)
				.OnComplete(() => Destroy(gameObject));
		} else {
			Destroy(gameObject);
		}

		return true;
	}
}
