/*
 * Builds the requests and rewards for airport orders. The static GenerateRequest keeps only
 * collectibles whose requirements are met and whose category appears in the order profile.
 * Diamond-building rewards are also dropped unless the level offers a contract for them. It then
 * picks a random subset and gives each an amount scaled by the stage. GenerateReward takes the
 * fixed amounts from Info, scales only tourists by a stage factor, and derives experience from the
 * player level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using NanoUtils;

public class AirportOrderGenerator : ResourceGenerator {
    public AirportOrderGenerator(ResourceInfo info) 
        : base(info) {
	}

    public static ResourceDictionary GenerateRequest(CelebrityState celebrityState, AirportOrderProfile orderProfile, int stageNumber) {
        ResourceDictionary request = ResourceDictionary.Create();

        List<CollectibleProfile> availableCollectibles = Collectibles.FindAll(collectibleProfile =>
            collectibleProfile.Requirements.IsFulfilled() &&
            orderProfile.CategoryInfo.Keys.Contains(collectibleProfile.Category) &&
            (!collectibleProfile.IsDiamondBuildingReward || GameState.Instance.LevelState.IsContractAvailableForCollectible(collectibleProfile.ProfileId)));

        // The integer Random.Range excludes its upper bound, so the +1 makes MaxRequests
        // reachable. The clamp keeps the count within what exists: with Min 2, Max 4 and only 3
        // eligible collectibles, a roll of 4 becomes 3. With none eligible, the request stays
        // empty.
        int numberOfSpecificCollectibles = Mathf.Clamp(UnityEngine.Random.Range(orderProfile.MinRequests, orderProfile.MaxRequests + 1), 0, availableCollectibles.Count
        );

        // Select a random subset of the available collectibles.
        var selectedCollectibles = availableCollectibles.Random(numberOfSpecificCollectibles);

        foreach (CollectibleProfile collectible in selectedCollectibles) {
            // Each amount is the stage factor times a random value from that category's range,
            // rounded to an int. For example, a factor of 1.2 and a roll of 7 give 8.4, which
            // rounds to 8.
            request.AddCollectibleAmount(collectible.ProfileId,
                Mathf.RoundToInt(
                    Parameters.Instance.GetAirportRequestFactor(stageNumber) *
                    UnityEngine.Random.Range(orderProfile.CategoryInfo[collectible.Category].MinAmount, orderProfile.CategoryInfo[collectible.Category].MaxAmount)
                )
            );
        }

        return request;
    }

    public ResourceDictionary GenerateReward(int playerLevel, int stageNumber) {
        ResourceDictionary reward = ResourceDictionary.Create(
            Info.Cash,
            Info.Gems,
            Info.Gold,
            Mathf.RoundToInt(Info.Tourists * Parameters.Instance.GetAirportRewardFactor(stageNumber)),
            Info.HR,
            Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp),
            Info.Collectibles
        );


        return reward;
    }
}
