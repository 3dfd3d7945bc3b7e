using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Added to every building: while the fade mode is on (a building menu highlights one building),
/// moves the renderers of every other building to the fade layer, and back when it ends.
/// </summary>
public class BuildingFadeModeComponent : MonoBehaviour {
	private BuildingController building;
	private readonly List<GameObject> renderedObjects = new List<GameObject>();
	private bool isFaded;

	public void InitWithBuilding(BuildingController building) {
		this.building = building;
		Reset();
	}

	/// <summary>
	/// Collects the building's renderers again (a construction site was added or removed) and
	/// puts them on the layer the fade mode currently asks for.
	/// </summary>
	public void Reset() {
		renderedObjects.Clear();
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) {
			renderedObjects.Add(r.gameObject);
		}
		ApplyLayer(ShouldFade());
	}

	private void Update() {
		bool shouldFade = ShouldFade();
		if (shouldFade != isFaded) {
			ApplyLayer(shouldFade);
		}
	}

	/// <summary>
	/// A building fades while fade mode is on, unless it is the one the mode was enabled for.
	/// </summary>
	private bool ShouldFade() {
		FadeModeSystem system = FadeModeSystem.Instance;
		if (system == null || !system.IsFadeModeActive || building == null || building.MeshInfo == null) {
			return false;
		}
		return building.MeshInfo.transform.position != system.BuldingFadeReferencePos;
	}

	private void ApplyLayer(bool fade) {
		isFaded = fade;
		FadeModeSystem system = FadeModeSystem.Instance;
		if (system == null) {
			return;
		}

		int layer = fade ? system.FadeModeLayer : system.DefaultModeLayer;
		for (int i = 0; i < renderedObjects.Count; i++) {
			if (renderedObjects[i] != null) {
				renderedObjects[i].layer = layer;
			}
		}
	}
}
