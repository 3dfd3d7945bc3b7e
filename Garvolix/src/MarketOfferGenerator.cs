/*
 * Generates a market offer of a single collectible, and its cash price. One random roll picks the
 * kind: a roll at or below 1/factor may yield a token, and a roll above that but within three
 * times it may yield a material for the player's level. Otherwise the offer is an ordinary
 * collectible that is neither material nor token. The two ref arguments carry state between
 * successive calls, so while the caller keeps passing the same variables, at most one token and
 * two materials appear.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using Random = UnityEngine.Random;

public class MarketOfferGenerator : ResourceGenerator
{
	public MarketOfferGenerator() : base(null)
	{
	}
	
	public ResourceDictionary Generate(int playerLevel, ref bool generateToken, ref int generatedMaterials)
	{
		int marketTokenAppearanceFactor = Parameters.Instance.MarketTokenAppearanceFactor();
		float token = (1f / marketTokenAppearanceFactor);
		// For example, factor 10 gives token 0.1 and material 0.3, so rolls up to 0.1 are token
		// candidates and rolls in (0.1, 0.3] are material candidates.
		float material = token * 3;
		float random = Random.value;

		List<CollectibleProfile> collectiblesWithTag;
		CollectibleProfile collectible = null;
		int amount = 1;
		
		if (generateToken && random <= token)
		{
			collectiblesWithTag = GameProfile.Instance.GetCollectiblesWithTags("token");
			if (collectiblesWithTag.Count > 0)
			{
				collectible = collectiblesWithTag.Random();
				amount = 1;
				
				generateToken = false;
			}
		}
		if (generatedMaterials < 2 && random > token && random <= material)
		{
			collectiblesWithTag = GameProfile.Instance.GetCollectiblesWithTagsForLevel(playerLevel, "material");
			if (collectiblesWithTag.Count > 0)
			{
				collectible = collectiblesWithTag.Random();
				amount = Parameters.Instance.GetMarketAmountForCollectibleCategory(collectible.Category);
				
				++generatedMaterials;
			}
		}
			
		// This branch is also reached when the token or material branch found no profiles, or when
		// token generation was already used up, so such rolls fall back to an ordinary
		// collectible.
		if (collectible == null)
		{
			collectiblesWithTag = GameProfile.Instance.GetCollectiblesWithoutTagsForLevel(playerLevel, "material", "token");
			collectible = collectiblesWithTag.Random();
			amount = Parameters.Instance.GetMarketAmountForCollectibleCategory(collectible.Category);
			
		}
		
		return ResourceDictionary.CreateWithCollectibles(new Pair<int, int>(collectible.ProfileId, amount));
	}

	public ResourceDictionary GenerateCost(ResourceDictionary offer, double modifier)
	{
		// Only the first collectible is priced, which matches the single-collectible offers that
		// Generate returns.
		int collectibleId = offer.GetFirstCollectible();
		int collectibleAmount = offer.GetCollectibleAmount(collectibleId);
		
		int cashValue = GameProfile.Instance.GetProfile<CollectibleProfile>(collectibleId).CashValueMarket;
		// The modifier is applied and rounded per unit before multiplying by the amount. For
		// example, value 40 with modifier 1.25 gives 50 per unit, so 3 units cost 150.
		cashValue = (int) Math.Round(cashValue * modifier);

		return ResourceDictionary.Create(cashValue * collectibleAmount);
	}
}
