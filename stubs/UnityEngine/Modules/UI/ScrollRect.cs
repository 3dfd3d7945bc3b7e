// Stands in for Unity's UnityEngine.UI.ScrollRect: content moved by drags inside the viewport, and the normalized scroll position worked out from the content and viewport rects (no inertia runs).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
	{
		[Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		[SerializeField] RectTransform m_Content;
		[SerializeField] bool m_Horizontal = true;
		[SerializeField] bool m_Vertical = true;
		[SerializeField] RectTransform m_Viewport;
		[SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

		Vector2 m_PointerStartLocalCursor;
		Vector2 m_ContentStartPosition;
		Vector2 m_Velocity;
		bool m_Dragging;

		public RectTransform content { get { return m_Content; } set { m_Content = value; } }
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

		RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

		/// <summary>The content rect in the view's local space (content placed by its local position and scale).</summary>
		Rect ContentRectInView() {
			Rect r = m_Content.rect;
			Vector3 offset = m_Content.localPosition;
			Vector3 scale = m_Content.localScale;
			if (m_Content.parent != viewRect && m_Content.parent != null) {
				offset = viewRect.InverseTransformPoint(m_Content.parent.TransformPoint(offset));
			}
			return new Rect(offset.x + r.x * scale.x, offset.y + r.y * scale.y, r.width * scale.x, r.height * scale.y);
		}

		/// <summary>Where the view and the content start along the axis, and their sizes, in the view's local space.</summary>
		void Extent(int axis, out float viewMin, out float viewSize, out float contentMin, out float contentSize) {
			Rect view = viewRect.rect;
			Rect c = ContentRectInView();
			viewMin = axis == 0 ? view.xMin : view.yMin;
			viewSize = axis == 0 ? view.width : view.height;
			contentMin = axis == 0 ? c.xMin : c.yMin;
			contentSize = axis == 0 ? c.width : c.height;
		}

		float GetNormalized(int axis) {
			if (m_Content == null) return 0f;
			float viewMin, viewSize, contentMin, contentSize;
			Extent(axis, out viewMin, out viewSize, out contentMin, out contentSize);
			if (contentSize <= viewSize) return viewMin > contentMin ? 1f : 0f;
			return (viewMin - contentMin) / (contentSize - viewSize);
		}

		void SetNormalized(float value, int axis) {
			if (m_Content == null) return;
			float viewMin, viewSize, contentMin, contentSize;
			Extent(axis, out viewMin, out viewSize, out contentMin, out contentSize);
			float hidden = contentSize - viewSize;
			float wantedMin = viewMin - value * hidden;
			float delta = wantedMin - contentMin;
			Vector3 local = m_Content.localPosition;
			if (axis == 0) local.x += delta; else local.y += delta;
			if (Mathf.Abs(delta) > 0.01f) {
				m_Content.localPosition = local;
				m_Velocity[axis] = 0f;
				// The event is raised at once here, while Unity raises onValueChanged from
				// LateUpdate once it sees the content move; OnDrag below does the same.
				m_OnValueChanged.Invoke(normalizedPosition);
			}
		}

		public Vector2 normalizedPosition {
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalized(value.x, 0); SetNormalized(value.y, 1); }
		}

		public float horizontalNormalizedPosition {
			get { return GetNormalized(0); }
			set { SetNormalized(value, 0); }
		}

		public float verticalNormalizedPosition {
			get { return GetNormalized(1); }
			set { SetNormalized(value, 1); }
		}

		public virtual void OnBeginDrag(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			// Unity converts the press into the viewport's local space, but here the start is kept
			// in screen pixels, so the content follows the raw screen delta whatever the canvas
			// scale.
			m_PointerStartLocalCursor = eventData.position;
			m_ContentStartPosition = m_Content.anchoredPosition;
			m_Dragging = true;
		}

		/// <summary>Moves the content with the pointer along the enabled axes.</summary>
		public virtual void OnDrag(PointerEventData eventData) {
			if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
			Vector2 pointerDelta = eventData.position - m_PointerStartLocalCursor;
			// No clamping or elastic pull is applied here, unlike Unity under its Clamped and
			// Elastic movement types.
			Vector2 position = m_ContentStartPosition + pointerDelta;
			if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
			if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
			if (position != m_Content.anchoredPosition) {
				m_Content.anchoredPosition = position;
				m_OnValueChanged.Invoke(normalizedPosition);
			}
		}

		public virtual void OnEndDrag(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			m_Dragging = false;
		}

		protected override void OnDisable() {
			m_Dragging = false;
			m_Velocity = Vector2.zero;
		}
	}
}
