/*
 * Produces level-up rewards in two steps. GenerateCollectibles draws the random collectibles so
 * the caller can keep them, then Generate merges them with Info's fixed amounts and with
 * experience from Parameters for the player level.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelUpRewardGenerator : ResourceGenerator {

	public LevelUpRewardGenerator(ResourceInfo info) : base(info) { }

	public Dictionary<int, int> GenerateCollectibles() {
		return ResourceGenerator.GenerateReward(Info.Categories, Info.Tags);
	}

	public ResourceDictionary Generate(int playerLevel, Dictionary<int, int> generatedCollectibles) {
		var result = ResourceDictionary.Create(
			Info.Cash,
			Info.Gems,
			Info.Gold,
			Info.Stars,
			Info.Tourists,
			Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp),
			Info.Collectibles);
		
		// Null leaves only Info's fixed collectibles, and ids present in both are summed by Add.
		if(generatedCollectibles != null) {
			result.Add(ResourceDictionary.Create(collectibles: generatedCollectibles));
		}
		return result;
	}
}
