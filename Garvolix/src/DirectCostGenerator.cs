/// <summary>
/// Copies the configured cash, gems, gold, stars, tourists and collectibles into a cost, with
/// experience fixed at 0 and no buildings passed.
/// </summary>
public class DirectCostGenerator : ResourceGenerator
{
	public DirectCostGenerator(ResourceInfo info) : base(info)
	{
	}

	public ResourceDictionary Generate()
	{
		int cash = Info.Cash;
		int gems = Info.Gems;
		int gold = Info.Gold;
		int stars = Info.Stars;
		int tourists = Info.Tourists;
		var collectibles = Info.Collectibles;
		ResourceDictionary reward = ResourceDictionary.Create(
			cash,
			gems,
			gold,
			stars,
			tourists,
			0,
			collectibles
			);
		return reward;
	}
}
