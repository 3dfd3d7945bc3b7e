/*
 * Shows a periodic-reward billboard on a business decoration and keeps it in step with the clock.
 * RefreshRewardBillboard adds or closes the billboard from State.IsRewardCollectable. A single
 * stored coroutine waits until the next reward is due and then refreshes the billboard once. State
 * refreshes, collection taps and enabling all restart that timer, and disabling stops it.
 */
using System.Collections;
using UnityEngine;

public class BusinessDecoBuildingController : BuildingController
{
    /// <summary>
    /// The pending timer coroutine, or null when none is scheduled. It is stopped before it is
    /// replaced, so at most one runs.
    /// </summary>
    private IEnumerator rewardBillboardRefresher;

    public new BusinessDecoBuildingState State
    {
        get
        {
            return (BusinessDecoBuildingState)state;
        }
        set
        {
            state = value;
        }
    }

    public override void RefreshState()
    {
        base.RefreshState();
        RefreshRewardBillboard();
        RefreshTheRewardBillboardRefresher();
    }

    private void RefreshRewardBillboard()
    {
        RewardBillboard billboard = GetBillboard<RewardBillboard>();
        if (State.IsRewardCollectable && billboard == null)
        {
            RewardBillboard billboard2 = RewardBillboard.Create(this, State.Profile.PeriodicReward, PeriodicRewardCollectionTap).WithStandardPriority();
            MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard2);
        }
        else if (!State.IsRewardCollectable && billboard != null)
        {
            billboard.Close();
        }
    }

    private void PeriodicRewardCollectionTap()
    {
        // The billboard and timer are refreshed right after the collection call.
        StateManager.Instance.CollectPeriodicReward(State, PeriodicRewardCollectionSuccess);
        RefreshRewardBillboard();
        RefreshTheRewardBillboardRefresher();
    }

    private void PeriodicRewardCollectionSuccess(ResourceDictionary reward)
    {
        AnimationData.Create(reward, GetBillboard<RewardBillboard>().ResourceLayout.GetViewportPositions()).Play();
        SoundManager.Instance.PlaySoundEffect("sold_collect_money");
    }

    private void RefreshTheRewardBillboardRefresher()
    {
        if (rewardBillboardRefresher != null)
        {
            StopCoroutine(rewardBillboardRefresher);
            rewardBillboardRefresher = null;
        }
        // A timer is scheduled only when a reward is possible but not yet collectable.
        if (!State.IsRewardCollectable && State.IsRewardPossible)
        {
            // Delay until the reward falls due, plus one, so the refresh lands after the due time.
            // For example, last collected 1000, period 3600 and now 4000 give 601.
            float time = (float)((double)(State.LastTimeRewardCollected + State.Profile.PeriodicPeriod) - NanoTime.CurrentTime + 1.0);
            rewardBillboardRefresher = Coroutine_SecondsDelay(RefresherReset, time);
            StartCoroutine(rewardBillboardRefresher);
        }
    }

    private void RefresherReset()
    {
        RefreshRewardBillboard();
        // Cleared without rescheduling; the next collection tap or refresh schedules the following
        // timer.
        rewardBillboardRefresher = null;
    }

    protected override void OnPowerUp()
    {
        RefreshRewardBillboard();
    }

    protected override void OnPowerDown()
    {
        RefreshRewardBillboard();
    }

    protected override void OnEnable()
    {
        // Skipped while State is still null.
        if (State != null)
        {
            RefreshRewardBillboard();
            RefreshTheRewardBillboardRefresher();
        }
        base.OnEnable();
    }

    /// <summary>
    /// Stops the timer on disable; OnEnable schedules it again.
    /// </summary>
    private void OnDisable()
    {
        if (rewardBillboardRefresher != null)
        {
            StopCoroutine(rewardBillboardRefresher);
            rewardBillboardRefresher = null;
        }
    }
}
