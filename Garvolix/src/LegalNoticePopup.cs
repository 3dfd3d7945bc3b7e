/*
 * Loads a popup that shows a notice either as plain text or as scrollable TextMeshPro terms with
 * tappable links, and runs a callback once the user agrees. Create activates one of two
 * containers, hides the other and stores the callback. The GDPR path also attaches a link tap
 * handler to the label. Agreeing exits the menu before invoking the callback, and exiting clears
 * the link listeners.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Legal notice popup.
/// </summary>
public class LegalNoticePopup : BaseMenu
{
	[Header("Default Legal Notice")]
	[SerializeField]
	private GameObject defaultContainer;
	[SerializeField]
	private Text descriptionLabel;
	
	[Header("GDPR Legal Notice")]
	[SerializeField]
	private GameObject gdprContainer;
	[SerializeField]
	private ScrollRect gdprTermsOfUseScrollRect;
	[SerializeField]
	private TextMeshProUGUI gdprTermsOfUseLabel;
	
	private TMP_LinkTapHandler gdprTermsOfUseLinkHandler;
	
	private Action OnSuccess;

	/// <summary>
	/// Create legal notice popup.
	/// </summary>
	/// <returns>The legal notice.</returns>
	/// <param name="isGdpr">Use message for gdpr or not</param>
	/// <param name="message">Message to be shown</param>
	/// <param name="success">Action to be called after pressing agree button</param>
	public static LegalNoticePopup Create(bool isGdpr, string message, Action success) {
		LegalNoticePopup legalNoticePopup = BaseMenu.Load<LegalNoticePopup>();
		
		if(isGdpr) {
			legalNoticePopup.SetupForGDPR(message, success);
		} else {
			legalNoticePopup.SetupWithoutGDPR(message, success);
		}
		
		return legalNoticePopup;
	}
	
	private void SetupForGDPR(string message, Action success) {
		this.gdprContainer.SetActive(true);
		this.defaultContainer.SetActive(false);
		
		this.gdprTermsOfUseLabel.text = message;
		// A vertical normalized value of 1 puts the view at the top, so the terms start from their
		// beginning.
		this.gdprTermsOfUseScrollRect.normalizedPosition = Vector2.one;
		
		this.SetupLinks();
		
		this.OnSuccess = success;

		return;
	}

	private void SetupLinks() {
		// Reuses a handler already on the label or adds one, so repeated setups don't stack
		// components.
		this.gdprTermsOfUseLinkHandler = this.gdprTermsOfUseLabel.GetComponent<TMP_LinkTapHandler>();
		if(this.gdprTermsOfUseLinkHandler == null) {
			this.gdprTermsOfUseLinkHandler = this.gdprTermsOfUseLabel.gameObject.AddComponent<TMP_LinkTapHandler>();
		}
		
		// Clearing before adding keeps a single subscription even if the popup is set up more than
		// once.
		this.gdprTermsOfUseLinkHandler.OnLinkClicked.RemoveAllListeners();
		this.gdprTermsOfUseLinkHandler.OnLinkClicked.AddListener(OnLinkClicked);
		
		return;
	}

	private void SetupWithoutGDPR(string message, Action success) {
		this.gdprContainer.SetActive(false);
		this.defaultContainer.SetActive(true);
		
		this.descriptionLabel.text = message;

		this.OnSuccess = success;
		
		return;
	}

	/// <summary>
	/// Called when agree button of notice is pressed.
	/// </summary>
	public void OnAgreeClicked() {
		// The callback runs only after ExitMenu has been called.
		this.ExitMenu();

		if(this.OnSuccess != null) {
			this.OnSuccess();
		}

		return;
	}
	
	/// <summary>
	/// Hides the menu.
	/// </summary>
	public override void ExitMenu() {
		if(this.gdprTermsOfUseLinkHandler != null) {
			this.gdprTermsOfUseLinkHandler.OnLinkClicked.RemoveAllListeners();
		}
		
		base.ExitMenu ();
		
		return;
	}
	
	private void OnLinkClicked(string linkId, string linkText, int linkIndex) {
		// Link IDs come from the link tags in the message text; any other ID is ignored.
		switch(linkId) {
		case "garvolix_url":
			Application.OpenURL("http://www.studio.example");
			break;
		
		case "dpo_mail":
			Application.OpenURL("mailto:dpo@studio.example");
			break;
		}
		
		return;
	}
}
