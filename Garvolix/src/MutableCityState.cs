/*
 * Adds setters and mutators to CityState. Setting residents or the tourist limit stores the value
 * and raises the matching event with the change or the new limit. AddTourists records arrivals in
 * today's bucket and refreshes the cached total, and ChangeCollectibleAmountFor adjusts one
 * collectible count and raises CollectibleChanged.
 */
using UnityEngine;

public class MutableCityState : CityState
{
    public new int Residents
    {
        get { return residentsCache; }
        set {
            int oldAmount = residentsCache;
            residentsCache = value;
            OnResidentsChanged(residentsCache - oldAmount);
        }
    }

    public new int TouristLimit
    {
        get { return touristLimitCache; }
        set
        {
            touristLimitCache = value;
            OnTouristLimitChanged(touristLimitCache);
        }
    }

    public void AddTourists(int amount)
    {
        long currentTime = NanoTime.CurrentTime;
        // Records whether the capped count was already at the limit. The tweet shows only when
        // this call reaches the limit: with a limit of 100 and 90 tourists, adding 15 caps at 100
        // and shows it.
        bool crossingLimit = LimitedTourists == TouristLimit;

        int currentBucket = (int)(currentTime / NanoTime.SecondsInADay);
        if (touristBuckets.ContainsKey(currentBucket))
        {
            touristBuckets[currentBucket] += amount;
        }
        else
        {
            touristBuckets.Add(currentBucket, amount);
        }
        RefreshTouristCache();
        if (!crossingLimit && LimitedTourists == TouristLimit)
        {
            TweetManager.Instance.ShowTweet(new BaseTweet(TweetType.Casual, CharacterConfiguration.Instance.TouristManager,
                GameController.Instance.Strings.Get("Tweet.MaxTourists"), false, 5f));
        }
    }

    public void ChangeCollectibleAmountFor(int id, int amount)
    {
        // An amount of zero does nothing and raises no event.
        if (amount != 0)
        {
            int oldAmount;
            if (collectibles.TryGetValue(id, out oldAmount))
            {
                // Counts clamp at zero, and an entry that reaches zero is removed. For example, 3
                // with −5 removes the id. A negative amount for an unknown id adds nothing, but
                // the event still fires.
                int newAmount = Mathf.Max(0, oldAmount + amount);
                if (newAmount > 0)
                {
                    collectibles[id] = newAmount;
                }
                else
                {
                    collectibles.Remove(id);
                }
            }
            else if (amount > 0)
            {
                collectibles.Add(id, amount);
            }
            OnCollectiblesChanged(id, amount);
        }
	}
}
