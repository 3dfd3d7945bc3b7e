// Stands in for Unity's UnityEngine.Mesh and MeshTopology: vertex, index, uv and colour data kept, bounds worked out from the vertices.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Color32[] m_Colors = new Color32[0];
		Dictionary<int, List<Vector4>> m_UVTable = new Dictionary<int, List<Vector4>>();
		List<int[]> m_IndexList = new List<int[]> { new int[0] };
		List<MeshTopology> m_TopologyList = new List<MeshTopology> { MeshTopology.Triangles };
		Bounds m_Bounds;
		// The lists belong to the mesh that made them; a member-wise copy (Instantiate) takes its own on first use.
		Mesh m_ListsOwner;

		void OwnLists() {
			if (ReferenceEquals(m_ListsOwner, this)) return;
			m_UVTable = new Dictionary<int, List<Vector4>>(m_UVTable);
			m_IndexList = new List<int[]>(m_IndexList);
			m_TopologyList = new List<MeshTopology>(m_TopologyList);
			m_ListsOwner = this;
		}

		Dictionary<int, List<Vector4>> m_UVs { get { OwnLists(); return m_UVTable; } }
		List<int[]> m_Indices { get { OwnLists(); return m_IndexList; } set { OwnLists(); m_IndexList = value; } }
		List<MeshTopology> m_Topologies { get { OwnLists(); return m_TopologyList; } set { OwnLists(); m_TopologyList = value; } }

		public Mesh() { }

		/// <summary>A deep copy (what Instantiate of a mesh gives).</summary>
		internal Mesh Copy() {
			Mesh m = new Mesh();
			m.name = name;
			m.m_Vertices = (Vector3[])m_Vertices.Clone();
			m.m_Normals = (Vector3[])m_Normals.Clone();
			m.m_Colors = (Color32[])m_Colors.Clone();
			foreach (var kv in m_UVs) m.m_UVs[kv.Key] = new List<Vector4>(kv.Value);
			m.m_Indices = new List<int[]>();
			foreach (int[] s in m_Indices) m.m_Indices.Add((int[])s.Clone());
			m.m_Topologies = new List<MeshTopology>(m_Topologies);
			m.m_Bounds = m_Bounds;
			return m;
		}

		public Vector3[] vertices {
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
		}

		public int subMeshCount {
			get { return m_Indices.Count; }
			set {
				while (m_Indices.Count < value) { m_Indices.Add(new int[0]); m_Topologies.Add(MeshTopology.Triangles); }
				while (m_Indices.Count > value && m_Indices.Count > 1) { m_Indices.RemoveAt(m_Indices.Count - 1); m_Topologies.RemoveAt(m_Topologies.Count - 1); }
			}
		}

		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }

		public void SetUVs(int channel, List<Vector2> uvs) {
			List<Vector4> list = new List<Vector4>();
			foreach (Vector2 v in uvs) list.Add(new Vector4(v.x, v.y, 0f, 0f));
			m_UVs[channel] = list;
		}

		public void SetUVs(int channel, List<Vector3> uvs) {
			List<Vector4> list = new List<Vector4>();
			foreach (Vector3 v in uvs) list.Add(new Vector4(v.x, v.y, v.z, 0f));
			m_UVs[channel] = list;
		}

		public void SetColors(List<Color32> inColors) { m_Colors = inColors.ToArray(); }

		public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }

		/// <summary>
		/// Unity rejects a submesh index past subMeshCount and indices that point past the
		/// vertices. Here the submesh list grows instead, any indices are taken, and bounds are
		/// never recalculated from the indices.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh) {
			if (submesh >= m_Indices.Count) subMeshCount = submesh + 1;
			m_Indices[submesh] = indices != null ? (int[])indices.Clone() : new int[0];
			m_Topologies[submesh] = topology;
		}

		public void RecalculateBounds() {
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			m_Bounds = new Bounds((min + max) * 0.5f, max - min);
		}
	}
}
