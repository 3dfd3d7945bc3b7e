  /// <summary>
  /// One level of collectible storage: a capacity limit, a cost that stays an empty
  /// ResourceDictionary when "cost" is absent, and the id of the next level. IsUpgradeable holds
  /// only for a positive upgrade id, and a missing one reads as 0.
  /// </summary>
  public class CollectibleStorageLevelProfile : Profile
{
    public CollectibleStorageLevelProfile() : base() { }

    public int Limit { get; protected set; }
    public int UpgradeId { get; protected set; }
    public ResourceDictionary Cost { get; protected set; }

    public bool IsUpgradeable { get { return UpgradeId > 0; } }

    public override bool Decode(IDecoder coder)
    {
        bool success = base.Decode(coder);

        var cost = ResourceDictionary.Create();
        coder.Get<ResourceDictionary>("cost", ref cost);
        Cost = cost;

        int limit;
        success &= coder.Get("limit", out limit, 0);
        Limit = limit;

        int upgrade;
        coder.Get("upgradeId", out upgrade, 0);
        UpgradeId = upgrade;

        return success;
    }
}
