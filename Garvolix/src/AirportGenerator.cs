/*
 * Builds airport orders from per-level parameters. GenerateCost picks a random number of distinct
 * airport-tagged collectibles for the player level, each with a random amount. GenerateReward
 * takes such a cost and sums tourists, stars and experience from per-category rates multiplied by
 * each amount. The reward depends only on the collectibles in the cost it is given.
 */
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using Random = UnityEngine.Random;

public class AirportGenerator : ResourceGenerator
{
	public AirportGenerator() : base(null)
	{
	}

	/// <summary>
	/// Follows the same pattern as the port cost: distinct collectibles, an inclusive random slot
	/// count, and no repeats.
	/// </summary>
	public ResourceDictionary GenerateCost(int playerLevel)
	{
		GameProfile profile = GameProfile.Instance;
		Parameters parameters = Parameters.Instance;
		List<CollectibleProfile> collectiblesWithTag = profile.GetCollectiblesWithTagsForLevel(playerLevel, "airport");
		// The int overload excludes its upper bound, so the +1 makes the upper limit reachable;
		// limits 2 and 4 give 2, 3 or 4 slots.
		int limit = Random.Range(parameters.GetAirportLowerSlotLimitForLevel(playerLevel), parameters.GetAirportUpperSlotLimitForLevel(playerLevel) + 1);
		Dictionary<int, int> collectibles = new Dictionary<int, int>();
		// Stops early when candidates run out, so an empty candidate list gives an empty cost.
		for (int i = 0; i < limit && collectiblesWithTag.Count > 0; ++i)
		{
			CollectibleProfile randomCollectible = collectiblesWithTag.Random();
			// Removing the pick stops the same profile from being drawn twice, which would make
			// Add throw on a duplicate key.
			collectiblesWithTag.Remove(randomCollectible);
			int randomMax, randomMin;
			parameters.GetAirportOrderCollectibleAmountForLevelAndCategory(randomCollectible.Category, playerLevel, out randomMin, out randomMax);
			collectibles.Add(randomCollectible.ProfileId, Random.Range(randomMin, randomMax + 1));
		}
		
		return ResourceDictionary.Create(collectibles: collectibles);
	}

	public ResourceDictionary GenerateReward(ResourceDictionary cost)
	{
		float rewardStars = 0f;
		int rewardXp = 0;
		int rewardTourists = 0;
		// An empty cost gives zero tourists and XP but still one star, because of the clamp below.
		foreach (KeyValuePair<int, int> currentCost in cost.Collectibles)
		{
			CollectibleProfile profile = GameProfile.Instance.GetProfile<CollectibleProfile>(currentCost.Key);
			rewardTourists += Parameters.Instance.GetAirportTouristRewardForCategory(profile.Category) * currentCost.Value;
			rewardStars += Parameters.Instance.GetAirportStarsRewardForCategory(profile.Category) * currentCost.Value;
			rewardXp += Parameters.Instance.GetAirportOrderXpRewardForCategory(profile.Category) * currentCost.Value;
		}
		int to = rewardTourists;
		// Stars are summed as floats, rounded, then forced into the range 1–3. For example, 0.4
		// rounds to 0 and becomes 1, while 4.6 becomes 3.
		int stars = Mathf.Clamp(Mathf.RoundToInt(rewardStars), 1, 3);
		int experience = rewardXp;
		
		return ResourceDictionary.Create(stars: stars, tourists: to, experience: experience);
	}
}
