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

		public static void SetGlobalFloat(int nameID, float value) { s_GlobalFloats[nameID] = value; }

		public static void EnableKeyword(string keyword) { s_GlobalKeywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { s_GlobalKeywords.Remove(keyword); }
	}
}
