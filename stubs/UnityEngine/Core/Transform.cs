// Stands in for Unity's UnityEngine.Transform: parenting, children and local/world placement.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		#region Hierarchy

		public Transform parent {
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public Transform root {
			get {
				Transform t = this;
				while (t.m_Parent != null) t = t.m_Parent;
				return t;
			}
		}

		public int childCount { get { return m_Children.Count; } }

		/// <summary>True for the transform itself and for any transform below the given one.</summary>
		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.m_Parent)
				if (ReferenceEquals(t, parent)) return true;
			return false;
		}

		public void SetParent(Transform p) { SetParent(p, true); }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, m_Parent)) return;
			for (Transform t = p; t != null; t = t.m_Parent) {
				if (ReferenceEquals(t, this)) {
					Debug.LogError("Cannot make a transform a child of itself or of its children.");
					return;
				}
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool before = m_GameObject.activeInHierarchy;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if (p != null) p.m_Children.Add(this);
			if (worldPositionStays) {
				position = pos;
				rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Lifecycle.OnHierarchyActiveChanged(m_GameObject, before);
		}

		static float Div(float a, float b) { return b == 0f ? a : a / b; }

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
			return m_Children[index];
		}

		public Transform Find(string n)
		{
			if (n == null) return null;
			string[] parts = n.Split('/');
			Transform current = this;
			foreach (string part in parts) {
				Transform found = null;
				foreach (Transform child in current.m_Children) {
					if (!child.m_Destroyed && child.m_GameObject.name == part) { found = child; break; }
				}
				if (found == null) return null;
				current = found;
			}
			return current;
		}

		public int GetSiblingIndex()
		{
			return m_Parent != null ? m_Parent.m_Children.IndexOf(this) : Lifecycle.RootIndex(this);
		}

		public void SetSiblingIndex(int index)
		{
			// A transform without a parent is left in place here, so SetAsFirstSibling and
			// SetAsLastSibling also do nothing for a root. Unity moves a root object among the
			// scene's root objects.
			if (m_Parent == null) return;
			List<Transform> list = m_Parent.m_Children;
			list.Remove(this);
			if (index < 0) index = 0;
			if (index > list.Count) index = list.Count;
			list.Insert(index, this);
		}

		public void SetAsFirstSibling() { SetSiblingIndex(0); }

		public void SetAsLastSibling() { if (m_Parent != null) SetSiblingIndex(m_Parent.m_Children.Count - 1); }

		public IEnumerator GetEnumerator()
		{
			return new List<Transform>(m_Children).GetEnumerator();
		}

		#endregion

		#region Placement

		public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }

		internal virtual Vector3 GetLocalPosition() { return m_LocalPosition; }

		internal virtual void SetLocalPosition(Vector3 value) { m_LocalPosition = value; }

		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }

		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		public Vector3 localEulerAngles {
			get { return m_LocalRotation.eulerAngles; }
			set { m_LocalRotation = Quaternion.Euler(value); }
		}

		public Vector3 position {
			get { return m_Parent != null ? m_Parent.TransformPoint(GetLocalPosition()) : GetLocalPosition(); }
			set { SetLocalPosition(m_Parent != null ? m_Parent.InverseTransformPoint(value) : value); }
		}

		public Quaternion rotation {
			get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
			set { m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// Scales are multiplied axis by axis and rotation is ignored. Unity derives lossyScale
		/// from the world matrix, so the two differ under rotated parents that are scaled unevenly.
		/// </summary>
		public Vector3 lossyScale {
			get {
				Vector3 s = m_LocalScale;
				return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, s) : s;
			}
		}

		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 up { get { return rotation * Vector3.up; } }

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + GetLocalPosition();
			return m_Parent != null ? m_Parent.TransformPoint(v) : v;
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = m_Parent != null ? m_Parent.InverseTransformPoint(p) : p;
			v = Quaternion.Inverse(m_LocalRotation) * (v - GetLocalPosition());
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}

		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		#endregion
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message) { }
	}
}
