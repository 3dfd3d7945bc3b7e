/// <summary>
/// Turns the configured amounts, collectibles and buildings into a reward, with experience derived
/// from Info.WeightedXp and the player level.
/// </summary>
public class DirectRewardGenerator : ResourceGenerator
{
	public DirectRewardGenerator(ResourceInfo info) : base(info)	{}

	public ResourceDictionary Generate(int playerLevel)
	{
		return ResourceDictionary.Create(Info.Cash, Info.Gems, Info.Gold, Info.Stars, Info.Tourists, Parameters.Instance.GetExperienceForAction(playerLevel, Info.WeightedXp), Info.Collectibles, Info.Buildings);
	}
}
