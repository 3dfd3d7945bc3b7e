/*
 * Builds upgrade and placement costs from ResourceInfo. Fixed amounts come straight from Info, and
 * collectibles are drawn at random in two ways. Residential upgrades split a random total value
 * into shares and pay each share with a collectible. Tourist resorts take one collectible per
 * category, preferring that category and falling back to lower ones. Generate merges a drawn set
 * into the fixed amounts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

public class UpgradeCostGenerator : ResourceGenerator {

	static Comparison<CollectibleProfile> byValue = (c1, c2) => c1.Value.CompareTo(c2.Value);

	public UpgradeCostGenerator(ResourceInfo info) : base(info) { }

	public Dictionary<int, int> GenerateResidentialCollectibles(GameState gs) {
		var result = new Dictionary<int, int>();
		if(info != null && info.ValueRange != null && info.ValueRange.Key > 0 && info.ValueRange.Value > 0) {
			var valueRange = Parameters.Instance.GetResidentialUpgradeValueRange(info.ValueRange.Key, info.ValueRange.Value, gs.PlayerState.Level);
			var slotRange = Parameters.Instance.GetResidentialUpgradeSlotRange(gs.PlayerState.Level);
			// we now have the range to calculate the chances of X collectibles being generated
			
			var totalValue = UnityEngine.Random.Range(valueRange.Key, valueRange.Value + 1);
			// Unity's integer Random.Range excludes its maximum, hence the + 1 on both ranges so
			// the upper bounds can be drawn.
			var numberOfSlots = UnityEngine.Random.Range(slotRange.Key, slotRange.Value + 1);
			
			var splitPoints = new List<float>();
			// One slot takes the whole value, and two give the larger share 50 to 70 percent. Any
			// other count gives three shares: two of 25 to 45 percent and the rest, e.g. 0.3 and
			// 0.4 leave 0.3.
			if(numberOfSlots == 1) {
				splitPoints.Add(1f);
			} else if(numberOfSlots == 2) {
				var split = UnityEngine.Random.Range(0.5F, 0.7F);
				splitPoints.Add(1f - split);
				splitPoints.Add(split);
			} else {
				var split1 = UnityEngine.Random.Range(0.25F, 0.45F);
				var split2 = UnityEngine.Random.Range(0.25F, 0.45F);
				splitPoints.Add(split1);
				splitPoints.Add(split2);
				splitPoints.Add(1f - split1 - split2);
			}

			for(var i = 0; i < splitPoints.Count; i++) {
				splitPoints[i] = splitPoints[i] * totalValue;
			}
			// Ascending order makes the smallest shares the first dropped below, and pairs them
			// with the cheapest collectibles.
			splitPoints.Sort();
			
			// Only residential-tagged profiles worth no more than the whole total and with an
			// available contract qualify, and the shuffle randomises which are picked.
			var available = ResourceGenerator.Collectibles.FindAll(
				cp => cp.Requirements.IsFulfilled() 
					&& cp.ContainsTags(Info.Tags) 
					&& cp.ContainsTag("residential")
					&& cp.Value <= totalValue
					&& GameState.Instance.LevelState.IsContractAvailableForCollectible(cp.ProfileId));
			
			NanoUtils.Utility.Shuffle(available);

			// With fewer candidates than shares the smallest shares are dropped, and with no
			// candidates the result stays empty.
			while(available.Count < splitPoints.Count) {
				splitPoints.RemoveAt(0);
			}

			var selectedCollectibles = new List<CollectibleProfile>();
			for(var i = 0; i < splitPoints.Count; i++) {
				selectedCollectibles.Add(available[i]);
			}

			selectedCollectibles.Sort(byValue);

			// Amount is share divided by collectible value, rounded and clamped to 1..10. Example:
			// total 100 split 40/60 with values 8 and 25 gives 5 of the first and 2 of the second
			// (60 / 25 = 2.4).
			for(var i = 0; i < selectedCollectibles.Count; i++) {
				result.Add(selectedCollectibles[i].ProfileId, Mathf.Clamp(Mathf.RoundToInt(splitPoints[i] / selectedCollectibles[i].Value), 1, 10));
			}
		}
		return result;
	}

	protected List<CollectibleProfile> AllMatchingCollectibleProfiles(int category, List<int> currentlyGenerated) {
		return ResourceGenerator.Collectibles.FindAll(
			cp => cp.Category == category
			&& cp.Requirements.IsFulfilled()
			&& cp.ContainsTags(Info.Tags)
			&& !currentlyGenerated.Contains(cp.ProfileId)
			&& GameState.Instance.LevelState.IsContractAvailableForCollectible(cp.ProfileId));
	}

	/// <summary>
	/// For each category, candidates have a category no higher than the key. An unused one of the
	/// same category wins, then an unused lower one, and a category without candidates adds
	/// nothing. Example: {2: 3} with unused candidates in categories 1 and 2 picks one from
	/// category 2 at amount 3.
	/// </summary>
	public Dictionary<int, int> GenerateTouristResortCollectibles(GameState gs) {
		var generated = new Dictionary<int, int>();

		foreach(var category in Info.Categories) {
			var availableByRequirements = ResourceGenerator.Collectibles.FindAll(
				profile => profile.Category <= category.Key
					&& profile.Requirements.IsFulfilled()
					&& profile.ContainsTags(Info.Tags)
					&& gs.LevelState.IsContractAvailableForCollectible(profile.ProfileId));

			var newCollectible = 0;
			if(availableByRequirements.Count > 0) {
				var availableNotGenerated = availableByRequirements.FindAll(
					profile => !generated.ContainsKey(profile.ProfileId));

				if(availableNotGenerated.Count > 0) {
				    var sameCategory = availableNotGenerated.FindAll(
					    profile => profile.Category == category.Key);
				    var lowerCategory = availableNotGenerated.FindAll(
					    profile => profile.Category < category.Key);

					if(sameCategory.Count == 0 && lowerCategory.Count == 0) {
	                    // we don't have any available profile that we can generate
						break;
					} else if(sameCategory.Count > 0) {
					    newCollectible = sameCategory.Random().ProfileId;
					} else {
					    newCollectible = lowerCategory.Random().ProfileId;
					}
				} else {
				    // A repeated id adds its amount to the existing entry below.
				    newCollectible = availableByRequirements.Random().ProfileId;
				}
			}

			if(newCollectible > 0) {
				if(generated.ContainsKey(newCollectible)) {
					generated[newCollectible] += category.Value;
				} else {
					generated.Add(newCollectible, category.Value);
				}
			}
		}
		
		return generated;
	}

	/// <summary>
	/// Tourists and experience from Info are not included, and generated ids already in
	/// Info.Collectibles have their amounts summed.
	/// </summary>
	public ResourceDictionary Generate(Dictionary<int, int> generatedCollectibles = null) {
		var result = ResourceDictionary.Create(
			Info.Cash,
			Info.Gems,
			Info.Gold,
			Info.Stars,
			collectibles: Info.Collectibles);

		if(generatedCollectibles != null) {
			result.Add(ResourceDictionary.Create(collectibles: generatedCollectibles));
		}
		return result;
	}

	/// <summary>
	/// Cash and gems come from their formulas at the existing count when those formulas are set,
	/// otherwise from the fixed Info values.
	/// </summary>
	public ResourceDictionary GeneratePlacement(int existing) {
		var cash = Info.CashFormula.IsEmpty() ? Info.Cash : Info.CashFormula.GetRoundedValue(existing, 5);
		var gems = Info.GemsFormula.IsEmpty() ? Info.Gems : Info.GemsFormula.GetRoundedValue(existing, 5);
		return ResourceDictionary.Create(cash, gems, Info.Gold, Info.Stars, collectibles: Info.Collectibles);
	}

	public bool ShouldGenerateCost {
		get { return info == null || !info.IsRawEmpty; }
	}
}
