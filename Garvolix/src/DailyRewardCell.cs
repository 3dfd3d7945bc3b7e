/*
 * Fills one daily-reward slot from a reward entry and the current day. A reward with no buildings
 * shows the first resource in its resource map with its amount. Otherwise it shows the first
 * building's icon and clears the amount. The day label and one of three backgrounds are then set
 * by comparing the reward's day with the current day.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyRewardCell : MonoBehaviour
{
	[SerializeField] public Image icon;
	[SerializeField] private Image buildingIcon;
	[SerializeField] private Text amountLabel;
	[SerializeField] private Text dayLabel;
	[SerializeField] private GameObject previousBackground;
	[SerializeField] private GameObject todayBackground;
	[SerializeField] private GameObject futureBackground;

	public void InitWithReward(DailyRewardObject reward, int currentDay)
	{
		// Handle normal rewards.
		if (reward.Reward.Buildings.Count == 0)
		{
			icon.gameObject.SetActive(true);
			buildingIcon.gameObject.SetActive(false);

			Dictionary<GameResource, int> dict = reward.Reward.GetResourceMap();
			// Only the first map entry is shown, because the break ends the loop after it. An
			// empty map leaves the icon and amount unchanged.
			foreach (KeyValuePair<GameResource, int> kvp in dict)
			{
				icon.sprite = kvp.Key.Sprite;

				if (amountLabel != null)
				{
					amountLabel.text = "x " + NanoText.ToThousandsString(kvp.Value);
				}

				break;
			}
		}
		// Handle building rewards.
		else
		{
			BuildingProfile building = GameProfile.Instance.GetProfile<BuildingProfile>(reward.Reward.Buildings[0]);

			icon.gameObject.SetActive(false);
			buildingIcon.gameObject.SetActive(true);
			buildingIcon.sprite = IconUtility.Building(building.ProfileId);

			if (amountLabel != null)
			{
				amountLabel.text = string.Empty;
			}

			// When the cell is a building, we set the new buildingIcon as icon, since the other one will be discarded.
			icon = buildingIcon;
		}

		if (dayLabel != null)
		{
			dayLabel.text = "Day " + reward.Day;
		}

		// For currentDay 3, day 2 gets the previous background, day 3 gets today's and day 4 gets
		// the future one. Any background left unassigned is skipped.
		if (todayBackground != null)
		{
			todayBackground.SetActive(reward.Day == currentDay);
		}

		if (previousBackground != null)
		{
			previousBackground.SetActive(reward.Day < currentDay);
		}

		if (futureBackground != null)
		{
			futureBackground.SetActive(reward.Day > currentDay);
		}
	}
}
