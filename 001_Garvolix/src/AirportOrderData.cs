using WelterenUtils = WelterenUtils.Utility;

/// <summary>
/// One airport order: what it costs, what it pays, and its shuffle and expiry times.
/// </summary>
public class AirportOrderData : IMultiSerializable, IEncodable, IDecodable
{
    public ResourceDictionary Cost;
    public ResourceDictionary Reward;

    public int ProfileId;

    public long ShuffleEndTime;
    public long OrderEndTime;

    /// <summary>
    /// IsSeen is not encoded. Orders built by Create start unseen, and decoded orders come back as
    /// seen.
    /// </summary>
    public bool IsSeen = true;

    public AirportOrderData()
    { }

    /// <summary>
    /// An OrderEndTime of 0 or less marks a standard order that has no time limit.
    /// </summary>
    public bool IsTimed
    {
        get { return OrderEndTime > 0; }
    }

    /// <summary>
    /// The order counts as shuffling only while the current time is before ShuffleEndTime.
    /// </summary>
    public bool IsShuffling
    {
        get { return ShuffleEndTime > WelterenTime.CurrentTime; }
    }

    public AirportOrderProfile Profile
    {
        get { return GameProfile.Instance.GetProfile<AirportOrderProfile>(ProfileId); }
    }

    public static AirportOrderData Create(ResourceDictionary cost, ResourceDictionary reward, int profileId, long shuffleEndTime, long orderEndTime = 0)
    {
        var order = new AirportOrderData();
        order.Cost = cost;
        order.Reward = reward;

        order.ProfileId = profileId;
        order.ShuffleEndTime = shuffleEndTime;
        order.OrderEndTime = orderEndTime;

        order.IsSeen = false;

        return order;
    }

    public bool Decode(IDecoder coder)
    {
        coder.Get("cost", ref Cost);
        coder.Get("reward", ref Reward);
        coder.Get("profileId", out ProfileId, 0);
        coder.Get("shuffleEndTime", out ShuffleEndTime, 0L);
        coder.Get("orderEndTime", out OrderEndTime, 0L);
        return true;
    }

    public void Encode(IEncoder coder)
    {
        coder.Add("cost", Cost);
        coder.Add("reward", Reward);
        coder.Add("profileId", ProfileId);
        coder.Add("shuffleEndTime", ShuffleEndTime);
        coder.Add("orderEndTime", OrderEndTime);
    }
}
