using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A resident's wish over its house (the moodlet's description); a tap forwards to the house.
/// A moodlet that was already there (not just added) shows at once without the pop-in.
/// </summary>
public class MoodletBillboard : BillboardBaseMenu {
	[SerializeField]
	private Text descriptionLabel;

	protected ResidentialBuildingController targetBuilding;
	private bool skipIntro;

	// In front of the upgrade mark (-11), as the other reward billboards on a building.
	public override int ZOffset { get { return -20; } }

	public static MoodletBillboard Create(ResidentialBuildingController building, bool skipIntro) {
		MoodletBillboard billboard = Load<MoodletBillboard>();
		billboard.TrackedObject = building.gameObject;
		billboard.Offset = building.GetTopPosition();
		billboard.targetBuilding = building;
		billboard.skipIntro = skipIntro;

		return billboard;
	}

	private void Start() {
		MoodletState moodlet = targetBuilding.State.Moodlet;
		if (descriptionLabel != null && moodlet != null && moodlet.Profile != null) {
			descriptionLabel.text = moodlet.Profile.Description;
		}

		var animator = GetComponent<Animator>();
		if (animator != null && NanoUtils.Utility.ContainsParam(animator, "Opened")) {
			animator.SetBool("Opened", true);
			if (skipIntro) {
				animator.Play("Opened", 0, 1f);
			}
		}
	}

	public void OnClick() {
		if (targetBuilding != null) {
			MenuManager.Instance.BillboardManager.ClearTooltip();
			targetBuilding.OnTap();
		}
	}

	public override void RefreshOffset() {
		Offset = targetBuilding.GetTopPosition();
	}
}
