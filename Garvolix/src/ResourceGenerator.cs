/*
 * Base for the generators. It holds a ResourceInfo and draws random collectibles from a list of
 * all collectible profiles, which is loaded from GameProfile on first use and then shared by every
 * generator. GenerateReward takes a map of category to amount and, for each category, picks one
 * eligible profile at random and gives it that amount.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

public class ResourceGenerator {

	protected ResourceInfo info;

	public ResourceGenerator(ResourceInfo info) {
		this.info = info;
	}

	public virtual ResourceInfo Info {
		// A null info is replaced by ResourceInfo.Create() on first read.
		get { return info ?? (info = ResourceInfo.Create()); }
		set { info = value; }
	}

	/// <summary>
	/// Returns the largest key in info's collectibles, or 0 when none is above 0.
	/// </summary>
	public int GetFirstCollectible() {
		var result = 0;
		if(info.Collectibles.Count > 0) {
			foreach(var kvp in info.Collectibles) {
				if(kvp.Key > result) {
					result = kvp.Key;
				}
			}
		}
		return result;
	}

	public bool IsEmpty {
		get { return info == null || info.IsEmpty; }
	}

	static List<CollectibleProfile> collectibles;
	protected static List<CollectibleProfile> Collectibles {
		get { return collectibles ?? (collectibles = GameProfile.Instance.GetAllProfiles<CollectibleProfile>().Cast<CollectibleProfile>()); }
	}

	protected static Dictionary<int, int> GenerateReward(Dictionary<int, int> categories, List<string> tags) {
		var result = new Dictionary<int, int>();

		// A category with no eligible profile adds nothing, so the result can hold fewer entries
		// than there are categories.
		foreach(var category in categories) {
			var available = ResourceGenerator.Collectibles.FindAll(
				cp => cp.Category == category.Key
				&& cp.Requirements.IsFulfilled() 
				&& cp.ContainsTags(tags));
			
			if(available.Count > 0) {
				result.Add(available.Random().ProfileId, category.Value);
			}
		}

		return result;
	}

	public static Dictionary<int, int> GenerateCollectibles(ResourceInfo info) {
		return ResourceGenerator.GenerateReward(info.Categories, info.Tags);
	}
}
