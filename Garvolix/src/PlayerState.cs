using System;
using System.Collections.Generic;
using NanoUtils;

/// <summary>
/// Saved player progress: level and experience, currencies, worth, feature locks, free speedups,
/// HR boosts, daily reward data, stats, avatar look and bought clothes. This is the read-only view;
/// MutablePlayerState adds the setters StateManager and TransactionManager use.
/// </summary>
public class PlayerState : IMultiSerializable
{
    public delegate void CashChangedHandler(int diff = 0);
    public delegate void GemsChangedHandler(int diff = 0);
    public delegate void HRChangedHandler(int diff = 0);
    public delegate void ExperienceChangedHandler(int diff = 0);
    public delegate void PlayerLevelChangedHandler();

    public event CashChangedHandler CashChanged;
    public event GemsChangedHandler GemsChanged;
    public event HRChangedHandler HRChanged;
    public event ExperienceChangedHandler ExperienceChanged;
    public event PlayerLevelChangedHandler PlayerLevelChanged;

    #region Nested data
    /// <summary>
    /// The running daily reward cycle: the generated rewards, the number of the last collected day,
    /// the round-robin building index and the level modifier the rewards were generated with.
    /// </summary>
    public class DailyRewardState : IMultiSerializable
    {
        public List<DailyRewardObject> Rewards = new List<DailyRewardObject>();
        public int Counter;
        public int BuildingCounter;
        public long LastCollectedTime;
        public double Modifier;

        public void Encode(IEncoder coder)
        {
            IEncoder rewards = coder.CreateArray();
            foreach (DailyRewardObject reward in Rewards)
            {
                rewards.Add(reward);
            }
            coder.Add("rewards", rewards);
            coder.Add("counter", Counter);
            coder.Add("buildingCounter", BuildingCounter);
            coder.Add("lastCollectedTime", LastCollectedTime);
            coder.Add("modifier", Modifier);
        }

        public bool Decode(IDecoder coder)
        {
            List<DailyRewardObject> rewards;
            if (coder.Get("rewards", out rewards))
            {
                Rewards = rewards;
            }
            coder.Get("counter", out Counter, 0);
            coder.Get("buildingCounter", out BuildingCounter, 0);
            coder.Get("lastCollectedTime", out LastCollectedTime, 0L);
            coder.Get("modifier", out Modifier, 0);
            return true;
        }
    }

    /// <summary>
    /// Running totals shown in the advisor menu (ordersCompleted, marketTransactions,
    /// eventsCompleted, factoryItemsProduced, goldEarned). An unknown key counts as 0.
    /// </summary>
    public class PlayerStats : IMultiSerializable
    {
        private Dictionary<string, int> values = new Dictionary<string, int>();

        public void Add(string key, int amount)
        {
            int current;
            values.TryGetValue(key, out current);
            values[key] = current + amount;
        }

        public int Get(string key)
        {
            int current;
            values.TryGetValue(key, out current);
            return current;
        }

        public void Encode(IEncoder coder)
        {
            foreach (KeyValuePair<string, int> pair in values)
            {
                coder.Add(pair.Key, pair.Value);
            }
        }

        public bool Decode(IDecoder coder)
        {
            for (int i = 0; i < coder.Count; i++)
            {
                string key;
                int value;
                if (coder.GetKey(i, out key) && coder.Get(key, out value, 0))
                {
                    values[key] = value;
                }
            }
            return true;
        }
    }
    #endregion

    protected int level = 1;
    protected int experience;
    protected int cash;
    protected int gems;
    protected int gold;
    protected int stars;
    protected int totalPlayerWorth;
    protected int lastCollectedLevel = 1;
    protected bool collectedFacebookConnectReward;
    protected CharacterLook avatarLook;
    protected PlayerVisitState visitState = new PlayerVisitState();

    protected Dictionary<Feature, bool> featureLocks = new Dictionary<Feature, bool>();
    protected Dictionary<SpeedupType, int> freeSpeedups = new Dictionary<SpeedupType, int>();
    protected Dictionary<int, HRBoostState> hrBoosts = new Dictionary<int, HRBoostState>();
    protected List<int> boughtClothes = new List<int>();
    /// <summary>
    /// Collectibles generated for each level's reward (StateManager.GenerateLevelUpReward), kept
    /// until the level is collected so that the shown and granted rewards match.
    /// </summary>
    protected Dictionary<int, Dictionary<int, int>> generatedRewards = new Dictionary<int, Dictionary<int, int>>();

    public DailyRewardState DailyRewardData = new DailyRewardState();
    public PlayerStats Stats = new PlayerStats();

    #region Values
    public int Level
    {
        get { return level; }
    }

    /// <summary>
    /// Experience gathered inside the current level; a level is complete at
    /// Parameters.GetExperienceForLevelSingle(Level).
    /// </summary>
    public int Experience
    {
        get { return experience; }
    }

    public int Cash
    {
        get { return cash; }
    }

    public int Gems
    {
        get { return gems; }
    }

    public int Gold
    {
        get { return gold; }
    }

    public int Stars
    {
        get { return stars; }
    }

    public int TotalPlayerWorth
    {
        get { return totalPlayerWorth; }
    }

    /// <summary>
    /// The highest level whose reward was collected. It trails Level until the level-up popup is
    /// accepted.
    /// </summary>
    public int LastCollectedLevel
    {
        get { return lastCollectedLevel; }
    }

    public bool CollectedFacebookConnectReward
    {
        get { return collectedFacebookConnectReward; }
    }

    /// <summary>
    /// Null until the player saves a look; callers use CharacterLook.GetLookOrDefault. A copy, so a
    /// menu editing it leaves the saved look, which changes only through ChangePlayerLook.
    /// </summary>
    public CharacterLook AvatarLook
    {
        get { return avatarLook != null ? avatarLook.Copy() : null; }
    }

    public PlayerVisitState VisitState
    {
        get { return visitState; }
    }
    #endregion

    #region Queries
    /// <summary>
    /// Feature.None is never locked. Any other feature is locked until it is unlocked by level
    /// (PlayerManager), by a quest or by a guide.
    /// </summary>
    public bool IsUnlocked(Feature feature)
    {
        if (feature == Feature.None)
            return true;

        bool unlocked;
        return featureLocks.TryGetValue(feature, out unlocked) && unlocked;
    }

    public int GetSpeedupsOfType(SpeedupType type)
    {
        int amount;
        freeSpeedups.TryGetValue(type, out amount);
        return amount;
    }

    /// <summary>
    /// HR available to contracts: one per resident, plus the amount of every running HR boost.
    /// </summary>
    public int GetCurrentHR(int residents)
    {
        int hr = residents;
        long now = NanoTime.CurrentTime;
        foreach (HRBoostState boost in hrBoosts.Values)
        {
            if (boost.EndTime > now)
                hr += boost.Profile.Amount;
        }
        return hr;
    }

    /// <summary>
    /// The running boost bought from the profile, or null when none is running.
    /// </summary>
    public HRBoostState GetHRBoost(int profileId)
    {
        HRBoostState boost;
        if (hrBoosts.TryGetValue(profileId, out boost) && boost.EndTime > NanoTime.CurrentTime)
            return boost;
        return null;
    }

    /// <summary>
    /// The level-up reward of one level: the resources of levelUpResourceRewardForLevel plus the
    /// collectibles generated for that level, if any.
    /// </summary>
    public ResourceDictionary GetRewardForLevel(int forLevel)
    {
        Dictionary<int, int> collectibles;
        generatedRewards.TryGetValue(forLevel, out collectibles);
        return new LevelUpRewardGenerator(Parameters.Instance.GetLevelUpResourceRewardForLevel(forLevel))
            .Generate(forLevel, collectibles);
    }

    public bool IsClothesBought(int profileId)
    {
        return boughtClothes.Contains(profileId);
    }

    /// <summary>
    /// An outfit counts as bought when every piece of it was bought.
    /// </summary>
    public bool IsOutfitBought(OutfitProfile outfit)
    {
        foreach (KeyValuePair<string, int> cloth in outfit.Clothes)
        {
            if (!boughtClothes.Contains(cloth.Value))
                return false;
        }
        return true;
    }
    #endregion

    #region Events
    protected void OnCashChanged(int diff)
    {
        if (CashChanged != null)
            CashChanged(diff);
    }

    protected void OnGemsChanged(int diff)
    {
        if (GemsChanged != null)
            GemsChanged(diff);
    }

    protected void OnHRChanged(int diff)
    {
        if (HRChanged != null)
            HRChanged(diff);
    }

    protected void OnExperienceChanged(int diff)
    {
        if (ExperienceChanged != null)
            ExperienceChanged(diff);
    }

    protected void OnPlayerLevelChanged()
    {
        if (PlayerLevelChanged != null)
            PlayerLevelChanged();
    }
    #endregion

    #region Saving
    public void Encode(IEncoder coder)
    {
        coder.Add("level", level);
        coder.Add("experience", experience);
        coder.Add("cash", cash);
        coder.Add("gems", gems);
        coder.Add("gold", gold);
        coder.Add("stars", stars);
        coder.Add("totalPlayerWorth", totalPlayerWorth);
        coder.Add("lastCollectedLevel", lastCollectedLevel);
        coder.Add("collectedFacebookConnectReward", collectedFacebookConnectReward);
        if (avatarLook != null)
        {
            coder.Add("avatarLook", avatarLook);
        }
        coder.Add("visitState", visitState);

        // Features and speedup types are written by name, so renumbering the enums keeps saves.
        IEncoder locks = coder.CreateObject();
        foreach (KeyValuePair<Feature, bool> pair in featureLocks)
        {
            locks.Add(pair.Key.ToString(), pair.Value);
        }
        coder.Add("featureLocks", locks);

        IEncoder speedups = coder.CreateObject();
        foreach (KeyValuePair<SpeedupType, int> pair in freeSpeedups)
        {
            speedups.Add(pair.Key.ToString(), pair.Value);
        }
        coder.Add("freeSpeedups", speedups);

        IEncoder boosts = coder.CreateArray();
        foreach (HRBoostState boost in hrBoosts.Values)
        {
            boosts.Add(boost);
        }
        coder.Add("hrBoosts", boosts);

        coder.Add("boughtClothes", boughtClothes);

        IEncoder rewards = coder.CreateObject();
        foreach (KeyValuePair<int, Dictionary<int, int>> pair in generatedRewards)
        {
            rewards.Add(pair.Key.ToString(), pair.Value);
        }
        coder.Add("generatedRewards", rewards);

        coder.Add("dailyRewardData", DailyRewardData);
        coder.Add("stats", Stats);
    }

    public bool Decode(IDecoder coder)
    {
        coder.Get("level", out level, 1);
        coder.Get("experience", out experience, 0);
        coder.Get("cash", out cash, 0);
        coder.Get("gems", out gems, 0);
        coder.Get("gold", out gold, 0);
        coder.Get("stars", out stars, 0);
        coder.Get("totalPlayerWorth", out totalPlayerWorth, 0);
        // A save without the key has collected every level it reached.
        coder.Get("lastCollectedLevel", out lastCollectedLevel, level);
        coder.Get("collectedFacebookConnectReward", out collectedFacebookConnectReward, false);
        coder.Get("avatarLook", ref avatarLook);
        coder.Get("visitState", ref visitState);

        IDecoder locks;
        if (coder.Get("featureLocks", out locks))
        {
            for (int i = 0; i < locks.Count; i++)
            {
                string key;
                bool unlocked;
                if (locks.GetKey(i, out key) && locks.Get(key, out unlocked, false))
                {
                    featureLocks[Utility.EnumFromString(key, Feature.None)] = unlocked;
                }
            }
            featureLocks.Remove(Feature.None);
        }

        IDecoder speedups;
        if (coder.Get("freeSpeedups", out speedups))
        {
            for (int i = 0; i < speedups.Count; i++)
            {
                string key;
                int amount;
                if (speedups.GetKey(i, out key) && speedups.Get(key, out amount, 0))
                {
                    freeSpeedups[Utility.EnumFromString(key, SpeedupType.Contract)] = amount;
                }
            }
        }

        IDecoder boosts;
        if (coder.Get("hrBoosts", out boosts))
        {
            for (int i = 0; i < boosts.Count; i++)
            {
                HRBoostState boost = null;
                // A boost whose profile no longer exists decodes as false and is dropped.
                if (boosts.Get(i, ref boost) && boost != null && boost.Profile != null)
                {
                    hrBoosts[boost.Profile.ProfileId] = boost;
                }
            }
        }

        List<int> clothes;
        if (coder.Get("boughtClothes", out clothes))
        {
            boughtClothes = clothes;
        }

        Dictionary<int, Dictionary<int, int>> rewards;
        if (coder.Get("generatedRewards", out rewards))
        {
            generatedRewards = rewards;
        }

        coder.Get("dailyRewardData", ref DailyRewardData);
        coder.Get("stats", ref Stats);
        return true;
    }
    #endregion
}
