/*
 * Builds the confirmation popup for a business's next upgrade level. Create hides every mode node,
 * fills one preview of what the next level brings and the footer with the cash cost, and stores
 * the success callback. Each preview setup leaves its node hidden when the data it needs is
 * missing. Pressing upgrade hides the nodes again, exits the menu and then runs the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MsgPack;
using MsgPack.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class BusinessUpgradePopup : BaseMenu
{
	[Header("Mode Nodes :D")]
	[SerializeField]
	private GameObject costModeNode;

	[SerializeField]
	private GameObject smallShopModeNode;

	[SerializeField]
	private GameObject businessBuffModeNode;

	[SerializeField]
	private GameObject managerBuffModeNode;

	[Header("Small Shop Mode")]
	[SerializeField]
	private Image smallShopIcon;

	[SerializeField]
	private Text smallShopPeriodicRewardText;

	[Header("Business Buff Mode")]
	[SerializeField]
	private Image businessBuffEffectIcon;

	[SerializeField]
	private Text businessBuffEffectText;

	[Header("Manager Mode")]
	[SerializeField]
	private RawImage managerThumb;

	[SerializeField]
	private Image managerBuffEffectIcon;

	[SerializeField]
	private Text managerBuffEffectText;

	[Header("Cost Mode")]
	[SerializeField]
	private Text duration;

	[SerializeField]
	private ResourceLayout resourceLayout;

	[SerializeField]
	private Text descriptionLabel;

	[SerializeField]
	private string descriptionFormat;

	[Header("Footer")]
	[SerializeField]
	private Button upgradeButton;

	[SerializeField]
	private Text upgradeButtonCost;

	private Action OnSuccess;

	protected override Feature FeatureTutorial
	{
		get
		{
			return Feature.BusinessUpgradePopup;
		}
	}

	public override HUDState StateOfHUD
	{
		get
		{
			return HUDState.HideAll;
		}
	}

	/// <summary>
	/// The preview depends on the level reached: currentLevel 1 gives level 2 and the small-shop
	/// preview, 4 gives 5 and the manager preview, and any other value, such as 2 giving 3, gives
	/// the business buff preview.
	/// </summary>
	public static BusinessUpgradePopup Create(int currentLevel, UpgradeProfile upgrade, BuildingProfile current, Action onSuccess)
	{
		int upgradeLevel = currentLevel + 1;
		BusinessUpgradePopup businessUpgradePopup = Load<BusinessUpgradePopup>();
		// Reset runs before setup, so only the node chosen below can end up active.
		businessUpgradePopup.Reset();
		businessUpgradePopup.OnSuccess = onSuccess;
		if (upgradeLevel == 2)
		{
			businessUpgradePopup.SetupForSmallBusiness(upgradeLevel, upgrade, current, onSuccess);
		}
		else if (upgradeLevel == 5)
		{
			businessUpgradePopup.SetupForManagerBuff(upgradeLevel, upgrade, current, onSuccess);
		}
		else
		{
			businessUpgradePopup.SetupForBusinessBuff(upgradeLevel, upgrade, current, onSuccess);
		}
		businessUpgradePopup.SetupFooter(upgradeLevel, upgrade, current, onSuccess);
		return businessUpgradePopup;
	}

	public void SetupForSmallBusiness(int upgradeLevel, UpgradeProfile upgrade, BuildingProfile current, Action onSuccess)
	{
		List<BuildingProfile> list = GameProfile.Instance.GetAllProfiles<BuildingProfile>().Cast<BuildingProfile>().ToList();
		IEnumerable<BuildingProfile> enumerable = list.Where((BuildingProfile p) => p.Type == LevelObjectProfile.ObjectType.BusinessDeco);
		// Finds the first business deco profile whose unlock requirement is an upgrade of this
		// building, then shows its icon and its periodic cash reward per period.
		BuildingProfile buildingProfile = enumerable.FirstOrDefault((BuildingProfile p) => p.Requirement.HasRequirement<BuildingUpgradedCondition>() && p.Requirement.GetConditionByType<BuildingUpgradedCondition>().buildingId == current.ProfileId);
		if (buildingProfile != null)
		{
			smallShopModeNode.SetActive(true);
			Sprite icon = IconUtility.Building(buildingProfile.ProfileId);
			string cashText = NanoText.ToThousandsString(buildingProfile.PeriodicReward.Cash);
			string periodText = NanoTime.TimeToShortenedVerboseString(buildingProfile.PeriodicPeriod, false, false);
			string rewardText = string.Format("+{0} every {1}", cashText, periodText);
			smallShopPeriodicRewardText.text = rewardText;
			smallShopIcon.sprite = icon;
		}
	}

	public void SetupForBusinessBuff(int upgradeLevel, UpgradeProfile upgrade, BuildingProfile current, Action onSuccess)
	{
		// Takes the first buff listed for the new level, from the diamond or the normal table
		// according to the current building.
		BusinessBuffProfile businessBuffProfile = Parameters.Instance.GetBusinessBuffsForLevel(upgradeLevel, current.IsDiamondVariant).FirstOrDefault();
		if (businessBuffProfile != null)
		{
			businessBuffModeNode.SetActive(true);
			Sprite sprite = IconUtility.BusinessBuff(businessBuffProfile.ProfileId);
			string displayedBoost = businessBuffProfile.DisplayedBoost;
			businessBuffEffectIcon.sprite = sprite;
			businessBuffEffectText.text = displayedBoost;
		}
	}

	public void SetupForManagerBuff(int upgradeLevel, UpgradeProfile upgrade, BuildingProfile current, Action onSuccess)
	{
		ManagerProfile profile = GameProfile.Instance.GetProfile<ManagerProfile>(current.ManagerId);
		// The buff comes from the normal, non-diamond table here. The node shows only when both
		// the building's manager profile and the buff exist, and the manager's look is drawn into
		// the thumbnail.
		BusinessBuffProfile businessBuffProfile = Parameters.Instance.GetBusinessBuffsForLevel(upgradeLevel, false).FirstOrDefault();
		if (profile != null && businessBuffProfile != null)
		{
			managerBuffModeNode.SetActive(true);
			Sprite icon = IconUtility.BusinessBuff(businessBuffProfile.ProfileId);
			string text = string.Format("{0} {1}", businessBuffProfile.DisplayedBoost, businessBuffProfile.Name.ToLower());
			managerBuffEffectIcon.sprite = icon;
			managerBuffEffectText.text = text;
			AvatarGenerator.Create(managerThumb, profile.Look, true);
		}
	}

	public void SetupForCost(int upgradeLevel, UpgradeProfile upgrade, BuildingProfile current, Action onSuccess)
	{
		// Duration is cast to an int before formatting, and the generated cost is laid out against
		// the player's current resources.
		duration.text = NanoTime.TimeToString((int)upgrade.Duration, true);
		resourceLayout.InitWithRequirements(TransactionManager.Instance.CreatePlayerResourceDictionary(), upgrade.Cost.Generate(null));
		// Turns literal backslash-n pairs in the serialized format into line breaks, then inserts
		// the building name as argument 0.
		descriptionLabel.text = string.Format(descriptionFormat.Replace("\\n", "\n"), current.Name);
	}

	public void SetupFooter(int upgradeLevel, UpgradeProfile upgrade, BuildingProfile current, Action onSuccess)
	{
		// The button shows only the cash part of the generated cost.
		upgradeButtonCost.text = NanoText.ToThousandsString(upgrade.Cost.Generate(null).Cash);
	}

	private void Reset()
	{
		smallShopModeNode.SetActive(false);
		businessBuffModeNode.SetActive(false);
		managerBuffModeNode.SetActive(false);
		costModeNode.SetActive(false);
	}

	public void OnUpgradeClicked()
	{
		// The callback runs after the nodes are hidden and the menu has exited; a null callback is
		// skipped.
		Reset();
		ExitMenu();
		if (OnSuccess != null)
		{
			OnSuccess();
		}
	}

	protected override void OnFocus()
	{
		base.OnFocus();
	}
}
