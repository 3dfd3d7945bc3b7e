/*
 * Records one instance of a city event: its profile id, its start time, the chosen branch and, for
 * each branch of the profile, a cost and a reward generated once when the instance is created. The
 * reward generator receives the player level from the game state. The generated values are kept,
 * so later reads and reloads return the same amounts instead of producing new ones. Encode writes
 * both maps as objects keyed by the branch number's text, and Decode parses those keys back to
 * ints.
 */
using WelterenUtils = NanoUtils.Utility;

public class CityEventData : IMultiSerializable, IEncodable, IDecodable
{
    /// <summary>
    /// Keyed by the branch's Number, not by its position in the profile.
    /// </summary>
    System.Collections.Generic.Dictionary<int, ResourceDictionary> generatedCosts = new System.Collections.Generic.Dictionary<int, ResourceDictionary>();
    System.Collections.Generic.Dictionary<int, ResourceDictionary> generatedRewards = new System.Collections.Generic.Dictionary<int, ResourceDictionary>();

    public int ProfileId;
    public int ChosenBranch;
    public long StartTime;

    public CityEventData()
    {

    }

    public CityEventData(CityEventProfile profile, GameState gameState, long time)
    {
        ProfileId = profile.ProfileId;
        StartTime = time;
        foreach (var branch in profile.Branches)
        {
            // Add throws if two branches share a Number.
            generatedCosts.Add(branch.Number, branch.Cost.Generate());
            generatedRewards.Add(branch.Number, branch.Reward.Generate(gameState.PlayerState.Level));
        }
    }

    public ResourceDictionary CostForBranch(int branch)
    {
        ResourceDictionary cost;
        // An unknown branch yields a new empty dictionary, which is not stored.
        return generatedCosts.TryGetValue(branch, out cost) ? cost : new ResourceDictionary();
    }

    public ResourceDictionary RewardForBranch(int branch)
    {
        ResourceDictionary reward;
        return generatedRewards.TryGetValue(branch, out reward) ? reward : new ResourceDictionary();
    }

    public void Encode(IEncoder coder)
    {
        coder.Add("eventProfile", ProfileId);
        coder.Add("option", ChosenBranch);
        coder.Add("startTime", StartTime);
        var costsEncoder = coder.CreateObject();
        foreach (var kv in generatedCosts)
        {
            costsEncoder.Add(kv.Key.ToString(), kv.Value);
        }
        coder.Add("costs", costsEncoder);
        var rewardsEncoder = coder.CreateObject();
        foreach (var kv in generatedRewards)
        {
            rewardsEncoder.Add(kv.Key.ToString(), kv.Value);
        }
        coder.Add("rewards", rewardsEncoder);
    }

    public bool Decode(IDecoder coder)
    {
        coder.Get("eventProfile", out ProfileId, 0);
        coder.Get("option", out ChosenBranch, 0);
        coder.Get("startTime", out StartTime, 0L);
        IDecoder costsObj;
        coder.Get("costs", out costsObj);
        if (costsObj != null) {
            // Existing entries are cleared only when the object is present; without it, earlier
            // entries stay.
            generatedCosts.Clear();
            for (int i = 0; i < costsObj.Count; i++) {
                string key;
                costsObj.GetKey(i, out key);
                // Keys that do not parse become -1 and are skipped: "2" is kept as 2, "x" is
                // dropped.
                int keyInt = WelterenUtils.ParseInt(key, -1);
                if (keyInt != -1) {
                    ResourceDictionary reward = new ResourceDictionary();
                    costsObj.Get<ResourceDictionary>(i, ref reward);
                    generatedCosts.Add(keyInt, reward);
                }
            }
        }
        IDecoder rewardsObj;
        coder.Get("rewards", out rewardsObj);
        if (rewardsObj != null) {
            // Rewards go through the same clearing and key parsing as costs.
            generatedRewards.Clear();
            for (int i = 0; i < rewardsObj.Count; i++) {
                string key;
                rewardsObj.GetKey(i, out key);
                int keyInt = WelterenUtils.ParseInt(key, -1);
                if (keyInt != -1) {
                    ResourceDictionary reward = new ResourceDictionary();
                    rewardsObj.Get<ResourceDictionary>(i, ref reward);
                    generatedRewards.Add(keyInt, reward);
                }
            }
        }
        return true;
    }
}
