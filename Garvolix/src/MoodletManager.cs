/*
 * Keeps two kinds of state in step: the per-house event subscriptions in moodletSubscriptions and
 * the single pending scheduler entry in appearanceEnum. Init must run first. It re-subscribes
 * every unsatisfied moodlet restored from saved state, registers the manager's own two listeners
 * and starts the appearance loop. Clean undoes all three. The loop is CheckForNewMoodlet
 * scheduling itself again through NanoScheduler, and it is also run early when a reward is
 * collected or the feature unlocks. Satisfying a moodlet drops its subscriptions and refreshes the
 * house's billboard when a level is loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Gives residents moodlets and satisfies them. A new moodlet appears on a random house once the
/// appearance delay has passed since the last one, while fewer than the appearance limit are
/// running; each running moodlet listens to the events its requirement names and is satisfied
/// when one of them fulfils it. Changes go through StateManager (AddMoodlet, SatisfyMoodlet).
/// </summary>
public class MoodletManager : IEventListener
{
    private readonly StateManager stateManager;
    private readonly GameState gameState;

    /// <summary>
    /// Subscriptions of the running moodlets, by the building's object id.
    /// </summary>
    private readonly Dictionary<long, List<EventSubscription>> moodletSubscriptions = new Dictionary<long, List<EventSubscription>>();

    /// <summary>
    /// The one pending appearance check; it is stopped before a new one is scheduled, so at most
    /// one is pending.
    /// </summary>
    private IEnumerator appearanceEnum;

    public MoodletManager(StateManager sm)
    {
        stateManager = sm;
        gameState = sm.GameState;
    }

    public void Init()
    {
        foreach (ResidentialBuildingState building in gameState.LevelState.GetAllLevelObjectsWithType<ResidentialBuildingState>())
        {
            // Satisfied moodlets only wait for their reward to be collected and need no event
            // listeners.
            if (building.Moodlet != null && !building.Moodlet.IsSatisfied)
                SubscribeMoodlet(building);
        }

        EventManager.Instance.Subscribe(this);
        // Adds a moodlet at once if the delay already passed while the game was closed, and
        // otherwise schedules the check for when it will pass.
        CheckForNewMoodlet();
    }

    public void Clean()
    {
        EventManager.Instance.Unsubscribe(this);
        foreach (List<EventSubscription> subs in moodletSubscriptions.Values)
        {
            foreach (EventSubscription sub in subs)
                EventManager.Instance.Unsubscribe(sub);
        }
        moodletSubscriptions.Clear();

        if (appearanceEnum != null)
        {
            NanoScheduler.Instance.StopCoroutine(appearanceEnum);
            appearanceEnum = null;
        }
    }

    /// <summary>
    /// The house with the default (tutorial) moodlet. When none has it, the default moodlet is given
    /// to the first house without a moodlet. Null when there is no such house.
    /// </summary>
    public ResidentialBuildingState GetTutorialMoodlet()
    {
        int defaultId = Parameters.Instance.GetDefaultMoodletId();
        List<ResidentialBuildingState> buildings = gameState.LevelState.GetAllLevelObjectsWithType<ResidentialBuildingState>();
        foreach (ResidentialBuildingState building in buildings)
        {
            // A default moodlet already given, satisfied or not, is returned as it is, so repeated
            // calls find the same house.
            if (building.Moodlet != null && building.Moodlet.Profile.ProfileId == defaultId)
                return building;
        }

        MoodletProfile profile = GameProfile.Instance.GetProfile<MoodletProfile>(defaultId);
        if (profile == null)
            return null;

        foreach (ResidentialBuildingState building in buildings)
        {
            if (building.Moodlet == null)
            {
                // AddMoodlet also subscribes the new moodlet and shows its billboard with the
                // pop-in.
                AddMoodlet(building, profile);
                return building;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds one moodlet when the feature is unlocked, the limit allows and the delay since the last
    /// one has passed, then schedules the next check.
    /// </summary>
    private void CheckForNewMoodlet()
    {
        // Event handlers can call this while a check is pending; stopping it first keeps a single
        // pending check.
        if (appearanceEnum != null)
        {
            NanoScheduler.Instance.StopCoroutine(appearanceEnum);
            appearanceEnum = null;
        }

        // Returns without scheduling anything; OnFeatureLockChanged starts the loop again when the
        // feature unlocks.
        if (!gameState.PlayerState.IsUnlocked(Feature.Moodlets))
            return;

        long now = NanoTime.CurrentTime;
        // Example: with the last start at 1000, a delay of 600 and now at 1300, nextTime is 1600,
        // so nothing is added and the check runs again 300 seconds later.
        long nextTime = gameState.CityState.LastMoodletStartTime + Parameters.Instance.MoodletAppearanceDelay();

        if (now >= nextTime)
        {
            List<ResidentialBuildingState> free = new List<ResidentialBuildingState>();
            int running = 0;
            foreach (ResidentialBuildingState building in gameState.LevelState.GetAllLevelObjectsWithType<ResidentialBuildingState>())
            {
                if (building.Moodlet != null)
                    running++;
                else
                    free.Add(building);
            }

            // Houses with a moodlet count toward the limit whether it is satisfied or not.
            if (running < Parameters.Instance.MoodletAppearanceLimit() && free.Count > 0)
            {
                ResidentialBuildingState building = free[UnityEngine.Random.Range(0, free.Count)];
                MoodletProfile profile = PickMoodletFor(building);
                if (profile != null)
                    AddMoodlet(building, profile);
            }
            // The start time is read again because adding a moodlet through StateManager may have
            // moved it. Example: with a delay of 600, now at 2000 and an unchanged last start of
            // 1000, 1600 is not after now, so the next check is at 2600.
            nextTime = gameState.CityState.LastMoodletStartTime + Parameters.Instance.MoodletAppearanceDelay();
            if (nextTime <= now)
                nextTime = now + Parameters.Instance.MoodletAppearanceDelay();
        }

        appearanceEnum = NanoScheduler.ScheduleIn(CheckForNewMoodlet, nextTime - now);
    }

    /// <summary>
    /// A random moodlet, other than the default one, whose requirement the house can still fulfil.
    /// </summary>
    private MoodletProfile PickMoodletFor(ResidentialBuildingState building)
    {
        int defaultId = Parameters.Instance.GetDefaultMoodletId();
        // Built without event data, so fulfilment is judged on the house and game state alone.
        MoodletDataSource data = MoodletDataSource.Create(gameState, null, building.ObjectId);
        List<MoodletProfile> candidates = new List<MoodletProfile>();
        foreach (MoodletProfile profile in GameProfile.Instance.GetAllProfiles<MoodletProfile>())
        {
            if (profile.ProfileId != defaultId && profile.Effect != null && profile.Effect.IsFulfillable(data))
                candidates.Add(profile);
        }
        if (candidates.Count == 0)
            return null;
        // When no profile fits, no moodlet appears this round and the next check still runs after
        // the delay.
        return candidates[UnityEngine.Random.Range(0, candidates.Count)];
    }

    private void AddMoodlet(ResidentialBuildingState building, MoodletProfile profile)
    {
        stateManager.AddMoodlet(building, profile, null);
        // Subscribes and shows the billboard only when StateManager actually put this profile on
        // the house.
        if (building.Moodlet != null && building.Moodlet.Profile == profile)
        {
            SubscribeMoodlet(building);
            RefreshBillboard(building, true);
        }
    }

    private void SubscribeMoodlet(ResidentialBuildingState building)
    {
        // Drops any earlier subscriptions of the house first, so subscribing again never leaves
        // duplicate listeners.
        UnsubscribeMoodlet(building.ObjectId);
        // A moodlet without an effect gets no listeners, so no event can satisfy it.
        if (building.Moodlet.Profile.Effect == null)
            return;

        List<EventSubscription> subs = new List<EventSubscription>();
        foreach (KeyValuePair<GameEvent, Func<MoodletDataSource, bool>> pair in building.Moodlet.Profile.Effect.GetSubs(building.Moodlet))
        {
            Func<MoodletDataSource, bool> check = pair.Value;
            // Each lambda carries the building and its own check, so OnMoodletEvent knows which
            // house and requirement the event is for.
            EventSubscription sub = EventSubscription.Create(pair.Key, data => OnMoodletEvent(building, check, data));
            subs.Add(sub);
            EventManager.Instance.Subscribe(sub);
        }
        // Keyed by object id, so UnsubscribeMoodlet and the reward event can find the
        // subscriptions from the id alone.
        moodletSubscriptions[building.ObjectId] = subs;
    }

    private void UnsubscribeMoodlet(long objectId)
    {
        List<EventSubscription> subs;
        if (moodletSubscriptions.TryGetValue(objectId, out subs))
        {
            foreach (EventSubscription sub in subs)
                EventManager.Instance.Unsubscribe(sub);
            moodletSubscriptions.Remove(objectId);
        }
    }

    private void OnMoodletEvent(ResidentialBuildingState building, Func<MoodletDataSource, bool> check, EventData data)
    {
        // A listener that outlived its moodlet, for example one already satisfied by another
        // event, removes all of the house's listeners and does nothing else.
        if (building.Moodlet == null || building.Moodlet.IsSatisfied)
        {
            UnsubscribeMoodlet(building.ObjectId);
            return;
        }

        if (check(MoodletDataSource.Create(gameState, data, building.ObjectId)))
        {
            // Listeners are dropped before the state changes, so further events cannot reach this
            // moodlet again.
            UnsubscribeMoodlet(building.ObjectId);
            stateManager.SatisfyMoodlet(building);
            RefreshBillboard(building);
        }
    }

    private void OnMoodletRewardCollected(EventData data)
    {
        long objectId = data.Get<long>("objectId");
        // Does nothing when satisfying has already removed the house's subscriptions.
        UnsubscribeMoodlet(objectId);
        ResidentialBuildingState building = gameState.LevelState.GetLevelObject(objectId) as ResidentialBuildingState;
        if (building != null)
            RefreshBillboard(building);
        // Runs the appearance check at once instead of waiting, and this replaces the pending
        // scheduled check.
        CheckForNewMoodlet();
    }

    private void OnFeatureLockChanged(EventData data)
    {
        // Only an unlock of Moodlets restarts the loop; a lock leaves the pending check, which
        // then returns without scheduling another.
        if (data.Get<Feature>("feature") == Feature.Moodlets && data.Get<bool>("status"))
            CheckForNewMoodlet();
    }

    /// <summary>
    /// isAdd tells the house that the moodlet is new, so its billboard plays the pop-in. Refreshes
    /// after satisfying or collecting pass false. Outside a loaded level, where there is no
    /// LevelController, the state still changes but no billboard is touched.
    /// </summary>
    private static void RefreshBillboard(ResidentialBuildingState building, bool isAdd = false)
    {
        if (LevelController.Instance == null)
            return;

        ResidentialBuildingController controller = LevelController.Instance.Grid.GetLevelObjectWithObjectId(building.ObjectId) as ResidentialBuildingController;
        if (controller != null)
            controller.RefreshMoodletBillboard(isAdd);
    }

    /// <summary>
    /// Registered by Init through EventManager.Subscribe(this) and removed by Clean.
    /// </summary>
    public List<EventSubscription> GetSubscriptions()
    {
        return new List<EventSubscription>() {
            EventSubscription.Create(GameEvent.MoodletRewardCollected, OnMoodletRewardCollected),
            EventSubscription.Create(GameEvent.FeatureLockChanged, OnFeatureLockChanged),
        };
    }
}
