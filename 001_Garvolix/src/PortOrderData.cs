using NanoUtils;
using UnityEngine;

public sealed class PortOrderData : IMultiSerializable
{
    public enum Type
    {
        Standard,
        Gold,
        Token
    }

    public ResourceDictionary Cost;
    public ResourceDictionary Reward;
    public int ProfileId;
    public long ShuffleEndTime;
    public string Destination;
    /// <summary>
    /// Defaults to true so decoded orders count as seen; only Create marks new ones unseen, and
    /// IsSeen is not saved.
    /// </summary>
    public bool IsSeen = true;

    public bool IsShuffling
    {
        // An order stays shuffling until the current time reaches ShuffleEndTime; 0 means not
        // shuffling.
        get { return ShuffleEndTime > NanoTime.CurrentTime; }
    }

    /// <summary>
    /// Fresh orders start unseen so they can be highlighted.
    /// </summary>
    public static PortOrderData Create(ResourceDictionary cost, ResourceDictionary reward, int profileId, string destination, long shuffleEndTime)
    {
        return new PortOrderData
        {
            Cost = cost,
            Reward = reward,
            ProfileId = profileId,
            Destination = destination,
            ShuffleEndTime = shuffleEndTime,
            IsSeen = false
        };
    }

    public bool Decode(IDecoder coder)
    {
        coder.Get("cost", ref Cost);
        coder.Get("reward", ref Reward);
        coder.Get("profileId", out ProfileId, 0);
        coder.Get("destination", out Destination, string.Empty);
        coder.Get("shuffleEndTime", out ShuffleEndTime, 0);
        return true;
    }

    public void Encode(IEncoder coder)
    {
        coder.Add("cost", Cost);
        coder.Add("reward", Reward);
        coder.Add("profileId", ProfileId);
        coder.Add("destination", Destination);
        coder.Add("shuffleEndTime", ShuffleEndTime);
    }
}
