/*
 * Holds decoded configuration for a bundle of resources. It carries fixed amounts of each
 * currency, collectibles and buildings, and also categories, tags, formulas and a value range used
 * as inputs for variable rewards. Decode fills it from a decoder; formulas, collections and the
 * value range keep their defaults when their keys are absent. Copy gives callers their own
 * collections to change. Get, Set and Add address amounts uniformly by GameResource, and
 * IsRawEmpty and IsEmpty report whether anything is configured.
 */
using System.Collections.Generic;

public class ResourceInfo : IDecodable
{
	public int Cash;
	public int Gems;
	public int Gold;
	public int Stars;
	public int Tourists;
	/// <summary>
	/// Base experience; the generators pass it, together with the player level, to
	/// Parameters.GetExperienceForAction to get the experience actually granted.
	/// </summary>
	public int WeightedXp;
	/// <summary>
	/// Staff (human resources) a contract occupies, compared with PlayerState.GetCurrentHR.
	/// </summary>
	public int HR;

	public bool UseCashFormula = false;
	public InterpolatedPoints CashFormula = new InterpolatedPoints();
	public InterpolatedPoints GemsFormula = new InterpolatedPoints();
	public Dictionary<int,int> Collectibles = new Dictionary<int, int>();
	public Dictionary<int, int> Categories = new Dictionary<int, int>();
	public List<int> Buildings = new List<int>();
	public List<string> Tags = new List<string>();
	/// <summary>
	/// Min and max read from the "valueRange" object; IsEmpty treats both being 0 as unset.
	/// </summary>
	public Pair<int, int> ValueRange = new Pair<int, int>(0, 0);
	
	public ResourceInfo(){}
    
	/// <summary>
	/// Returns an instance with zero amounts and fresh, empty collections.
	/// </summary>
	public static ResourceInfo Create()
	{
		var info = new ResourceInfo
		{
			Collectibles = new Dictionary<int, int>(),
			Categories = new Dictionary<int, int>(),
			Buildings = new List<int>()
		};
		return info;
	}
	
	/// <summary>
	/// Collections and the value range are duplicated, so edits to the copy leave the original
	/// alone. The two formula objects are shared by both instances.
	/// </summary>
	public ResourceInfo Copy()
	{
		var info = new ResourceInfo
		{
			Cash = Cash,
			Gems = Gems,
			Gold = Gold,
			Stars = Stars,
			Tourists = Tourists,
			WeightedXp = WeightedXp,
			HR = HR,
			CashFormula = CashFormula,
			GemsFormula = GemsFormula,
			Collectibles = new Dictionary<int, int>(Collectibles),
			Categories = new Dictionary<int, int>(Categories),
			Buildings = new List<int>(Buildings),
			UseCashFormula = UseCashFormula,
			Tags = new List<string>(Tags),
			ValueRange = new Pair<int, int>(ValueRange.Key, ValueRange.Value)
		};
		return info;
	}
	
	/// <summary>
	/// Only positive amounts are listed, so zero or negative entries are left out. Experience is
	/// reported as the raw WeightedXp, not the level-based value.
	/// </summary>
	public Dictionary<GameResource, int> GetResourceMap()
	{
		var result = new Dictionary<GameResource, int>();
		foreach (var pair in Collectibles)
		{
			if (pair.Value > 0)
				result.Add(GameResource.Collectible(GameProfile.Instance.GetProfile<CollectibleProfile>(pair.Key)), pair.Value);
		}
		if (Tourists > 0)
			result.Add(GameResource.Tourists, Tourists);
		if (Stars > 0)
			result.Add(GameResource.Stars, Stars);
		if (Gold > 0)
			result.Add(GameResource.Gold, Gold);
		if (Gems > 0)
			result.Add(GameResource.Gems, Gems);
		if (Cash > 0)
			result.Add(GameResource.Cash, Cash);
		if (WeightedXp > 0)
			result.Add(GameResource.Experience, WeightedXp);
		return result;
	}
	
	/// <summary>
	/// Anything other than the six scalar resources is looked up by ID among the collectibles, and
	/// 0 is returned when the ID is absent.
	/// </summary>
	public int Get(GameResource res)
	{
		if (res == GameResource.Cash)
			return Cash;
		
		if (res == GameResource.Gems)
			return Gems;
		
		if (res == GameResource.Gold)
			return Gold;
		
		if (res == GameResource.Stars)
			return Stars;
		
		if (res == GameResource.Tourists)
			return Tourists;
		
		if (res == GameResource.Experience)
			return WeightedXp;
		
		return Collectibles.ContainsKey(res.ID) ? Collectibles[res.ID] : 0;
        
	}
    
	/// <summary>
	/// A collectible not yet present is added only when its ID is non-zero. A non-scalar resource
	/// with ID 0 is therefore ignored.
	/// </summary>
	public void Set(GameResource res, int value)
	{
		if (res == GameResource.Cash)
			Cash = value;
		else if (res == GameResource.Gems)
			Gems = value;
		else if (res == GameResource.Gold)
			Gold = value;
		else if (res == GameResource.Stars)
			Stars = value;
		else if (res == GameResource.Tourists)
			Tourists = value;
		else if (res == GameResource.Experience)
			WeightedXp = value;
		else if (Collectibles.ContainsKey(res.ID))
			Collectibles[res.ID] = value;
		else if (res.ID != 0)
			Collectibles.Add(res.ID, value);
	}

	/// <summary>
	/// Reads through Get and writes through Set, so a missing collectible starts at 0. For example,
	/// adding 5 to an absent ID stores 5.
	/// </summary>
	public void Add(GameResource res, int value)
	{
		Set(res, Get(res) + value);
	}
	

	/// <summary>
	/// IsRawEmpty looks only at fixed contents; IsEmpty also requires no categories, no tags and an
	/// unset value range.
	/// </summary>
	public bool IsRawEmpty { get { return Cash == 0 && Gems == 0 && Gold == 0 && Stars == 0 && WeightedXp == 0 && Tourists == 0 && Collectibles.Count == 0 && Buildings.Count == 0; } }
	public bool IsEmpty { get { return IsRawEmpty && Categories.Count == 0 && Tags.Count == 0 && (ValueRange == null || ( ValueRange.Key == 0 && ValueRange.Value == 0) ); } }
	
	public virtual bool Decode(IDecoder coder)
	{
		coder.Get("cash", out Cash);
		coder.Get("gems", out Gems);
		coder.Get("gold", out Gold);
		coder.Get("stars", out Stars);
		coder.Get("tourists", out Tourists);
		coder.Get("xp", out WeightedXp);
		coder.Get("hr", out HR);

		InterpolatedPoints points = null;
		// A formula is replaced only when its key decodes. points is reset to null between the two
		// reads so that the gems read does not start from the cash formula.
		if (coder.Get("cashFormula", ref points))
		{
			CashFormula = points;
		}
		
		points = null;
		if (coder.Get("gemsFormula", ref points))
		{
			GemsFormula = points;
		}
		
		// Read collectibles
		Dictionary<int, int> coll;
		if (coder.Get("collectibles", out coll))
			Collectibles = coll;
		
		Dictionary<int, int> c;
		if (coder.Get("categories", out c))
			Categories = c;
		
		List<string> t;
		if (coder.Get("tags", out t))
			Tags = t;
		
		// Read buildings
		List<int> build;
		if (coder.Get("buildings", out build))
			Buildings = build;
		
		IDecoder valueRange;
		// Min and max come from a nested decoder object.
		if (coder.Get("valueRange", out valueRange))
		{
			int min;
			valueRange.Get("min", out min);
			int max;
			valueRange.Get("max", out max);
			ValueRange = new Pair<int, int>(min, max);
		}
		
		coder.Get("useCashFormula", out UseCashFormula);
		// Return result
		return true;
	}
}
