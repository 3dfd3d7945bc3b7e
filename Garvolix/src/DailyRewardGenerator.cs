/*
 * Builds a daily reward bundle from the configured amounts, with experience computed from player
 * level and weighted XP, plus random collectibles per category.
 */
using UnityEngine;


public class DailyRewardGenerator: ResourceGenerator {
	public DailyRewardGenerator(ResourceInfo info) : base(info) { }

	public ResourceDictionary Generate(int playerLevel, double modifier) {
		// Cash is multiplied by the floored modifier plus one, so a modifier of 1.7 gives twice
		// the configured cash.
		var result = ResourceDictionary.Create(
			Info.Cash * (Mathf.FloorToInt((float)modifier) + 1),
			Info.Gems,
			Info.Gold,
			Info.Stars,
			Info.Tourists,
			Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp),
			Info.Collectibles);

		result.Add(ResourceDictionary.Create(collectibles: ResourceGenerator.GenerateReward(Info.Categories, Info.Tags)));
		return result;
	}
}
