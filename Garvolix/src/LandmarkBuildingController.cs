/*
 * Keeps a tourist reward billboard on the landmark exactly while its state reports tourists as
 * collectable, and re-checks this on refresh, on enable and on power changes. Tapping the
 * billboard asks StateManager to collect, which plays a reward animation and a random landmark
 * sound on success or a HUD limit animation on failure. After a tap or an enable, a coroutine is
 * set to re-check when the collection period has passed, and OnDisable stops it.
 */
using UnityEngine;

using NanoUtils;
using System.Collections;

public class LandmarkBuildingController : BuildingController
{
    public LandmarkBuildingState State
    {
        get { return (LandmarkBuildingState)base.state; }
        set { base.state = value; }
    }

    // State related stuff
    public override void RefreshState()
    {
        base.RefreshState();
        RefreshTouristBillboard();
    }

    // Billboard stuff
    protected void RefreshTouristBillboard()
    {
        RewardBillboard billboard = GetBillboard<RewardBillboard>();
        // Creates the billboard only if none exists and closes it once collection is no longer
        // possible, so repeated refreshes never stack billboards.
        if (State.IsTouristsCollectable && billboard == null)
        {
            RewardBillboard tourists = RewardBillboard.Create(this, State.Profile.PeriodicReward, DailyTouristsCollectionTap).WithStandardPriority();
            MenuManager.Instance.BillboardManager.AddBillboardMenu(tourists);
        }
        else if (!State.IsTouristsCollectable && billboard != null)
        {
            billboard.Close();
        }
    }

    private void DailyTouristsCollectionTap()
    {
        StateManager.Instance.CollectDailyTourists(State, DailyTouristsCollectionSuccess, DailyTouristsCollectionFailure);
        // Runs right after the request is issued, without waiting for its callbacks.
        RefreshTouristBillboard();
        RefreshTheRewardBillboardRefresher();
    }

    private void DailyTouristsCollectionSuccess(ResourceDictionary reward)
    {
        AnimationData.Create(reward, GetBillboard<RewardBillboard>().ResourceLayout.GetViewportPositions()).Play();
        SoundManager.Instance.PlaySoundEffect(Utility.Random(Sound.LandmarkSounds));
    }

    private void DailyTouristsCollectionFailure()
    {
        HudMainMenu hudMenu = MenuManager.Instance.HudMenu as HudMainMenu;
        RewardBillboard billboard = GetBillboard<RewardBillboard>();
        // Needs both the main HUD and a live billboard; without either, the failure shows nothing.
        if (hudMenu != null && billboard != null)
        {
            hudMenu.AnimateInsufficientTouristLimit(billboard.transform, Vector3.up * billboard.RectTransform.rect.height);
        }
    }

    private IEnumerator rewardBillboardRefresher;
    private void RefreshTheRewardBillboardRefresher()
    {
        // Any earlier timer is stopped first, so only one re-check is pending.
        if (rewardBillboardRefresher != null)
        {
            StopCoroutine(rewardBillboardRefresher);
            rewardBillboardRefresher = null;
        }


        if (!State.IsTouristsCollectable && State.IsRewardPossible)
        {
            // Time left until the period ends, plus 1, e.g. collected at 1000 with period 3600 and
            // now 2000 gives 2601.
            float secondsRemaining = (float)
                (State.LastTimeTouristsCollected + State.Profile.PeriodicPeriod
                - NanoTime.CurrentTime + 1);

            rewardBillboardRefresher = Coroutine_SecondsDelay(() =>
            {
                RefreshTouristBillboard();
                rewardBillboardRefresher = null;
            }, secondsRemaining);
            StartCoroutine(rewardBillboardRefresher);
        }
    }


    // Animation related stuff
    protected override void OnPowerUp()
    {
        RefreshTouristBillboard();
    }

    protected override void OnPowerDown()
    {
        RefreshTouristBillboard();
    }


    // Overridden Controller stuff
    protected override void OnEnable()
    {
        // State is null before the controller is initialized, so an early enable only runs the
        // base.
        if (State != null)
        {
            RefreshTouristBillboard();
            RefreshTheRewardBillboardRefresher();
        }
        base.OnEnable();
    }

    private void OnDisable()
    {
        // Clearing the handle lets the next enable or tap start a fresh timer.
        if (rewardBillboardRefresher != null)
        {
            StopCoroutine(rewardBillboardRefresher);
            rewardBillboardRefresher = null;
        }
    }
}
