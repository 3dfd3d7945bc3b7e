// Stands in for Unity's UnityEngine.EventSystems.EventSystem: no pointer raycasts are made here, so the pointer is over no UI object.
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		GameObject m_Selected;

		public GameObject currentSelectedGameObject { get { return m_Selected; } }

		public bool alreadySelecting { get; private set; }

		public void SetSelectedGameObject(GameObject selected) { m_Selected = selected; }

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { m_Selected = selected; }

		public bool IsPointerOverGameObject() { return false; }

		public bool IsPointerOverGameObject(int pointerId) { return false; }

		protected override void OnEnable() {
			if (current == null) current = this;
		}

		protected override void OnDisable() {
			if (current == this) current = null;
		}
	}
}
