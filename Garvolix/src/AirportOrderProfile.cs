using System.Collections.Generic;

/// <summary>
/// Profile of an airport order: what a celebrity's plane asks for, by collectible category, and
/// how long a timed order lasts.
/// </summary>
public class AirportOrderProfile : OrderProfile
{
	/// <summary>
	/// Range of the amount asked of each collectible of one category.
	/// </summary>
	public class CategoryAmount : IDecodable
	{
		public float MinAmount;
		public float MaxAmount;

		public bool Decode(IDecoder coder)
		{
			bool success = coder.Get("minAmount", out MinAmount, 1f);
			success &= coder.Get("maxAmount", out MaxAmount, MinAmount);
			return success;
		}
	}

	/// <summary>
	/// Collectible categories the order can ask for, with the amount range of each.
	/// </summary>
	public Dictionary<int, CategoryAmount> CategoryInfo = new Dictionary<int, CategoryAmount>();
	/// <summary>
	/// Least and most different collectibles asked.
	/// </summary>
	public int MinRequests;
	public int MaxRequests;
	/// <summary>
	/// Length of a timed order, in seconds.
	/// </summary>
	public long Duration;

	public override bool Decode(IDecoder coder)
	{
		coder.Get("minRequests", out MinRequests, 1);
		coder.Get("maxRequests", out MaxRequests, MinRequests);
		coder.Get("duration", out Duration, 0);

		// "categories" maps each collectible category id to its amount range.
		CategoryInfo.Clear();
		IDecoder categories;
		if (coder.Get("categories", out categories)) {
			for (int i = 0; i < categories.Count; i++) {
				string categoryKey;
				CategoryAmount amount = null;
				if (categories.GetKey(i, out categoryKey) && categories.Get(categoryKey, ref amount)) {
					CategoryInfo[int.Parse(categoryKey)] = amount;
				}
			}
		}

		return base.Decode(coder);
	}
}
