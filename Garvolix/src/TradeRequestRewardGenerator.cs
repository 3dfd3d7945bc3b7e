/*
 * Builds ship order rewards. It starts from Info's fixed amounts, merges in collectibles drawn at
 * random from Info's categories and tags, and then rerolls every collectible amount between min
 * and max inclusive. Finally it adds tourists derived from the steps' contracts.
 */
using System.Collections.Generic;
using UnityEngine;

// Generates a trade resource dictionary with tourists/gold etc. - stated in info
public class TradeRequestRewardGenerator : ResourceGenerator {

    public TradeRequestRewardGenerator(ResourceInfo info)
        : base(info) {
    }
	
	/// <summary>
	/// Generate the order reward for the specific ship.
	/// </summary>
	public ResourceDictionary GenerateForShip(int playerLevel, int min, int max, List<PortStep> steps) {
        ResourceDictionary reward = ResourceDictionary.Create(
            Info.Cash, Info.Gems, Info.Gold, Info.Tourists, Info.HR,
			Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp), Info.Collectibles);
		
		reward.Add(ResourceDictionary.Create(0, 0, 0, 0, 0, 0, ResourceGenerator.GenerateReward(Info.Categories, Info.Tags)));
		
        // Loops over a list of the keys, so the amounts can be rewritten without enumerating the
        // dictionary being changed. The reroll also replaces Info's fixed collectible amounts.
        List<int> collectibles = new List<int>(reward.Collectibles.Keys);
        foreach (int collectible in collectibles) {
			reward.Collectibles[collectible] = UnityEngine.Random.Range(min, max + 1);
        }

        int tourists = 0;
		foreach (PortStep step in steps) {
            ContractProfile profile = GameProfile.Instance.GetFirstContractForCollectible(step.Collectible);
            if (profile != null) {
                // If a contract rewards 5 tourists and the step requires 8, this adds 40. Steps
                // whose collectible has no contract add nothing.
                tourists += profile.Reward.Info.Tourists * step.Requirement;
            }
        }

        reward.Add(GameResource.Tourists, tourists);

		return reward;
	}
}
