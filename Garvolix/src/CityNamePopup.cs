/*
 * Shows a popup for entering the city name, prefilled with the current name and capped at the
 * configured length. Update slides the window up while the touch keyboard is shown and back when
 * it closes, and the text events clear, validate and restore the field before the trimmed name
 * goes to StateManager.
 */
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class CityNamePopup : BaseMenu {
	#region Fields

	[SerializeField]
	private InputField textField;

	[SerializeField]
	private Button yesButton;

	[SerializeField]
	private RectTransform window;

	[SerializeField]
	private Vector3 raisedPosition;

	[SerializeField]
	private Vector3 defaultPosition;

	/// <summary>
	/// Last frame's keyboard state, so each tween starts only when it changes.
	/// </summary>
	private bool keyboardOpen;

	#endregion

	#region Instancing

	public static CityNamePopup Create() {
		CityNamePopup popup = Load<CityNamePopup>();
		popup.textField.text = GameState.Instance.CityState.CityName;
		popup.textField.characterLimit = Parameters.Instance.GetCityNameCharacterLimit();

		return popup;
	}
	#endregion

	#region Unity

	private void Update() {
		if (TouchScreenKeyboard.visible) {
			if (!keyboardOpen) {
				window.DOLocalMove(raisedPosition, 0.45f).SetEase(Ease.InOutBack);
			}
			keyboardOpen = true;
		} else {
			if (keyboardOpen) {
				window.DOLocalMove(defaultPosition, 0.45f).SetEase(Ease.InOutBack);
			}
			keyboardOpen = false;
		}
	}

	#endregion

	#region Button Pressed

	public void ButtonPressed_ConfirmName() {
		string value = textField.text.Trim();

		// ExitMenu is passed along; the message handler floats its text on the confirm button.
		StateManager.Instance.ChangeCityName(value, ExitMenu, message => {
			FloatingTextBillboard.CreateAsChild(message, yesButton.transform);
		});
	}

	#endregion

	#region Text Field Events

	public void EditingStarted_TextField() {
		textField.text = string.Empty;
	}

	public void ValueChanged_TextField(string value) {
		yesButton.interactable = !string.IsNullOrEmpty(value);
	}

	public void EndString_TextField() {
		if (string.IsNullOrEmpty(textField.text)) {
			textField.text = GameState.Instance.CityState.CityName;
		}
	}

	#endregion
}
