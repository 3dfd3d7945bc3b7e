/*
 * Checks the daily reward when the intro animation finishes for the first time. It works out
 * whether the reward is not ready, ready or expired by comparing the calendar date of the last
 * collection with today. An expired reward resets the cycle, and both ready and expired cases
 * record missed days and queue the reward menu. dayDifference is set by GetDailyRewardStatus or by
 * the reset, and CurrentDay depends on it, so CurrentDay is meaningful only after Update has run.
 */
using UnityEngine;
using System.Collections.Generic;


public class DailyRewardManager
{
    private enum DailyRewardStatus
    {
        NotReady,
        Ready,
        Expired,
    }

    public static DailyRewardManager Instance
    {
        get { return GameController.Instance.DailyRewardManager; }
    }

    public int CurrentDay
    {
        // Example: Counter 3 and a collection yesterday give dayDifference 1, so CurrentDay is 4.
        get { return this.playerState.DailyRewardData.Counter + this.dayDifference; }
    }

    private PlayerState playerState;
    private StateManager stateManager;
    private int dayDifference;


    public DailyRewardManager(StateManager sm)
    {
        this.stateManager = sm;
        playerState = sm.GameState.PlayerState;

        EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.IntroAnimationFinished, GameOpened), false);
    }


    public void Clean()
    {
        EventManager.Instance.Unsubscribe(EventSubscription.Create(GameEvent.IntroAnimationFinished, GameOpened));
    }


    private void GameOpened(EventData eventData)
    {
        // Only the first finish of the intro animation triggers a check.
        bool first = eventData.Get<bool>("isFirst");

        if (first)
            this.Update();
    }


    public void Update()
    {
        // Nothing happens while the feature is locked or when the status is NotReady.
        if (playerState.IsUnlocked(Feature.DailyRewards))
        {
            switch (GetDailyRewardStatus())
            {
                case DailyRewardStatus.Ready:
                    this.PrepareReward();
                    break;

                case DailyRewardStatus.Expired:
                    this.ExpireReward();
                    break;
            }
        }
    }


    private void PrepareReward()
    {
        this.MissReward();

        // RefreshRewardObjects runs before the menu is built, so the menu receives a generated
        // reward list.
        MenuManager.Instance.ShowMenu(DailyRewardMenu.Create(this.RefreshRewardObjects()), MenuManager.MenuDisplayMode.Queued);
    }

    //Updates status for current player if days missed
    private void MissReward()
    {
        // Marks days from Counter+1 up to, but not including, CurrentDay. With Counter 4 and
        // dayDifference 1, CurrentDay is 5 and the loop runs no iterations.
        int dayToUpdate = playerState.DailyRewardData.Counter + 1;
        for (int i = dayToUpdate; i < CurrentDay; i++)
        {
            stateManager.MissDailyReward(GetRewardForDay(i));
        }
    }


    private void ExpireReward()
    {
        ResetDailyRewards();
        PrepareReward();
    }

    //resets daily rewards
    private void ResetDailyRewards()
    {
        // The modifier is fixed from the player's level at the moment of the reset.
        playerState.DailyRewardData.Modifier = this.GetCurrentModifier();
        playerState.DailyRewardData.Counter = 0;
        playerState.DailyRewardData.LastCollectedTime = 0;
        playerState.DailyRewardData.Rewards = new List<DailyRewardObject>();
        playerState.DailyRewardData.BuildingCounter = 0;
        this.dayDifference = 1;
    }


    public List<DailyRewardObject> RefreshRewardObjects()
    {
        int daysInCycle = Parameters.Instance.GetDailyRewardCycleNumber();
        // This is the first day of the cycle that contains Counter. With 7 days per cycle, Counter
        // 6 gives 1, while Counter 7 or 9 gives 8. Rewards are regenerated when the list is empty
        // or starts before that day.
        int dayToRefresh = Mathf.FloorToInt((float)playerState.DailyRewardData.Counter / daysInCycle) * daysInCycle + 1;

        if (playerState.DailyRewardData.Rewards.Count == 0 || playerState.DailyRewardData.Rewards[0].Day < dayToRefresh)
            stateManager.GenerateDailyRewards(dayToRefresh, this.GetCurrentModifier());

        return playerState.DailyRewardData.Rewards;
    }


    public DailyRewardObject GetRewardForDay(int day)
    {
        // Linear search by Day. It returns null when no reward exists for that day.
        for (int i = 0; i < playerState.DailyRewardData.Rewards.Count; i++)
        {
            if (playerState.DailyRewardData.Rewards[i].Day == day)
                return playerState.DailyRewardData.Rewards[i];
        }

        return null;
    }


    public double GetCurrentModifier()
    {
        // Level is capped at 45, so level 10 gives 2.0 and level 60 gives 9.0.
        return Mathf.Min(playerState.Level, 45) * 0.2;
    }


    private DailyRewardStatus GetDailyRewardStatus()
    {
        //has not collected a reward yet
        if (playerState.DailyRewardData.LastCollectedTime == 0)
        {
            // A player who has never collected starts at day 1: Counter 0 plus dayDifference 1.
            playerState.DailyRewardData.Counter = 0;
            this.dayDifference = 1;
            return DailyRewardStatus.Ready;
        }

        // Whole calendar dates are compared, not elapsed hours. A collection at 23:50 and a check
        // at 00:10 on the next date count as one day apart.
        System.DateTime nowDate = NanoTime.ConvertSecondsToDateTime(NanoTime.CurrentTime).Date;
        System.DateTime lastCollectDate = NanoTime.ConvertSecondsToDateTime(playerState.DailyRewardData.LastCollectedTime).Date;

        System.TimeSpan timeDifference = nowDate - lastCollectDate;
        // Any difference other than 0 or 1, including a negative one when the clock is behind the
        // last collection, falls through to Expired.
        this.dayDifference = timeDifference.Days;

        //just collected reward
        if (this.dayDifference == 0)
            return DailyRewardStatus.NotReady;
        else if (this.dayDifference == 1)
            return DailyRewardStatus.Ready;
        else
            return DailyRewardStatus.Expired;
    }
}
