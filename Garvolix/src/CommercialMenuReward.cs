using System.Linq;

/// <summary>
/// Structure of reward types that will appear on the Commercial (for the fyber interstitials).
/// </summary>
public class CommercialMenuReward
{
    /// <summary>
    /// Percentage of chance of appearing.
    /// </summary>
    public double Chance;

    /// <summary>
    /// Value of the minimum level required by the player to be chosen.
    /// </summary>
    public int MinimumLevel;

    /// <summary>
    /// The actual value given from the set of fyber rewards. For the moment, only soft cash or collectibles.
    /// </summary>
    public ResourceDictionary Reward;

    public CommercialMenuReward()
    {
        Chance = 0;
        MinimumLevel = 0;
        Reward = null;
    }

    /// <summary>
    /// Determines if the given reward can be used at the moment.
    /// </summary>
    private bool IsRewardUsable(int playerLevel)
    {
        // A reward with no contents is never offered.
        if (Reward == null)
        {
            return false;
        }

        bool containsCollectibles = Reward.Collectibles.Count > 0;
        
        // We should only perform this check if we know what we are looking for.
        // If the reward is only soft cash, it'll always be valid and we don't want to
        // run a query for nothing.
        bool isCollectibleUnlocked = containsCollectibles == false
            || Reward.Collectibles.Any(cp => GameProfile.Instance.GetProfile<CollectibleProfile>(cp.Key).Requirements.IsFulfilled());

        return playerLevel >= MinimumLevel && isCollectibleUnlocked;
    }

    /// <summary>
    /// A zero or negative chance excludes the reward regardless of level, so the default
    /// constructor yields an invalid reward.
    /// </summary>
    public bool IsValid(int playerLevel)
    {
        return Chance > 0 && IsRewardUsable(playerLevel);
    }
}
