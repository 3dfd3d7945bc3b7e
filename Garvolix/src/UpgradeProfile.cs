/// <summary>
/// Reads an upgrade's cost and reward into generators, its requirements into a condition
/// dictionary, and resident and tourist counts, each defaulting to 0. A missing duration is stored
/// as -1, and any negative duration makes Duration come from the current player level, so it can
/// change as the player levels. A tourist limit above 0 marks a resort.
/// </summary>
public class UpgradeProfile : Profile
{
    private long duration;

    public UpgradeCostGenerator Cost { get; protected set; }
    public DirectRewardGenerator Reward { get; protected set; }
    public ConditionDictionary Requirement { get; protected set; }
    public int Residents { get; protected set; }
    public int TouristLimit { get; protected set; }

    public long Duration { get { return duration >= 0 ? duration : Parameters.Instance.ConstructionDurationFallback(GameState.Instance.PlayerState.Level); } }

    public bool IsTouristResort()
    {
        return TouristLimit > 0;
    }

    #region Save / Load Methods
    public override bool Decode(IDecoder coder)
    {
        coder.Get("duration", out duration, -1);

        ResourceInfo cost = null;
        coder.Get("cost", ref cost);
        Cost = new UpgradeCostGenerator(cost);
        ResourceInfo reward = null;
        coder.Get("reward", ref reward);
        Reward = new DirectRewardGenerator(reward);
        ConditionDictionary requirement = new ConditionDictionary();
        coder.Get("requirement", ref requirement);
        Requirement = requirement;
        int residents;
        coder.Get("residents", out residents, 0);
        Residents = residents;
        int touristLimit;
        coder.Get("touristLimit", out touristLimit, 0);
        TouristLimit = touristLimit;

        return base.Decode(coder);
    }
    #endregion
}
