// Stands in for Unity's UnityEngine.RectTransform: anchors, pivot and size, with the rect worked out from the parent's rect.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
		internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

		internal RectTransform() { }

		RectTransform ParentRect { get { return m_Parent as RectTransform; } }

		Vector2 ParentSize {
			get {
				RectTransform p = ParentRect;
				return p != null ? p.rect.size : Vector2.zero;
			}
		}

		/// <summary>Where anchoredPosition is measured from, in the parent's local space.</summary>
		Vector2 AnchorReference {
			get {
				RectTransform p = ParentRect;
				if (p == null) return Vector2.zero;
				Rect pr = p.rect;
				Vector2 anchor = new Vector2(
					m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x,
					m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y);
				return new Vector2(pr.x + pr.width * anchor.x, pr.y + pr.height * anchor.y);
			}
		}

		public Rect rect {
			get {
				Vector2 ps = ParentSize;
				Vector2 size = new Vector2(
					ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
					ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 anchorMin {
			get { return m_AnchorMin; }
			set { m_AnchorMin = value; }
		}

		public Vector2 anchorMax {
			get { return m_AnchorMax; }
			set { m_AnchorMax = value; }
		}

		public Vector2 pivot {
			get { return m_Pivot; }
			set { m_Pivot = value; }
		}

		public Vector2 sizeDelta {
			get { return m_SizeDelta; }
			// This setter only stores the value and tells no one; Unity also sends
			// OnRectTransformDimensionsChange to the object's components when a change alters the
			// rect's size.
			set { m_SizeDelta = value; }
		}

		/// <summary>Kept as Unity keeps it; localPosition is worked out from it and the parent's rect.</summary>
		internal Vector2 m_AnchoredPosition;

		public Vector2 anchoredPosition {
			get { return m_AnchoredPosition; }
			set { m_AnchoredPosition = value; }
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 r = AnchorReference;
			return new Vector3(m_AnchoredPosition.x + r.x, m_AnchoredPosition.y + r.y, m_LocalPosition.z);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			Vector2 r = AnchorReference;
			m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y);
			m_LocalPosition.z = value.z;
		}

		public Vector2 offsetMin {
			get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set {
				Vector2 offset = value - (anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot));
				m_SizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4) {
				Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4) {
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
	}
}
