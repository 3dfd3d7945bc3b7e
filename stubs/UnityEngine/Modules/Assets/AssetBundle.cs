// Stands in for Unity's AssetBundle, AssetBundleCreateRequest and Caching: bundle files can be opened by path, but no Unity bundle data is read, so a bundle holds no assets; the download cache is empty.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

		readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		AssetBundle() { }

		/// <summary>A bundle for an existing file (holding no assets), or null when the file is absent.</summary>
		public static AssetBundle LoadFromFile(string path) {
			if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
			return Open(Path.GetFileName(path));
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path) {
			return new AssetBundleCreateRequest(LoadFromFile(path));
		}

		internal static AssetBundle Open(string name) {
			AssetBundle bundle = new AssetBundle();
			bundle.name = name;
			s_Loaded.Add(bundle);
			return bundle;
		}

		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }

		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }

		/// <summary>The named asset when it is of the type asked, else null.</summary>
		public Object LoadAsset(string name, Type type) {
			Object asset;
			if (name == null || !m_Assets.TryGetValue(name, out asset)) return null;
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		public void Unload(bool unloadAllLoadedObjects) {
			s_Loaded.Remove(this);
			m_Assets.Clear();
		}
	}

	/// <summary>Done at once: the bundle is opened (or not) when the request is made.</summary>
	public class AssetBundleCreateRequest : AsyncOperation
	{
		readonly AssetBundle m_Bundle;

		internal AssetBundleCreateRequest(AssetBundle bundle) : base(true) { m_Bundle = bundle; }

		public AssetBundle assetBundle { get { return m_Bundle; } }
	}

	/// <summary>The download cache: ready, and empty (nothing is ever downloaded here).</summary>
	public sealed class Caching
	{
		public static bool ready { get { return true; } }
		public static bool compressionEnabled { get; set; } = true;

		public static bool IsVersionCached(string url, int version) { return false; }

		/// <summary>Empties the cache; succeeds, as no bundle is in use from it.</summary>
		public static bool CleanCache() { return true; }
	}
}
