/// <summary>
/// One port order step: a request for a single collectible, a reward, and an in-progress or
/// collected state. Initialize builds the request from one collectible id and amount. Collectible
/// and Requirement read these back, and Requirement yields 0 when no collectible is found. Collect
/// marks the step completed. SkipCost copies the request, subtracts the player's current resources,
/// and prices whatever is still missing in gems. Encode stores the request, the reward and the
/// state as an int under fixed keys. Decode restores them, defaults the state to in progress, and
/// always returns true.
/// </summary>
public class PortStep : IMultiSerializable {
    private enum PortStepState { InProgress, Collected }

    public ResourceDictionary Request { get; private set; }
    public ResourceDictionary Reward { get; private set; }

    public int Collectible {
        get { return Request.GetFirstCollectible(); }
    }

    public int Requirement {
        get { return Collectible == 0 ? 0 : Request.Collectibles[Collectible]; }
    }

    // States
    private PortStepState state;

    public void Initialize(int collectible, int requirement, ResourceDictionary reward) {
        Request = ResourceDictionary.CreateWithCollectibles(new Pair<int, int>(collectible, requirement));
        Reward = reward;
    }

    public void Collect() {
        state = PortStepState.Collected;
    }

    #region User Interface
    public bool IsCompleted {
        get { return state == PortStepState.Collected; }
    }

    public int SkipCost {
        get {
            ResourceDictionary resourceDictionary = Request.Copy();
            resourceDictionary.Subtract(TransactionManager.Instance.CreatePlayerResourceDictionary());
            return TransactionManager.Instance.GetGemsValueOfResources(resourceDictionary);
        }
    }
    #endregion

    #region Encode/Decode
    private const string REQUEST_KEY = "request";
    private const string REWARD_KEY = "reward";
    private const string STATE_KEY = "state";

    public void Encode(IEncoder coder) {
        coder.Add(REQUEST_KEY, Request);
        coder.Add(REWARD_KEY, Reward);
        coder.Add(STATE_KEY, (int) state);
    }

    public bool Decode(IDecoder coder) {
        int _state;

        ResourceDictionary request = null;
        coder.Get(REQUEST_KEY, ref request);
        Request = request;
        ResourceDictionary reward = null;
        coder.Get(REWARD_KEY, ref reward);
        Reward = reward;
        coder.Get(STATE_KEY, out _state, (int) PortStepState.InProgress);
        state = (PortStepState) _state;

        return true;
    }
    #endregion
}
