/*
 * Decodes one in-app offer after the base Profile fields, folding the success of each required
 * field into ret. Which fields are required depends on Type: Cash offers need priceInGems, and
 * every other type needs productId and priceInDollars. Store identifiers fall back to productId
 * when their own keys are absent or "0".
 */
using NanoUtils;

public class InAppProfile : Profile
{
    public string ProductId { get; private set; }
    public string ApplePID { get; private set; }
    public string GooglePID { get; private set; }
	
	public InAppType Type { get; private set; }
	public InAppRewardGenerator Reward { get; private set; }
   
    public ConditionDictionary Requirement { get; protected set; }
    
    public int PriceInGems { get; private set; }
    public float PriceInDollars { get; private set; }
    public float CashFactor { get; private set; }
    
    public bool IsBest { get; private set; }
    public bool IsMostPopular { get; private set; }
    public bool IsWelcome { get; private set; }

    public override bool Decode(IDecoder coder)
    {
        bool ret = base.Decode(coder);

        string typeStr;
        ret &= coder.Get("type", out typeStr, "Cash");
        Type = Utility.EnumFromString<InAppType>(typeStr, InAppType.Cash);

	    string pid = string.Empty;
	    // For Cash the || stops before coder.Get, so pid stays empty and ProductId is empty.
	    ret &= Type == InAppType.Cash || coder.Get("productId", out pid, "0");
	    ProductId = pid;
        string appPID = "0";
        coder.Get("applePid", out appPID, "0");
	    // "0" marks an absent value: with productId "Gem_Pack" and no applePid, ApplePID is
	    // "Gem_Pack".
	    ApplePID = appPID == "0" ? pid : appPID;
	    
	    string googlePID = "0";
	    coder.Get("googlePid", out googlePID, "0");
	    // The Google fallback is lower-cased, so the same example gives "gem_pack".
	    GooglePID = googlePID == "0" ? pid.ToLower() : googlePID;
		    
	    float cashFactor;
	    coder.Get("cashFactor", out cashFactor, 0.0f);
	    CashFactor = cashFactor;

		ResourceInfo reward = null; 
		coder.Get ("reward", ref reward);
		// The generator is built even when reward is absent and still null.
		Reward = new InAppRewardGenerator (reward);

	    int priceInGems = 0;
	    // Non-Cash types skip this read and keep a price of 0.
	    ret &= Type != InAppType.Cash || coder.Get("priceInGems", out priceInGems, 0);
	    PriceInGems = priceInGems;

	    float priceInDollars = 0.0f;
	    ret &= Type == InAppType.Cash || coder.Get("priceInDollars", out priceInDollars, 0.0f);
        PriceInDollars = priceInDollars;
        
        bool isBest;
        coder.Get("isBest", out isBest, false);
        IsBest = isBest;

        bool isMostPopular;
        coder.Get("isMostPopular", out isMostPopular, false);
        IsMostPopular = isMostPopular;

        ConditionDictionary validator = new ConditionDictionary();
        coder.Get("requirement", ref validator);
        Requirement = validator;

        bool isWelcome;
        coder.Get("isWelcome", out isWelcome, false);
        IsWelcome = isWelcome;

        return ret;
    }

}
