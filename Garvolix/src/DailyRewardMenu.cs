using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DailyRewardMenu : BaseMenu
{
	[Header("Congratulations Screen")]
	[SerializeField] private GameObject congratsScreen;
	[SerializeField] private Text specialDayLabel;
	[SerializeField] private DailyRewardCell congratsCell;

	[Header("Main Menu")]
	[SerializeField] private GameObject mainMenu;
	[SerializeField] private List<DailyRewardCell> cells;

	private List<DailyRewardObject> rewards;

	private Image startingAnimationImage;

	public override HUDState StateOfHUD
	{
		get { return HUDState.HideAll; }
	}

	#region Operations
	public static DailyRewardMenu Create(List<DailyRewardObject> rewards)
	{
		DailyRewardMenu menu = BaseMenu.Load<DailyRewardMenu>();
		menu.rewards = rewards;

		return menu;
	}

	protected override void Initialize()
	{
		int currentCounter = GameState.Instance.PlayerState.DailyRewardData.Counter;
		int cycle = Parameters.Instance.GetDailyRewardCycleNumber();

		Debug.Log(currentCounter + "; " + cycle);

		// Show the congratulatory menu.
		if (currentCounter != 0 && currentCounter % cycle == cycle - 1)
		{
			InitCongrats(currentCounter + 1);
		}
		else
		{
			InitMain(currentCounter, cycle);
		}
	}

	private void InitMain(int counter, int cycle)
	{
		mainMenu.SetActive(true);
		congratsScreen.SetActive(false);

		// The window starts at today's position in the cycle but never goes past the last four
		// rewards: with 10 rewards and start 8 it begins at index 6.
		int startingIndex = counter % cycle;
		int index = Mathf.Min(startingIndex, rewards.Count - 4);
		// The last cell is left out here; it always shows the final reward.
		for (int i = 0; i < cells.Count - 1; i++)
		{
			cells[i].InitWithReward(rewards[index + i], counter + 1);

			// Check the reward to be collected and store the required Transform for resources
			// that have a target transform to fly towards to while building ones are stacked automatically.
			if (rewards[index + i].Day == counter + 1)
			{
				startingAnimationImage = cells[i].icon;
			}
		}

		// The final reward cell is given counter, not counter + 1 as the other cells are.
		cells[cells.Count - 1].InitWithReward(rewards[rewards.Count - 1], counter);
	}

	private void InitCongrats(int currentDay)
	{
		mainMenu.SetActive(false);
		congratsScreen.SetActive(true);

		DailyRewardObject congratsReward = null;
		// If several rewards share the day, the last one wins; with none, congratsReward stays
		// null.
		for (int i = 0; i < rewards.Count; i++)
		{
			if (rewards[i].Day == currentDay)
			{
				congratsReward = rewards[i];
			}
		}

		// Set before InitWithReward runs, so a building reward leaves this pointing at the hidden
		// image.
		startingAnimationImage = congratsCell.icon;

		congratsCell.InitWithReward(congratsReward, currentDay);
		specialDayLabel.text = "You have reached day " + congratsReward.Day + "!";
	}

	public void ButtonClicked_CollectReward()
	{
		// The icon shrinks to nothing while the reward animation starts from its viewport
		// position.
		startingAnimationImage.transform.DOScale(Vector3.zero, 0.4f);

		ResourceDictionary outputDict;
		StateManager.Instance.CollectDailyReward(out outputDict);

		// Create two types of animations, one custom one without target and another with it.
		// The second one is create by passing the dict, since it can find out which resource is on which cell.
		AnimationData.Create(outputDict, GameController.Instance.UICamera.WorldToViewportPoint(startingAnimationImage.rectTransform.position))
			.Play();

		ExitMenu();
	}
	#endregion
}
