/*
 * A celebrity venue whose periodic tourist reward is timed by the airport's hotel-collection
 * timestamp rather than by its own state. A reward is collectable while the venue is powered and
 * the period since LastTimeHotelRewardCollected has passed. The reward size comes from the venue
 * level, or from the airport's completed orders once the final upgrade is reached. The billboard
 * and a single coroutine timer follow the same refresh cycle as the other reward buildings.
 * Tapping opens the venue menu unless an upgrade is in progress.
 */
using System.Collections;
using UnityEngine;

public class CelebrityVenueBuildingController : CityBuildingController
{
    /// <summary>
    /// Set in InitObject before base initialization; the collectability check and the timer read
    /// its hotel timestamp and order count.
    /// </summary>
    private AirportState airport;
    private IEnumerator rewardBillboardRefresher;

    public new CityBuildingState State
    {
        get
        {
            return (CityBuildingState)state;
        }
        set
        {
            state = value;
        }
    }

    protected override void HandleTap()
    {
        // A null Construction means no upgrade is in progress.
        if (State.Construction == null)
        {
            MenuManager.Instance.ShowMenu(VenueMenu.Create(this));
        }
        else
        {
            FloatingTextBillboard.CreateAsBillboard("Currently being upgraded!", MeshInfo.gameObject, GetTopPosition());
        }
    }

    protected override void InitObject(LevelObjectState objState)
    {
        airport = GameState.Instance.TasksState.Airport;
        base.InitObject(objState);
    }

    public override void RefreshState()
    {
        base.RefreshState();
        RefreshRewardBillboard();
        RefreshTheRewardBillboardRefresher();
    }

    public bool IsRewardCollectable()
    {
        // Example: powered, last collected 100 and period 50 make the reward collectable once the
        // current time passes 150. The comparison is strict, so exactly 150 is not yet enough.
        return State.IsPowered && airport.LastTimeHotelRewardCollected + Profile.PeriodicPeriod < NanoTime.CurrentTime;
    }

    public int GetPeriodicTourists()
    {
        int tourists = 0;
        // At the final upgrade, tourists scale with the airport's total completed orders; below
        // it, they scale with the venue level.
        if (State.GetCurrentUpgradeLevel().Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final)
        {
            tourists += Parameters.Instance.GetTouristRewardForCompletedStages(airport.TotalOrdersCompleted);
        }
        else
        {
            tourists += Parameters.Instance.GetTouristRewardForVenueLevel(State.Level);
        }
        return tourists;
    }

    public ResourceDictionary GetPeriodicReward()
    {
        int periodicTourists = GetPeriodicTourists();
        // Only the fifth amount is set, to the tourist count.
        return ResourceDictionary.Create(0, 0, 0, 0, periodicTourists);
    }

    private void RefreshRewardBillboard()
    {
        RewardBillboard billboard = GetBillboard<RewardBillboard>();
        if (IsRewardCollectable() && billboard == null)
        {
            RewardBillboard billboard2 = RewardBillboard.Create(this, GetPeriodicReward(), PeriodicRewardCollectionTap).WithStandardPriority();
            MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard2);
        }
        else if (!IsRewardCollectable() && billboard != null)
        {
            billboard.Close();
        }
    }

    private void PeriodicRewardCollectionTap()
    {
        // The billboard and timer are refreshed right after the collection call.
        StateManager.Instance.CollectCelebrityVenuePeriodicReward(this, PeriodicRewardCollectionSuccess, PeriodicRewardCollectionFailure);
        RefreshRewardBillboard();
        RefreshTheRewardBillboardRefresher();
    }

    private void PeriodicRewardCollectionSuccess(ResourceDictionary reward)
    {
        AnimationData.Create(reward, GetBillboard<RewardBillboard>().ResourceLayout.GetViewportPositions()).Play();
        SoundManager.Instance.PlaySoundEffect("mycity_collect_tourist");
    }

    private void PeriodicRewardCollectionFailure()
    {
        HudMainMenu hudMainMenu = MenuManager.Instance.HudMenu as HudMainMenu;
        RewardBillboard billboard = GetBillboard<RewardBillboard>();
        if (hudMainMenu != null && billboard != null)
        {
            hudMainMenu.AnimateInsufficientTouristLimit(billboard.transform, Vector3.up * billboard.RectTransform.rect.height);
        }
    }

    private void RefreshTheRewardBillboardRefresher()
    {
        if (rewardBillboardRefresher != null)
        {
            StopCoroutine(rewardBillboardRefresher);
            rewardBillboardRefresher = null;
        }
        // Scheduled whenever the reward is not collectable, including when the venue is unpowered.
        // In that case the delay can already be zero or negative.
        if (!IsRewardCollectable())
        {
            // Delay until the reward falls due, plus one. For example, last collected 100, period
            // 50 and now 120 give 31.
            float time = (float)((double)(airport.LastTimeHotelRewardCollected + State.Profile.PeriodicPeriod) - NanoTime.CurrentTime + 1.0);
            rewardBillboardRefresher = Coroutine_SecondsDelay(RefresherReset, time);
            StartCoroutine(rewardBillboardRefresher);
        }
    }

    private void RefresherReset()
    {
        RefreshRewardBillboard();
        // Cleared without rescheduling; the next tap or refresh schedules the following timer.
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
        if (State != null)
        {
            RefreshRewardBillboard();
            RefreshTheRewardBillboardRefresher();
        }
        base.OnEnable();
    }

    private void OnDisable()
    {
        if (rewardBillboardRefresher != null)
        {
            // Stops the timer on disable; OnEnable schedules it again.
            StopCoroutine(rewardBillboardRefresher);
            rewardBillboardRefresher = null;
        }
    }
}
