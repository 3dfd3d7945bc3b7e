// Stands in for Unity's UnityEngine.Shader: named shaders, property ids, and global values kept in tables.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<int, Color> s_GlobalColors = new Dictionary<int, Color>();
		static readonly Dictionary<int, float> s_GlobalFloats = new Dictionary<int, float>();
		static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

		public Shader() { }

		/// <summary>The shader of that name; any name is known here.</summary>
		public static Shader Find(string name) {
			Shader s;
			if (!s_Shaders.TryGetValue(name, out s) || s == null) {
				s = new Shader { name = name };
				s_Shaders[name] = s;
			}
			return s;
		}

		/// <summary>The same id for the same name, in the order names are first asked.</summary>
		public static int PropertyToID(string name) {
			int id;
			if (!s_PropertyIds.TryGetValue(name, out id)) {
				id = s_PropertyIds.Count + 1;
				s_PropertyIds[name] = id;
			}
			return id;
		}

		public static void SetGlobalColor(string name, Color value) { SetGlobalColor(PropertyToID(name), value); }
		public static void SetGlobalColor(int nameID, Color value) { s_GlobalColors[nameID] = value; }
		public static Color GetGlobalColor(string name) { return GetGlobalColor(PropertyToID(name)); }
		public static Color GetGlobalColor(int nameID) { Color c; return s_GlobalColors.TryGetValue(nameID, out c) ? c : new Color(0f, 0f, 0f, 0f); }

		public static void SetGlobalFloat(string name, float value) { SetGlobalFloat(PropertyToID(name), value); }
		public static void SetGlobalFloat(int nameID, float value) { s_GlobalFloats[nameID] = value; }
		public static float GetGlobalFloat(string name) { return GetGlobalFloat(PropertyToID(name)); }
		public static float GetGlobalFloat(int nameID) { float f; return s_GlobalFloats.TryGetValue(nameID, out f) ? f : 0f; }

		public static void EnableKeyword(string keyword) { s_GlobalKeywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { s_GlobalKeywords.Remove(keyword); }
		public static bool IsKeywordEnabled(string keyword) { return s_GlobalKeywords.Contains(keyword); }

		public int renderQueue { get { return 2000; } }
	}
}
