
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
        get { return ShuffleEndTime > NanoTime.CurrentTime; }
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

    #region Celebrity order phases
    /// <summary>
    /// Phase of a celebrity's ongoing order: the player delivers the cost, then the plane is away
    /// until OrderEndTime, then the reward waits to be collected.
    /// </summary>
    public enum Phase
    {
        Delivery,
        Reward,
        Wait
    }

    /// <summary>
    /// Position of the order within the celebrity's stage (0 to 3).
    /// </summary>
    public int OrderIndex;

    /// <summary>
    /// The part of Cost delivered so far.
    /// </summary>
    public ResourceDictionary Filled = ResourceDictionary.Create();

    /// <summary>
    /// Set once the whole cost is delivered and the plane has left.
    /// </summary>
    public bool IsPacked;

    public bool IsInProgress
    {
        get { return !IsPacked; }
    }

    public bool IsWaiting
    {
        get { return IsPacked && OrderEndTime > NanoTime.CurrentTime; }
    }

    public bool IsReadyToCollect
    {
        get { return IsPacked && OrderEndTime <= NanoTime.CurrentTime; }
    }

    public Phase CurrentPhase()
    {
        if (IsInProgress)
            return Phase.Delivery;
        return IsWaiting ? Phase.Wait : Phase.Reward;
    }

    /// <summary>
    /// Delivered share of the cost's collectibles, from 0 to 1; a packed order or one without
    /// collectibles counts as 1.
    /// </summary>
    public float GetProgress()
    {
        if (IsPacked)
            return 1f;

        int needed = Cost == null ? 0 : Cost.NumberOfCollectibles();
        if (needed == 0)
            return 1f;
        return UnityEngine.Mathf.Clamp01((float) Filled.NumberOfCollectibles() / needed);
    }
    #endregion

    public bool Decode(IDecoder coder)
    {
        coder.Get("cost", ref Cost);
        coder.Get("reward", ref Reward);
        coder.Get("profileId", out ProfileId, 0);
        coder.Get("shuffleEndTime", out ShuffleEndTime, 0L);
        coder.Get("orderEndTime", out OrderEndTime, 0L);
        coder.Get("orderIndex", out OrderIndex, 0);
        coder.Get("filled", ref Filled);
        coder.Get("isPacked", out IsPacked, false);
        return true;
    }

    public void Encode(IEncoder coder)
    {
        coder.Add("cost", Cost);
        coder.Add("reward", Reward);
        coder.Add("profileId", ProfileId);
        coder.Add("shuffleEndTime", ShuffleEndTime);
        coder.Add("orderEndTime", OrderEndTime);
        coder.Add("orderIndex", OrderIndex);
        coder.Add("filled", Filled);
        coder.Add("isPacked", IsPacked);
    }
}
