/*
 * Popup whose like button opens the configured Facebook like URL, then closes the popup.
 */
using UnityEngine;

public class LikeUsPopup : BaseMenu
{
	public static LikeUsPopup Create() {
		LikeUsPopup likeUsPopup = BaseMenu.Load<LikeUsPopup>();
		
		return likeUsPopup;
	}
	
	public void ButtonPressed_Like() {
		Application.OpenURL(Parameters.Instance.FacebookLikeUrl());

		this.ExitMenu();

		return;
	}
}
