using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the visit chest reward from fixed cash, gems and tourists plus the collectibles passed
/// in.
/// </summary>
public class VisitChestRewardGenerator : ResourceGenerator {

    public VisitChestRewardGenerator(ResourceInfo info)
        : base(info) {
    }

    /// <summary>
    /// Generates the final reward, including collectibles which need to be passed in.
    /// </summary>
    /// <returns>The reward.</returns>
    /// <param name="generatedCollectibles">Generated collectibles.</param>
    public ResourceDictionary Generate(Dictionary<int, int> generatedCollectibles) {
        ResourceDictionary reward;
        
        int cash = Info.Cash;
        int gems = Info.Gems;
        int tourists = Info.Tourists;
        reward = ResourceDictionary.Create(cash, gems, 0, tourists, 0, 0, Info.Collectibles);
        
        // A null collectible map leaves only the fixed part.
        if (generatedCollectibles != null) {
            reward.Add(ResourceDictionary.Create(0, 0, 0, 0, 0, 0, generatedCollectibles));
        }
        
        return reward;
    }

    /// <summary>
    /// Generates the collectibles part.
    /// </summary>
    /// <returns>The collectibles.</returns>
    public Dictionary<int, int> GenerateCollectibles() {
        // Generated apart from the final reward so the caller can store the collectibles and pass
        // them back to Generate.
        return ResourceGenerator.GenerateReward(Info.Categories, Info.Tags);
    }
}
