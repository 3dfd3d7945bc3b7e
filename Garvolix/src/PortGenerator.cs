/*
 * Produces port orders: a random collectible cost the player must deliver, the reward that cost
 * earns, and a destination name. GenerateCost picks a level-based number of distinct port-tagged
 * collectibles, each with a random amount. GenerateReward turns such a cost into experience, plus
 * one gold, one random token, or cash from each item's port value, depending on the order type.
 * All methods are static and use UnityEngine.Random.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using Random = UnityEngine.Random;

public class PortGenerator : ResourceGenerator
{
	public PortGenerator() : base(null)
	{
	}
	
    public static ResourceDictionary GenerateCost(int playerLevel)
    {
        GameProfile profile = GameProfile.Instance;
        Parameters parameters = Parameters.Instance;
        List<CollectibleProfile> collectiblesWithTag = profile.GetCollectiblesWithTagsForLevel(playerLevel, "port");
        if (playerLevel >= 5)
        {
            // Exclude materials
            collectiblesWithTag = collectiblesWithTag.FindAll(collectible => { return !collectible.ContainsTag("material"); });
        }

        // Integer Random.Range excludes its upper bound, hence the +1 so that the upper slot limit
        // can itself be drawn. For example, limits 2 and 4 give 2, 3 or 4 slots.
        int limit = Random.Range(parameters.GetPortLowerSlotLimitForLevel(playerLevel), parameters.GetPortUpperSlotLimitForLevel(playerLevel) + 1);

        Dictionary<int, int> collectibles = new Dictionary<int, int>();
        // Each pick is removed from the pool, so a collectible appears at most once. The loop
        // stops early if the pool empties, so the cost may hold fewer items than the limit, or
        // none.
        for (int i = 0; i < limit && collectiblesWithTag.Count > 0; ++i)
        {
            CollectibleProfile randomCollectible = collectiblesWithTag.Random();
            collectiblesWithTag.Remove(randomCollectible);
            int randomMax, randomMin;
            parameters.GetPortOrderCollectibleAmountForLevelAndCategory(randomCollectible.Category, playerLevel, out randomMin, out randomMax);
            // The +1 likewise makes randomMax a possible amount.
            collectibles.Add(randomCollectible.ProfileId, Random.Range(randomMin, randomMax + 1));
        }
        
        return ResourceDictionary.Create(collectibles: collectibles);
    }

    public static ResourceDictionary GenerateReward(ResourceDictionary cost, PortOrderData.Type portOrderType)
    {
        switch (portOrderType)
        {
            // Gold orders pay one gold plus experience summed as category rate times amount. For
            // example, 3 items at rate 5 and 2 items at rate 10 give 35 xp.
            case PortOrderData.Type.Gold:
                int goldOrderXp = 0;
                foreach (KeyValuePair<int, int> collectible in cost.Collectibles)
                {
                    CollectibleProfile profile = GameProfile.Instance.GetProfile<CollectibleProfile>(collectible.Key);
                    goldOrderXp += Parameters.Instance.GetPortOrderXpRewardForCategory(profile.Category) * collectible.Value;
                }
                return ResourceDictionary.Create(gold: 1, experience: goldOrderXp);
            case PortOrderData.Type.Token:
                int xp = 0;
                foreach (KeyValuePair<int, int> collectible in cost.Collectibles)
                {
                    CollectibleProfile profile = GameProfile.Instance.GetProfile<CollectibleProfile>(collectible.Key);
                    xp += Parameters.Instance.GetPortOrderXpRewardForCategory(profile.Category) * collectible.Value;
                }
                // The token is chosen from all collectibles marked IsToken, not from the items in
                // the cost.
                int tokenId = ResourceGenerator.Collectibles.FindAll(collectible => collectible.IsToken).Random().ProfileId;

                Dictionary<int, int> tokensDictionary = new Dictionary<int, int>();
                tokensDictionary.Add(tokenId, 1);

                return ResourceDictionary.Create(experience: xp, collectibles: tokensDictionary);
            default:
                // Any other order type pays cash from each item's port value, plus the same
                // experience sum as the gold order.
                int commodityCash = 0, collectibleXp = 0;
                foreach (KeyValuePair<int, int> collectible in cost.Collectibles)
                {
                    CollectibleProfile profile = GameProfile.Instance.GetProfile<CollectibleProfile>(collectible.Key);
                    commodityCash += profile.CashValuePort * collectible.Value;
                    collectibleXp += Parameters.Instance.GetPortOrderXpRewardForCategory(profile.Category) * collectible.Value;
                }

                return ResourceDictionary.Create(cash: commodityCash, experience: collectibleXp);
        }
    }

    public static string GenerateDestination(List<PortOrderData> excluded)
    {
        // A new list is built so that removing entries leaves the string list held by
        // GameController.Instance.Strings unchanged.
        List<string> possibleDestinations = new List<string>(GameController.Instance.Strings.GetList("Port.Destinations"));

        for (int i = 0; i < excluded.Count; ++i)
        {
            // Destinations already used by the excluded orders are removed, so a new order does
            // not repeat them.
            if (possibleDestinations.Contains(excluded[i].Destination))
            {
                possibleDestinations.Remove(excluded[i].Destination);
            }
        }

        // Falls back to a fixed name when every destination is taken.
        return possibleDestinations.Count > 0 ? possibleDestinations.Random() : "New York";
    }
}
