/*
 * Tracks which building lines the player has newly unlocked or can now build more of but has not
 * yet looked at. It keeps both sets in NanoPrefs between sessions and refreshes the upgradeable
 * residential buildings and their billboards. It also shows a tweet when tourists have dropped and
 * runs a polling coroutine for the construction mark. The constructor loads the saved sets and
 * hooks state events, and EventManager drives the rest through the subscriptions from
 * GetSubscriptions. OnGameStarted reloads the sets and starts the refresh and construction-mark
 * work, and OnGameEnded writes the sets and counters back so the next session resumes from them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CityManager : IEventListener
{
    /// <summary>
    /// A reference to the City Hall
    /// </summary>
    private CityHallBuildingController cityHall;
    /// <summary>
    /// A reference to the Game State
    /// </summary>
    private readonly GameState gs;
    /// <summary>
    /// A reference to the State manager
    /// </summary>
    private readonly StateManager stateManager;

    /// <summary>
    /// Handle of the pending delayed refresh; while non-null, TryRefreshing schedules nothing more,
    /// so a burst of requests is merged into one refresh.
    /// </summary>
    private Coroutine currentRefresh;
    /// <summary>
    /// Polling coroutine started by SetupConstructionMark; it is stopped before a restart and in
    /// Clean, so at most one runs at a time.
    /// </summary>
    private Coroutine constructionMarkRoutine;
    private bool refreshingBlocked;
    /// <summary>
    /// While true, RefreshUpgradeables skips the state-side refresh but still cancels a pending
    /// delayed refresh and may redraw billboards. Every assignment of false, even when it is
    /// already false, runs a refresh at once.
    /// </summary>
    public bool BlockRefreshing 
    { 
        get 
        { 
            return refreshingBlocked; 
        } 
        set
        {
            refreshingBlocked = value;

            if (refreshingBlocked == false)
            {
                // player might have hired new workers meanwhile, so lets test it again
                RefreshUpgradeables();
            }
        }
    }

    /// <summary>
    /// List of Buildings that are :
    ///  - Upgradeable but not yet upgraded because the player didn't reach the required level or visited this building twice
    ///  - Unlocked Building before last game start, and that the player didn't pressed yet
    /// </summary>
    private HashSet<int> UnlockedUnanimatedBuildings; //buildings that can be upgraded and the player didn't open yet them for the first time in this session

    /// <summary>
    /// Profile ids of building lines whose maximum amount rose at a player level while the player
    /// already owned the old maximum; an entry is removed only through SetCapacityIncreaseSeen.
    /// </summary>
    private HashSet<int> CapacityIncreaseUnseen; // building capacity increases that the player didn't see yet

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so the delay is a whole number of
    /// seconds from 10 to 19, such as 14f.
    /// </summary>
    public static float UpgradeablesRefreshTimer()
    {
        return Random.Range(10, 20);
    }

    public delegate void ConstructionMarkHandler(bool newValue);
    /// <summary>
    /// Raised by the ShouldDisplayConstructionMark setter on every assignment, even when the value
    /// does not change.
    /// </summary>
    public event ConstructionMarkHandler ConstructionMarkChanged;


    /// <summary>
    /// Loads both persisted sets first, so the query methods work before the game starts. It then
    /// hooks the C# events of the level and city state and registers this listener with
    /// EventManager.
    /// </summary>
    public CityManager(StateManager sm)
    {
        gs = sm.GameState; 
        stateManager = sm;

        UnlockedUnanimatedBuildings = NanoPrefs.GetIntHashSet(PreferenceParameters.UnlockedUnanimatedBuildings);
        CapacityIncreaseUnseen = NanoPrefs.GetIntHashSet(PreferenceParameters.CapacityIncreaseUnanimatedBuildings);
        gs.LevelState.UpgradeableRemoved += OnUpgradeableRemoved;
        gs.CityState.RecordResidentsChanged += OnRecordResidentsChanged;
        gs.CityState.RecordTouristsChanged += OnRecordTouristsChanged;

        EventManager.Instance.Subscribe(this);


    }

    /// <summary>
    /// Whole days come from integer division of seconds. If the last session ended on an earlier
    /// day no more than 7 days ago, the tourist-drop check waits until the HUD shows its tweet
    /// layout. Example: last end on day 100 and today day 103 gives 3, so the handler is hooked;
    /// the same day or 8 days later hooks nothing.
    /// </summary>
    public void Init()
    {
        stateManager.UpdatePopulationTracking();
        //display tweet
        long oldTimestamp = gs.UserState.LastGameEndTime / NanoTime.SecondsInADay; //day
        long currentTimestamp = NanoTime.CurrentTime / NanoTime.SecondsInADay;

        if (oldTimestamp < currentTimestamp && currentTimestamp - oldTimestamp <= 7L)
        {
            HudMainMenu hud = MenuManager.Instance.HudMenu as HudMainMenu;

            if (hud != null)
            {
                hud.TweetLayoutDisplayed += OnTweetsDisplayed;
            }
        }
    }

    /// <summary>
    /// Detaches every handler hooked elsewhere in this class, stops the construction-mark
    /// coroutine, and removes this listener from EventManager; call it when the manager is torn
    /// down.
    /// </summary>
    public void Clean()
    {
        gs.LevelState.UpgradeableRemoved -= OnUpgradeableRemoved;
        gs.PlayerState.PlayerLevelChanged -= RefreshUpgradeablesWithDelay;
        gs.CityState.RecordResidentsChanged -= OnRecordResidentsChanged;
        gs.CityState.RecordTouristsChanged -= OnRecordTouristsChanged;

        HudMainMenu hud = MenuManager.Instance.HudMenu as HudMainMenu;
        if (hud != null)
        {
            hud.TweetLayoutDisplayed -= OnTweetsDisplayed;
        }

        if (constructionMarkRoutine != null)
        {
            NanoScheduler.Instance.StopCoroutine(constructionMarkRoutine);
            constructionMarkRoutine = null;
        }
        EventManager.Instance.Unsubscribe(this);
    }



    /// <summary>
    /// One-shot handler: after the first display it unhooks itself, so the tourist-drop tweet is
    /// compared against the last game end only once.
    /// </summary>
    private void OnTweetsDisplayed(bool isDisplayed)
    {
        if (isDisplayed)
        {
            DisplayTouristDropTweet(gs.UserState.LastGameEndTime);

            HudMainMenu hud = MenuManager.Instance.HudMenu as HudMainMenu;
            if (hud != null)
            {
                hud.TweetLayoutDisplayed -= OnTweetsDisplayed;
            }
        }
    }

    /// <summary>
    /// Refreshes the tourist cache first so the comparison uses fresh numbers. It then compares
    /// against the total at one second past the same moment a day earlier; the cast to long
    /// truncates any fraction.
    /// </summary>
    private void OnMidnightReached(EventData data)
    {
        gs.CityState.RefreshTouristCache();
        DisplayTouristDropTweet((long)(NanoTime.CurrentTime + 1d - 86400d));
    }

    /// <summary>
    /// Reloads both sets from prefs, replacing what the constructor read, then refreshes
    /// upgradeables together with their billboards and restarts the construction-mark polling.
    /// </summary>
    private void OnGameStarted(EventData data)
    {
        UnlockedUnanimatedBuildings = NanoPrefs.GetIntHashSet(PreferenceParameters.UnlockedUnanimatedBuildings);
        CapacityIncreaseUnseen = NanoPrefs.GetIntHashSet(PreferenceParameters.CapacityIncreaseUnanimatedBuildings);
        RefreshUpgradeables(true);
        SetupConstructionMark();
    }

    private void OnVisitDone(EventData data)
    {
        RefreshUpgradeablesBillboards();
    }

    /// <summary>
    /// Writes both sets, the unlocked-buildings baseline and the mark flag back to prefs;
    /// SetupConstructionMark and OnGameStarted read these keys again next session.
    /// </summary>
    private void OnGameEnded(EventData data)
    {
        NanoPrefs.SetIntHashSet(PreferenceParameters.UnlockedUnanimatedBuildings, UnlockedUnanimatedBuildings);
        NanoPrefs.SetIntHashSet(PreferenceParameters.CapacityIncreaseUnanimatedBuildings, CapacityIncreaseUnseen);
        NanoPrefs.SetInt(PreferenceParameters.UnlockedBuildingsCount, unlockedBuildingsCount);
        NanoPrefs.SetBool(PreferenceParameters.ShouldDisplayConstructionMark, shouldDisplayConstructionMark);
    }

    public List<EventSubscription> GetSubscriptions()
    {
        return new List<EventSubscription>()
        {
            EventSubscription.Create(GameEvent.GameStarted, OnGameStarted, 11),
            EventSubscription.Create(GameEvent.PlayerVisited, OnVisitDone),
            EventSubscription.Create(GameEvent.FeatureLockChanged, FeatureLockChanged),
            EventSubscription.Create(GameEvent.GameEnded, OnGameEnded),
            EventSubscription.Create(GameEvent.BuildingFinished, OnBuildingUpgraded),
            EventSubscription.Create(GameEvent.BuildingUpgraded, OnBuildingUpgraded),
            EventSubscription.Create(GameEvent.Midnight, OnMidnightReached),
            EventSubscription.Create(GameEvent.LevelUpRewardCollected, OnPlayerLevelChanged),
        };
    }

    /// <summary>
    /// Both BuildingFinished and BuildingUpgraded arrive here. A missing "fromStorage" counts as 0,
    /// and only a zero value runs the unlock check.
    /// </summary>
    private void OnBuildingUpgraded(EventData data)
    {
        int profileId = data.Get<int>("profileId");
        int level = data.Get<int>("level");

        //only show animation when the building was upgraded from store and not from specialized builders
        if(data.Get<int>("fromStorage", 0) == 0)
        {
            CheckForBuildingUpgradeAnimationUnlocks(profileId, level);
        }        
    }

    private void OnRecordResidentsChanged(int current, int gain)
    {
        MarkUnlockedBuildingsForResidents(current, gain);
    }

    private void OnRecordTouristsChanged(int current, int gain)
    {
        MarkUnlockedBuildingsForTourists(current, gain);
    }

    /// <summary>
    /// Checks capacity increases for each level from lastCollectedLevel+1 up to level inclusive,
    /// then marks buildings whose level condition falls in the half-open range [last+1, level+1).
    /// Example: last 4 and level 6 check capacity for levels 5 and 6 and unlock lines that need
    /// level 5 or 6.
    /// </summary>
    private void OnPlayerLevelChanged(EventData data)
    {
        int level = data.Get<int>("level");
        int lastCollectedLevel = data.Get<int>("lastCollectedLevel");

        RefreshUpgradeablesWithDelay();

        for (int i = lastCollectedLevel + 1; i <= level; i++)
        {
            MarkCapacityIncreaseForLevel(i);
        }

        this.MarkUnlockedBuildingsForCondition<LevelCondition>(lastCollectedLevel + 1, level + 1);
    }

    // Tells the user if he lost some tourists with the Tweet notifications
    private void DisplayTouristDropTweet(long oldTimestamp)
    {
        // Only a drop produces anything: a tweet with the number of tourists lost, plus a falloff
        // animation when the HUD is a HudMainMenu.
        int oldTouristCount = gs.CityState.GetTotalTourists(oldTimestamp);
        int newTouristCount = gs.CityState.Tourists;

        if (newTouristCount < oldTouristCount)
        {
            TweetManager.Instance.ShowTweet(
                new TouristDropTweet(
                    NanoText.Format(
                        string.Format(GameController.Instance.Strings.Get("Tweet.TouristDrop"),
                                      oldTouristCount - newTouristCount))));

            HudMainMenu hud = MenuManager.Instance.HudMenu as HudMainMenu;
            if (hud == null)
            {
                return;
            }
            hud.AnimateTouristFalloff(oldTouristCount, newTouristCount);
        }
    }

    private void RefreshUpgradeables()
    {
        // Billboards are redrawn only when the player is not visiting.
        RefreshUpgradeables(!GameController.Instance.VisitManager.IsVisiting);
    }

    /// <summary>
    /// Refreshes upgradeables
    /// </summary>
    /// <param name="alsoRefreshBillboards"></param>
    public void RefreshUpgradeables(bool alsoRefreshBillboards)
    {
        // skip if residential upgrade not unlocked
        if(!gs.PlayerState.IsUnlocked(Feature.ResidentialUpgrade))
        {
            return;
        }

        // A pending delayed refresh is cancelled because this call does the work now; it is only
        // stopped while GameController.Instance exists.
        if (currentRefresh != null && GameController.Instance != null)
        {
            NanoScheduler.Instance.StopCoroutine(currentRefresh);
            currentRefresh = null;
        }

        if (!BlockRefreshing)
        {
            stateManager.RefreshUpgradeables();
        }

        if (alsoRefreshBillboards)
        {
            RefreshUpgradeablesBillboards();
        }
    }

    /// <summary>
    /// Refreshes upgradeables billboards
    /// </summary>
    public void RefreshUpgradeablesBillboards()
    {
        // Skips ids that no longer map to a residential building or that are under construction. A
        // billboard is added only when the building has none yet, so repeated calls never stack
        // duplicates.
        List<long> tbl_upgrdbls = gs.LevelState.ListOfUpgradeableBuildings;

        for (int i = 0; i < tbl_upgrdbls.Count; i++)
        {
            ResidentialBuildingController rbc = (LevelController.Instance.Grid.GetLevelObjectWithObjectId(tbl_upgrdbls[i])) as ResidentialBuildingController;

            //if we didn't clear the upgradeables but one has been upgraded
            if (rbc != null && rbc.State.Construction == null)
            {
                UpgradeableBillboard upgd_bb = rbc.GetBillboard<UpgradeableBillboard>();

                //and we didn't clear the billboards
                if (upgd_bb == null)
                {
                    //display the billboard
                    MenuManager.Instance.BillboardManager.AddBillboardMenu(UpgradeableBillboard.Create(rbc), 0f);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes upgradeables after a delay
    /// </summary>
    public void RefreshUpgradeablesWithDelay()
    {
        // If a delayed refresh is already pending, this neither starts another nor restarts its
        // timer.
        TryRefreshing();
    }

    /// <summary>
    /// Clears the handle itself after the refresh, because RefreshUpgradeables returns early
    /// without clearing it when the residential upgrade feature is locked; without this no later
    /// delayed refresh could be scheduled.
    /// </summary>
    IEnumerator RefreshUpgradeablesAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        RefreshUpgradeables();
        currentRefresh = null;
    }

    /// <summary>
    /// Called when an upgrdeable has been upgraded
    /// </summary>
    private void OnUpgradeableRemoved(long objectId)
    {
        // If the object is still on the grid, only its upgradeable billboard is closed; if it is
        // no longer found, a delayed refresh is scheduled instead.
        LevelObjectController lobc = LevelController.Instance.Grid.GetLevelObjectWithObjectId(objectId);

        if (lobc != null)
        {
            UpgradeableBillboard upgd_bb = lobc.GetBillboard<UpgradeableBillboard>();


            if (upgd_bb != null)
            {
                upgd_bb.Close();
            }
        }
        //try to refresh only if we didn't remove the building yet
        else 
        {
            TryRefreshing();
        }

    }

    private void FeatureLockChanged(EventData data)
    {
        // Only an unlock matters; a missing "status" counts as false and returns.
        if (data.Get<bool>("status", false) == false)
        {
            return;
        }

        Feature feature = data.Get<Feature>("feature", Feature.None);

        if (feature == Feature.ResidentialUpgrade)
        {
            RefreshUpgradeables(true);
        }
    }

    private void TryRefreshing()
    {
        if (currentRefresh == null)
        {
            // Starts the delayed refresh only when none is pending, using a random delay from
            // UpgradeablesRefreshTimer.
            currentRefresh = NanoScheduler.Instance.StartCoroutine(RefreshUpgradeablesAfter(UpgradeablesRefreshTimer()));
        }
    }

    /// <summary>
    /// Mark the buildings having this parameter for the requirement as unlocked for the player
    /// query based on T
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="parameter"></param>
    public void MarkUnlockedBuildingsForCondition<T>(int parameter) where T : ICondition
    {
        // Exact match: a building qualifies when it is a visible root line without silent unlock,
        // its T condition value equals the parameter, and its full requirement is met. Adding to
        // the set ignores duplicates, but the popup is queued on every match.
        List<Profile> all_profiles = GameProfile.Instance.GetAllProfiles<BuildingProfile>();

        foreach (BuildingProfile b in all_profiles)
        {
            if (b.IsRoot && !b.SilentUnlock && !b.IsHiddenInMenu && b.Requirement.GetConditionByType<T>(-1) == parameter && b.Requirement.IsFulfilled())
            {

                UnlockedUnanimatedBuildings.Add(b.ProfileId);
                DisplayInfoPopup(b);
            }
        }
    }

    /// <summary>
    /// Mark the buildings having this parameter for the requirement as unlocked for the player
    /// query based on T
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="parameterMin"></param>
    /// <param name="parameterMax"></param>
    public void MarkUnlockedBuildingsForCondition<T>(int parameterMin, int parameterMax) where T : ICondition
    {
        // The range is half-open: a value equal to parameterMax is not marked, while parameterMin
        // is.
        List<Profile> all_profiles = GameProfile.Instance.GetAllProfiles<BuildingProfile>();

        foreach (BuildingProfile b in all_profiles)
        {
            int val = b.Requirement.GetConditionByType<T>(-1);

            if (b.IsRoot && !b.SilentUnlock && !b.IsHiddenInMenu && val >= parameterMin && val < parameterMax && b.Requirement.IsFulfilled())
            {
                UnlockedUnanimatedBuildings.Add(b.ProfileId);
                DisplayInfoPopup(b);
            }
        }
    }

    /// <summary>
    /// Mark the buildings unlockable by Facebook Connect as active for the player
    /// </summary>
    public void MarkedUnlockedBuildingsForFacebookConnect()
    {
        // Matches any visible, non-silent root line whose requirement includes a
        // Facebook-connected condition and is now fulfilled.
        List<Profile> all_profiles = GameProfile.Instance.GetAllProfiles<BuildingProfile>();

        foreach (BuildingProfile b in all_profiles)
        {
            if (b.IsRoot && !b.SilentUnlock && !b.IsHiddenInMenu && b.Requirement.GetConditionByType<FacebookConnectedCondition>() != null && b.Requirement.IsFulfilled())
            {
                UnlockedUnanimatedBuildings.Add(b.ProfileId);
                DisplayInfoPopup(b);
            }
        }
    }

    private void MarkUnlockedBuildingsForResidents(int current, int gain)
    {
        List<Profile> all_profiles = GameProfile.Instance.GetAllProfiles<BuildingProfile>();

        foreach (BuildingProfile b in all_profiles)
        {
            if (b.IsRoot && !b.SilentUnlock && !b.IsHiddenInMenu)
            {
                int value = b.Requirement.GetConditionByType<RecordPopulationCondition>(-1);

                // The threshold must be positive and lie strictly between the old record and the
                // new one. Example: current 500 and gain 100 match values 401 to 499, while 400
                // and 500 are both excluded.
                if(value >  0 && value < current && value > (current - gain) && b.Requirement.IsFulfilled())
                {
                    UnlockedUnanimatedBuildings.Add(b.ProfileId);
                    DisplayInfoPopup(b);
                }
            }
        }
    }

    private void MarkUnlockedBuildingsForTourists(int current, int gain)
    {
        List<Profile> all_profiles = GameProfile.Instance.GetAllProfiles<BuildingProfile>();

        foreach (BuildingProfile b in all_profiles)
        {
            if (b.IsRoot && !b.SilentUnlock && !b.IsHiddenInMenu)
            {
                int value = b.Requirement.GetConditionByType<RecordTouristsCondition>(-1);

                // Same strict window as for residents, applied to the record tourist threshold.
                if (value > 0 && value < current && value > (current - gain) && b.Requirement.IsFulfilled())
                {
                    UnlockedUnanimatedBuildings.Add(b.ProfileId);
                    DisplayInfoPopup(b);
                }
            }
        }
    }

    private void MarkCapacityIncreaseForLevel(int playerLevel)
    {
        List<Profile> all_profiles = GameProfile.Instance.GetAllProfiles<BuildingProfile>();

        foreach (BuildingProfile b in all_profiles)
        {
            // Marks a line when its cap grows at this level and the player already owns exactly
            // the old cap. Example: cap 3 at level 9 and 4 at level 10, with 3 owned, is marked at
            // level 10; with 2 owned it is not.
            if (b.IsRoot && !b.SilentUnlock && !b.IsHiddenInMenu 
                && b.Requirement.IsFulfilled() && !CapacityIncreaseUnseen.Contains(b.ProfileId) 
                && b.GetMaximumAmount(playerLevel) > b.GetMaximumAmount(playerLevel - 1) 
                && stateManager.GameState.LevelState.AmountOfBuildingsWithBaseProfileId(b.ProfileId) == b.GetMaximumAmount(playerLevel - 1))
            {
                CapacityIncreaseUnseen.Add(b.ProfileId);
            }
        }
    }

    private static void DisplayInfoPopup(BuildingProfile building)
    {   
        // Only residential and business-deco root lines that are neither hidden nor rewards queue
        // a popup; every other type shows nothing.
        if (building.IsRoot && !building.IsHiddenInMenu && !building.IsReward)
        {
            switch (building.Type)
            {
                case LevelObjectProfile.ObjectType.Residential:
                    MenuManager.Instance.ShowMenu(ResidentialLinePopup.Create(building), MenuManager.MenuDisplayMode.Queued);
                    break;
                case LevelObjectProfile.ObjectType.BusinessDeco:
                    MenuManager.Instance.ShowMenu(BusinessDecoPopup.Create(building), MenuManager.MenuDisplayMode.Queued);
                    break;
            }
        }
    }

    /// <summary>
    /// True until SetUnlockedAnimated removes the id.
    /// </summary>
    public bool IsUnlockedAndUnanimated(int profileId)
    {
        return UnlockedUnanimatedBuildings.Contains(profileId);
    }

    public void SetUnlockedAnimated(int profileId)
    {
        UnlockedUnanimatedBuildings.Remove(profileId);
    }

    public bool IsCapacityIncreaseUnseen(int profileId)
    {
        return CapacityIncreaseUnseen.Contains(profileId);
    }

    /// <summary>
    /// Removing an id that is not in the set does nothing.
    /// </summary>
    public void SetCapacityIncreaseSeen(int profileId)
    {
        CapacityIncreaseUnseen.Remove(profileId);
    }

    /// <summary>
    /// Unlike the other Mark methods, this one does not test SilentUnlock; a building must name the
    /// upgraded profile and the exact new level.
    /// </summary>
    private void CheckForBuildingUpgradeAnimationUnlocks(int profileId, int level)
    {
        List<Profile> all_profiles = GameProfile.Instance.GetAllProfiles<BuildingProfile>();

        foreach (BuildingProfile b in all_profiles)
        {
            BuildingUpgradedCondition condition = b.Requirement.GetConditionByType<BuildingUpgradedCondition>();
            if (condition != null && 
                b.IsRoot && 
                !b.IsHiddenInMenu &&
                condition.buildingId == profileId && 
                condition.buildingLevel == level && 
                b.Requirement.IsFulfilled())
            {
                UnlockedUnanimatedBuildings.Add(b.ProfileId);
                DisplayInfoPopup(b);
            }
        }
    }

    /// <summary>
    /// Baseline count of buildable units; the construction mark turns on when the live count
    /// exceeds it.
    /// </summary>
    private int unlockedBuildingsCount;
    private bool shouldDisplayConstructionMark;
    public bool ShouldDisplayConstructionMark
    {
        get
        {
            return shouldDisplayConstructionMark;
        }
        set
        {
            // The event fires on every set, including the restore from prefs in
            // SetupConstructionMark.
            shouldDisplayConstructionMark = value;
            if (ConstructionMarkChanged != null)
            {
                ConstructionMarkChanged(shouldDisplayConstructionMark);
            }
        }
    }

    private void SetupConstructionMark()
    {
        // A stored -1 means no baseline was saved, so it is computed fresh from the current
        // unlocks.
        unlockedBuildingsCount = NanoPrefs.GetInt(PreferenceParameters.UnlockedBuildingsCount, -1);
        if (unlockedBuildingsCount < 0)
        {
            unlockedBuildingsCount = GetUnlockedBuildings();
        }
        ShouldDisplayConstructionMark = NanoPrefs.GetBool(PreferenceParameters.ShouldDisplayConstructionMark);
        if (constructionMarkRoutine != null)
        {
            NanoScheduler.Instance.StopCoroutine(constructionMarkRoutine);
        }
        constructionMarkRoutine = NanoScheduler.Instance.StartCoroutine(UpdateConstructionMark());
    }

    /// <summary>
    /// Amount-limited lines add their cap at the current player level; unlimited lines add one.
    /// Example: two unlimited lines and one line capped at 3 give 5.
    /// </summary>
    private int GetUnlockedBuildings()
    {
        int count = 0;
        List<Profile> all_profiles = GameProfile.Instance.GetAllProfiles<BuildingProfile>();
        foreach (BuildingProfile building in all_profiles)
        {
            if (building.IsRoot && !building.IsHiddenInMenu && building.Requirement.IsFulfilled())
            {
                if (building.IsAmountLimited)
                {
                    count += building.GetMaximumAmount(gs.PlayerState.Level);
                }
                else
                {
                    count++;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Polls every 3 seconds and only ever turns the mark on, raising the baseline so the same
    /// unlocks do not trigger again; turning it off is left to callers of the public property.
    /// </summary>
    private IEnumerator UpdateConstructionMark()
    {
        while (true)
        {
            yield return new WaitForSeconds(3f);
            int currentlyUnlockedBuildings = GetUnlockedBuildings();
            if (currentlyUnlockedBuildings > unlockedBuildingsCount)
            {
                ShouldDisplayConstructionMark = true;
                unlockedBuildingsCount = currentlyUnlockedBuildings;
            }
        }
    }

    #region tax
    /// <summary>
    /// Check if resident tax is ready
    /// </summary>
    /// <returns></returns>
    public bool IsResidentTaxReady()
    {
        // Resident tax needs the Taxes feature and a collectable state.
        return
            gs.PlayerState.IsUnlocked(Feature.Taxes) &&
            gs.CityState.IsResidentsTaxCollectable;
    }

    /// <summary>
    /// Check if tourists tax is ready
    /// </summary>
    /// <returns></returns>
    public bool IsTouristTaxReady()
    {
        // Tourist tax also needs tourist resorts unlocked.
        return
            gs.PlayerState.IsUnlocked(Feature.Taxes) &&
            gs.PlayerState.IsUnlocked(Feature.TouristResorts) &&
            gs.CityState.IsTouristTaxCollectable;
    }
    #endregion
}
