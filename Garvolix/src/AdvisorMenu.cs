/*
 * Advisor screen with one advisor per quest category. A header strip of category cells sits above
 * three swappable panels (info, city issue, issue result) and a footer for the category's current
 * quest step. Create and CreateWithQuest load the menu, call Preload for the managers, choose the
 * category and quest, then Init the header. Initialize draws the selection and subscribes to quest
 * updates, and ExitMenu unsubscribes. When the shown quest's reward is ready, CollectReward blocks
 * touches, collects, animates the footer, then either redraws or closes the menu if the player's
 * level changed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class AdvisorMenu : BaseMenu
{
	[SerializeField]
	AdvisorMenuHeader header;

	[SerializeField]
	AdvisorMenuInfoHolder infoHolder;

	[SerializeField]
	AdvisorMenuIssueHolder issueHolder;

	[SerializeField]
	AdvisorMenuIssueResultHolder issueResultHolder;

	[SerializeField]
	AdvisorMenuFooter footer;

	[SerializeField]
	GameObject tapOverlay;

	TasksState state;
	QuestManager manager;
	CityEventManager issueManager;

	/// <summary>
	/// Null when the selected category has no active quest; the footer is then hidden.
	/// </summary>
	Quests.ActiveQuestData selectedQuest;
	CityEventData selectedEvent;

	string selectedCategory;

	/// <summary>
	/// Passed to the footer to drive its new-quest animations; set by CreateWithQuest and SetQuest.
	/// </summary>
	bool newQuest = false;

	#region Initialization
	public static AdvisorMenu CreateWithQuest(Quests.ActiveQuestData quest, bool newQuest)
	{
		var menu = BaseMenu.Load<AdvisorMenu> ();
		// Preload must run before Init and Initialize, because drawing the category reads the
		// state and the issue manager.
		menu.Preload ();

		menu.selectedCategory = quest.Profile.Category;
		menu.selectedQuest = quest;
		menu.newQuest = newQuest;
		menu.Init ();

		return menu;
	}

	public static AdvisorMenu Create ()
	{
		var menu = BaseMenu.Load<AdvisorMenu> ();
		menu.Preload ();

		menu.SelectDefaultCategory ();
		menu.Init ();

		return menu;
	}

	void Preload ()
	{
		state = GameState.Instance.TasksState;
		manager = QuestManager.Instance;
		issueManager = CityEventManager.Instance;
	}

	/// <summary>
	/// Each active quest overwrites the choice, so the category of the last quest enumerated in
	/// ActiveQuests wins. Construction with no quest is kept only when there are no active quests.
	/// </summary>
	void SelectDefaultCategory ()
	{
		selectedCategory = QuestCategory.Construction.ToString();
		selectedQuest = null;

		foreach (KeyValuePair<int, Quests.ActiveQuestData> entry in state.ActiveQuests) {
			selectedCategory = entry.Value.Profile.Category;
			selectedQuest = entry.Value;
		}

		header.SetAdvisorCategorySelected (selectedCategory);
	}

	/// <summary>
	/// The last active quest in this category wins, or the selection becomes null if there is none.
	/// </summary>
	public void SelectCategory (string category)
	{
		selectedCategory = category;
		selectedQuest = null;

		foreach (KeyValuePair<int, Quests.ActiveQuestData> entry in state.ActiveQuests) {
			if (entry.Value.Profile.Category == selectedCategory) {
				selectedQuest = entry.Value;
			}
		}

		header.SetAdvisorCategorySelected (selectedCategory);

		DisplaySelectedCategory ();
	}

	void Init()
	{
		header.InitializeWithAdvisorCategory (selectedCategory);
		header.OnAdvisorCategorySelected += HeaderCategorySelected;
	}
	#endregion


	protected override void Initialize ()
	{
		DisplaySelectedCategory ();

		QuestManager.OnQuestsUpdated += QuestsUpdated;
	}


	private void DisplaySelectedCategory ()
	{
		bool reward = false;

		// The category's advisor id picks both the pending city event and the character shown.
		selectedEvent = issueManager.GetEventForCharacter (Parameters.Instance.GetAdvisorForCategory(selectedCategory));
		SpineCharacter character = ShowCharacter (Parameters.Instance.GetAdvisorForCategory (selectedCategory));
		if (character != null) {
			if (selectedQuest != null && selectedQuest.IsRewardReady && character.CharacterID != 70002) {
				character.AnimationQuestCompleted (false);
			} else {
				character.AnimationHello (false);
			}
		}

		if (selectedQuest != null) {
			int stepId = selectedQuest.NextStep;
			// Deactivating before activating makes Unity run the footer's OnDisable and OnEnable
			// even when it was already active; RefreshSelectedCategory skips this.
			footer.gameObject.SetActive (false);
			footer.gameObject.SetActive (true);
			footer.InitWithStep (selectedQuest, stepId, newQuest);
			reward = selectedQuest.IsRewardReady;
		} else {
			footer.gameObject.SetActive (false);
		}

		infoHolder.gameObject.SetActive (true);
		issueHolder.gameObject.SetActive (false);
		issueResultHolder.gameObject.SetActive (false);

		infoHolder.transform.localScale = Vector3.one;
		// The issue panels start collapsed to zero X scale so that Swap can grow them with
		// DOScaleX.
		issueHolder.transform.localScale = new Vector3 (0f, 1f, 1f);
		issueResultHolder.transform.localScale = new Vector3 (0f, 1f, 1f);

		infoHolder.InitWithCategory (selectedCategory, selectedEvent != null);
		issueHolder.InitWithCityIssue (selectedEvent, selectedCategory);
		issueResultHolder.InitWithCityIssue (selectedEvent, selectedCategory);

		if (reward) {
			StartCoroutine (CollectReward());
		}
	}

	/// <summary>
	/// Same data refresh as DisplaySelectedCategory but without the character greeting, the panel
	/// reset or the new-quest flag; Swap uses it before animating.
	/// </summary>
	private void RefreshSelectedCategory ()
	{
		bool reward = false;

		selectedEvent = issueManager.GetEventForCharacter (Parameters.Instance.GetAdvisorForCategory (selectedCategory));

		if (selectedQuest != null) {
			int stepId = selectedQuest.NextStep;
			footer.gameObject.SetActive (true);
			footer.InitWithStep (selectedQuest, stepId, false);
			reward = selectedQuest.IsRewardReady;
		} else {
			footer.gameObject.SetActive (false);
		}

		infoHolder.InitWithCategory (selectedCategory, selectedEvent != null);
		issueHolder.InitWithCityIssue (selectedEvent, selectedCategory);
		issueResultHolder.InitWithCityIssue (selectedEvent, selectedCategory);

		if (reward) {
			StartCoroutine (CollectReward());
		}
	}

	/// <summary>
	/// Takes the category's quest from the state. A new quest is marked as viewed through the quest
	/// manager, and the header cells update once that call reports back.
	/// </summary>
	private void SetQuest ()
	{
		selectedQuest = state.QuestForCategory (selectedCategory);
		if (selectedQuest != null) {
			if (selectedQuest.IsNew) {
				newQuest = true;
				manager.View (selectedQuest.Profile.ProfileId, () => {
					header.UpdateCells();
				});
			} else {
				newQuest = false;
			}
		}
	}

	public override void ExitMenu ()
	{
		base.ExitMenu ();
		manager.UpdateQuestHud (false, false);

		QuestManager.OnQuestsUpdated -= QuestsUpdated;
	}

	#region Event Callbacks
	/// <summary>
	/// Any quest update redraws the selected category, whichever quest changed.
	/// </summary>
	void QuestsUpdated(Quests.ActiveQuestData quest)
	{
		DisplaySelectedCategory ();
	}

	void HeaderCategorySelected(string advisorCategory)
	{
		if (!string.IsNullOrEmpty (advisorCategory)) {
			selectedCategory = advisorCategory;
			SetQuest ();
			DisplaySelectedCategory ();
		}
	}
	#endregion

	#region Animations
	/// <summary>
	/// Waits 0.8 s with touches blocked, then collects and flies the reward icons from the footer
	/// while it tears off. After 1.5 s, if LastCollectedLevel equals Level, touches come back and
	/// the menu reloads the category's next quest. Otherwise the menu exits.
	/// </summary>
	IEnumerator CollectReward ()
	{
		if (selectedQuest.IsRewardReady) {
			tapOverlay.SetActive (true);
			MenuManager.Instance.BlockMenuTouches ();

			yield return  new WaitForSeconds (0.8f);

			SoundManager.Instance.PlaySoundEffect ("mycity_collect_quest_reward");

			ResourceDictionary reward = null;
			manager.CollectReward (selectedQuest.Profile.ProfileId, out reward);
			if (reward != null) {
				AnimationData.Create (reward, footer.GetViewportPositions ()).Play ();

				footer.TearOff ();

				yield return new WaitForSeconds (1.5f);
				if (GameState.Instance.PlayerState.LastCollectedLevel == GameState.Instance.PlayerState.Level) {
					tapOverlay.SetActive (false);
					MenuManager.Instance.AllowMenuTouches ();

					SetQuest ();
					header.UpdateCells ();
					DisplaySelectedCategory ();
				} else {
					ExitMenu ();
				}
			}
		}
	}

	/// <summary>
	/// Cycles the panels. Result goes to info; issue goes to result when the event is uncollected,
	/// else to info; info goes to result when uncollected, else to issue. The current panel shrinks
	/// in X over 0.25 s, the next one grows, and after another 0.25 s the overlay hides and
	/// MenuShown is raised.
	/// </summary>
	IEnumerator Swap ()
	{
		header.UpdateCells ();
		RefreshSelectedCategory ();

		tapOverlay.SetActive (true);

		float animationDuration = 0.25f;
		CityEventData temp;
		// True when the selected event's ProfileId is among the city's uncollected events.
		var eventCompleted = selectedEvent != null && GameState.Instance.CityState.CityEvents.UncollectedEvents.TryGetValue (selectedEvent.ProfileId, out temp);
		{
			Transform current;
			Transform next;

			if (issueResultHolder.gameObject.activeSelf == true) {
				current = issueResultHolder.transform;
				next = infoHolder.transform;
			} else if (issueHolder.gameObject.activeSelf == true) {
				current = issueHolder.transform;
				next = eventCompleted ? issueResultHolder.transform : infoHolder.transform;
			} else {
				current = infoHolder.transform;
				next = eventCompleted ? issueResultHolder.transform : issueHolder.transform;
			}

			current.DOScaleX (0f, animationDuration).SetEase(Ease.InBack);
			yield return new WaitForSeconds (animationDuration);

			current.gameObject.SetActive (false);
			next.gameObject.SetActive (true);

			next.DOScaleX (1f, animationDuration).SetEase(Ease.OutBack);
		}

		yield return new WaitForSeconds (animationDuration);
		tapOverlay.SetActive (false);

		EventManager.Instance.CallEvent (GameEvent.MenuShown);
	}
	#endregion

	#region Footer Callbacks
	public void Button_Walkthrough ()
	{
		// The menu is closed before the footer starts the guide for its current step.
		ExitMenu ();
		footer.Walkthrough ();
	}
	#endregion

	#region Issue Callbacks
	public void Button_Swap ()
	{
		StopCoroutine ("Swap");
		StartCoroutine (Swap ());
	} 
	#endregion

}
