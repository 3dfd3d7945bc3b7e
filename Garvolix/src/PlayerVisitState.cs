using System.Collections.Generic;

/// <summary>
/// Friend-visit state of a player: the remote speedups sent to friends and received from them in
/// the last day, and the visit gift chest with its generated collectibles.
/// </summary>
public class PlayerVisitState : IMultiSerializable
{
    /// <summary>
    /// Speedups count against the limits for one day after they happened.
    /// </summary>
    private const long SpeedupPeriod = 86400;
    private const long DefaultFriendPeriod = 3600;
    /// <summary>
    /// One visit gift can be collected a day.
    /// </summary>
    private const long VisitGiftPeriod = 86400;

    private List<long> outgoingSpeedups = new List<long>();
    private List<long> incomingSpeedups = new List<long>();
    private long lastDefaultFriendSpeedupTime;
    private long lastVisitGiftCollectedTime;

    /// <summary>
    /// Collectibles of the current visit gift, generated once (StateManager
    /// GenerateVisitChestCollectibles) and cleared when the gift is collected.
    /// </summary>
    public Dictionary<int, int> VisitChestGeneratedCollectibles;

    public int RemainingOutgoingSpeedups
    {
        get { return Parameters.Instance.OutgoingSpeedupLimit() - outgoingSpeedups.Count; }
    }

    public int RemainingIncomingSpeedups
    {
        get { return Parameters.Instance.IncomingSpeedupLimit() - incomingSpeedups.Count; }
    }

    public bool DefaultFriendSpedUpInTheLastHour
    {
        get { return NanoTime.CurrentTime < lastDefaultFriendSpeedupTime + DefaultFriendPeriod; }
    }

    public bool IsVisitGiftCollectable
    {
        get { return NanoTime.CurrentTime >= lastVisitGiftCollectedTime + VisitGiftPeriod; }
    }

    /// <summary>
    /// What the gift is made of: the first entry of remoteSpeedupRewards, or null.
    /// </summary>
    public ResourceInfo RewardInfo
    {
        get { return Parameters.Instance.GetRemoteSpeedupReward(0); }
    }

    /// <summary>
    /// The gift's reward: the first remote speedup reward's fixed part plus the generated
    /// collectibles.
    /// </summary>
    public ResourceDictionary GetReward()
    {
        ResourceInfo info = RewardInfo;
        if (info == null)
            return ResourceDictionary.Create(collectibles: VisitChestGeneratedCollectibles);
        return new VisitChestRewardGenerator(info).Generate(VisitChestGeneratedCollectibles);
    }

    public void AddOutgoingSpeedup(long time, bool toDefaultFriend)
    {
        outgoingSpeedups.Add(time);
        if (toDefaultFriend)
            lastDefaultFriendSpeedupTime = time;
    }

    public void AddIncomingSpeedup(long time)
    {
        incomingSpeedups.Add(time);
    }

    public void VisitGiftCollected(long time)
    {
        lastVisitGiftCollectedTime = time;
        VisitChestGeneratedCollectibles = null;
    }

    public void CleanIncomingSpeedups()
    {
        long now = NanoTime.CurrentTime;
        incomingSpeedups.RemoveAll(time => time + SpeedupPeriod <= now);
    }

    public void CleanOutgoingSpeedups()
    {
        long now = NanoTime.CurrentTime;
        outgoingSpeedups.RemoveAll(time => time + SpeedupPeriod <= now);
    }

    #region Saving
    public void Encode(IEncoder coder)
    {
        coder.Add("outgoingSpeedups", outgoingSpeedups);
        coder.Add("incomingSpeedups", incomingSpeedups);
        coder.Add("lastDefaultFriendSpeedupTime", lastDefaultFriendSpeedupTime);
        coder.Add("lastVisitGiftCollectedTime", lastVisitGiftCollectedTime);
        if (VisitChestGeneratedCollectibles != null)
        {
            coder.Add("visitChestGeneratedCollectibles", VisitChestGeneratedCollectibles);
        }
    }

    public bool Decode(IDecoder coder)
    {
        List<long> times;
        if (coder.Get("outgoingSpeedups", out times))
        {
            outgoingSpeedups = times;
        }
        if (coder.Get("incomingSpeedups", out times))
        {
            incomingSpeedups = times;
        }
        coder.Get("lastDefaultFriendSpeedupTime", out lastDefaultFriendSpeedupTime, 0L);
        coder.Get("lastVisitGiftCollectedTime", out lastVisitGiftCollectedTime, 0L);
        Dictionary<int, int> collectibles;
        if (coder.Get("visitChestGeneratedCollectibles", out collectibles))
        {
            VisitChestGeneratedCollectibles = collectibles;
        }
        return true;
    }
    #endregion
}
