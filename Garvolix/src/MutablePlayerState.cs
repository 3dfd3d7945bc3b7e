using System.Collections.Generic;

/// <summary>
/// Writable player state, created by GameState.Decode and changed only through StateManager and
/// TransactionManager. Each setter raises the matching PlayerState event with the difference.
/// </summary>
public class MutablePlayerState : PlayerState
{
    public new int Cash
    {
        get { return cash; }
        set
        {
            int diff = value - cash;
            cash = value;
            OnCashChanged(diff);
        }
    }

    public new int Gems
    {
        get { return gems; }
        set
        {
            int diff = value - gems;
            gems = value;
            OnGemsChanged(diff);
        }
    }

    public new int Gold
    {
        get { return gold; }
        set { gold = value; }
    }

    public new int Stars
    {
        get { return stars; }
        set { stars = value; }
    }

    /// <summary>
    /// Experience beyond the current level's need raises the level, as many times as it covers.
    /// For example, at level 5 needing 100 with 80 held, adding 150 gives level 6 with 130, or level
    /// 7 if level 6 needs no more than 130. Levels reached this way are collected later through
    /// StateManager.CollectLevelUpReward.
    /// </summary>
    public new int Experience
    {
        get { return experience; }
        set
        {
            int diff = value - experience;
            experience = value;

            int oldLevel = level;
            int needed = Parameters.Instance.GetExperienceForLevelSingle(level);
            while (needed > 0 && experience >= needed)
            {
                experience -= needed;
                level++;
                needed = Parameters.Instance.GetExperienceForLevelSingle(level);
            }

            OnExperienceChanged(diff);
            if (level != oldLevel)
                OnPlayerLevelChanged();
        }
    }

    public new int TotalPlayerWorth
    {
        get { return totalPlayerWorth; }
        set { totalPlayerWorth = value; }
    }

    public new int LastCollectedLevel
    {
        get { return lastCollectedLevel; }
        set { lastCollectedLevel = value; }
    }

    public Dictionary<SpeedupType, int> FreeSpeedups
    {
        get { return freeSpeedups; }
    }

    public Dictionary<int, Dictionary<int, int>> GeneratedRewards
    {
        get { return generatedRewards; }
    }

    public void AddToBoughtClothes(int profileId)
    {
        if (!boughtClothes.Contains(profileId))
            boughtClothes.Add(profileId);
    }

    public void ChangePlayerLook(CharacterLook look)
    {
        avatarLook = look;
    }

    /// <summary>
    /// Moves the day counter to the day being collected: the first collection is day 1, later ones
    /// add the number of calendar days since the last collection (missed days included).
    /// </summary>
    public void CollectDailyReward(long now)
    {
        if (DailyRewardData.LastCollectedTime == 0)
        {
            DailyRewardData.Counter = 1;
        }
        else
        {
            System.DateTime nowDate = NanoTime.ConvertSecondsToDateTime(now).Date;
            System.DateTime lastDate = NanoTime.ConvertSecondsToDateTime(DailyRewardData.LastCollectedTime).Date;
            DailyRewardData.Counter += (nowDate - lastDate).Days;
        }
        DailyRewardData.LastCollectedTime = now;
    }

    /// <summary>
    /// The summed rewards of every level after LastCollectedLevel up to Level; empty when nothing
    /// is pending.
    /// </summary>
    public ResourceDictionary GetUncollectedReward()
    {
        ResourceDictionary reward = ResourceDictionary.Create();
        for (int i = lastCollectedLevel + 1; i <= level; i++)
        {
            reward.Add(GetRewardForLevel(i));
        }
        return reward;
    }

    public void SetFacebookRewardCollected()
    {
        collectedFacebookConnectReward = true;
    }

    /// <summary>
    /// Returns whether the lock state changed.
    /// </summary>
    public bool SetFeatureLock(Feature feature, bool unlocked)
    {
        if (IsUnlocked(feature) == unlocked)
            return false;

        featureLocks[feature] = unlocked;
        return true;
    }

    /// <summary>
    /// Starts (or restarts) the boost of the profile until endTime; HR rises by its amount.
    /// </summary>
    public void AddHRBoost(HRBoostProfile profile, long endTime)
    {
        hrBoosts[profile.ProfileId] = HRBoostState.Create(profile, endTime);
        OnHRChanged(profile.Amount);
    }

    /// <summary>
    /// Drops boosts that ran out and returns them, raising HRChanged with the HR lost.
    /// </summary>
    public List<HRBoostState> RemoveExpiredHRBoosts(long now)
    {
        List<HRBoostState> expired = new List<HRBoostState>();
        foreach (HRBoostState boost in hrBoosts.Values)
        {
            if (boost.EndTime <= now)
                expired.Add(boost);
        }

        int lost = 0;
        foreach (HRBoostState boost in expired)
        {
            hrBoosts.Remove(boost.Profile.ProfileId);
            lost += boost.Profile.Amount;
        }
        if (expired.Count > 0)
            OnHRChanged(-lost);

        return expired;
    }
}
