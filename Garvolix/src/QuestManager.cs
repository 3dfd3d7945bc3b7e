/*
 * Tracks the player's quests by subscribing to every game event, feeding each event to in-progress
 * quests, then re-checking completion and timeouts and unlocking new quests from the quest
 * profiles. Quest data lives in the tasks state taken from the state manager. Completing, linking,
 * skipping and renewing quests go through the state manager. This class drives the UI side: quest
 * billboards on linked buildings, the HUD quest button and the advisor menu. Building links and
 * the advisor menu are skipped until the first intro-animation event marks the level as loaded.
 * Static events let other code react to quests starting, progressing or completing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestManager : IEventListener
{
    /// <summary>
    /// Event types after which ActionCompleted also asks UpdateQuests to look for newly unlockable
    /// quests; any other event only re-checks the progress of active quests.
    /// </summary>
    private static readonly List<GameEvent> CONDITION_EVENTS = new List<GameEvent>
    {
        GameEvent.LevelUpRewardCollected,
        GameEvent.QuestFinished,
        GameEvent.QuestSkipped,
        GameEvent.QuestTimedAbandoned,
        GameEvent.TutorialFinished
    };

    /// <summary>
    /// Taken from the state manager's game state in the constructor. ActiveQuests is keyed by quest
    /// profile id, since both entry.Key and Profile.ProfileId are used as lookup ids.
    /// </summary>
    [SerializeField]
    private TasksState state;

    private readonly LevelGrid grid;

    private readonly PlayerState playerState;

    private StateManager sm;

    private readonly List<Profile> profiles;

    private readonly List<EventSubscription> subscriptions = new List<EventSubscription>();

    /// <summary>
    /// Set only when an IntroAnimationFinished event with isFirst true arrives; until then
    /// UpdateBuildingLink and ShowQuestMenu return early.
    /// </summary>
    private bool levelLoaded;

    /// <summary>
    /// Seconds shared by the new-quest sound delay, the delayed HUD refresh and the delay before a
    /// billboard appears on a newly linked building, so all three happen together.
    /// </summary>
    private float newQuestDelay = 2f;

    

    public static QuestManager Instance
    {
        get { return GameController.Instance.QuestManager; }
    }

    

    public static event QuestStarted OnQuestStarted;

    public static event QuestsUpdated OnQuestsUpdated;

    public static event QuestCompleted OnQuestCompleted;

    

    public QuestManager(StateManager sm, LevelController levelController)
    {
        this.sm = sm;
        state = sm.GameState.TasksState;
        profiles = GameProfile.Instance.GetAllProfiles<QuestProfile>();
        grid = levelController.Grid;
        playerState = sm.GameState.PlayerState;

        // The subscription list is filled before the manager registers itself with the event
        // manager.
        SetSubscriptions();
        EventManager.Instance.Subscribe(this);

        // Drops quests that can no longer be offered from the saved state before any update runs.
        state.CleanUnavailableQuests();
    }

    public void Clean()
    {
        EventManager.Instance.Unsubscribe(this);
        GameController.Instance.StopCoroutine(DelayedQuestHudUpdate());
    }

    private void FeatureUnlocked(EventData eventData)
    {
        // FeatureLockChanged carries the feature and its new status; only the quests feature
        // turning on triggers a full update with a search for new quests and a delayed HUD
        // refresh.
        Feature feature = eventData.Get<Feature>("feature");
        bool status = eventData.Get<bool>("status");

        if (feature == Feature.Quests && status)
        {
            UpdateQuests(true, true);
        }
    }

    public void ActionCompleted(EventData eventData)
    {
        // stepsStarted is passed by ref to every in-progress quest, so it ends true if any quest
        // set it, while startedQuest keeps only the first quest whose call returned true.
        bool stepsStarted = false;
        Quests.ActiveQuestData startedQuest = null;

        foreach (var entry in state.ActiveQuests)
        {
            if (entry.Value.IsInProgress)
            {
                bool started = entry.Value.ActionCompleted(eventData, ref stepsStarted);
                if (started && startedQuest == null)
                    startedQuest = entry.Value;
            }
        }

        // Runs after progress is recorded so completion and timeout checks see the new progress;
        // new quests are only searched for after condition events.
        UpdateQuests(IsConditionEvent(eventData.Type));

        if (startedQuest != null)
        {
            // The HUD marks an active-quest update only when steps started, and OnQuestsUpdated
            // receives just the first started quest even if several returned true.
            if (stepsStarted) UpdateQuestHud(true, false);
            if (OnQuestsUpdated != null)
                OnQuestsUpdated(startedQuest);
        }
    }

    private static bool IsConditionEvent(GameEvent gameEvent)
    {
        return CONDITION_EVENTS.Contains(gameEvent);
    }

    private void SetSubscriptions()
    {
        // Creates one subscription per GameEvent value: FeatureLockChanged goes to
        // FeatureUnlocked, IntroAnimationFinished to OnLevelLoaded, and every other value,
        // including any added later, to ActionCompleted.
        foreach (GameEvent gameEvent in Enum.GetValues(typeof(GameEvent)))
        {
            switch (gameEvent)
            {
                case GameEvent.FeatureLockChanged:
                    subscriptions.Add(EventSubscription.Create(gameEvent, FeatureUnlocked, sm));
                    break;
                case GameEvent.IntroAnimationFinished:
                    subscriptions.Add(EventSubscription.Create(gameEvent, OnLevelLoaded));
                    break;
                default:
                    subscriptions.Add(EventSubscription.Create(gameEvent, ActionCompleted, sm));
                    break;
            }
        }
    }

    

    public List<EventSubscription> GetSubscriptions()
    {
        return subscriptions;
    }

    /// <summary>
    /// Unknown ids give a null reward. After completion, the locally held quest is passed to
    /// UpdateBuildingLink so its billboard is refreshed or removed.
    /// </summary>
    public void CollectReward(int questId, out ResourceDictionary reward)
    {
        if (state.ActiveQuests.ContainsKey(questId))
        {
            var quest = state.ActiveQuests[questId];
            sm.CompleteQuest(quest, out reward);
            Log("Reward collected, quest completed: {0}", questId);
            UpdateBuildingLink(quest);
        }
        else
            reward = null;
    }

    public void UpdateQuests(bool checkForNewQuests = false, bool delayHudUpdate = true, bool firstUpdate = false)
    {
        // Nothing happens until the quests feature is unlocked, including the new-quest search and
        // the HUD refresh below.
        if (!playerState.IsUnlocked(Feature.Quests))
            return;

        foreach (var entry in state.ActiveQuests)
        {
            if (entry.Value.IsInProgress)
            {
                if (entry.Value.CheckForTaskCompletion())
                {
                    entry.Value.AllStepsFinished();
                    Log("All steps completed for quest: {0}", entry.Value.Profile.ProfileId);

                    // Listeners get the finished quest's profileId before OnQuestCompleted fires.
                    EventManager.Instance.CallEvent(EventData.Create(GameEvent.QuestTasksFinished)
                        .Add("profileId", entry.Value.Profile.ProfileId));

                    NotifyQuestCompleted(entry.Value);
                }

                // Checked even when the completion check above just succeeded for the same quest
                // in this pass.
                if (entry.Value.CheckForTimeout)
                {
                    Log("Quest timed out: {0}", entry.Value.Profile.ProfileId);
                    entry.Value.Expire();
                }
            }

            // Runs for every active quest, in progress or not, so finished or expired quests also
            // get their billboard state refreshed.
            UpdateBuildingLink(entry.Value);
        }

        if (checkForNewQuests)
        {
            foreach (QuestProfile profile in profiles)
            {
                if (!state.CompletedQuests.Contains(profile.ProfileId))
                {
                    // A null result means no quest was started for this profile, and that profile
                    // is skipped.
                    var newQuest = sm.UnlockQuest(profile);
                    if (newQuest != null)
                    {
                        UpdateBuildingLink(newQuest);
                        Log("Starting Quest: {0}", profile.ProfileId);
                        // The sound waits newQuestDelay, matching the delayed HUD refresh and
                        // billboard.
                        SoundManager.Instance.PlaySoundEffectWithDelay("mycity_quest_receive_new_quest", newQuestDelay);
                        if (OnQuestStarted != null)
                        {
                            OnQuestStarted(newQuest);
                        }
                    }
                }
            }

            // The HUD is refreshed only in this branch; updates without a new-quest search leave
            // the HUD as it is.
            if (delayHudUpdate)
                NanoScheduler.Instance.StartCoroutine(DelayedQuestHudUpdate(firstUpdate));
            else
                UpdateQuestHud(false, firstUpdate);
        }
    }

    /// <summary>
    /// Waits newQuestDelay (2 seconds by default), then refreshes the HUD without marking an
    /// active-quest update.
    /// </summary>
    private IEnumerator DelayedQuestHudUpdate(bool firstUpdate = false)
    {
        yield return new WaitForSeconds(newQuestDelay);
        UpdateQuestHud(false, firstUpdate);
    }

    private void UpdateBuildingLink(Quests.ActiveQuestData data)
    {
        if (!levelLoaded)
            return;

        // A quest keeps its building billboard while unviewed and either new or still without
        // progress. For example, a viewed quest, or an unviewed one that is not new and has
        // progress, is unlinked.
        if (!data.IsViewed && (data.IsNew || !data.WasAnyProgressMade()))
            LinkWithBuilding(data);
        else
            UnlinkFromBuilding(data);
    }

    private void LinkWithBuilding(Quests.ActiveQuestData data)
    {
        var level = GameState.Instance.LevelState;

        LevelObjectState buildingState = null;


        // For an existing link, a billboard is added for an incomplete quest that lacks one, or an
        // open billboard is closed and the link cleared once the quest is completed. If the
        // building is not on the grid, nothing changes.
        if (data.IsLinked)
        {
            LevelObjectController controller = 
                grid.GetLevelObjectWithObjectId(data.LinkedBuildingID);

            if (controller != null)
            {
                QuestBillboard billboard = controller.GetBillboard<QuestBillboard>();

                if (billboard == null)
                {
                    if (!data.IsCompleted)
                    {
                        // An existing link gets its billboard without delay, unlike a fresh link
                        // below.
                        MenuManager.Instance.BillboardManager.AddBillboardMenu(
                            QuestBillboard.CreateWithQuest(controller, data), 0.0f);
                    }
                }
                else if (data.IsCompleted)
                {
                    billboard.Close();
                    sm.UnlinkBuildingFromQuest(data);
                }
            }
        }
        else
        {
            // LinkedBuilding values of 10000 and above are looked up as base profile ids, values
            // from 0 to 9999 are cast to an object type, and negative values clear any link. With
            // several matches, one is picked at random; for example, three buildings give
            // Random.Range(0, 3), an index from 0 to 2.
            if (data.Profile.LinkedBuilding >= 10000)
            {
                List<BuildingState> buildings = level.GetAllLevelObjectsWithBaseProfileId<BuildingState>(data.Profile.LinkedBuilding);
                if (buildings.Count > 0)
                    buildingState = buildings[UnityEngine.Random.Range(0, buildings.Count)];
            }
            else if (data.Profile.LinkedBuilding >= 0)
            {
                LevelObjectProfile.ObjectType buildingType = (LevelObjectProfile.ObjectType) data.Profile.LinkedBuilding;
                List<BuildingState> buildings = level.GetAllBuildingsWithObjectType(buildingType);
                if (buildings.Count > 0)
                    buildingState = buildings[UnityEngine.Random.Range(0, buildings.Count)];
            }
            else
            {
                sm.UnlinkBuildingFromQuest(data);
            }

            if (buildingState != null)
            {
                // The link is recorded first so LinkedBuildingID resolves to the chosen building's
                // controller.
                sm.LinkBuildingToQuest(data, buildingState);

                LevelObjectController controller =
                    grid.GetLevelObjectWithObjectId(data.LinkedBuildingID);

                if (controller.GetBillboard<QuestBillboard>() == null)
                {
                    MenuManager.Instance.BillboardManager.AddBillboardMenu(
                        QuestBillboard.CreateWithQuest(controller, data), newQuestDelay);
                }
            }
        }
    }

    private void UnlinkFromBuilding(Quests.ActiveQuestData data)
    {
        // If the linked building's controller is not found, the link stays recorded.
        if (data.IsLinked)
        {
            LevelObjectController controller =
                grid.GetLevelObjectWithObjectId(data.LinkedBuildingID);

            if (controller != null)
            {
                QuestBillboard billboard = controller.GetBillboard<QuestBillboard>();

                if (billboard != null)
                    billboard.Close();

                sm.UnlinkBuildingFromQuest(data);
            }
        }
    }

    public void AbandonExpiredQuest(int questId)
    {
        // Unknown ids are ignored here and in the three methods below, so their callbacks are not
        // invoked either.
        if (state.ActiveQuests.ContainsKey(questId))
        {
            sm.AbandonExpiredQuest(state.ActiveQuests[questId]);
        }
    }

    public void RenewExpiredQuest(int questId, Action onSuccess = null, Action onFailure = null)
    {
        if (state.ActiveQuests.ContainsKey(questId))
        {
            sm.RenewExpiredQuest(state.ActiveQuests[questId], onSuccess, onFailure);
        }
    }

    public void SkipQuest(int questId, Action onSuccess = null, Action onFailure = null)
    {
        if (state.ActiveQuests.ContainsKey(questId))
        {
            sm.SkipQuest(state.ActiveQuests[questId], onSuccess, onFailure);
        }
    }

    public void SkipQuestStep(int questId, Action onSuccess = null, Action onFailure = null)
    {
        if (state.ActiveQuests.ContainsKey(questId))
        {
            sm.SkipQuestStep(state.ActiveQuests[questId], onSuccess, onFailure);
        }
    }

    public bool QuestButtonClicked(Quests.ActiveQuestData activeQuest = null)
    {
        // Returns false without action while any menu is open. Otherwise the target is chosen in
        // this order: the given active quest, then the first reward-ready quest, then the first
        // new quest, then the general advisor menu.
        if (MenuManager.Instance.HasMenusActive)
            return false;

        if (activeQuest != null && state.ActiveQuests.ContainsValue(activeQuest))
        {
            if (activeQuest.IsNew)
            {
                // View returns true when the dialogue will run the action later; when false, the
                // menu opens now, so it opens exactly once either way.
                if (!View(activeQuest.Profile.ProfileId, () => ShowQuestMenu(activeQuest, true)))
                    ShowQuestMenu(activeQuest, true);
            }
            else
                ShowQuestMenu(activeQuest);

            return true;
        }


        foreach(var entry in state.ActiveQuests)
        {
            var quest = entry.Value;
            if (quest.IsRewardReady)
            {
                ShowQuestMenu(quest);
                return true;
            }
        }

        foreach (var entry in state.ActiveQuests)
        {
            var quest = entry.Value;

            if (quest.IsNew)
            {
                if (!View(entry.Key, () => ShowQuestMenu(quest, true)))
                    ShowQuestMenu(quest, true);
                return true;
            }
        }
        
        ShowQuestMenu();
        return true;
    }

    public bool QuestButtonClicked(int questId = 0)
    {
        Quests.ActiveQuestData activeQuest;
        // An id with no active quest, such as the default 0, leaves activeQuest null, which falls
        // back to the priority search.
        state.ActiveQuests.TryGetValue(questId, out activeQuest);
        return QuestButtonClicked(activeQuest);
    }

    /// <summary>
    /// Same handling as a specific quest in QuestButtonClicked, but an unknown id does nothing and
    /// there is no fallback.
    /// </summary>
    public void QuestPinClicked(int questId)
    {
        if (MenuManager.Instance.HasMenusActive)
            return;

        if (state.ActiveQuests.ContainsKey(questId))
        {
            var quest = state.ActiveQuests[questId];
            if (quest.IsNew)
            {
                if (!View(questId, () => ShowQuestMenu(quest, true)))
                    ShowQuestMenu(quest, true);
            }
            else
                ShowQuestMenu(quest);
        }
    }

    public bool View(int questId, Action action)
    {
        bool shouldWaitDialogue = false;

        if (state.ActiveQuests.ContainsKey(questId))
        {
            var quest = state.ActiveQuests[questId];
            // The action is handed to the dialogue to run when it finishes; the quest is marked
            // viewed through the state manager.
            shouldWaitDialogue = DialogueManager.Instance.ViewDialogue(quest.Profile.Dialogue, action);
            sm.ViewQuestDialogue(quest);
        }

        // Runs even for an unknown id, so the new-quest count and billboards reflect the viewed
        // state; returns false in that case.
        UpdateQuestHud();
        return shouldWaitDialogue;
    }

    /// <summary>
    /// Counts new quests, notes whether any reward is ready and refreshes every quest's building
    /// link. The button highlight is requested when activeQuestUpdated is true, or on the first
    /// update with at least one active quest; a first update with no active quests passes false.
    /// </summary>
    public void UpdateQuestHud(bool activeQuestUpdated = false, bool firstUpdate = false)
    {
        int newQuestCount = 0;
        bool ready = false;
		
        foreach (Quests.ActiveQuestData activeQuest in state.ActiveQuests.Values)
        {
            if (activeQuest.IsNew)
                newQuestCount += 1;
            if (activeQuest.IsRewardReady)
                ready = true;

            UpdateBuildingLink(activeQuest);
        }

        HudMainMenu hud = MenuManager.Instance.HudMenu as HudMainMenu;
        if (hud != null)
            hud.QuestButton.SetNewQuests(newQuestCount, activeQuestUpdated || (firstUpdate && state.ActiveQuests.Count > 0), ready);
    }

    public void ShowQuestMenu(Quests.ActiveQuestData quest = null, bool newQuest = false)
    {
        // The HUD is refreshed even before the level is loaded; only the menu waits for it.
        UpdateQuestHud();

        if (!levelLoaded)
            return;

        // A null quest opens the general advisor menu; an advisor menu that is already open is
        // left as it is.
        if (!MenuManager.Instance.IsMenuOpen(typeof(AdvisorMenu).ToString()))
            MenuManager.Instance.ShowMenu(quest == null ? AdvisorMenu.Create() : AdvisorMenu.CreateWithQuest(quest, newQuest), MenuManager.MenuDisplayMode.Single);
    }

    private void OnLevelLoaded(EventData eventData)
    {
        if (eventData.Get<bool>("isFirst"))
        {
            // Must be set before UpdateQuests so links and billboards are created during this
            // first update.
            levelLoaded = true;

            // The HUD is updated immediately, with firstUpdate true so the button can highlight
            // when quests exist.
            UpdateQuests(true, false, true);

            // in case quest was finished between 2 sessions, notify about it now
            foreach (var quest in state.ActiveQuests)
            {
                if (quest.Value.IsRewardReady)
                {
                    NotifyQuestCompleted(quest.Value);
                    // Only the first reward-ready quest is announced.
                    break;
                }
            }
        }
        else
        {
            // Later intro events rerun the update without re-announcing finished quests.
            UpdateQuests(true, false, true);
        }
    }

    private void NotifyQuestCompleted(Quests.ActiveQuestData quest)
    {
        if (OnQuestCompleted != null)
        {
            OnQuestCompleted(quest);
        }
    }

    public static string GetActionString(Quests.QuestStep step, bool isDone, int progress, bool getShort = false)
    {
        var strings = GameController.Instance.Strings;
        if (strings != null)
        {
            // The key is the prefix chosen by getShort, then the step action, then one suffix from
            // the first parameter found among objectType, profileId or baseProfileId, tag and
            // buildingProfile, then .Level when level is above 0. For example, a short step with
            // objectType and level 2 gives QuestInfoShort.<action>.Type.Level.
            var key = (getShort ? "QuestInfoShort." : "QuestInfo.") + step.Action;
            if (step.ContainsParameter("objectType"))
                key += ".Type";
            else if (step.ContainsParameter("profileId") || step.ContainsParameter("baseProfileId"))
                key += ".Profile";
            else if (step.ContainsParameter("tag"))
                key += ".Tag";
            else if (step.ContainsParameter("buildingProfile"))
                key += ".Building";

            if (step.ContainsParameter("level")
                && step.GetInt("level", 0) > 0)
            {
                key += ".Level";
            }

            var actionType = strings.Get(key);

            // A finished step shows its full Amount; an unfinished one shows the given progress. A
            // missing strings table or empty text returns the fixed fallback.
            if (!string.IsNullOrEmpty(actionType))
                return NanoText.QuestFormat(actionType, step, isDone ? step.Amount : progress);
        }
        return "Do something";
    }

    private void Log(string str)
    {
        Debug.Log("[<color=blue>QuestManager</color>] " + str);
    }

    private void Log(string str, params object[] args)
    {
        Debug.LogFormat("[<color=blue>QuestManager</color>] " + str, args);
    }

    #region Delegates

    public delegate void QuestCompleted(Quests.ActiveQuestData quest);


    public delegate void QuestStarted(Quests.ActiveQuestData quest);


    public delegate void QuestsUpdated(Quests.ActiveQuestData quest);

    #endregion
}
