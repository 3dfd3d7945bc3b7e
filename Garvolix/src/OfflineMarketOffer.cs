using System;

/// <summary>
/// An offer of the local market. A buy offer is generated for the player's level and bought by
/// the player; an offer the player puts on sale is bought by the market once its selling time
/// (set by the price modifier) is over, or at once when quick-sold.
/// </summary>
public class OfflineMarketOffer : IMarketOffer
{
	#region Fields
	private string uniqueId;
	private ResourceDictionary resource;
	private ResourceDictionary cost;
	private float modifier;
	private bool isBought;

	/// <summary>
	/// When an offer put on sale was listed, and how long it takes to sell; 0 for buy offers.
	/// </summary>
	private long startTime;
	private long sellTime;
	#endregion

	#region Constructors
	/// <summary>
	/// For the decoder.
	/// </summary>
	public OfflineMarketOffer() {
		resource = new ResourceDictionary();
		cost = new ResourceDictionary();
	}

	/// <summary>
	/// A new buy offer for the player's level, priced with modifier. generateToken and
	/// generatedMaterials are shared by the offers of one refresh (see MarketOfferGenerator).
	/// </summary>
	public OfflineMarketOffer(int level, float modifier, ref bool generateToken, ref int generatedMaterials) {
		MarketOfferGenerator generator = new MarketOfferGenerator();
		this.uniqueId = Guid.NewGuid().ToString();
		this.modifier = modifier;
		this.resource = generator.Generate(level, ref generateToken, ref generatedMaterials);
		this.cost = generator.GenerateCost(this.resource, modifier);
	}

	/// <summary>
	/// An offer the player puts on sale at time, sold after sellTime seconds.
	/// </summary>
	public OfflineMarketOffer(ResourceDictionary resource, ResourceDictionary cost, float modifier, long time, long sellTime) {
		this.uniqueId = Guid.NewGuid().ToString();
		this.resource = resource;
		this.cost = cost;
		this.modifier = modifier;
		this.startTime = time;
		this.sellTime = sellTime;
	}
	#endregion

	#region IMarketOffer
	public string UniqueID {
		get { return uniqueId; }
	}

	public ResourceDictionary Resource {
		get { return resource; }
	}

	public ResourceDictionary Cost {
		get { return cost; }
	}

	/// <summary>
	/// An offer on sale counts as bought once its selling time is over.
	/// </summary>
	public bool IsBought {
		get { return isBought || (startTime > 0 && NanoTime.CurrentTime >= startTime + sellTime); }
		set { isBought = value; }
	}
	#endregion

	#region IMultiSerializable
	public void Encode(IEncoder coder) {
		coder.Add("uniqueId", uniqueId);
		coder.Add("resource", resource);
		coder.Add("cost", cost);
		coder.Add("modifier", modifier);
		coder.Add("isBought", isBought);
		coder.Add("startTime", startTime);
		coder.Add("sellTime", sellTime);
	}

	public bool Decode(IDecoder coder) {
		coder.Get("uniqueId", out uniqueId, string.Empty);
		coder.Get<ResourceDictionary>("resource", ref resource);
		coder.Get<ResourceDictionary>("cost", ref cost);
		coder.Get("modifier", out modifier, 1f);
		coder.Get("isBought", out isBought, false);
		coder.Get("startTime", out startTime, 0L);
		coder.Get("sellTime", out sellTime, 0L);
		return true;
	}
	#endregion
}
