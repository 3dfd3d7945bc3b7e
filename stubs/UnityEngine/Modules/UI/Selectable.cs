// Stands in for Unity's UnityEngine.UI.Selectable: interactable state and pointer state, with the pointer handlers as public virtuals.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] Graphic m_TargetGraphic;

		bool m_GroupsAllowInteraction = true;
		bool isPointerInside;
		bool isPointerDown;

		public bool interactable {
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		/// <summary>The graphic it tints; as the editor does when the component is added, the Image on its object until one is set.</summary>
		public Graphic targetGraphic {
			get {
				if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Image>();
				return m_TargetGraphic;
			}
			set { m_TargetGraphic = value; }
		}

		/// <summary>The target graphic when it is an Image.</summary>
		public Image image {
			get { return targetGraphic as Image; }
			set { m_TargetGraphic = value; }
		}

		/// <summary>Interactable when this and every CanvasGroup above it (up to one ignoring its parents) allow it.</summary>
		public virtual bool IsInteractable() {
			m_GroupsAllowInteraction = true;
			Transform t = transform;
			while (t != null) {
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled) {
					if (!group.interactable) { m_GroupsAllowInteraction = false; break; }
					if (group.ignoreParentGroups) break;
				}
				t = t.parent;
			}
			return m_GroupsAllowInteraction && m_Interactable;
		}

		protected bool IsPressed() {
			if (!IsActive()) return false;
			return isPointerInside && isPointerDown;
		}

		public virtual void OnPointerDown(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
		}

		public virtual void OnPointerUp(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			isPointerDown = false;
		}

		public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }
		public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }

		protected override void OnDisable() {
			isPointerInside = false;
			isPointerDown = false;
		}
	}
}
