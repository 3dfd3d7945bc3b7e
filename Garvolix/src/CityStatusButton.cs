/*
 * Shows a city status's icon and name with two markers: a new marker for a freshly reached status
 * and an updated marker for prerequisite progress. SetStatus must come before RefreshMarkers,
 * which reads currentStatus.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CityStatusButton : BaseUIElement {

	public Image StatusIcon;

	[SerializeField]
	private Text statusName;

	[SerializeField]
	private GameObject newMarker;

	[SerializeField]
	private GameObject updatedMarker;

	private CityStatusProfile currentStatus;
	/// <summary>
	/// Events of prerequisites already seen as fulfilled, so RefreshMarkers reacts only to changes.
	/// </summary>
	private readonly List<GameEvent> completedGoals = new List<GameEvent>();

	public void SetStatus(CityStatusProfile status) {
		currentStatus = status;

		StatusIcon.sprite = IconUtility.IconForCityStatus(status.ProfileId);
		statusName.text = status.Name;

		newMarker.SetActive(true);

		completedGoals.Clear();
	}
	
	public void RefreshMarkers(GameState gameState, bool newReached, bool clear) {
		if (newReached) {
			newMarker.SetActive(true);
			updatedMarker.SetActive(false);
		} else if (clear) {
			newMarker.SetActive(false);
			updatedMarker.SetActive(false);
		} else {
			// Only changes switch the updated marker, and the last change in the loop decides it:
			// one goal gained and a later one lost leaves it off.
			foreach (ICondition condition in currentStatus.Prerequisites) {
				if (condition.IsFulfilled(gameState) && !completedGoals.Contains(condition.Event)) {
					completedGoals.Add(condition.Event);
					updatedMarker.SetActive(true);
				} else if (!condition.IsFulfilled(gameState) && completedGoals.Contains(condition.Event)) {
					completedGoals.Remove(condition.Event);
					updatedMarker.SetActive(false);
				}
			}
		}
	}
}
