/// <summary>
/// Builds a city event reward from the configured amounts, buildings and level-based experience,
/// then adds collectibles drawn by the base GenerateReward from Info.Categories and Info.Tags.
/// </summary>
public class CityEventRewardGenerator : ResourceGenerator
{
	public CityEventRewardGenerator(ResourceInfo info) : base(info)
	{
	}
	
	public ResourceDictionary Generate(int playerLevel)
	{
		ResourceDictionary reward = ResourceDictionary.Create(Info.Cash, Info.Gems, Info.Gold, Info.Stars, Info.Tourists, Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp), Info.Collectibles, Info.Buildings);
		reward.Add(ResourceDictionary.Create(collectibles: GenerateReward(Info.Categories, Info.Tags)));
		return reward;
	}
}
