/// <summary>
/// One market offer: the collectibles on offer, their price, and whether they have been bought.
/// Saved in CityState's market lists.
/// </summary>
public interface IMarketOffer : IMultiSerializable
{
	string UniqueID { get; }

	/// <summary>
	/// The collectibles on offer.
	/// </summary>
	ResourceDictionary Resource { get; }

	/// <summary>
	/// The price of the whole offer.
	/// </summary>
	ResourceDictionary Cost { get; }

	bool IsBought { get; set; }
}
