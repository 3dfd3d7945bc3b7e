// Stands in for Unity's UnityEngine.Material: shader, keywords and property values kept (by name or id); nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Shader m_Shader;
		Dictionary<int, Color> m_ColorTable = new Dictionary<int, Color>();
		Dictionary<int, float> m_FloatTable = new Dictionary<int, float>();
		Dictionary<int, Vector4> m_VectorTable = new Dictionary<int, Vector4>();
		Dictionary<int, Texture> m_TextureTable = new Dictionary<int, Texture>();
		Dictionary<int, Vector2> m_TextureScaleTable = new Dictionary<int, Vector2>();
		Dictionary<int, Vector2> m_TextureOffsetTable = new Dictionary<int, Vector2>();
		HashSet<string> m_KeywordSet = new HashSet<string>();
		int m_RenderQueue = -1;
		// The tables belong to the material that made them; a member-wise copy (Instantiate) takes its own on first use.
		Material m_TablesOwner;

		void OwnTables() {
			if (ReferenceEquals(m_TablesOwner, this)) return;
			m_ColorTable = new Dictionary<int, Color>(m_ColorTable);
			m_FloatTable = new Dictionary<int, float>(m_FloatTable);
			m_VectorTable = new Dictionary<int, Vector4>(m_VectorTable);
			m_TextureTable = new Dictionary<int, Texture>(m_TextureTable);
			m_TextureScaleTable = new Dictionary<int, Vector2>(m_TextureScaleTable);
			m_TextureOffsetTable = new Dictionary<int, Vector2>(m_TextureOffsetTable);
			m_KeywordSet = new HashSet<string>(m_KeywordSet);
			m_TablesOwner = this;
		}

		Dictionary<int, Color> m_Colors { get { OwnTables(); return m_ColorTable; } }
		Dictionary<int, float> m_Floats { get { OwnTables(); return m_FloatTable; } }
		Dictionary<int, Vector4> m_Vectors { get { OwnTables(); return m_VectorTable; } }
		Dictionary<int, Texture> m_Textures { get { OwnTables(); return m_TextureTable; } }
		Dictionary<int, Vector2> m_TextureScales { get { OwnTables(); return m_TextureScaleTable; } }
		Dictionary<int, Vector2> m_TextureOffsets { get { OwnTables(); return m_TextureOffsetTable; } }
		HashSet<string> m_Keywords { get { OwnTables(); return m_KeywordSet; } }

		static readonly int ColorId = Shader.PropertyToID("_Color");

		/// <summary>A blank material (what Resources gives for a material path).</summary>
		public Material() { m_Shader = Shader.Find("Standard"); }

		public Material(Shader shader) { m_Shader = shader; }

		/// <summary>A copy of the source's shader, keywords and values.</summary>
		public Material(Material source) {
			m_Shader = source.m_Shader;
			name = source.name;
			CopyPropertiesFromMaterial(source);
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

		public Color color { get { return GetColor(ColorId); } set { SetColor(ColorId, value); } }

		public void CopyPropertiesFromMaterial(Material mat) {
			foreach (var kv in mat.m_Colors) m_Colors[kv.Key] = kv.Value;
			foreach (var kv in mat.m_Floats) m_Floats[kv.Key] = kv.Value;
			foreach (var kv in mat.m_Vectors) m_Vectors[kv.Key] = kv.Value;
			foreach (var kv in mat.m_Textures) m_Textures[kv.Key] = kv.Value;
			foreach (var kv in mat.m_TextureScales) m_TextureScales[kv.Key] = kv.Value;
			foreach (var kv in mat.m_TextureOffsets) m_TextureOffsets[kv.Key] = kv.Value;
			foreach (string k in mat.m_Keywords) m_Keywords.Add(k);
			m_RenderQueue = mat.m_RenderQueue;
		}

		public void SetColor(string name, Color value) { SetColor(Shader.PropertyToID(name), value); }
		public void SetColor(int nameID, Color value) { m_Colors[nameID] = value; }
		/// <summary>
		/// An unset colour reads as white here whatever the shader declares, where Unity gives the
		/// shader's default value.
		/// </summary>
		public Color GetColor(int nameID) { Color c; return m_Colors.TryGetValue(nameID, out c) ? c : Color.white; }

		public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
		public void SetFloat(int nameID, float value) { m_Floats[nameID] = value; }

		public void SetVector(string name, Vector4 value) { SetVector(Shader.PropertyToID(name), value); }
		public void SetVector(int nameID, Vector4 value) { m_Vectors[nameID] = value; }

		public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
		public void SetTexture(int nameID, Texture value) { m_Textures[nameID] = value; }

		public void SetTextureScale(string name, Vector2 value) { SetTextureScale(Shader.PropertyToID(name), value); }
		public void SetTextureScale(int nameID, Vector2 value) { m_TextureScales[nameID] = value; }
		public Vector2 GetTextureScale(string name) { return GetTextureScale(Shader.PropertyToID(name)); }
		public Vector2 GetTextureScale(int nameID) { Vector2 v; return m_TextureScales.TryGetValue(nameID, out v) ? v : Vector2.one; }

		public void SetTextureOffset(string name, Vector2 value) { SetTextureOffset(Shader.PropertyToID(name), value); }
		public void SetTextureOffset(int nameID, Vector2 value) { m_TextureOffsets[nameID] = value; }

		public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
	}
}
