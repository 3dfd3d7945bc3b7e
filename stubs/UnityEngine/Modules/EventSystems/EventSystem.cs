// Stands in for Unity's UnityEngine.EventSystems.EventSystem: no pointer raycasts are made here, so the pointer is over no UI object.
namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		GameObject m_Selected;

		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { m_Selected = selected; }

		protected override void OnEnable() {
			if (current == null) current = this;
		}

		protected override void OnDisable() {
			if (current == this) current = null;
		}
	}
}
