using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The visual node of a building prefab: its main meshes, the meshes of each addon, the shared
/// material with its colour shifts, the parking spaces with the ways to and from them, and where
/// the building's pins sit.
/// </summary>
public class BuildingMesh : MonoBehaviour {
	/// <summary>
	/// A group of meshes shown and hidden together; ProfileId names the addon upgrade the group
	/// belongs to (0 for the main meshes).
	/// </summary>
	[Serializable]
	public class MeshGroup {
		public int ProfileId;
		public GameObject[] VisibleMeshes = new GameObject[0];

		public void SetActive(bool active) {
			for (int i = 0; i < VisibleMeshes.Length; i++) {
				if (VisibleMeshes[i] != null) {
					VisibleMeshes[i].SetActive(active);
				}
			}
		}
	}

	private const string HueShiftShaderName = "Custom/BuildingHueShift";

	private static Shader hueShiftShader;

	/// <summary>
	/// The shader of buildings whose colours can be shifted; found once and cached.
	/// </summary>
	public static Shader HueShiftShader {
		get {
			if (hueShiftShader == null) {
				hueShiftShader = Shader.Find(HueShiftShaderName);
			}
			return hueShiftShader;
		}
	}

	#region Serialized

	public MeshGroup Main = new MeshGroup();

	public List<MeshGroup> Addons = new List<MeshGroup>();

	public List<ParkingSpace> Parkings = new List<ParkingSpace>();

	public TrafficEndpointType EndpointType = TrafficEndpointType.Twoway;

	/// <summary>
	/// The menu prefab shown when a static building with this mesh is tapped (an ILinkedMenu).
	/// </summary>
	public MonoBehaviour OnTapMenu;

	/// <summary>
	/// Offset of the billboard pins from the building's top, before the mesh rotation.
	/// </summary>
	public Vector3 PinBillboardOffset;

	/// <summary>
	/// Pins centred over the footprint instead of over the top of the collider.
	/// </summary>
	public bool PinBillboardCenter;

	[SerializeField]
	private Material material;

	#endregion

	/// <summary>
	/// The material shared by the building's meshes.
	/// </summary>
	public Material Material {
		get { return material; }
		set { material = value; }
	}

	#region Meshes

	/// <summary>
	/// Shows (or hides) the main meshes.
	/// </summary>
	public void ActivateMain(bool active = true) {
		Main.SetActive(active);
	}

	/// <summary>
	/// Shows or hides the meshes of the given addon; an addon this mesh has no meshes for is
	/// logged and skipped.
	/// </summary>
	public void ActivateAddon(AddonUpgradeProfile addon, bool active, int buildingProfileId) {
		if (addon == null) {
			return;
		}

		MeshGroup group = GetAddon(addon.ProfileId);
		if (group == null) {
			Debug.LogWarning("Building " + buildingProfileId + " has no meshes for addon " + addon.ProfileId);
			return;
		}

		group.SetActive(active);
	}

	/// <summary>
	/// Prefabs without filled references get them from their children: a child named after an
	/// addon id holds that addon's meshes, every other child (with a renderer) is a main mesh.
	/// </summary>
	public void AttemptFillingMissingReferences(List<int> addonIds, int buildingProfileId) {
		if (addonIds != null) {
			foreach (int addonId in addonIds) {
				if (GetAddon(addonId) != null) {
					continue;
				}

				Transform child = FindChildForAddon(addonId);
				if (child != null) {
					Addons.Add(new MeshGroup { ProfileId = addonId, VisibleMeshes = new[] { child.gameObject } });
				} else {
					Debug.LogWarning("Building " + buildingProfileId + " is missing the meshes of addon " + addonId);
				}
			}
		}

		if (Main.VisibleMeshes == null || Main.VisibleMeshes.Length == 0) {
			List<GameObject> mainMeshes = new List<GameObject>();
			foreach (Transform child in transform) {
				if (IsAddonMesh(child.gameObject)) {
					continue;
				}
				if (child.GetComponentInChildren<Renderer>(true) != null) {
					mainMeshes.Add(child.gameObject);
				}
			}
			Main.VisibleMeshes = mainMeshes.ToArray();
		}
	}

	private MeshGroup GetAddon(int profileId) {
		for (int i = 0; i < Addons.Count; i++) {
			if (Addons[i].ProfileId == profileId) {
				return Addons[i];
			}
		}
		return null;
	}

	private Transform FindChildForAddon(int addonId) {
		string id = addonId.ToString();
		foreach (Transform child in transform) {
			if (child.name.Contains(id)) {
				return child;
			}
		}
		return null;
	}

	private bool IsAddonMesh(GameObject mesh) {
		for (int i = 0; i < Addons.Count; i++) {
			if (Array.IndexOf(Addons[i].VisibleMeshes, mesh) >= 0) {
				return true;
			}
		}
		return false;
	}

	#endregion

	#region Material

	/// <summary>
	/// Takes the building's material from its profile; without one a hue-shift material is made
	/// from the building's diffuse and special textures.
	/// </summary>
	public void SetupMaterial(BuildingProfile profile) {
		Material loaded = Assets.LoadBuildingMaterial(profile);
		if (loaded != null) {
			material = loaded;
			return;
		}

		if (material != null) {
			return;
		}

		material = new Material(HueShiftShader);
		material.name = profile.ProfileId + "-diffuse";
		material.SetTexture("_MainTex", Assets.LoadBuildingDiffuseTexture(profile));
		material.SetTexture("_SpecTex", Assets.LoadBuildingSpecialTexture(profile));
	}

	/// <summary>
	/// Sets colour shift 1 or 2 of the hue-shift material (hue, saturation, value).
	/// </summary>
	public void SetColorShift(int shift, Vector3 color) {
		if (material != null) {
			material.SetVector("_HSVShift" + shift, new Vector4(color.x, color.y, color.z, 0));
		}
	}

	#endregion

	#region Animations

	/// <summary>
	/// Switches the animators of the building (workers, machines...) to the animation of the given
	/// contract state: 0 idle, 1 working.
	/// </summary>
	public void SetContractAnimationIndex(int index) {
		foreach (Animator animator in GetComponentsInChildren<Animator>(true)) {
			if (NanoUtils.Utility.ContainsParam(animator, "ContractAnimation")) {
				animator.SetInteger("ContractAnimation", index);
			}
		}
	}

	#endregion

	#region Parking

	/// <summary>
	/// Local point where a vehicle enters the footprint towards the given parking space.
	/// </summary>
	public Vector3 EntryPointForParking(int index) {
		return Parkings[index].EntryPoint;
	}

	/// <summary>
	/// Local point where a vehicle leaving the given parking space joins the road.
	/// </summary>
	public Vector3 ExitPointForParking(int index) {
		return Parkings[index].ExitPoint;
	}

	/// <summary>
	/// Local waypoints from the entry point to the parking space, the space itself last.
	/// </summary>
	public List<Vector3> WayToParking(int index) {
		ParkingSpace parking = Parkings[index];
		List<Vector3> way = new List<Vector3>();
		way.Add(parking.EntryPoint);
		way.AddRange(parking.WayTo);
		way.Add(parking.Position);
		return way;
	}

	/// <summary>
	/// Local waypoints from the parking space to the exit point.
	/// </summary>
	public List<Vector3> WayFromParking(int index) {
		ParkingSpace parking = Parkings[index];
		List<Vector3> way = new List<Vector3>();
		way.Add(parking.Position);
		way.AddRange(parking.WayFrom);
		way.Add(parking.ExitPoint);
		return way;
	}

	#endregion
}
