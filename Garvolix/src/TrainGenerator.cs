using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using NanoUtils;

public class TrainGenerator : ResourceGenerator {
    public TrainGenerator(ResourceInfo info) 
        : base(info) {
	}
    
    /// <summary>
    /// Generates a request part for a train step.
    /// </summary>
    /// <returns>The requested resource dictionary.</returns>
    /// <param name="allProfiles">All profiles.</param>
    /// <param name="generatedCollectibles">Generated collectibles.</param>
    public ResourceDictionary GenerateRequest(GameState gs, List<CollectibleProfile> allProfiles, List<int> generatedCollectibles, int min, int max) {
        ResourceDictionary rewardRequest = ResourceDictionary.Create(Info.Cash, Info.Gems, Info.Gold, Info.Tourists, Info.HR, 0, Info.Collectibles);
        int requestedCollectible = 0;

        // Each category overwrites the previous choice, so only the last category with candidates
        // decides the request.
        foreach (var category in Info.Categories) {
            List<CollectibleProfile> categorySpecificCollectibles = allProfiles.FindAll(profile =>
                profile.Category <= category.Key &&
                profile.Requirements.IsFulfilled() && 
                profile.ContainsTags(Info.Tags) &&
                !(profile.IsDiamondBuildingReward && !gs.LevelState.IsContractAvailableForCollectible(profile.ProfileId))
            );

            // Select a collectible of this category if there is one available.
            if (categorySpecificCollectibles.Count > 0) {

                // Select unrequested collectibles.
                List<CollectibleProfile> unrequestedcollectibles = categorySpecificCollectibles.FindAll(profile => !generatedCollectibles.Contains(profile.ProfileId));
                // Prefers collectibles not yet requested, with an exact category match or else a
                // main-category one; if all were requested, a repeat is allowed.
                if (unrequestedcollectibles.Count > 0) {

                    // Select profiles of the specific categories. Do not fill the main category (1). There is no fixed category for the main category.
                    List<CollectibleProfile> profiles = unrequestedcollectibles.FindAll(profile => profile.Category == 1);
                    List<CollectibleProfile> categorySpecificCollectiblesProfiles = unrequestedcollectibles.FindAll(profile => profile.Category == category.Key);

                    // Set the category specific profile if there is one. Otherwise fallback to the ones of the main category, or else to any unrequested one.
                    requestedCollectible = categorySpecificCollectiblesProfiles.Count > 0 ? categorySpecificCollectiblesProfiles.Random().ProfileId : (profiles.Count > 0 ? profiles : unrequestedcollectibles).Random().ProfileId;
                } else {
					requestedCollectible = categorySpecificCollectibles.Random().ProfileId;
				}
			}
		}

		// Only if requester could be generated
		if (requestedCollectible > 0) {
			rewardRequest.Add(ResourceDictionary.CreateWithCollectibles(new Pair<int, int>(requestedCollectible, UnityEngine.Random.Range(min, max + 1))));
		}

		return rewardRequest;
	}
	
	/// <summary>
	/// Generates a reward of a train step endowed with collectibles or other things.
	/// </summary>
	/// <returns>The reward resource dictionary.</returns>
	/// <param name="playerLevel">Player level.</param>
	/// <param name="allProfiles">All profiles.</param>
	/// <param name="generatedCollectibles">Generated collectibles.</param>
	/// <param name="min">Minimum.</param>
	/// <param name="max">Max.</param>
	public ResourceDictionary GenerateReward(int playerLevel, List<CollectibleProfile> allProfiles, List<int> generatedCollectibles, int min, int max, bool generateRequired) {
		ResourceDictionary reward = ResourceDictionary.Create(Info.Cash, Info.Gems, Info.Gold, Info.Tourists,
			Info.HR, Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp), Info.Collectibles);
		int rewardCollectible = 0;
		foreach (var category in Info.Categories) {

            // With generateRequired, prefers a collectible that residential upgrades still need
            // beyond what the player owns; the last unused such key wins.
            if (generateRequired) {
                ResourceDictionary collectiblesInUpgradeCost = ResourceDictionary.Create();
                List<long> upgradeableBuildings = GameState.Instance.LevelState.ListOfUpgradeableBuildings;
                foreach (long o in upgradeableBuildings) {
                    LevelObjectState levelObject = GameState.Instance.LevelState.GetLevelObject(o);
                    ResidentialBuildingState resBuilding = levelObject as ResidentialBuildingState;
                    if (resBuilding != null) {
                        foreach (ResourceDictionary upgradeCost in resBuilding.GetAllUpgradeCosts()) {
                            foreach (KeyValuePair<int, int> costsItem in upgradeCost.Collectibles) {
                                CollectibleProfile collectibleProfile = GameProfile.Instance.GetProfile<CollectibleProfile>(costsItem.Key);
                                if (collectibleProfile.ContainsTags(Info.Tags)) {
                                    collectiblesInUpgradeCost.Collectibles.AddOrIncreaseValue(costsItem.Key, costsItem.Value);
                                }
                            }
                        }
                    }
                }
                // remove granted collectibles
                collectiblesInUpgradeCost.Subtract(TransactionManager.Instance.CreatePlayerResourceDictionary());
                // take a not already generated collectible
                foreach (var requiredCollectibles in collectiblesInUpgradeCost.Collectibles) {
                    if (!generatedCollectibles.Contains(requiredCollectibles.Key)) {
                        rewardCollectible = requiredCollectibles.Key;
                    }
                }
            }

			// Get all collectibles that are in the same category and not already gifted to the city
			if (rewardCollectible == 0) {
				List<CollectibleProfile> categorySpecificCollectibles = allProfiles.FindAll(profile =>
					profile.Category <= category.Key &&
					profile.Requirements.IsFulfilled() &&
					profile.ContainsTags(Info.Tags));

				// Only if there are collectibles in that category
				if (categorySpecificCollectibles.Count > 0) {
					List<CollectibleProfile> unrequestedcollectibles = categorySpecificCollectibles.FindAll(profile => !generatedCollectibles.Contains(profile.ProfileId));
					rewardCollectible = unrequestedcollectibles.Count > 0 ? unrequestedcollectibles.Random().ProfileId : categorySpecificCollectibles.Random().ProfileId;
				}
			}
		}

		// Only if reward could be generated
		if (rewardCollectible > 0) {
			reward.Add(ResourceDictionary.CreateWithCollectibles(new Pair<int, int>(rewardCollectible, UnityEngine.Random.Range(min, max + 1))));
		}

		return reward;
	}
}
