/*
 * Describes a collectible item: its category, its prices at the market, the port and in gems, a
 * value, unlock requirements and a set of string tags. The Is* properties and the ContainsTag
 * helpers all answer from the same tag list, which Decode replaces wholesale when "tags" is
 * present.
 */
using System.Collections.Generic;

public class CollectibleProfile : Profile
{
    public CollectibleProfile() : base() { }

    public int Category;
    public int GemsCost;
    public int CashValueMarket;
    public int CashValuePort;
    public int Value;

    /// <summary>
    /// Starts empty, so every tag check returns false for profiles whose data has no "tags" list.
    /// </summary>
    private List<string> tags = new List<string>();

    public ConditionDictionary Requirements { get; private set; }

    public bool IsSpecial
    {
        get { return tags.Contains(Tags.Special); }
    }
    public bool IsMarketable
    {
        get { return tags.Contains(Tags.Marketable); }
    }

    public bool IsMaterial
    {
        get { return tags.Contains(Tags.Material); }
    }

    public bool IsToken
    {
        get { return tags.Contains(Tags.Token); }
    }

    /// <summary>
    /// A reward of the diamond buildings' contracts; requested only while such a contract can be
    /// had (LevelState.IsContractAvailableForCollectible).
    /// </summary>
    public bool IsDiamondBuildingReward
    {
        get { return tags.Contains(Tags.DiamondBuildingReward); }
    }

    public bool ContainsTag(string tag)
    {
        return tags.Contains(tag);
    }

    public bool ContainsTags(List<string> tagList)
    {
        // Requires every listed tag; an empty list yields true.
        foreach(string tag in tagList)
        {
            if(!ContainsTag(tag))
            {
                return false;
            }
        }
        return true;
    }

    public bool ContainsTags(string[] tagList)
    {
        foreach(string tag in tagList)
        {
            if(!ContainsTag(tag))
            {
                return false;
            }
        }
        return true;
    }

    public bool ContainsAnyTag(List<string> tagList)
    {
        // Requires at least one listed tag; an empty list yields false.
        foreach(string tag in tagList)
        {
            if(ContainsTag(tag))
            {
                return true;
            }
        }
        return false;
    }

    public bool ContainsAnyTag(string[] tagList)
    {
        foreach(string tag in tagList)
        {
            if(ContainsTag(tag))
            {
                return true;
            }
        }
        return false;
    }

    public override bool Decode(IDecoder coder)
    {
        var success = base.Decode(coder);

        // Each numeric field falls back to its own default when missing, e.g. a collectible with
        // no prices gets 100 market cash, 120 port cash and 10 gems.
        coder.Get("category", out Category, 1);
        coder.Get("cashValueMarket", out CashValueMarket, 100);
        coder.Get("cashValuePort", out CashValuePort, 120);
        coder.Get("gemsCost", out GemsCost, 10);
        coder.Get("value", out Value, 1);

        ConditionDictionary requirements = new ConditionDictionary();
        // Note the singular key "requirement"; when it is absent, Requirements stays an empty
        // ConditionDictionary.
        coder.Get<ConditionDictionary>("requirement", ref requirements);
        Requirements = requirements;

        List<string> tags;
        if(coder.Get("tags", out tags))
        {
            this.tags = tags;
        }

        return success;
    }

    /// <summary>
    /// Tag names as they appear in the "tags" data; List.Contains compares them by exact,
    /// case-sensitive string equality.
    /// </summary>
    public class Tags
    {
        public const string Material = "material";
        public const string Marketable = "marketable";
        public const string DiamondBuildingReward = "diamond";
        public const string Special = "special";
        public const string Token = "token";

        public const string Port = "port";
        public const string Airport = "airport";
        public const string Factory = "factory";
        public const string Residential = "residential";
    }
}
