// Stands in for Unity's UnityEngine.PlayerPrefs: kept in PlayerPrefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> Ints = new Dictionary<string, int>();
			public Dictionary<string, float> Floats = new Dictionary<string, float>();
			public Dictionary<string, string> Strings = new Dictionary<string, string>();
		}

		static Store s_Store;
		static string s_LoadedFrom;
		static readonly object s_Lock = new object();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		/// <summary>The prefs of the current persistentDataPath, read from disk the first time (and again when the path changes).</summary>
		static Store Data {
			get {
				string path = FilePath;
				if (s_Store == null || s_LoadedFrom != path) {
					s_Store = null;
					if (File.Exists(path)) {
						try {
							s_Store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
						} catch (Exception e) {
							Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
						}
					}
					if (s_Store == null) s_Store = new Store();
					if (s_Store.Ints == null) s_Store.Ints = new Dictionary<string, int>();
					if (s_Store.Floats == null) s_Store.Floats = new Dictionary<string, float>();
					if (s_Store.Strings == null) s_Store.Strings = new Dictionary<string, string>();
					s_LoadedFrom = path;
				}
				return s_Store;
			}
		}

		static void Write()
		{
			Store store = Data;
			Directory.CreateDirectory(Path.GetDirectoryName(s_LoadedFrom));
			File.WriteAllText(s_LoadedFrom, JsonConvert.SerializeObject(store, Formatting.Indented));
		}

		static void Remove(Store s, string key)
		{
			s.Ints.Remove(key);
			s.Floats.Remove(key);
			s.Strings.Remove(key);
		}

		public static void SetInt(string key, int value)
		{
			lock (s_Lock) {
				Store s = Data;
				Remove(s, key);
				s.Ints[key] = value;
				// Every set, delete and clear rewrites the whole file at once, unlike Unity, which
				// writes to disk only on Save or when the application quits.
				Write();
			}
		}

		public static void SetFloat(string key, float value)
		{
			lock (s_Lock) {
				Store s = Data;
				Remove(s, key);
				s.Floats[key] = value;
				Write();
			}
		}

		public static void SetString(string key, string value)
		{
			lock (s_Lock) {
				Store s = Data;
				Remove(s, key);
				s.Strings[key] = value ?? "";
				Write();
			}
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (s_Lock) {
				int v;
				return Data.Ints.TryGetValue(key, out v) ? v : defaultValue;
			}
		}

		public static float GetFloat(string key, float defaultValue)
		{
			lock (s_Lock) {
				float v;
				return Data.Floats.TryGetValue(key, out v) ? v : defaultValue;
			}
		}

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue)
		{
			lock (s_Lock) {
				string v;
				return Data.Strings.TryGetValue(key, out v) ? v : defaultValue;
			}
		}

		public static bool HasKey(string key)
		{
			lock (s_Lock) {
				Store s = Data;
				return s.Ints.ContainsKey(key) || s.Floats.ContainsKey(key) || s.Strings.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (s_Lock) {
				Remove(Data, key);
				Write();
			}
		}

		public static void DeleteAll()
		{
			lock (s_Lock) {
				Store s = Data;
				s.Ints.Clear();
				s.Floats.Clear();
				s.Strings.Clear();
				Write();
			}
		}

		public static void Save()
		{
			lock (s_Lock) {
				Write();
			}
		}
	}
}
