/*
 * Offers to buy, for diamonds, whatever the player lacks for a cost. Create subtracts the player's
 * resources from the requirement, and Initialize picks a title and text from the remainder and its
 * gem value. If collectible buying is not yet allowed and a collectible is missing, the buy button
 * is hidden and a find tutorial plays, with the exit button hidden until its clip length has
 * passed. Buying passes the remainder and both callbacks to StateManager, and exiting calls the
 * failure callback.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System;
using UnityEngine.UI;

public class MissingResourcesPopup : BaseMenu
{
	[SerializeField]
	private Text descriptionLabel;
	[SerializeField]
	private Text titleLabel;
	[SerializeField]
	private ResourceLayout layout;
	[SerializeField]
	private Text buyGemsLabel;
	[SerializeField]
	private Button buyButton;
	[SerializeField]
	private Animator findTutorial;
	[SerializeField]
	private CanvasGroup findTutorialCanvas;
	[SerializeField]
	private RectTransform exitButton;

	private ResourceDictionary missing;
	private TransactionManager transactionManager;

	private Action onSuccess;
	private Action onFailure;

	private string purpose;

	private bool blockedExit = false;

	private HUDState huds = HUDState.ShowTop;

	public override HUDState StateOfHUD {
		get {
			return huds;
		}
	}

	public static MissingResourcesPopup Create(ResourceDictionary required, string purpose, TransactionManager transactionManager, Action onSuccess = null, Action onFailure = null) {
		MissingResourcesPopup popup = Load<MissingResourcesPopup>();
		popup.missing = required.Copy();
		// missing now holds the shortfall: needing 500 cash with 300 owned leaves 200.
		popup.missing.Subtract(transactionManager.CreatePlayerResourceDictionary());
		popup.transactionManager = transactionManager;
		popup.onSuccess = onSuccess;
		popup.onFailure = onFailure;		
		popup.purpose = purpose;

		// Hides every HUD when a non-HUD menu is already open, instead of showing only the top
		// HUD.
		if(MenuManager.Instance.ContainsNonHudMenu()) {
			popup.huds = HUDState.HideAll;
		}

		return popup;
	}

	protected override void Initialize() {
		Dictionary<GameResource, int> map = missing.GetResourceMap();

		string title = string.Empty;
		string description = string.Empty;
		GameResource missingResource = null;
		int values = transactionManager.GetGemsValueOfResources(missing);

		findTutorial.gameObject.SetActive(false);

		// Specific titles apply only when exactly one resource is missing; with several,
		// missingResource stays null and the generic text is used.
		if(map.Count == 1) {
			foreach(KeyValuePair<GameResource, int> keyPair in map) {
				missingResource = keyPair.Key;

				// IDs above zero are looked up as collectible profiles. An unknown profile breaks
				// out with missingResource already set, so the generic fallback is skipped and
				// title and description stay empty.
				if(keyPair.Key.ID > 0) {
					CollectibleProfile profile = GameProfile.Instance.GetProfile<CollectibleProfile>(keyPair.Key.ID);
					if(profile == null) {
						break;
					}

					title = "Item missing";
					// {0} and {1} wrap each value in coloured bold italic tags; n0 groups digits,
					// so 1500 shows as 1,500 in English cultures.
					description = string.Format("Get missing {0}{2} item{1} for {0}{3:n0}{1} diamonds?", "<color=#67caefff><b><i>", "</i></b></color>", profile.Name, values);
				} else if(keyPair.Key == GameResource.Cash) {
					title = "Not enough cash";
					description = string.Format("Get {0}{2:n0}{1} cash for {0}{3:n0}{1} diamonds?", "<color=#67caefff><b><i>", "</i></b></color>", missing.Cash, values);
				} else if(keyPair.Key == GameResource.Stars) {
					title = "Not enough stars";
					description = string.Format("Get {0}{2:n0}{1} stars for {0}{3:n0}{1} diamonds?", "<color=#67caefff><b><i>", "</i></b></color>", missing.Stars, values);
				}
			}
		}

		if(missingResource == null) {
			description = string.Format("Get missing {0}requirements{1} for {0}{2:n0}{1} diamonds?", "<color=#67caefff><b><i>", "</i></b></color>", values);
			title = "Resources missing";
		}

		if(!Parameters.Instance.IsCollectibleBuyConditionFulfilled()) {


			foreach(KeyValuePair<GameResource, int> keyPair in map) {
				if(keyPair.Key.IsCollectible) {
					findTutorial.gameObject.SetActive(true);
					buyButton.gameObject.SetActive(false);
					description = "You're missing the following items:";

					ForceLearn();
					break;
				}
			}
		}

		titleLabel.text = title;
		descriptionLabel.text = description;
		buyGemsLabel.text = values.ToString();
		layout.InitWithCost(missing);
	}	

	void ForceLearn() {
		// Cancels coroutines running on this popup before a new wait begins.
		StopAllCoroutines();

		exitButton.localScale = Vector3.zero;
		blockedExit = true;

		AnimationClip[] clips = findTutorial.runtimeAnimatorController.animationClips;

		float delay = 0f;

		for(int i = 0; i < clips.Length; i++) {
			// The delay is the length of the clip with this name, or zero if no clip matches.
			if(clips[i].name == "Long Tap Find Collectible") {
				delay = clips[i].length;
			}
		}

		ExecuteAfterSeconds(AllowPassage, delay);


	}

	void AllowPassage() {
		exitButton.DOScale(1, 0.4f).SetEase(Ease.OutBack);
		blockedExit = false;
	}

	public void OnFindTutorialDown() {
		findTutorial.gameObject.SetActive(false);
	}

	/// <summary>
	/// Releasing the long tap shows the tutorial again and restarts the exit block while it still
	/// holds.
	/// </summary>
	public void OnFindTutorialUp() {
		findTutorial.gameObject.SetActive(true);

		if(blockedExit) {
			ForceLearn();
		}
	}
	
	public void OnBuyClicked() {
		if(blockedExit) {
			return;
		}

		// Disabled so repeated taps cannot start a second purchase before the menu closes.
		buyButton.interactable = false;

		StateManager.Instance.BuyMissingResources(missing, purpose, onSuccess, onFailure);

		ExitMenu();

		return;
	}
	
	public void OnExitClicked() {
		if(blockedExit) {
			return;
		}

		if(onFailure != null) {
			onFailure();
		}

		ExitMenu();

		return;
	}
}
