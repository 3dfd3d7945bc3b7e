/*
 * Resolves building, quest character and atlas assets by path. Each of these loaders first calls
 * Load<T>, which tries Resources and then, during play with bundle downloading enabled, the shared
 * "external-resources" bundle. If that gives null, the loader searches a per-profile or per-id
 * bundle held by AssetBundleController, using a lowercase path with a file extension added. A
 * warning is logged and null returned when nothing is found. Bundle lookups only succeed once
 * AssetBundleController has loaded the bundle, so earlier calls get only what Resources holds.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Assets
{
	/// <summary>
	/// Resources is tried first, then the shared "external-resources" bundle; bundleName is not
	/// used here.
	/// </summary>
	public static T Load<T>(string path, string bundleName = null) where T : Object
	{
		// Resources wins whenever it has the path, even if a bundle holds an asset of the same
		// name.
		T asset = Resources.Load<T>(path);
		if(asset != null)
		{
			return asset;
		}
		
		// Bundle assets are looked up by bare file name, so names must be unique within that
		// bundle.
		string name = path.Substring(path.LastIndexOf('/') + 1);
		// LastIndexOf returns -1 when there is no slash, so the whole path becomes the name, e.g.
		// "Star" stays "Star" and "Ui/Icons/Star" gives "Star"; a path ending in '/' gives an
		// empty name.
		if(string.IsNullOrEmpty(name))
		{
			Debug.LogWarning("Asset name is null or empty for path:" + path);
			return null;
		}

		// Outside play mode only Resources is consulted, so asset is still the null from that
		// attempt.
		if(Application.isPlaying)
		{
			if(GameController.Instance != null)
			{
				if(GameController.Instance.Config.AssetBundleDownloading)
				{
					AssetBundle bundle = GetBundle("external-resources");
			        if (bundle != null)
			        {
			            asset = bundle.LoadAsset<T>(name);

						if(asset == null)
						{
			                // Lets a component type be fetched from a prefab when T is not stored
			                // as its own asset.
			                GameObject gameObject = bundle.LoadAsset<GameObject>(name);
			                if (gameObject != null)
			                {
			                    asset = gameObject.GetComponent<T>();
			                }
						}
			        }
					else
					{
						Debug.LogWarning($"Bundle 'external-resources' not loaded, could not find: {path}");
					}
				}
			}
		}

        return asset;
	}
	
	public static GameObject Load(string path)
	{
		return Load<GameObject>(path, null);
	}

	public static T[] LoadAll<T>(string path) where T : Object
	{
		// Only Resources is searched here, so assets that exist only in bundles are missing from
		// the result.
		return Resources.LoadAll<T>(path);
	}
	
	public static GameObject[] LoadAll(string path)
	{
		return LoadAll<GameObject>(path);
	}
	
	public static GameObject LoadBuildingPrefab(BuildingProfile profile)
	{
		// After the generic loader fails, the building's own bundle is searched by its full
		// lowercase asset path.
		GameObject prefab = Load<GameObject>(profile.GetPrefabPath(), profile.ProfileId + "_bundle");
		
		if(prefab == null)
		{
			AssetBundle bundle = GetBundle(profile.ProfileId);
			if(bundle != null)
			{
				// The untyped LoadAsset needs the exact file extension, so the ".prefab" suffix
				// must match how the asset is stored in the bundle.
				Object asset = bundle.LoadAsset(GetBundlePath(profile.GetPrefabPath(), ".prefab"));
				if(asset != null)
				{
					prefab = (GameObject)asset;
				}
			}
		}

        if (prefab == null)
        {
			Debug.LogWarning("Loading prefab " + profile.ProfileId + " from asset bundle failed!");
		}

		return prefab;
	}
	
	public static GameObject LoadBuildingModel(BuildingProfile profile)
	{
		// In the fallback below the model is looked up with an ".fbx" suffix, so it must be stored
		// as an FBX in the profile's bundle.
		GameObject model = Load(profile.GetModelPath());

		if(model == null)
		{
			AssetBundle bundle = GetBundle(profile.ProfileId);
			if(bundle != null)
			{
				Object asset = bundle.LoadAsset(GetBundlePath(profile.GetModelPath(), ".fbx"));
				if(asset != null)
				{
					model = (GameObject)asset;
				}
			}
		}

        if (model == null)
        {
			Debug.LogWarning("Loading model " + profile.ProfileId + " from asset bundle failed!");
		}

		return model;
	}

	public static Material LoadBuildingMaterial(BuildingProfile profile)
	{
		Material material = Load<Material>(profile.GetMaterialPath(), null);

		if(material == null)
		{
			AssetBundle bundle = GetBundle(profile.ProfileId);
			if(bundle != null)
			{
				Object asset  = bundle.LoadAsset(GetBundlePath(profile.GetMaterialPath(), ".mat"));
				if(asset != null)
				{
					// The as cast yields null for a non-material asset, which then takes the
					// warning path below.
					material = asset as Material;
				}
			}
		}

        if (material == null)
        {
			Debug.LogWarning("<color=red>[Assets]</color> Loading material " + profile.ProfileId + " from asset bundle failed!");
		}

		return material;
	}

	public static Texture LoadBuildingDiffuseTexture(BuildingProfile profile)
	{
		Texture texture = Load<Texture>(profile.GetDiffPath(), null);

		if(texture == null)
		{
			AssetBundle bundle = GetBundle(profile.ProfileId);
			if(bundle != null)
			{
				// Diffuse and special textures both use the ".tga" suffix, so the bundle fallback
				// only finds TGA files.
				Object asset = bundle.LoadAsset(GetBundlePath(profile.GetDiffPath(), ".tga"));
				if(asset != null)
				{
					texture = asset as Texture;
				}
			}
		}

        if (texture == null)
        {
			Debug.LogWarning("Loading diffuse texture " + profile.ProfileId + " from asset bundle failed!");
		}

		return texture;
	}
	
	public static Texture LoadBuildingSpecialTexture(BuildingProfile profile)
	{
		Texture texture = Load<Texture>(profile.GetSpecPath(), null);

		if(texture == null)
		{
			AssetBundle bundle = GetBundle(profile.ProfileId);
			if(bundle != null)
			{
				Object asset = bundle.LoadAsset(GetBundlePath(profile.GetSpecPath(), ".tga"));
				if(asset != null)
				{
					texture = asset as Texture;
				}
			}
		}

        if (texture == null)
        {
			Debug.LogWarning("Loading special texture " + profile.ProfileId + " from asset bundle failed!");
		}

		return texture;
	}
	
	public static ConstructionSite LoadBuildingConstructionSite(BuildingProfile profile, string prefabName)
	{
		// With a null profile no bundle name is passed and the bundle fallback below is skipped,
		// leaving Resources and "external-resources" as the only sources.
		ConstructionSite constructionSite = Load<ConstructionSite>(prefabName, profile != null ? profile.ProfileId + "_bundle" : null);
		
		if(constructionSite == null && profile != null)
		{
			// The profile's own bundle is only searched when a profile is given.
			AssetBundle bundle = GetBundle(profile.ProfileId);
			if(bundle != null)
			{
				Object asset = bundle.LoadAsset(GetBundlePath(prefabName, ".prefab"));
				if(asset != null)
				{
					constructionSite = ((GameObject)asset).GetComponent<ConstructionSite>();
				}
			}
		}

        if (constructionSite == null)
        {
			// With no profile the interpolated value is null and prints as nothing, so the
			// parentheses in the warning are empty.
			Debug.LogWarning($"Loading construction site {prefabName} ({(profile != null ? profile.ProfileId.ToString() : null)}) from asset bundle failed!");
		}

		return constructionSite;
	}

	public static SpineCharacter LoadQuestCharacter(int characterId)
	{
		// For id 7 this is "Characters/QuestCharacters/7_Prefab". The fallback then looks in
		// bundle key "My City/AssetBundles/7_bundle" for
		// "assets/externalresources/characters/questcharacters/7_prefab.prefab".
		string path = "Characters/QuestCharacters/" + characterId + "_Prefab";
		SpineCharacter prefab = Load<SpineCharacter>(path, characterId + "_bundle");
		
		if(prefab == null)
		{
			AssetBundle bundle = GetBundle(characterId);
			if(bundle != null)
			{
				Object asset = bundle.LoadAsset(GetBundlePath(path, ".prefab"));
				if(asset != null)
				{
					prefab = ((GameObject)asset).GetComponent<SpineCharacter>();
				}
			}
		}

		if(prefab == null)
		{
			Debug.LogWarning("Loading character " + characterId + " from asset bundle failed!");
		}

		return prefab;
	}

	public static Spine.Unity.AtlasAsset LoadAtlasAsset(int atlasID, string path)
	{
		// Loading as Object and casting with as means anything at the path that is not an
		// AtlasAsset counts as missing, so the id bundle is tried.
		Spine.Unity.AtlasAsset asset = Load<Object>(path, atlasID + "_bundle") as Spine.Unity.AtlasAsset;

		if(asset == null)
		{
			AssetBundle bundle = GetBundle(atlasID);
			if(bundle != null)
			{
				Object obj = bundle.LoadAsset(GetBundlePath(path, ".asset"));
				if(obj != null)
				{
					asset = obj as Spine.Unity.AtlasAsset;
				}
			}
		}

		if(asset == null)
		{
			Debug.LogWarning($"Loading atlas asset {path} ({atlasID}) from asset bundle failed!");
		}

		return asset;
	}
	
	public static bool IsLookLoadable(CharacterLook look)
	{
		// Returns false at the first clothing or skin part whose atlas cannot be resolved. A look
		// with no parts returns true.
		foreach(KeyValuePair<string, int> avatarPart in look.Clothes)
		{
			if(AvatarAtlasPartProfile.GetAtlasAsset(avatarPart.Value) == null)
			{
				return false;
			}
		}
		
		foreach(KeyValuePair<string, int> avatarPart in look.Skins)
		{
			if(AvatarAtlasPartProfile.GetAtlasAsset(avatarPart.Value) == null)
			{
				return false;
			}
		}

		return true;
	}

	private static AssetBundle GetBundle(int bundleId)
	{
		// Numeric ids map to "<id>_bundle" entries under the dictionary prefix.
		return GameController.Instance.AssetBundleController.GetBundle(AssetBundleController.ASSET_BUNDLE_PATH_FOR_DICT + bundleId + "_bundle");
	}
	
	private static AssetBundle GetBundle(string bundleName)
	{
		// The prefixed key must match a BundleName from the download data exactly, or GetBundle
		// returns null.
		return GameController.Instance.AssetBundleController.GetBundle(AssetBundleController.ASSET_BUNDLE_PATH_FOR_DICT + bundleName);
	}
	
	private static string GetBundlePath(string resourcePath, string suffix)
	{
		// Bundle asset paths are lower case, so the built path must match that case, e.g.
		// "Foo/Bar" plus ".prefab" gives "assets/externalresources/foo/bar.prefab".
		return ("assets/externalresources/" + resourcePath + suffix).ToLower();
	}
}
