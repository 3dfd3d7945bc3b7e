/*
 * Builds a commercial menu reward from its ResourceInfo. Random collectibles are drawn from Info's
 * categories and tags and merged with the preset collectibles whose requirements are met. Info's
 * fixed currencies and level-scaled XP are added, while buildings are left out.
 */
using System.Collections.Generic;

public class CommercialMenuRewardGenerator : ResourceGenerator
{
	public CommercialMenuRewardGenerator(ResourceInfo info) : base(info)	{}
    
    /// <summary>
    /// Keeps only preset collectibles whose profile exists and whose requirements are currently
    /// fulfilled.
    /// </summary>
    private Dictionary<int, int> FilterPresets()
    {
        var collectibles = new Dictionary<int, int>();
        foreach (var item in Info.Collectibles)
        {
            var profile = GameProfile.Instance.GetProfile<CollectibleProfile>(item.Key);
            if (profile == null)
                continue;
            if (profile.Requirements.IsFulfilled())
                collectibles.Add(item.Key, item.Value);
        }
        return collectibles;
    }

    public Dictionary<int, int> GenerateCollectibles()
    {
        var unspecifieds = GenerateReward(Info.Categories, Info.Tags);
        var filteredPresets = FilterPresets();
        // Copies the random result, so the dictionary GenerateReward returned is not changed.
        var collectibles = new Dictionary<int, int>(unspecifieds);
        foreach (var pair in filteredPresets)
            collectibles[pair.Key] = filteredPresets[pair.Key];
        return collectibles;
    }

    public ResourceDictionary Generate(int playerLevel)
    {
        return ResourceDictionary.Create(Info.Cash, Info.Gems, Info.Gold, Info.Stars, Info.Tourists, Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp), GenerateCollectibles());
    }
}
