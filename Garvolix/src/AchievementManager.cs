/*
 * Tracks player progress on multi-level achievements, shows a popup when a level is finished,
 * unlocks the matching Google Play Games achievements and lights the mansion star while any reward
 * waits to be collected. The constructor loads the saved achievements, and Init then subscribes to
 * the game events the levels need and sets the star. Each received event refreshes the measured
 * "Have" levels, adds to counted levels whose parameters match, and then re-checks completion,
 * social unlocks and the star. SetMansion does the same refresh without popups once the mansion
 * exists, and Collect hands rewards to the StateManager.
 */
using System;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;

[Serializable]
public class AchievementManager : IEventListener {
    /// <summary>
    /// A snapshot of the loaded achievement values taken in the constructor; all progress updates
    /// write into these objects' Progress arrays.
    /// </summary>
    private List<AchievementData> achievements;
    
    /// <summary>
    /// Null until SetMansion is called, so star updates before that do nothing.
    /// </summary>
    private CEOMansionBuildingController mansion;
    
    private StateManager stateManager;

    private static NanoLog logger = NanoLog.CreateLogger("Achievements", new Color(1f, 0.75f, 0.21f));

    /// <summary>
    /// Level events that describe a current amount rather than something that happened; their
    /// progress is read from game state in UpdateProgress and is never added to from event data.
    /// </summary>
    private static readonly GameEvent[] PASSIVE_ACTIONS = new GameEvent[]  {
        GameEvent.HaveBuildings,

        GameEvent.HaveResidents,
        GameEvent.HaveTourists,
    };
    
    public static AchievementManager Instance { get { return GameController.Instance.AchievementManager; } }
    
    /// <summary>
    /// Filled by InitializeListeners before the manager registers itself with EventManager;
    /// GetSubscriptions hands out this same list.
    /// </summary>
    private readonly List<EventSubscription> subscriptions = new List<EventSubscription>();

    public AchievementManager(StateManager sm) {
        this.stateManager = sm;

        // The achievements must be loaded before their values are copied on the next line.
        sm.GameState.TasksState.LoadAchievements();
        achievements = new List<AchievementData>(sm.GameState.TasksState.Achievements.Values);
    }

    public void Init() {

        InitializeListeners();

        // Runs after the listeners are set up so the star shows any reward already ready to
        // collect.
        UpdateBuildingController();
    }

    public void Clean() {
        EventManager.Instance.Unsubscribe(this);
    }

    public List<EventSubscription> GetSubscriptions() {
        return subscriptions;
    }

    /// <summary>
    /// Step events can repeat across achievements, but each raised event is subscribed only once.
    /// </summary>
    private void InitializeListeners() {
        // Holds each distinct raised event once, so three levels using HaveBuildings produce a
        // single BuildingConstructionStarted subscription.
        List<GameEvent> actions = new List<GameEvent>();

        foreach (AchievementData data in achievements) {
            foreach (AchievementStep step in data.Profile.Levels) {
                GameEvent realEvent = RealEventForEvent(step.Event);
                if (!actions.Contains(realEvent)) {
                    actions.Add(realEvent);
                }
            }
        }

        foreach (GameEvent action in actions) {
            subscriptions.Add(EventSubscription.Create(RealEventForEvent(action), EventReceived, stateManager));
        }

        EventManager.Instance.Subscribe(this);
    }
    
    /// <summary>
    /// Maps each passive event to the event raised when that amount can change; every other event
    /// is returned as it is.
    /// </summary>
    private GameEvent RealEventForEvent(GameEvent ge) {
        if (IsPassive(ge)) {
            switch (ge) {
                case GameEvent.HaveBuildings:   return GameEvent.BuildingConstructionStarted;
                case GameEvent.HaveTourists:    return GameEvent.TouristsChanged;
                case GameEvent.HaveResidents:   return GameEvent.ResidentsChanged;
            }
        }

        return ge;
    }

    /// <summary>
    /// Raises measured progress on every level not yet reached, then checks completion and pushes
    /// all done levels to Google Play Games; no popups are shown here.
    /// </summary>
    public void UpdateAchievements() {
        foreach (AchievementData achievement in achievements) {

            for (int i = achievement.Level; i < achievement.Profile.Levels.Count; i++) {
                UpdateProgress(achievement, i);
            }

            achievement.CheckForCompletion();
        }

        UpdateSocial();
    }

    /// <summary>
    /// For each achievement, every level from its current Level onward is first refreshed from game
    /// state and then, if its event matches, checked against the event's parameters. At most one
    /// popup is queued per achievement per event, even when several of its levels finish together.
    /// </summary>
    private void EventReceived(EventData eventData) {
        AchievementData achToShow = null;

        for (int i = 0; i < achievements.Count; i++) {
            for (int j = achievements[i].Level; j < achievements[i].Profile.Levels.Count; j++) {
                bool changed = UpdateProgress(achievements[i], j);

                if (achievements[i].Profile.Levels[j].Event == eventData.Type) {
                    bool checks_out = true;

                    // Every parameter except "amount" must match the event data: "automatic" is
                    // read as a bool and compared with value != 0, "objectType" is compared as its
                    // enum's int, and any other key as an int.
                    foreach (KeyValuePair<string, int> keyValuePair in achievements[i].Profile.Levels[j].Parameters) {
                        if (keyValuePair.Key == "automatic") {
                            if (eventData.Get<bool>(keyValuePair.Key) != (keyValuePair.Value != 0)) {
                                checks_out = false;
                                break;
                            }
                        }
                        else if (keyValuePair.Key == "objectType") {
                            if ((int)eventData.Get<LevelObjectProfile.ObjectType>(keyValuePair.Key) != keyValuePair.Value) {
                                checks_out = false;
                                break;
                            }
                        }
                        else if (keyValuePair.Key != "amount") {
                            if (eventData.Get<int>(keyValuePair.Key) != keyValuePair.Value) {
                                checks_out = false;
                                break;
                            }
                        }
                    }

                    if (checks_out) {
                        // Events without an "amount" count as 1; for example, progress 3, event
                        // amount 4 and level Amount 5 give Mathf.Min(7, 5) = 5.
                        int amount = eventData.Get<int>("amount", 1);

                        if (amount > 0 && achievements[i].Progress[j] < achievements[i].Profile.Levels[j].Amount && !IsPassive(achievements[i].Profile.Levels[j].Event)) {
                            achievements[i].Progress[j] = Mathf.Min(achievements[i].Progress[j] + amount, achievements[i].Profile.Levels[j].Amount);

                            changed = true;
                        }
                    }
                }

                // A level counts as newly done only when this pass raised its progress, so an
                // already finished level does not show its popup again.
                if (changed && achievements[i].IsLevelProgressDone(j)) {
                    achToShow = achievements[i];
                }
            }

            achievements[i].CheckForCompletion();
            
            // Does nothing when achToShow is null; otherwise every done level of that achievement
            // is sent to the social platform.
            UpdateSocialAchievement(achToShow);

            if (achToShow != null) {
                MenuManager.Instance.ShowMenu(AchievementPopup.CreateWithAchievement(achToShow), MenuManager.MenuDisplayMode.Queued);

                // Cleared so the next achievement in the loop starts without a pending popup.
                achToShow = null;
            }
        }

        UpdateBuildingController();
    }
    
    /// <summary>
    /// Sends an unlock request for every level of the achievement that is done, including levels
    /// unlocked earlier; steps already unlocked on the server are skipped in
    /// UpdateSocialAchievementStep.
    /// </summary>
    private void UpdateSocialAchievement(AchievementData achievement) {
        if (achievement != null) {
            List<int> stepsDone = new List<int>();

            for (int i = 0; i < achievement.Profile.Levels.Count; i++) {
                if (achievement.IsLevelProgressDone(i)) {
                    stepsDone.Add(i);

                    UpdateSocialAchievementStep(achievement, i);
                }
            }
        }
    }

    private void UpdateSocialAchievementStep(AchievementData achievement, int step) {
        logger.I("Processing step {1} of achievement {0}", achievement.Profile.Name, step);
        
        string     gpgId  = achievement.Profile.Levels[step].GooglePlayGamesAchievementId;
        // Nothing is sent when the active social platform is not Google Play Games.
        PlayGamesPlatform plat = Social.Active as PlayGamesPlatform;
        if (plat == null) {
            return;
        }
        // Looks up the achievement by the level's configured id; a null result means the id is not
        // known to the platform and is only logged.
        GooglePlayGames.BasicApi.Achievement compAch = plat.GetAchievement(gpgId);
        
        logger.I("GPG achievement with id {0} exists? {1}", gpgId, compAch != null);
        
        if ( compAch != null ) {
            logger.I("GPG Achievement {0}[{1}] fetched.", compAch.Name, gpgId);
            
            if (!compAch.IsUnlocked) {
                // The unlock runs asynchronously and its result is only logged.
                plat.UnlockAchievement(gpgId, result => logger.I("GPG Achievement {0} unlocked -> {1}", gpgId, result));
            }
        }
        else {
            logger.E("GPG Achievement with id {0} cannot be fetched from GPG servers.", gpgId);
        }
    }

    private void UpdateSocial() {
        logger.I("Updating all achievements for social...");

        for (int i = 0; i < achievements.Count; i++) {
            UpdateSocialAchievement(achievements[i]);
        }
    }

    private bool IsPassive(GameEvent action) {
        return Array.IndexOf(PASSIVE_ACTIONS, action) >= 0;
    }

    /// <summary>
    /// Progress can only rise: the clamp uses the current progress as its floor and the level
    /// Amount as its ceiling. Counted levels get newValue 0 and so keep their value; a passive
    /// level with 120 residents, progress 80 and Amount 100 becomes 100. Returns whether progress
    /// increased.
    /// </summary>
    private bool UpdateProgress(AchievementData data, int index) {
        int prev = data.Progress[index];
        int newValue = 0;

        if (Array.IndexOf(PASSIVE_ACTIONS, data.Profile.Levels[index].Event) >= 0) {
            switch (data.Profile.Levels[index].Event) {
                case GameEvent.HaveResidents: {
                    newValue = stateManager.GameState.CityState.Residents;
                }
                break;

                case GameEvent.HaveTourists: {
                    newValue = stateManager.GameState.CityState.LimitedTourists;
                }
                break;

                case GameEvent.HaveBuildings: {
                    // Only the first key found among objectType, profileId and baseProfileId picks
                    // the count; a HaveBuildings level with none of them stays at newValue 0,
                    // which leaves progress unchanged.
                    if (data.Profile.Levels[index].Parameters.ContainsKey("objectType")) {
                        newValue = stateManager.GameState.LevelState.AmountOfBuildingsWithObjectType((LevelObjectProfile.ObjectType)(data.Profile.Levels[index].Parameters["objectType"]));
                    }
                    else if (data.Profile.Levels[index].Parameters.ContainsKey("profileId")) {
                        newValue = stateManager.GameState.LevelState.AmountOfLevelObjectsWithProfileId(data.Profile.Levels[index].Parameters["profileId"]);
                    }
                    else if (data.Profile.Levels[index].Parameters.ContainsKey("baseProfileId")) {
                        newValue = stateManager.GameState.LevelState.AmountOfBuildingsWithBaseProfileId(data.Profile.Levels[index].Parameters["baseProfileId"]);
                    }
                }
                break;
            }
        }

        data.Progress[index] = Mathf.Clamp(newValue, data.Progress[index], data.Profile.Levels[index].Amount);

        return data.Progress[index] > prev;
    }

    /// <summary>
    /// Rewards are paid only for achievements this manager holds; any other achievement yields a
    /// null reward. The star is refreshed afterwards because collecting can change the phase.
    /// </summary>
    public void Collect(AchievementData achievement, out ResourceDictionary reward) {
        if (achievements.Contains(achievement)) {
            stateManager.CollectAchievementReward(achievement, out reward);
        }
        else {
            reward = null;
        }
        
        UpdateBuildingController();
    }

    /// <summary>
    /// Measured progress is refreshed before the star is set so that the star reflects rewards
    /// earned while no mansion was attached.
    /// </summary>
    public void SetMansion(CEOMansionBuildingController _mansion) {
        mansion = _mansion;

        UpdateAchievements();
        UpdateBuildingController();
    }

    /// <summary>
    /// The star is on when at least one achievement is in the ReadyToCollect phase.
    /// </summary>
    private void UpdateBuildingController() {
        if (mansion != null) {
            bool mansionActive = false;

            for (int i = 0; i < achievements.Count; i++) {
                if (achievements[i].AchievementPhase == AchievementPhase.ReadyToCollect) {
                    mansionActive = true;

                    break;
                }
            }

            mansion.SetStarActive(mansionActive);
        }
    }
}
