/*
 * Moves one train step through three states. Initialize makes it InProgress. Pack makes it Packed
 * and drops the request. Collect makes it Collected and drops the reward. The state is saved as an
 * int with both dictionaries.
 */
using UnityEngine;

public sealed class TrainStep : IMultiSerializable
{
    private enum TrainStepState
    {
        InProgress,
        Packed,
        Collected
    }

    public ResourceDictionary Request { get; private set; }
    public ResourceDictionary Reward { get; private set; }

    public int Collectible
    {
        // Request is null after Pack, so this, Requirement and SkipCost need an unpacked step.
        get { return Request.GetFirstCollectible(); }
    }

    public int Requirement
    {
        // A first collectible of 0 counts as none and gives a requirement of 0.
        get { return Collectible == 0 ? 0 : Request.Collectibles[Collectible]; }
    }

    private TrainStepState state;

    public bool IsInProgress
    {
        get { return state == TrainStepState.InProgress; }
    }

    public bool IsPacked
    {
        get { return state == TrainStepState.Packed; }
    }

    public bool IsCollected
    {
        get { return state == TrainStepState.Collected; }
    }

    public void Initialize(ResourceDictionary request)
    {
        Request = request;
        state = TrainStepState.InProgress;
    }

    public void InitializeReward(ResourceDictionary reward)
    {
        Reward = reward;
    }

    public void Collect()
    {
        state = TrainStepState.Collected;
        Reward = null;
    }

    public void Pack()
    {
        state = TrainStepState.Packed;
        Request = null;
    }

    public bool IsReadyForReward
    {
        get { return state == TrainStepState.Packed && (Reward == null || Reward.IsEmpty()); }
    }

    public int SkipCost
    {
        get
        {
            // Works on a copy so the step's own request is unchanged; what remains after
            // subtracting the player's resources is priced in gems.
            ResourceDictionary needed = Request.Copy();
            needed.Subtract(TransactionManager.Instance.CreatePlayerResourceDictionary());
            return TransactionManager.Instance.GetGemsValueOfResources(needed);
        }
    }

    #region Save / Load Methods

    public void Encode(IEncoder coder)
    {
        coder.Add("request", Request);
        coder.Add("reward", Reward);
        coder.Add("state", (int) state);
    }

    public bool Decode(IDecoder coder)
    {
        int _state;
        ResourceDictionary resources = null;
        coder.Get("request", ref resources);
        Request = resources;
        // Reset before the second read so a missing reward key can't leave Reward holding the
        // request dictionary.
        resources = null;
        coder.Get("reward", ref resources);
        Reward = resources;
        coder.Get("state", out _state, 0);
        // Reordering TrainStepState members would change how old saved ints load.
        state = (TrainStepState) _state;
        return true;
    }

    #endregion
}
