/*
 * Draws one achievement row and animates its collection. InitWithAchievement fills the name, icon,
 * current-level description, progress bar, reward and stars from the AchievementData. It also
 * picks which nodes show for the achievement's phase. ButtonClicked_Collect asks
 * AchievementManager to collect and flies reward icons from the reward layout. RunAnimation then
 * tweens the bar, the star and, on completion, the completed badge. Its sequence ends in Reinit,
 * which redraws the row from the same data and pops the new reward items in.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class AchievementsMenuCell : MonoBehaviour
{
	/// <summary>
	/// Set by InitWithAchievement; RunAnimation and Reinit read it again after
	/// AchievementManager.Collect has run, so InitWithAchievement must be called before the collect
	/// button is usable.
	/// </summary>
	AchievementData achievement;

	#region Elements
	[Header("Elements")]
	[SerializeField]
	Text nameLabel;

	[SerializeField]
	Image image;

	[SerializeField]
	Text descriptionLabel;

	[SerializeField]
	RectTransform bar;

	[SerializeField]
	RectTransform barFill;

	[SerializeField]
	Text barText;

	[SerializeField]
	ResourceLayout rewardLayout;

	[SerializeField]
	Button collectButton;

	#endregion

	#region Nodes
	[Header("Nodes")]
	[SerializeField]
	GameObject rewardNode;

	[SerializeField]
	GameObject progressNode;

	[SerializeField]
	GameObject completedNode; 
	#endregion

	#region Stars
	[Header("Stars")]
	[SerializeField]
	List<RectTransform> starObjects;
	#endregion


	public void InitWithAchievement (AchievementData data)
	{
		achievement = data;
		AchievementProfile profile = achievement.Profile;
		name = achievement.Profile.Name;
		nameLabel.text = profile.Name.ToUpper ();
		image.sprite = IconUtility.ImageForAchievementProfileId (profile.ProfileId);

		descriptionLabel.text = profile.Levels [achievement.Level].Description;

		// Fraction of the current level done, clamped to 0..1: 150 of 200 gives 0.75, and 300 of
		// 200 gives 1.
		float progress = Mathf.Clamp01 ((float)achievement.CurrentLevelProgress / (float)achievement.CurrentLevelRequirement);

		// Any nonzero progress gets a fill of at least 40 units so it stays visible: on a 400-wide
		// bar, 0.05 gives 20, raised to 40. Zero progress sets the width to -1 instead.
		if (progress > 0) {
			barFill.sizeDelta = new Vector2 (Mathf.Max (progress * bar.rect.width, 40), barFill.sizeDelta.y);
		} else {
			barFill.sizeDelta = new Vector2 (-1, barFill.sizeDelta.y);
		}
		// Progress shown is capped at the requirement, so 250 against 200 reads as 200/200.
		barText.text = string.Format ("{0}/{1}", Mathf.Min (achievement.CurrentLevelProgress, achievement.CurrentLevelRequirement).ToThousandsString (), achievement.CurrentLevelRequirement.ToThousandsString ());

		rewardLayout.InitWithReward (profile.Levels [data.Level].Reward.Generate (GameState.Instance.PlayerState.Level));

		// Star i is lit when Level exceeds i, but the last star is then overridden to show only in
		// the Completed phase. With 3 stars and Level 2, stars 0 and 1 show and star 2 shows only
		// if completed.
		for (int i = 0; i < starObjects.Count; i++) {
			starObjects [i].gameObject.SetActive (achievement.Level > i);
			if (i == starObjects.Count - 1) {
				starObjects [i].gameObject.SetActive (achievement.AchievementPhase == AchievementPhase.Completed);
			}
		}

		// InProgress shows reward and progress without the button. ReadyToCollect shows the button
		// and turns its raycasts back on, since collecting switches them off. Completed hides
		// reward and bar and shows the completed node. Any other phase leaves the nodes as they
		// were.
		switch (achievement.AchievementPhase) {
		case AchievementPhase.InProgress:
			collectButton.gameObject.SetActive (false);
			rewardNode.SetActive (true);
			progressNode.SetActive (true);
			completedNode.SetActive (false);
			bar.gameObject.SetActive (true);
			break;
		case AchievementPhase.ReadyToCollect:
			collectButton.gameObject.SetActive (true);
			collectButton.image.raycastTarget = true;
			rewardNode.SetActive (true);
			progressNode.SetActive (false);
			completedNode.SetActive (false);
			bar.gameObject.SetActive (true);
			break;
		case AchievementPhase.Completed:
			collectButton.gameObject.SetActive (false);
			rewardNode.SetActive (false);
			progressNode.SetActive (true);
			completedNode.SetActive (true);
			bar.gameObject.SetActive (false);
			break;
		}

	}

	void Reinit ()
	{
		InitWithAchievement (achievement);

		// Each reward item starts at zero scale and grows over 0.2 s, staggered 0.1 s per index,
		// so item 2 starts after 0.2 s.
		for (int i = 0; i < rewardLayout.transform.childCount; i++) {
			rewardLayout.transform.GetChild (i).localScale = Vector2.zero;
			rewardLayout.transform.GetChild (i).DOScale (Vector2.one, 0.2f).SetDelay (i * 0.1f);
		}
	}

	public void ButtonClicked_Collect ()
	{
		// Collects only when the reward layout reports positions to fly reward icons from.
		// Raycasts on the button are then switched off to ignore further taps until Reinit
		// restores them in ReadyToCollect.
		if (rewardLayout.GetViewportPositions ().Count > 0) {
			ResourceDictionary reward = null;
			AchievementManager.Instance.Collect (achievement, out reward);
			if (reward != null) {
				AnimationData.Create (reward, rewardLayout.GetViewportPositions ()).Play ();
			}

			collectButton.image.raycastTarget = false;

			RunAnimation ();
		}
	}

	private void RunAnimation ()
	{
		int prevLevel = achievement.Level;

		// Clears the reward items and empties the bar so the sequence below can grow it from zero
		// to the new progress.
		rewardLayout.Clear ();
		barText.text = string.Format ("{0}/{1}", Mathf.Min (achievement.CurrentLevelProgress, achievement.CurrentLevelRequirement).ToThousandsString (), achievement.CurrentLevelRequirement.ToThousandsString ());

		barFill.sizeDelta = new Vector2 (0, barFill.sizeDelta.y);

		// Chooses the star to animate. If the level equals the last star's index and the phase is
		// Completed, that last star is used; otherwise it is the star below the level. With 3
		// stars, level 2 and Completed picks star 2, while level 1 picks star 0.
		RectTransform star = prevLevel == starObjects.Count - 1 && achievement.AchievementPhase == AchievementPhase.Completed ? starObjects [prevLevel] : starObjects [prevLevel - 1];

		star.gameObject.SetActive (true);
		star.GetComponent<Animator> ().SetTrigger ("Animate");

		var seq = DOTween.Sequence ();
		float animTime = 0.6f;
		float progress = Mathf.Clamp01 ((float)achievement.CurrentLevelProgress / (float)achievement.CurrentLevelRequirement);
		seq.Append (barFill.DOSizeDelta (new Vector2 (Mathf.Max (progress * bar.rect.width, 40), barFill.sizeDelta.y), animTime, false).SetEase (Ease.InOutSine));

		// Unless another collection is already waiting, the description and bar pop back in. If
		// the achievement is finished, the reward and bar give way to the completed badge. The
		// badge is appended after the bar fill and shrinks from 3x scale while fading in over the
		// same 0.6 s.
		if (achievement.AchievementPhase != AchievementPhase.ReadyToCollect) {
			progressNode.SetActive (true);
			descriptionLabel.transform.localScale = Vector2.zero;
			descriptionLabel.text = achievement.Profile.Levels [prevLevel].Description;
			descriptionLabel.transform.DOScale (Vector2.one, 0.2f);

			bar.localScale = Vector2.zero;
			bar.DOScale (Vector2.one, 0.3f).SetEase (Ease.InSine).SetDelay (0.1f);

			collectButton.gameObject.SetActive (false);
			if (achievement.AchievementPhase == AchievementPhase.Completed) {
				rewardNode.gameObject.SetActive (false);
				completedNode.gameObject.SetActive (true);
				completedNode.transform.localScale = new Vector3 (3f, 3f, 3f);
				completedNode.GetComponent<Image> ().color = new Color (1f, 1f, 1f, 0f);
				bar.gameObject.SetActive (false);

				seq.Append (completedNode.transform.DOScale (Vector3.one, animTime).SetEase (Ease.InQuad));
				seq.Join (completedNode.GetComponent<Image> ().DOFade (1f, animTime));
			}
		}

		// Reinit runs only after every appended tween has finished.
		seq.AppendCallback (Reinit);

	}
}
