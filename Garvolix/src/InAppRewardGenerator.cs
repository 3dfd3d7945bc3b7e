/*
 * Builds an in-app purchase reward. Cash comes from converting gems at a level-based rate, and
 * every other amount comes from the configured info.
 */
using UnityEngine;

public class InAppRewardGenerator : ResourceGenerator
{
	public InAppRewardGenerator(ResourceInfo info) : base(info)
	{
	}
	
	public ResourceDictionary GenerateInAppPurchaseReward(int playerLevel, int gemsForConversion = 0, float cashFactor = 1, System.Collections.Generic.List<int> rewardBuildings = null)
	{
		// Cash is rounded to the nearest 500. For example, 10 gems at rate 120 with factor 1.5
		// gives 1800, and 1800/500 = 3.6 rounds to 4, so the cash is 2000.
		ResourceDictionary reward = ResourceDictionary.Create(Mathf.RoundToInt(gemsForConversion * Parameters.Instance.GetInappConversionRateForLevel(playerLevel) * cashFactor / 500f) * 500, Info.Gems, Info.Gold, Info.Stars, Info.Tourists, Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp), Info.Collectibles);
		// Buildings passed by the caller replace the configured ones.
		reward.Buildings = rewardBuildings ?? Info.Buildings;
		return reward;
	}
}
