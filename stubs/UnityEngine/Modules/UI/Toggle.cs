// Stands in for Unity's UnityEngine.UI.Toggle: isOn with onValueChanged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();

		public bool isOn {
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		void Set(bool value, bool sendCallback) {
			if (m_IsOn == value) return;
			m_IsOn = value;
			// Unlike Unity, no toggle group or check graphic is updated here.
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		void InternalToggle() {
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			InternalToggle();
		}
	}
}
