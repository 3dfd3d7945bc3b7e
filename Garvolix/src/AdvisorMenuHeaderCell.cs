/*
 * One header cell for a quest category, shown only when its Feature is unlocked. UpdateState
 * reloads the category's quest and its advisor's pending city event, and sets the envelope, new,
 * completed and notification markers from them.
 */
using UnityEngine.UI;
using UnityEngine;

public class AdvisorMenuHeaderCell : MenuSidebarCell
{
	[SerializeField]
	Image characterIcon;

	[SerializeField]
	Text categoryLabel;

	[SerializeField]
	GameObject notification;

	[SerializeField]
	GameObject newMarker;

	[SerializeField]
	GameObject completedMarker;

	[SerializeField]
	GameObject envelope;

	public QuestCategory Category;
	public Quests.ActiveQuestData Quest;
	public CityEventData Issue;
	public Feature Feature;


	#region Initialization
	public void Init (GameState gameState, CityEventManager eventManager)
	{
		categoryLabel.text = Category.ToString ();
		characterIcon.sprite = IconUtility.Character (Parameters.Instance.GetAdvisorForCategory (Category.ToString ()));

		UpdateState (gameState, eventManager);
	}

	public void UpdateState (GameState gameState, CityEventManager eventManager)
	{
		if (gameState.PlayerState.IsUnlocked (this.Feature)) {
			base.gameObject.SetActive (true);
			Quest = gameState.TasksState.QuestForCategory (Category.ToString ());
			Issue = eventManager.GetEventForCharacter (Parameters.Instance.GetAdvisorForCategory (Category.ToString ()));

			// A pending issue wins: the envelope shows and both quest markers hide. Without an
			// issue, a quest shows "new" until its reward is ready, then "completed". The
			// notification dot follows "new" or the envelope, never "completed".
			if (Issue == null) {
				envelope.SetActive (false);

				if (Quest == null) {
					newMarker.SetActive (false);
					completedMarker.SetActive (false);
				} else {
					newMarker.SetActive (!Quest.IsRewardReady);
					completedMarker.SetActive (Quest.IsRewardReady);
				}
			} else {
				envelope.SetActive (true);

				newMarker.SetActive (false);
				completedMarker.SetActive(false);
			}

			notification.SetActive (newMarker.activeSelf || envelope.activeSelf);
		} else {
			base.gameObject.SetActive (false);
		}
	}
	#endregion

	/// <summary>
	/// The category label hides while the cell is selected and returns on deselect.
	/// </summary>
	protected override void OnSelect ()
	{
		categoryLabel.gameObject.SetActive (false);
	}

	protected override void OnDeselect ()
	{
		categoryLabel.gameObject.SetActive (true);
	}
}
