// Stands in for Unity's Renderer, MeshRenderer, TrailRenderer and MeshFilter: materials with per-renderer instances, sorting, shadows, and bounds from the mesh; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] Material[] m_Materials = new Material[0];
		bool m_Enabled = true;
		bool[] m_Instanced = new bool[0];

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

		/// <summary>The shared materials, not copied.</summary>
		public Material[] sharedMaterials {
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_Instanced = new bool[m_Materials.Length]; }
		}

		public Material sharedMaterial {
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set {
				if (m_Materials.Length == 0) { m_Materials = new Material[1]; m_Instanced = new bool[1]; }
				m_Materials[0] = value;
				m_Instanced[0] = false;
			}
		}

		public Material material {
			get {
				if (m_Materials.Length == 0) return null;
				Instance(0);
				return m_Materials[0];
			}
			set {
				if (m_Materials.Length == 0) { m_Materials = new Material[1]; m_Instanced = new bool[1]; }
				m_Materials[0] = value;
				m_Instanced[0] = true;
			}
		}

		void Instance(int i) {
			if (m_Instanced.Length != m_Materials.Length) System.Array.Resize(ref m_Instanced, m_Materials.Length);
			if (m_Instanced[i] || m_Materials[i] == null) return;
			Material copy = new Material(m_Materials[i]);
			copy.name = m_Materials[i].name + " (Instance)";
			m_Materials[i] = copy;
			m_Instanced[i] = true;
		}

		/// <summary>The world-space box around the local bounds.</summary>
		public virtual Bounds bounds {
			get {
				Bounds local = GetLocalBounds();
				Vector3 c = local.center, e = local.extents;
				Vector3 first = transform.TransformPoint(c - e);
				Bounds b = new Bounds(first, Vector3.zero);
				for (int i = 0; i < 8; i++) {
					Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
					b.Encapsulate(transform.TransformPoint(c + corner));
				}
				return b;
			}
		}

		internal virtual Bounds GetLocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }

		/// <summary>Whether an enabled camera has the bounds' centre in front of it and inside its view.</summary>
		public bool isVisible {
			get {
				if (!m_Enabled || !gameObject.activeInHierarchy) return false;
				Vector3 center = bounds.center;
				foreach (Camera cam in Camera.allCameras) {
					Vector3 v = cam.WorldToViewportPoint(center);
					if (v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) return true;
				}
				return false;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds GetLocalBounds() {
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : base.GetLocalBounds();
		}
	}

	public class TrailRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m_Mesh;
		bool m_Instanced;

		/// <summary>On a placeholder prefab (and its copies) the mesh is blank art, as the prefab's mesh would be there.</summary>
		public Mesh sharedMesh {
			get {
				if (m_Mesh == null && gameObject.m_Placeholder) m_Mesh = new Mesh();
				return m_Mesh;
			}
			set { m_Mesh = value; m_Instanced = false; }
		}

		/// <summary>This filter's own copy of the mesh, made on first use as Unity does.</summary>
		public Mesh mesh {
			get {
				if (m_Mesh == null) { m_Mesh = new Mesh(); m_Instanced = true; }
				else if (!m_Instanced) {
					Mesh copy = m_Mesh.Copy();
					copy.name = m_Mesh.name + " Instance";
					m_Mesh = copy;
					m_Instanced = true;
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_Instanced = true; }
		}
	}

	public sealed class StaticBatchingUtility
	{
		public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
	}
}
