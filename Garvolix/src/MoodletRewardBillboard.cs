using UnityEngine;

/// <summary>
/// The reward of a satisfied moodlet over its house; a tap collects it.
/// </summary>
public class MoodletRewardBillboard : BillboardBaseMenu {
	[SerializeField]
	public ResourceLayout ResourceLayout;

	protected ResidentialBuildingController targetBuilding;

	// In front of the upgrade mark (-11), as the other reward billboards on a building.
	public override int ZOffset { get { return -20; } }

	public static MoodletRewardBillboard Create(ResidentialBuildingController building) {
		MoodletRewardBillboard billboard = Load<MoodletRewardBillboard>();
		billboard.TrackedObject = building.gameObject;
		billboard.Offset = building.GetTopPosition();
		billboard.targetBuilding = building;

		return billboard;
	}

	private void Start() {
		MoodletState moodlet = targetBuilding.State.Moodlet;
		if (moodlet != null && moodlet.Reward != null) {
			ResourceLayout.InitWithReward(moodlet.Reward);
		}
	}

	/// <summary>
	/// Gives the reward, flies its icons to the HUD and lets the house drop the billboard.
	/// </summary>
	public void OnCollectClicked() {
		if (targetBuilding == null || targetBuilding.State.Moodlet == null) {
			return;
		}

		MenuManager.Instance.BillboardManager.ClearTooltip();
		SoundManager.Instance.PlaySoundEffect(Sound.CollectReward);

		ResourceDictionary reward;
		StateManager.Instance.CollectMoodletReward(targetBuilding.State, out reward);
		if (reward != null) {
			AnimationData.Create(reward, ResourceLayout.GetViewportPositions()).Play();
		}

		targetBuilding.RefreshMoodletBillboard();
	}

	public override void RefreshOffset() {
		Offset = targetBuilding.GetTopPosition();
	}
}
