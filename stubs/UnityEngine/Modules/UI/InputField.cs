// Stands in for Unity's UnityEngine.UI.InputField: text kept within characterLimit, the validation delegate, edit events and selection positions; no keyboard here, so it is never focused unless activated.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);

		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[Serializable]
		public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] protected Text m_TextComponent;
		[SerializeField] int m_CharacterLimit;
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

		/// <summary>Asked for each character the user types; returning '\0' drops it.</summary>
		public OnValidateInput onValidateInput;

		bool m_HasFocus;
		int m_AnchorPosition;
		int m_FocusPosition;

		/// <summary>Zero means no limit; setting a limit cuts the text to it.</summary>
		public int characterLimit {
			get { return m_CharacterLimit; }
			set {
				m_CharacterLimit = Math.Max(0, value);
				if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit);
			}
		}

		public string text {
			get { return m_Text; }
			set {
				string v = value ?? string.Empty;
				if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
				if (m_Text == v) return;
				m_Text = v;
				if (m_TextComponent != null) m_TextComponent.text = v;
				m_AnchorPosition = Math.Min(m_AnchorPosition, v.Length);
				m_FocusPosition = Math.Min(m_FocusPosition, v.Length);
				m_OnValueChanged.Invoke(v);
			}
		}

		public bool isFocused { get { return m_HasFocus; } }

		public int selectionAnchorPosition {
			get { return m_AnchorPosition; }
			set { m_AnchorPosition = Mathf.Clamp(value, 0, m_Text.Length); }
		}

		public int selectionFocusPosition {
			get { return m_FocusPosition; }
			set { m_FocusPosition = Mathf.Clamp(value, 0, m_Text.Length); }
		}

		/// <summary>Leaves editing and reports the text through onEndEdit.</summary>
		public void DeactivateInputField() {
			if (!m_HasFocus) return;
			m_HasFocus = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		protected override void OnDisable() {
			DeactivateInputField();
			base.OnDisable();
		}
	}
}
