using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Template for in-game purchases. Most of the functionality has already been implemented inside the class that is being extended, so
/// this class acts only as an object that extends default functionality.
/// </summary>
public class InAppMenuWelcomeCell : InAppMenuBaseInAppCell
{
	private InAppProfile profile;
	private Action<InAppMenuBaseInAppCell, InAppProfile> buyAction;

	[SerializeField]
	private Text rewardLabel;
	[SerializeField]
	private Text rewardCostDollarsLabel;
	[SerializeField]
	private GameObject buildingRibbon;
	[SerializeField]
	private Text buildingLabel;

	public void InitWithInApp(InAppProfile _profile, string localizedPrice, ResourceDictionary reward, Action<InAppMenuBaseInAppCell, InAppProfile> _buyAction, int _orderNumber) {
		this.profile = _profile;
		this.buyAction = _buyAction;
		this.orderNumber = _orderNumber;
		// Only the gem amount is shown, formatted with group separators, so 12000 displays as
		// "12,000" in an en-US culture.
		this.rewardLabel.text = reward.Gems.ToString("n0");
		this.rewardCostDollarsLabel.text = localizedPrice;

		// Only the first reward building is shown; with no buildings, the image and ribbon are
		// hidden rather than left showing prefab defaults.
		if(this.profile.Reward.Info.Buildings.Count > 0) {
			int buildingId = this.profile.Reward.Info.Buildings[0];
			BuildingProfile bp = GameProfile.Instance.GetProfile<BuildingProfile>(buildingId);

			this.RewardImage.sprite = IconUtility.Building(buildingId);
			this.buildingLabel.text = bp.Name;
		} else {
			this.RewardImage.gameObject.SetActive(false);
			this.buildingRibbon.gameObject.SetActive(false);
		}

		return;
	}

	public override void ButtonClicked_Buy() {
		// The cell passes itself along so the buyer can tell which cell started the purchase.
		this.buyAction(this, this.profile);
		return;
	}
}
