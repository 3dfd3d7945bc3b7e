/*
 * Creates a moodlet reward in two steps. GenerateCollectibles draws random collectibles from the
 * configured categories and tags, and Generate merges such a result, when one is given, with the
 * fixed amounts and level-based experience.
 */
using System.Collections.Generic;

public class MoodletRewardGenerator : ResourceGenerator
{
	public MoodletRewardGenerator(ResourceInfo info) : base(info)
	{
	}
	
	public Dictionary<int, int> GenerateCollectibles()
	{
		return GenerateReward(Info.Categories, Info.Tags);
	}

	public ResourceDictionary Generate(int playerLevel, Dictionary<int, int> generatedCollectibles)
	{
		ResourceDictionary reward = ResourceDictionary.Create(Info.Cash, Info.Gems, Info.Gold, Info.Stars, Info.Tourists, Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp), Info.Collectibles);
			
		if (generatedCollectibles != null)
			reward.Add(ResourceDictionary.Create(collectibles: generatedCollectibles));
		
		return reward;
	}
}
