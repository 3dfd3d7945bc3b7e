using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

/// <summary>
/// The central handler for City Events, including their timeouts.
/// Provides accessor methods for other components to use.
/// </summary>
[System.Serializable]
public class CityEventManager : MonoBehaviour
{
    /// <summary>
    /// Saved events state in the game state
    /// </summary>
    private CityEventState state;

    /// <summary>
    /// Profile data
    /// </summary>
    private GameProfile gameProfile;

    /// <summary>
    /// List of available city events
    /// </summary>
    private List<CityEventProfile> profiles;

    /// <summary>
    /// Reference to state manager
    /// </summary>
    private StateManager stateManager;

    /// <summary>
    /// List of events that have timed out in between evaluation of states.
    /// </summary>
    private List<CityEventProfile> timeoutEvents = new List<CityEventProfile>();

    /// <summary>
    /// Accessor to get game controllers City Event Manager
    /// </summary>
    public static CityEventManager Instance
    {
        get
        {
            return GameController.Instance.CityEventManager;
        }
    }

    /// <summary>
    /// Create a new instance of City Event Manager and add it to the scene
    /// </summary>
    /// <param name="transform">Transform parent for the manager</param>
    /// <param name="sm">Save state</param>
    /// <param name="levelController">Level controller</param>
    /// <returns>Instance of CityEventManager attached to created game object</returns>
    public static CityEventManager Create(Transform transform, StateManager sm, LevelController levelController)
    {
        // The object is created before Initialize runs, so the component exists under the given
        // parent before it reads state or subscribes.
        var go = new GameObject("City Event Manager");
        CityEventManager cem = go.AddComponent<CityEventManager>();
        cem.transform.SetParent(transform, false);

        cem.Initialize(sm, levelController);

        return cem;
    }

    /// <summary>
    /// Initializes the City Events Manager
    /// </summary>
    /// <param name="sm"></param>
    /// <param name="levelController"></param>
    private void Initialize(StateManager sm, LevelController levelController)
    {
        stateManager = sm;
        // Holds the saved events object itself, so changes made through the state manager show up
        // here without reloading.
        this.state = sm.GameState.CityState.CityEvents;
        this.gameProfile = GameProfile.Instance;
        this.profiles = Utility.Cast<CityEventProfile>(gameProfile.GetAllProfiles<CityEventProfile>());

        // Subscribing lets events start as soon as the CityEvents feature unlocks mid-session
        // rather than on the next load.
        EventManager.Instance.Subscribe(
            EventSubscription.Create(GameEvent.FeatureLockChanged, FeatureUnlocked),
            false);
    }

    /// <summary>
    /// Initializes the City Events Manager. Is separated from initialization due to reasons of order of constructing objects.
    /// </summary>
    public void Init()
    {
        // Runs the first timeout and create pass; kept out of Initialize so it runs only once
        // other components exist.
        UpdateEvents();
    }

    /// <summary>
    /// Get the event for the given character ID.
    /// </summary>
    /// <param name="character">ID for character</param>
    /// <returns>City Event Data for the event, or null if none exists</returns>
    public CityEventData GetEventForCharacter(int character)
    {
        // Active events are searched before uncollected ones, so if a character has both, the
        // active event wins.
        foreach (KeyValuePair<int, CityEventData> p in state.ActiveEvents)
        {
            if (gameProfile.GetProfile<CityEventProfile>(p.Key).Assigner == character)
            {
                return p.Value;
            }
        }

        foreach (KeyValuePair<int, CityEventData> p in state.UncollectedEvents)
        {
            if (gameProfile.GetProfile<CityEventProfile>(p.Key).Assigner == character)
            {
                return p.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Listen to feature unlock to see when we have unlocked city events
    /// </summary>
    /// <param name="eventData"></param>
    private void FeatureUnlocked(EventData eventData)
    {
        // Only an unlock of CityEvents triggers a pass; a lock change or any other feature is
        // ignored.
        if (eventData.Get<Feature>("feature") == Feature.CityEvents && eventData.Get<bool>("status"))
        {
            UpdateEvents();
        }
    }

    /// <summary>
    /// Update events (can and should be called from outside custom code as well)
    /// 
    /// 1. Check if any events have timeed out and make sure we handle these properly
    /// 2. Check if we have the max amount of events available. If not, create a new
    ///    event to make sure we have this amount.
    /// </summary>
    public void UpdateEvents()
    {
        // Return directly if feature not unlocked
        if (!GameState.Instance.PlayerState.IsUnlocked(Feature.CityEvents))
        {
            return;
        }

        // TIMEOUT - We can not remove events in the foreach, so we need to check this first
        long ct = NanoTime.CurrentTime;

        // The list is reused between calls and must be emptied, or events that timed out earlier
        // would be timed out again.
        timeoutEvents.Clear();

        foreach (KeyValuePair<int, CityEventData> p in state.ActiveEvents)
        {
            // An event times out once its start time plus the timeout has passed; with start 1000
            // and timeout 3600, that happens at time 4600 or later.
            if (ct >= p.Value.StartTime + Parameters.Instance.CityEventTimeout())
            {
                timeoutEvents.Add(gameProfile.GetProfile<CityEventProfile>(p.Value.ProfileId));
            }
        }

        // Timeouts are applied after the scan because TimeoutEvent changes ActiveEvents, which
        // cannot be modified while it is being enumerated.
        foreach (CityEventProfile p in timeoutEvents)
        {
            TimeoutEvent(p);
        }

        // CREATE
        // Will attempt to create new events until we are at the correct amount or
        // StartNextEvent() returns false, meaning that no event is available at this moment.
        while (ShouldStartEvent())
        {
            // Stopping when no event can start avoids an endless loop while ShouldStartEvent still
            // returns true.
            if (!StartNextEvent(ct))
            {
                break;
            }
        }
    }

    /// <summary>
    /// Can we start a new event?
    /// </summary>
    /// <returns></returns>
    public bool ShouldStartEvent()
    {
        // Both limits must have room: fewer active events than the maximum and fewer started today
        // than the daily limit.
        return Parameters.Instance.MaximumCityEvents() > state.ActiveEvents.Count &&
            Parameters.Instance.DailyCityEventLimit() > state.EventsStartedToday;
    }

    /// <summary>
    /// Start the next event - first try a canceled event that has passed its
    /// cooldown period, otherwise check available events and pick a random one
    /// that is available
    /// </summary>
    /// <returns></returns>
    private bool StartNextEvent(long time)
    {
        // Check if we can restart a canceled event that has passed its cooling
        foreach (KeyValuePair<int, long> pair in state.CanceledEvents)
        {
            // If this event passed the cancel time, start it again
            if (time >= pair.Value + Parameters.Instance.CityEventCooldown())
            {
                // Returns straight away, so at most one canceled event restarts per call and the
                // dictionary is not enumerated after StartEvent may have changed it.
                StartEvent(gameProfile.GetProfile<CityEventProfile>(pair.Key));
                return true;
            }
        }

        // Check if we have room for an event - if so, create a new one
        List<CityEventProfile> availableEvents = new List<CityEventProfile>();
        for (int i = 0; i < profiles.Count; i++)
        {
            // A candidate must not be spent, must not be waiting on a cancel cooldown, and must
            // have its requirements met.
            if (!state.IsEventSpent(profiles[i].ProfileId) &&
                !state.CanceledEvents.ContainsKey(profiles[i].ProfileId) &&
                profiles[i].Requirements.IsFulfilled())
            {
                availableEvents.Add(profiles[i]);
            }
        }

        if (availableEvents.Count > 0)
        {
            StartEvent(Utility.Random<CityEventProfile>(availableEvents));
            return true;
        }

        // False tells UpdateEvents that nothing can start right now, which ends its loop.
        return false;
    }

    /// <summary>
    /// Start a given event
    /// </summary>
    /// <param name="profile"></param>
    public void StartEvent(CityEventProfile profile)
    {
        stateManager.StartCityEvent(profile);
    }

    /// <summary>
    /// Timeout a given event (done automatically when its time has passed -
    /// do not call from outside this class)
    /// </summary>
    /// <param name="profile"></param>
    public void TimeoutEvent(CityEventProfile profile)
    {
        stateManager.TimeoutEvent(profile);
    }

    /// <summary>
    /// Complete the city event
    /// </summary>
    /// <param name="profile"></param>
    /// <param name="option"></param>
    public void CompleteEvent(CityEventProfile profile, int option, System.Action onSuccess = null, System.Action onFailure = null)
    {
        // onSuccess is wrapped so a null callback can be passed without a null check in the state
        // manager.
        stateManager.CompleteCityEvent(profile, option, () =>
        {
            if (onSuccess != null)
            {
                onSuccess();
            }
        }, onFailure);
    }

    /// <summary>
    /// Collect the event reward from state
    /// </summary>
    /// <param name="profile"></param>
    public void CollectEventReward(CityEventProfile profile)
    {
        stateManager.CollectCityEvent(profile, null);
    }
}
