/*
 * Builds a contract speedup reward from ResourceInfo, scaling cash by player level and merging
 * randomly drawn collectibles into the fixed ones.
 */
using UnityEngine;
using System.Collections.Generic;

public class ContractSpeedupRewardGenerator : ResourceGenerator {

	public ContractSpeedupRewardGenerator(ResourceInfo info) : base(info) { }

	public ResourceDictionary GenerateSpeedupReward(int playerlevel, out Dictionary<int, int> generatedCollectibles) {
		// Cash is multiplied by floor(min(level, 80) × 0.1) + 1, so level 37 gives 4 and level 80
		// or above gives 9.
		var result = ResourceDictionary.Create(
			Info.Cash * (Mathf.FloorToInt(Mathf.Min(playerlevel, 80) * 0.1f) + 1),
			Info.Gems,
			Info.Gold,
			Info.Stars,
			0,
			Parameters.Instance.GetExperienceForAction(playerlevel, Info.WeightedXp),
			Info.Collectibles);

		generatedCollectibles = ResourceGenerator.GenerateReward(Info.Categories, Info.Tags);
		result.Add(ResourceDictionary.Create(collectibles: generatedCollectibles));
		return result;
	}
}
