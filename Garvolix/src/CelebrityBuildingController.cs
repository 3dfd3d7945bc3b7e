/*
 * A celebrity residence that earns a periodic reward shown on a billboard. It cannot be stored,
 * and it cannot be upgraded while a reward waits to be collected. RefreshRewardBillboard follows
 * State.IsRewardCollectable, and a single coroutine timer refreshes the billboard once the next
 * reward falls due. State refreshes, collection taps and enabling restart the timer, and disabling
 * stops it. Collection goes through StateManager, which shows a tourist-limit warning on failure.
 * The zoning-bar overrides do nothing.
 */
using System.Collections;
using UnityEngine;

public class CelebrityBuildingController : ResidentialBuildingController
{
    /// <summary>
    /// The pending timer coroutine, or null when none is scheduled.
    /// </summary>
    private IEnumerator rewardBillboardRefresher;

    public new CelebrityBuildingState State
    {
        get
        {
            return (CelebrityBuildingState)state;
        }
    }

    public override bool IsStorable
    {
        get
        {
            return false;
        }
    }

    public override bool CanUpgrade
    {
        get
        {
            // Upgrading is blocked while a reward is waiting.
            return !State.IsRewardCollectable;
        }
    }

    protected override void InitObject(LevelObjectState objState)
    {
        base.InitObject(objState);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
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
            // Created with a z offset of -20 instead of the standard priority used by other reward
            // buildings.
            RewardBillboard billboard2 = RewardBillboard.Create(this, State.Profile.PeriodicReward, PeriodicRewardCollectionTap).WithZOffset(-20);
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
        StateManager.Instance.CollectCelebrityBuildingPeriodicReward(State, PeriodicRewardCollectionSuccess, PeriodicRewardCollectionFailure);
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
        // The warning is shown only if both the main HUD and the reward billboard are present.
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
        // A timer is scheduled only when a reward is possible but not yet collectable.
        if (!State.IsRewardCollectable && State.IsRewardPossible)
        {
            // Delay until the reward falls due, plus one. For example, last collected 500, period
            // 1200 and now 1650 give 51.
            float time = (float)((double)(State.LastTimeRewardCollected + State.Profile.PeriodicPeriod) - NanoTime.CurrentTime + 1.0);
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
        // Stops the timer on disable; OnEnable schedules it again.
        if (rewardBillboardRefresher != null)
        {
            StopCoroutine(rewardBillboardRefresher);
            rewardBillboardRefresher = null;
        }
    }

    /// <summary>
    /// Zoning-bar calls are ignored for this building.
    /// </summary>
    public override void AddZoningBar(int _defaultBarState = 0)
    {
    }

    public override void ResetZoningBar()
    {
    }

    public override void DestroyZoningBar()
    {
    }

    public override void SetZoningBarLevel(int zoningBonus)
    {
    }
}
