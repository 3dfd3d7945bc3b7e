/*
 * Applies the player's actions to the saved city, player and task state and announces each change
 * as an EventData on the shared EventManager. The actions cover grants, payments, building
 * placement, upgrades and removal, contracts, quests, market trades, port, airport and train
 * orders, city events and store purchases. Payments go through the TransactionManager built in the
 * constructor, either as CanTake then Take or as TakeIfPossible with a paid path and a failure
 * path. An unmet cost usually opens ShowRequiredMissingResourcesMenu with a lambda that re-enters
 * the same method once the missing part is bought. Moving, removing or selling buildings and
 * adding or removing level objects end by recomputing residents and, for city buildings with a
 * tourist limit, the tourist limit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StateManager
{
    /// <summary>
    /// The whole saved state. cityState and playerState below are its CityState and PlayerState
    /// cast to their mutable types; the methods write through those two fields and reach
    /// LevelState, UserState, TasksState and the rest through this one.
    /// </summary>
    public readonly GameState GameState;

    /// <summary>
    /// Writable views of the city and player parts of GameState, set once in the constructor.
    /// Residents, taxes, storage level, market data, worth, rewards and free speed-ups are changed
    /// through them.
    /// </summary>
    private readonly MutableCityState cityState;
    private readonly MutablePlayerState playerState;
    /// <summary>
    /// Does the resource arithmetic for this class: checking and taking costs (CanTake, Take,
    /// TakeIfPossible), granting (Give, CanGive) and valuing resources in cash or gems. It is built
    /// with a reference back to this StateManager.
    /// </summary>
    public TransactionManager TransactionManager;

    /// <summary>
    /// Singletons cached once at construction. AppOnBoardRewardConsume and
    /// RetroactivelyApplyBusinessBuffs read EventManager.Instance directly instead of the cached
    /// field.
    /// </summary>
    private readonly GameProfile gameProfile;
    private readonly EventManager eventManager;

    /// <summary>
    /// The explicit casts throw InvalidCastException unless the city and player parts of the given
    /// state are the mutable types, so a StateManager can't be built over a state whose parts are
    /// of other types.
    /// </summary>
    public StateManager(GameState gameState)
    {
        GameState = gameState;

        cityState = (MutableCityState)gameState.CityState;
        playerState = (MutablePlayerState)gameState.PlayerState;
        // Created after both casts, so cityState and playerState are already set when it receives
        // this; gameProfile and eventManager are assigned only after it.
        TransactionManager = new TransactionManager(this);

        gameProfile = GameProfile.Instance;
        eventManager = EventManager.Instance;
    }

    /// <summary>
    /// Returns the StateManager held by GameController.Instance rather than creating one.
    /// </summary>
    public static StateManager Instance
    {
        get { return GameController.Instance.StateManager; }
    }

    /// <summary>
    /// Brings derived values up to date after a load. Residents are recounted, which raises
    /// ResidentsChanged and HaveResidents. The tourist cache is refreshed before the tourist limit
    /// is compared with the level's. The incoming and outgoing visit speed-up records are then
    /// cleaned.
    /// </summary>
    public void Init()
    {
        RecalculateResidents();
        cityState.RefreshTouristCache();
        RecalculateTouristLimit();
        GameState.PlayerVisitState.CleanIncomingSpeedups();
        GameState.PlayerVisitState.CleanOutgoingSpeedups();
    }

    /// <summary>
    /// Stamps the start time on UserState and broadcasts GameStarted with the whole GameState
    /// attached. GameEnd below follows the same steps for GameEnded.
    /// </summary>
    public void GameStart()
    {
        // The same time goes to both the state and the event, so the two always agree.
        long time = NanoTime.CurrentTime;
        GameState.UserState.GameStarted(time);
        var eventData = EventData.Create(GameEvent.GameStarted, this);
        eventData.Add("gameState", GameState);
        eventData.Add("time", time);
        eventManager.CallEvent(eventData);
    }

    public void GameEnd()
    {
        long time = NanoTime.CurrentTime;
        GameState.UserState.GameEnded(time);
        var eventData = EventData.Create(GameEvent.GameEnded, this);
        eventData.Add("gameState", GameState);
        eventData.Add("time", time);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Grants amount as a gem-only resource dictionary, built by ResourceDictionary.Create(0,
    /// amount), and reports the transaction id in the matching consumed event.
    /// </summary>
    public void FyberGemsRewardConsume(string transactionId, int amount)
    {
        TransactionManager.Give(ResourceDictionary.Create(0, amount));
        var eventData = EventData.Create(GameEvent.FyberGemsRewardConsumed, this);
        eventData.Add("transId", transactionId);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// The three video-reward methods here differ only in the event they raise. Each grants the
    /// given reward unchanged, then reports it with the current time and the transaction id.
    /// </summary>
    public void BillboardVideoRewardConsume(string transactionId, ResourceDictionary reward)
    {
        TransactionManager.Give(reward);
        long time = NanoTime.CurrentTime;
        var eventData = EventData.Create(GameEvent.BillboardVideoRewardConsume, this);
        eventData.Add("time", time);
        eventData.Add("transId", transactionId);
        eventData.Add("reward", reward);
        eventManager.CallEvent(eventData);
    }

    public void ZeppelinVideoRewardConsume(string transactionId, ResourceDictionary reward)
    {
        TransactionManager.Give(reward);
        long time = NanoTime.CurrentTime;
        var eventData = EventData.Create(GameEvent.ZeppelinVideoRewardConsume, this);
        eventData.Add("time", time);
        eventData.Add("transId", transactionId);
        eventData.Add("reward", reward);
        eventManager.CallEvent(eventData);
    }

    public void IAPMenuVideoRewardConsume(string transactionId, ResourceDictionary reward)
    {
        TransactionManager.Give(reward);
        long time = NanoTime.CurrentTime;
        var eventData = EventData.Create(GameEvent.IapVideoRewardConsume, this);
        eventData.Add("time", time);
        eventData.Add("transId", transactionId);
        eventData.Add("reward", reward);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Parameters supplies the reward in every case, but the reward is granted, recorded as
    /// watched, added to the event and followed by the rewards popup only when the viewer reached
    /// the end or visited the store. Example: reachedEnd=false and visitedStore=false gives an
    /// event with just the time and both flags, and no popup.
    /// </summary>
    public void AppOnBoardRewardConsume(bool reachedEnd, bool visitedStore)
    {
        long time = NanoTime.CurrentTime;
        ResourceDictionary reward = Parameters.Instance.AppOnBoardReward();
        if (reachedEnd || visitedStore)
        {
            TransactionManager.Give(reward);
            GameState.UserState.AppOnBoardAdWatched(time);
        }

        EventData eventData = EventData.Create(GameEvent.AOBPresentationComplete, this);
        eventData.Add("time", time);
        if (reachedEnd || visitedStore)
            eventData.Add("reward", reward);
        eventData.Add("reachedEnd", reachedEnd);
        eventData.Add("visitedStore", visitedStore);
        // The cached eventManager field was set from this same property at construction.
        EventManager.Instance.CallEvent(eventData);

        if (reachedEnd || visitedStore)
        {
            // The popup opens after the event, so listeners have already seen the grant when it
            // shows.
            MenuManager.Instance.ShowMenu(VideoRewardsPopup.Create("appOnBoard", FyberRewardType.AppOnBoardReward),
                MenuManager.MenuDisplayMode.Instant);
        }
    }

    /// <summary>
    /// Values the missing resources in gems, charges that gem amount and then grants the missing
    /// resources themselves. Example: if GetGemsValueOfResources values the shortfall at 40, a
    /// 40-gem cost is tried, and on payment the shortfall is given and MissingResourcesBought is
    /// raised.
    /// </summary>
    public void BuyMissingResources(ResourceDictionary missingResources, string purpose, Action onSuccess = null,
        Action onFailure = null)
    {
        int totalCostGems = TransactionManager.GetGemsValueOfResources(missingResources);

        // Runs only on the paid path. The resources are granted before the event, and onSuccess
        // runs last.
        Action buy = () =>
        {
            TransactionManager.Give(missingResources);
            var eventData = EventData.Create(GameEvent.MissingResourcesBought, this);
            eventData.Add("missing", missingResources);
            eventData.Add("purpose", purpose);
            eventManager.CallEvent(eventData);
            if (onSuccess != null)
                onSuccess();
        };

        // When the gems can't be taken, the menu is asked for the gem amount. Its retry calls
        // BuyMissingResources again with the same missing resources and callbacks, so the gem
        // price is recomputed from the player's state at that time.
        TransactionManager.TakeIfPossible(ResourceDictionary.Create(0, totalCostGems), buy, () =>
        {
            int totalCostGemsClosure = totalCostGems;
            ShowRequiredMissingResourcesMenu(ResourceDictionary.Create(0, totalCostGemsClosure), purpose, () =>
            {
                BuyMissingResources(missingResources, purpose, onSuccess, onFailure);
            }, onFailure);
        });
    }

    /// <summary>
    /// Unlocks a map extension for its generated cost. The cost is generated before the
    /// already-unlocked check, so a repeat call on an unlocked extension still runs Cost.Generate
    /// but then returns without charging, raising Expand or calling either callback.
    /// </summary>
    public void Expand(ExtensionProfile eProfile, bool automatic, Action<ExtensionProfile> onSuccess = null,
        Action onFailure = null)
    {
        var cost = eProfile.Cost.Generate();

        if (GameState.LevelState.UnlockedExtensions.Contains(eProfile))
            return;

        // CanTake and Take are separate calls, so nothing is charged until the check has passed.
        if (TransactionManager.CanTake(cost))
        {
            TransactionManager.Take(cost);
            GameState.LevelState.UnlockedExtensions.Add(eProfile);

            var eventData = EventData.Create(GameEvent.Expand, this);
            eventData.Add("profileId", eProfile.ProfileId);
            eventData.Add("automatic", automatic);
            eventManager.CallEvent(eventData);

            if (onSuccess != null)
                onSuccess(eProfile);
        }
        else
        {
            // The retry lambda calls Expand again with the same arguments. Cost.Generate then runs
            // afresh on that call, so the cost is generated again rather than reused.
            ShowRequiredMissingResourcesMenu(cost, "ExpandArea",
                () => { Expand(eProfile, automatic, onSuccess, onFailure); }, onFailure);
        }
    }

    /// <summary>
    /// Rolls the collectibles for a level once. The GeneratedRewards entry keyed by level is the
    /// guard, so a second call for level 5 keeps the first roll and raises LevelUpRewardGenerated
    /// once.
    /// </summary>
    public void GenerateLevelUpReward(int level)
    {
        if (!playerState.GeneratedRewards.ContainsKey(level))
        {
            // LevelUpRewardGenerator is fed the resource reward that Parameters defines for this
            // level, and only the rolled collectibles are stored.
            playerState.GeneratedRewards.Add(level,
                new LevelUpRewardGenerator(Parameters.Instance.GetLevelUpResourceRewardForLevel(level)).GenerateCollectibles());

            var eventData = EventData.Create(GameEvent.LevelUpRewardGenerated, this);
            eventData.Add("level", level);
            eventData.Add("collectibles", playerState.GeneratedRewards[level]);
            eventManager.CallEvent(eventData);
        }
    }

    /// <summary>
    /// Grants, in one step, whatever GetUncollectedReward returns, then moves LastCollectedLevel up
    /// to Level. Example: LastCollectedLevel 3 and Level 5 give one grant and an event with level 5
    /// and lastCollectedLevel 3. A second call finds 5 &lt; 5 false and hands back a null reward.
    /// </summary>
    public void CollectLevelUpReward(out ResourceDictionary reward)
    {
        if (playerState.LastCollectedLevel < playerState.Level)
        {
            reward = playerState.GetUncollectedReward();
            TransactionManager.Give(reward);
            // Saved before the overwrite so the event can report where collection started.
            int lastCollectedLevel = playerState.LastCollectedLevel;
            playerState.LastCollectedLevel = playerState.Level;

            var eventData = EventData.Create(GameEvent.LevelUpRewardCollected, this)
                .Add("level", playerState.Level).Add("lastCollectedLevel", lastCollectedLevel);
            eventManager.CallEvent(eventData);

            // Runs after the level bookkeeping, so the extension check sees the updated
            // LastCollectedLevel.
            GameController.Instance.PlayerManager.CheckForAutomaticExtensionUnlock();
        }
        else
        {
            reward = null;
        }
    }

    /// <summary>
    /// Finds residential buildings that became upgradeable for LastCollectedLevel (not the current
    /// Level) and stores them. AddUpgradeables is called even when nothing was found.
    /// </summary>
    public void RefreshUpgradeables()
    {
        Dictionary<LevelState.UpgradeableType, List<ResidentialBuildingState>> added =
            GameState.LevelState.FindNewUpgradeableBuildingsForLevel(playerState.LastCollectedLevel);
        GameState.LevelState.AddUpgradeables(added);

        // added is keyed by upgradeable type, so Count is the number of types that gained
        // buildings. The event fires only when at least one type did.
        if (added.Count > 0)
        {
            var eventData = EventData.Create(GameEvent.UpgradeablesAdded, this).Add("buildings", added);

            eventManager.CallEvent(eventData);
        }
    }

    /// <summary>
    /// Raises the storage level to the current level's UpgradeId profile. The cost is copied up
    /// front, so the payment and the menu both use the price of the level being left, even though
    /// OnSuccess replaces StorageLevel.
    /// </summary>
    public void UpgradeStorageLevel(Action onSuccess = null, Action onFailure = null)
    {
        var upgradeCost = cityState.StorageLevel.Cost.Copy();

        void OnSuccess()
        {
            // The next storage level is the profile named by the current level's UpgradeId.
            var upgrade = gameProfile.GetProfile<CollectibleStorageLevelProfile>(cityState.StorageLevel.UpgradeId);
            cityState.StorageLevel = upgrade;

            var eventData = EventData.Create(GameEvent.StorageLevelUpgraded, this);
            eventManager.CallEvent(eventData);

            // HaveStorageLevel carries the level number that GameProfile maps the new profile id
            // to, read after the swap.
            int level = gameProfile.GetStorageLevelForProfileId(cityState.StorageLevel.ProfileId);
            var eventData2 = EventData.Create(GameEvent.HaveStorageLevel, this);
            eventData2.Add("level", level);
            eventManager.CallEvent(eventData2);

            if (onSuccess != null)
                onSuccess();
        }

        // On a shortfall the menu is shown for the copied cost, and its retry re-enters
        // UpgradeStorageLevel, which copies the cost again from the storage level current at that
        // time.
        void OnFailure()
        {
            ShowRequiredMissingResourcesMenu(upgradeCost, "IncreaseStorage",
                () => { UpgradeStorageLevel(onSuccess, onFailure); }, onFailure);
        }

        TransactionManager.TakeIfPossible(upgradeCost, OnSuccess, OnFailure);
    }

    /// <summary>
    /// Moves the city to its next status when the current status allows it and its prerequisites
    /// are met. Otherwise it returns without an event or a callback.
    /// </summary>
    public void UpgradeCityStatus()
    {
        ConditionDictionary conditions = cityState.CityStatus.Prerequisites;

        if (cityState.CityStatus.IsUpgradeable && conditions.IsFulfilled())
        {
            var upgrade = gameProfile.GetProfile<CityStatusProfile>(cityState.CityStatus.UpgradeId);
            cityState.CityStatus = upgrade;

            var eventData = EventData.Create(GameEvent.CityStatusUpdated, this);
            eventData.Add("time", NanoTime.CurrentTime);
            eventManager.CallEvent(eventData);
        }
    }

    /// <summary>
    /// Returns the tax granted, or an empty dictionary when tourist tax isn't collectable, so
    /// callers never receive null here.
    /// </summary>
    public ResourceDictionary CollectTouristTax()
    {
        ResourceDictionary tax = ResourceDictionary.Create();

        if (cityState.IsTouristTaxCollectable)
        {
            long now = NanoTime.CurrentTime;
            // The same now bounds the taxed period and marks the new collection time, so the next
            // period starts exactly where this one ended.
            tax = TransactionManager.GetTotalTouristTax(cityState.GetLastTimeTouristTaxCollected(), now);
            TransactionManager.Give(tax);
            cityState.MarkTouristTaxGenerated(now);

            var eventData = EventData.Create(GameEvent.TouristTaxCollected, this).Add("time", now)
                .Add("amount", tax.Cash);
            eventManager.CallEvent(eventData);

            // A second, general TaxesCollected event with the same time and cash lets listeners
            // count both tax kinds together.
            eventData = EventData.Create(GameEvent.TaxesCollected, this).Add("time", now).Add("amount", tax.Cash);
            eventManager.CallEvent(eventData);
        }

        return tax;
    }

    /// <summary>
    /// Mirrors CollectTouristTax for residents' tax. It also returns an empty dictionary when
    /// nothing is collectable.
    /// </summary>
    public ResourceDictionary CollectResidentsTax()
    {
        ResourceDictionary tax = ResourceDictionary.Create();

        if (cityState.IsResidentsTaxCollectable)
        {
            long now = NanoTime.CurrentTime;
            // The amount is computed from the last collection time up to now, and the same now is
            // then stored as the new collection time.
            tax = TransactionManager.GetResidentTax(cityState.GetLastTimeResidentsTaxCollected(), now);
            TransactionManager.Give(tax);
            cityState.MarkResidentTaxCollected(now);

            var eventData = EventData.Create(GameEvent.ResidentsTaxCollected, this).Add("time", now)
                .Add("amount", tax.Cash);
            eventManager.CallEvent(eventData);

            eventData = EventData.Create(GameEvent.TaxesCollected, this).Add("time", now).Add("amount", tax.Cash);
            eventManager.CallEvent(eventData);
            // The feature tutorial trigger is raised on every successful collection. This
            // EventData is created without a sender.
            eventManager.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial)
                .Add("name", "Feature_ResidentTax"));
        }

        return tax;
    }

    /// <summary>
    /// Keeps a history of at most seven daily resident counts. On a new calendar day one value is
    /// appended; on the same day the newest value is overwritten when residents changed.
    /// PopulationSampled fires only when the list changed.
    /// </summary>
    public void UpdatePopulationTracking()
    {
        var now = NanoTime.CurrentTime;
        var todayDate = NanoTime.ConvertSecondsToDateTime(now).Date;
        var lastDate = NanoTime.ConvertSecondsToDateTime(cityState.LastPopulationSampleTime).Date;
        bool dataChanged = false;
        // Days are counted between calendar dates, not as elapsed time. A sample at 23:50 and a
        // call at 00:10 the next day count as 1, and a gap of three days still appends a single
        // value.
        var dayCount = (todayDate - lastDate).Days;
        if (dayCount > 0)
        {
            // An empty history gets a leading 0 before its first sample, so it holds two entries
            // after the first new day.
            if (cityState.PopulationTracking.Count == 0)
                cityState.PopulationTracking.Add(0);
            // At seven entries the oldest is dropped before the append, so the count stays at
            // seven. Example: [a..g] becomes [b..g, residents].
            if (cityState.PopulationTracking.Count == 7)
                cityState.PopulationTracking.RemoveAt(0);

            // LastPopulationSampleTime moves only here, so overwrites on the same day keep the
            // day's first sample time.
            cityState.PopulationTracking.Add(cityState.Residents);
            cityState.LastPopulationSampleTime = now;
            dataChanged = true;
        }
        else if (cityState.PopulationTracking.Count > 0 &&
                 cityState.PopulationTracking[cityState.PopulationTracking.Count - 1] != cityState.Residents)
        {
            // Same-day update: the newest entry follows the live resident count without adding a
            // point.
            cityState.PopulationTracking[cityState.PopulationTracking.Count - 1] = cityState.Residents;
            dataChanged = true;
        }

        if (dataChanged)
        {
            var eventData = EventData.Create(GameEvent.PopulationSampled, this);
            eventData.Add("time", now);
            eventManager.CallEvent(eventData);
        }
    }

    /// <summary>
    /// Stores the time the intro animation was viewed and reports it.
    /// </summary>
    public void IntroAnimationViewed()
    {
        long now = NanoTime.CurrentTime;
        cityState.LastIntroAnimationTime = now;

        var eventData = EventData.Create(GameEvent.IntroAnimationStarted, this);
        eventData.Add("time", now);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Saves the avatar look on the player state before announcing it.
    /// </summary>
    public void SavePlayerLook(CharacterLook look)
    {
        playerState.ChangePlayerLook(look);
        var eventData = EventData.Create(GameEvent.AvatarLookChanged, this);
        eventData.Add("look", look);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Buys any mix of single clothes and one outfit for their summed cost. Either argument may be
    /// null. With both null the cost stays an empty dictionary, which is passed to TakeIfPossible
    /// as it is.
    /// </summary>
    public void BuyClothes(List<ClothesProfile> clothes, OutfitProfile outfit, Action onSuccess = null,
        Action onFailure = null)
    {
        ResourceDictionary clothesCost = ResourceDictionary.Create();

        if (clothes != null)
        {
            foreach (ClothesProfile cloth in clothes)
                clothesCost.Add(cloth.Cost);
        }

        if (outfit != null)
        {
            clothesCost.Add(outfit.Cost);
        }

        void OnSuccess()
        {
            // The purchase adds its cash value, not its raw cost, to TotalPlayerWorth.
            playerState.TotalPlayerWorth += TransactionManager.GetCashValueOfResources(clothesCost);

            var eventData = EventData.Create(GameEvent.AvatarClothesBought, this);

            if (clothes != null)
            {
                foreach (ClothesProfile cloth in clothes)
                {
                    playerState.AddToBoughtClothes(cloth.ProfileId);
                }

                eventData.Add("clothes", clothes);
            }

            if (outfit != null)
            {
                // An outfit registers each clothes id it contains as bought (the dictionary
                // values), not the outfit's own profile id.
                foreach (KeyValuePair<string, int> cloth in outfit.Clothes)
                {
                    playerState.AddToBoughtClothes(cloth.Value);
                }

                eventData.Add("outfit", outfit);
            }

            eventManager.CallEvent(eventData);

            if (onSuccess != null)
                onSuccess();
        }

        void OnFailure()
        {
            // The retry lambda repeats the purchase with the same lists and callbacks, so the cost
            // is summed again.
            ShowRequiredMissingResourcesMenu(clothesCost, "BuyClothes",
                () => { BuyClothes(clothes, outfit, onSuccess, onFailure); }, onFailure);
        }

        TransactionManager.TakeIfPossible(clothesCost, OnSuccess, OnFailure);
    }

    /// <summary>
    /// Validates, trims and stores a new city name. onFailure receives the validation message that
    /// IsNameValid writes into error.
    /// </summary>
    public void ChangeCityName(string name, Action onSuccess = null, Action<string> onFailure = null)
    {
        string error = string.Empty;

        if (CityState.IsNameValid(name, ref error))
        {
            // The stored name is cut to the configured limit. Example: limit 20 and a 25-character
            // name keep the first 20 characters; a 12-character name is kept whole.
            cityState.CityName = name.Substring(0, Mathf.Min(name.Length, Parameters.Instance.GetCityNameCharacterLimit()));

            if (onSuccess != null)
                onSuccess();

            var eventData = EventData.Create(GameEvent.CityNameChanged, this);
            eventData.Add("name", name);
            eventManager.CallEvent(eventData);
        }
        else
        {
            if (onFailure != null)
                onFailure(error);
        }
    }

    /// <summary>
    /// Feature.None is ignored, so callers can pass it for "no feature".
    /// </summary>
    public void SetFeatureLockState(Feature feature, bool unlocked, bool isLevelUnlock = false)
    {
        if (feature == Feature.None)
            return;

        // SetFeatureLock reports whether anything changed, and the event fires only when it did.
        // Setting an already unlocked feature to unlocked again raises nothing.
        var status = playerState.SetFeatureLock(feature, unlocked);

        if (status)
        {
            var eventData = EventData.Create(GameEvent.FeatureLockChanged, this);
            eventData.Add("feature", feature);
            eventData.Add("status", unlocked);
            eventData.Add("levelUnlock", isLevelUnlock);
            eventManager.CallEvent(eventData);
        }
    }

    /// <summary>
    /// Records the first like per username with its time. Repeat likes for the same name return
    /// without an event.
    /// </summary>
    public void LikeCity(string username)
    {
        if (!cityState.LikesSent.ContainsKey(username))
        {
            cityState.LikesSent.Add(username, NanoTime.CurrentTime);
            var eventData = EventData.Create(GameEvent.CityLiked, this).Add("name", username);
            eventManager.CallEvent(eventData);
        }
    }

    /// <summary>
    /// Grants the one-time connect reward while logged in. Both parts are optional: a resource
    /// reward and a building profile id.
    /// </summary>
    public void CollectFacebookReward()
    {
        if (FacebookManager.IsLoggedIn && !playerState.CollectedFacebookConnectReward)
        {
            Parameters.Instance.GetFacebookConnectReward(out var resourceReward, out var objectProfile);

            if (resourceReward != null)
                TransactionManager.Give(resourceReward);

            // The building is added only for a positive profile id that LevelState accepts at the
            // player's level, and it goes into storage rather than onto the grid.
            if (objectProfile > 0 && GameState.LevelState.CanAddLevelObjectToState(objectProfile, playerState.Level))
            {
                var profile = gameProfile.GetProfile<BuildingProfile>(objectProfile);
                var building = BuildingState.Create(profile);
                if (building != null)
                    GameState.LevelState.AddLevelObjectToStorage(building);
            }

            // Marking the reward collected makes the guard above fail on later calls.
            playerState.SetFacebookRewardCollected();

            var eventData = EventData.Create(GameEvent.FacebookConnectRewardCollected, this);
            eventManager.CallEvent(eventData);
        }
        else
        {
            // This warning is also logged when the player simply isn't logged in.
            Debug.LogWarning("Attempted to collect facebook connect reward multiple times!");
        }
    }

    public void CityHallVisited()
    {
        var eventData = EventData.Create(GameEvent.CityHallVisited, this);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Recounts residents from the level and reports both the change and the new total. Example:
    /// 100 before and 120 after gives ResidentsChanged +20 and HaveResidents 120. Both events fire
    /// even when the difference is 0.
    /// </summary>
    public void RecalculateResidents()
    {
        int oldResidents = cityState.Residents;
        cityState.Residents = GameState.LevelState.GetTotalResidents();
        eventManager.CallEvent(EventData.Create(GameEvent.ResidentsChanged, this)
            .Add("amount", cityState.Residents - oldResidents));
        // The unary plus leaves the value unchanged.
        eventManager.CallEvent(EventData.Create(GameEvent.HaveResidents, this).Add("amount", +cityState.Residents));
    }

    /// <summary>
    /// Updates the stored tourist limit only when the level's value differs, and then reports how
    /// Tourists changed along with the limited tourist count. An unchanged limit raises nothing.
    /// </summary>
    public void RecalculateTouristLimit()
    {
        int touristLimit = GameState.LevelState.GetTouristLimit();

        if (cityState.TouristLimit != touristLimit)
        {
            // Tourists is read before and after the limit is stored, so the event amount is
            // whatever change setting TouristLimit produced in Tourists.
            int oldTourists = cityState.Tourists;
            cityState.TouristLimit = touristLimit;
            eventManager.CallEvent(EventData.Create(GameEvent.TouristsChanged, this)
                .Add("amount", cityState.Tourists - oldTourists));
            eventManager.CallEvent(EventData.Create(GameEvent.HaveTourists, this)
                .Add("amount", cityState.LimitedTourists));
        }
    }

    /// <summary>
    /// Overwrites the free speed-up count for the type instead of adding to it.
    /// </summary>
    public void SetFreeSpeedups(SpeedupType type, int amount)
    {
        playerState.FreeSpeedups[type] = amount;
        eventManager.CallEvent(EventData.Create(GameEvent.FreeSpeedupsChanged, this)
            .Add("amount", amount).Add("type", type));
    }

    /// <summary>
    /// Writes through GameState.Instance rather than this manager's GameState field.
    /// </summary>
    public void GdprConsentGiven()
    {
        GameState.Instance.UserState.GdprConsentGiven = true;
        eventManager.CallEvent(EventData.Create(GameEvent.GdprConsentGiven, this));
    }

    /// <summary>
    /// Places a new or stored building on the grid and starts its construction timer. A building
    /// loaded from storage pays nothing and gets zero duration, so it is finished within this call.
    /// </summary>
    public void StartBuildingConstruction(BuildingController building, bool isLoadedFromStorage,
        LevelController levelController, Action<ResourceDictionary> onSuccess, Action onFailure)
    {
        // duration stays 0 for stored buildings, so the construction end time equals now.
        long duration = 0;
        if (!isLoadedFromStorage)
            duration = building.Profile.Duration;

        // Local wrapper so the failure paths below share one null-tolerant call of onFailure.
        void FailAndHideView()
        {
            onFailure?.Invoke();
        }

        // Placement on the grid is checked before any cost is generated or taken. When it fails,
        // nothing else happens.
        if (levelController.Grid.CanPlaceLevelObject(building))
        {
            // The placement cost depends on how many buildings of this base profile already exist.
            // The count is taken before AddLevelObject below, so it excludes this building.
            // Example: two existing copies means GeneratePlacement(2) for the third.
            var cost = building.Profile.Cost.GeneratePlacement(GameState.LevelState.AmountOfBuildingsWithBaseProfileId(building.Profile.ProfileId));

            // Stored buildings skip the affordability check entirely.
            if (isLoadedFromStorage || TransactionManager.CanTake(cost))
            {
                var now = NanoTime.CurrentTime;
                // Construction ends at now + duration, so a zero duration gives an end time of
                // now.
                var construction =
                    new PlacementConstructionState(now + duration, building.Profile, isLoadedFromStorage);
                // A new build pays here and its cash value is added both to the building's own
                // Worth and to the player's total. Cash and stars spent each get an event only
                // when positive.
                if (!isLoadedFromStorage)
                {
                    TransactionManager.Take(cost);

                    int worth = TransactionManager.GetCashValueOfResources(cost);
                    building.State.Worth += worth;
                    playerState.TotalPlayerWorth += worth;

                    int cashSpent = cost.Cash;
                    if (cashSpent > 0)
                        eventManager.CallEvent(EventData.Create(GameEvent.CashSpent, this)
                            .Add("amount", cashSpent).Add("objectType", building.Profile.Type));

                    int starsSpent = cost.Stars;
                    if (starsSpent > 0)
                        eventManager.CallEvent(EventData.Create(GameEvent.StarsSpent, this)
                            .Add("amount", starsSpent).Add("objectType", building.Profile.Type));
                }
                else
                {
                    // A stored building brings back its saved Worth, which RemoveBuilding
                    // subtracted when it was stored.
                    playerState.TotalPlayerWorth += building.State.Worth;
                }

                // The storage flag is set on the controller before construction starts.
                building.SetLoadedFromStorage(isLoadedFromStorage);

                // The construction is attached to the state before the state is added to
                // LevelState and taken out of storage. RemoveLevelObjectFromStorage also runs for
                // new builds.
                building.State.StartConstruction(construction);
                GameState.LevelState.AddLevelObject(building.State);
                GameState.LevelState.RemoveLevelObjectFromStorage(building.State.ObjectId);
                levelController.Grid.AddLevelObject(building);

                // Buildings with an opening cost are registered as plots. PayBuildingConstruction
                // removes the plot once that cost is paid.
                if (building.Profile.HasOpeningCost)
                    GameState.LevelState.AddPlot(building.State.ObjectId);
                
                var eventData = EventData.Create(GameEvent.BuildingConstructionStarted, this)
                    .Add("profileId", building.Profile.ProfileId)
                    .Add("objectId", building.State.ObjectId)
                    .Add("position", building.State.PositionOnGrid)
                    .Add("rotation", building.State.Rotation)
                    .Add("name", building.State.Name)
                    .Add("time", now)
                    .Add("residentCharacterId", building.State.ResidentCharacterId)
                    .Add("levelObject", building)
                    .Add("fromStorage", isLoadedFromStorage ? 1 : 0);
                // Colors go into the event only when the building has any.
                if (building.State.Colors.Count > 0)
                    eventData.Add("colors", building.State.Colors);

                // For residential buildings the upgrade costs may be regenerated; when they are,
                // the cost indices for the player's level and the building's level are registered
                // in LevelState.
                var buildingController = building as ResidentialBuildingController;

                if (buildingController != null)
                {
                    if (buildingController.State.ResetGeneratedUpgradeCosts())
                    {
                        List<int> upgradeCosts = Parameters.Instance
                            .GetResidentialCostBuildingLevelGroup(GameState.PlayerState.Level,
                                building.State.Level);
                        for (int i = 0; i < upgradeCosts.Count; i++)
                            GameState.LevelState.AddCostIndex(upgradeCosts[i]);
                    }

                    // The event carries the upgrade costs generated for this building's current
                    // profile.
                    eventData.Add("generatedCollectibles",
                        buildingController.State.GeneratedUpgradeCosts.Get(building.Profile.ProfileId));
                }

                eventManager.CallEvent(eventData);

                // Power is refreshed after the event, once the building is on the grid.
                building.RefreshPower(levelController.Grid, true, true);

                ResourceDictionary reward = null;

                // With zero duration the construction is ended in the same call.
                // EndBuildingConstruction reports its reward synchronously into the local; if it
                // fails, reward stays null.
                if (duration == 0)
                {
                    EndBuildingConstruction(building, isLoadedFromStorage, levelController, constReward => { reward = constReward; });
                }

                // onSuccess receives null unless the construction was finished in this call.
                onSuccess?.Invoke(reward);
            }
            else
            {
                // This branch is reached only for non-stored buildings, so passing false keeps the
                // call identical. After a purchase the whole placement, including the grid check,
                // runs again.
                ShowRequiredMissingResourcesMenu(cost, "StartBuildingConstruction", () =>
                {
                    StartBuildingConstruction(building, false, levelController, onSuccess, onFailure);
                }, FailAndHideView);
            }
        }
        else
        {
            FailAndHideView();
        }
    }

    /// <summary>
    /// Starts an addon, color, empty or shape upgrade on a building that isn't already under
    /// construction. The cost is taken only once a construction state has been built.
    /// </summary>
    public void StartBuildingUpgradeConstruction(BuildingController building,
        LevelObjectProfile.LevelObjectUpgrade.UpgradeType upgradeType, UpgradeProfile upgradeProfile,
        Dictionary<int, Vector3> selectedColors,
        LevelController levelController, Action<ResourceDictionary> onSuccess, Action onFailure)
    {
        long duration = upgradeProfile.Duration;

        ResourceDictionary reward = null;

        void FailAndHideView()
        {
            onFailure?.Invoke();
        }

        // Residential and city buildings carry per-upgrade generated costs; any other type leaves
        // this null for Generate.
        Dictionary<int, int> generatedUpgradeCost = null;

        if (building.State is ResidentialBuildingState residentialState)
            generatedUpgradeCost = residentialState.GetGeneratedUpgradeCost(upgradeProfile.ProfileId);
        else if (building.State is CityBuildingState cityBuildingState)
            generatedUpgradeCost = cityBuildingState.GetGeneratedUpgradeCost(upgradeProfile.ProfileId);

        // The cost is generated before the busy check, so it is computed even when the upgrade is
        // refused.
        var cost = upgradeProfile.Cost.Generate(generatedUpgradeCost);

        if (!building.IsBusyWithConstruction)
        {
            void OnDone()
            {
                // The upgrade ends at now + the upgrade profile's duration; a zero duration
                // finishes it at once below.
                long now = NanoTime.CurrentTime;
                long endTime = now + duration;

                ConstructionState construction = null;
                switch (upgradeType)
                {
                    case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Addon:
                        // An addon already on the building yields no construction, which leads to
                        // failure without charge.
                        if (!building.State.Addons.Contains((AddonUpgradeProfile) upgradeProfile))
                            construction = new AddonConstructionState(endTime, upgradeProfile);
                        break;
                    case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Color:
                        construction = new ColorConstructionState(endTime, selectedColors, upgradeProfile);
                        break;
                    case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Empty:
                        construction = new EmptyConstructionState(endTime, upgradeProfile);
                        break;
                    case LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Shape:
                        construction = new ShapeConstructionState(endTime, upgradeProfile);
                        break;
                }

                // A null construction (an addon already present, or an upgrade type with no case)
                // fails without taking anything.
                if (construction != null)
                {
                    TransactionManager.Take(cost);

                    int worth = TransactionManager.GetCashValueOfResources(cost);
                    building.State.Worth += worth;
                    playerState.TotalPlayerWorth += worth;

                    building.State.StartConstruction(construction);

                    // Residential buildings remember the end of this upgrade as their last upgrade
                    // time, set when the upgrade starts.
                    if (building.Profile.Type == LevelObjectProfile.ObjectType.Residential)
                        ((ResidentialBuildingState) building.State).LastUpgradeTime = endTime;

                    var eventData = EventData.Create(GameEvent.BuildingUpgradeStarted, this)
                        .Add("building", building)
                        .Add("previousProfileId", building.Profile.ProfileId)
                        .Add("profileId", upgradeProfile.ProfileId)
                        .Add("objectId", building.State.ObjectId)
                        .Add("upgradeType", upgradeType)
                        .Add("objectType", building.Profile.Type)
                        .Add("time", now);
                    if (selectedColors != null)
                    {
                        eventData.Add("colors", selectedColors);
                    }

                    eventManager.CallEvent(eventData);

                    // Every collectible in the cost gets two events, CollectibleSpent and
                    // CollectibleUsed. A cost with three collectible kinds raises six events after
                    // BuildingUpgradeStarted.
                    foreach (KeyValuePair<int, int> pair in cost.Collectibles)
                    {
                        var eventData2 = EventData.Create(GameEvent.CollectibleSpent, this)
                            .Add("reason", "buildingUpgradeCost").Add("profileId", pair.Key).Add("amount", pair.Value);
                        eventManager.CallEvent(eventData2);

                        var eventData3 = EventData.Create(GameEvent.CollectibleUsed, this)
                            .Add("reason", "upgrade a building").Add("buildingProfile", building.Profile)
                            .Add("objectId", building.State.ObjectId).Add("objectType", building.Profile.Type)
                            .Add("profileId", pair.Key).Add("baseProfileId", building.State.BaseProfileId).Add("time", now);
                        eventManager.CallEvent(eventData3);
                    }

                    // Zero duration ends the upgrade immediately, and its reward is passed to
                    // onSuccess; otherwise onSuccess gets null.
                    if (duration == 0)
                    {
                        EndBuildingConstruction(building, false, levelController,
                            cReward => { reward = cReward; });
                    }

                    onSuccess?.Invoke(reward);
                }
                else
                {
                    FailAndHideView();
                }
            }

            // The purchase reason depends on whether the building is residential; every other type
            // is reported as a business upgrade.
            void OnFailure()
            {
                string purpose = building.State is ResidentialBuildingState
                    ? "ResidentialBuildingUpgrade"
                    : "BusinessBuildingUpgrade";
                ShowRequiredMissingResourcesMenu(cost, purpose, () =>
                {
                    StartBuildingUpgradeConstruction(building, upgradeType, upgradeProfile, selectedColors,
                        levelController, onSuccess, onFailure);
                }, onFailure);
            }

            if (TransactionManager.CanTake(cost))
                OnDone();
            else
                OnFailure();
        }
        else
        {
            FailAndHideView();
        }
    }

    /// <summary>
    /// Pays a residential plot's opening cost once its current construction has ended and nothing
    /// waits for collection. It then starts a fresh placement construction for the profile's full
    /// duration.
    /// </summary>
    public void PayBuildingConstruction(ResidentialBuildingController building,
        Action<ResourceDictionary> onSuccess = null, Action onFailure = null)
    {
        void FailAndHideView()
        {
            if (onFailure != null)
                onFailure();
        }

        var reward = ResourceDictionary.Create();
        long now = NanoTime.CurrentTime;

        ConstructionState construction = building.State.Construction;
        // Still constructing: fail without charging.
        if (construction.EndTime > now)
        {
            FailAndHideView();
            return;
        }

        // A building holding something to collect can't be paid for yet.
        if (building.IsReadyForCollection)
        {
            FailAndHideView();
            return;
        }

        // The opening cost uses the generated upgrade costs stored for the building's current
        // profile.
        Dictionary<int, int> generatedUpgradeCost = building.State.GetGeneratedUpgradeCost(building.Profile.ProfileId);
        var cost = building.Profile.OpeningCost.Generate(generatedUpgradeCost);

        void OnSuccess()
        {
            // The cost is taken inside OnSuccess, which runs only after CanTake below passed.
            TransactionManager.Take(cost);
            building.State.IsPaid = true;
            var startTime = NanoTime.CurrentTime;
            // The new timer starts from a fresh time read after payment, not from now above.
            var placement = new PlacementConstructionState(startTime + building.Profile.Duration, building.Profile, false);

            building.State.StartConstruction(placement);
            building.RefreshState();

            // Removing the plot undoes the AddPlot done in StartBuildingConstruction.
            GameState.LevelState.RemovePlot(building.State.ObjectId);

            var eventData = EventData.Create(GameEvent.BuildingConstructionPaid, this)
                .Add("profileId", building.State.ProfileId)
                .Add("objectId", building.State.ObjectId)
                .Add("objectType", building.Profile.Type)
                .Add("level", building.State.Level)
                .Add("time", now)
                .Add("building", building);
            // The per-collectible events are raised before BuildingConstructionPaid, which is the
            // reverse of the upgrade path.
            foreach (KeyValuePair<int, int> pair in cost.Collectibles)
            {
                var eventData1 = EventData.Create(GameEvent.CollectibleSpent, this)
                    .Add("reason", "buildingConstructionCost")
                    .Add("profileId", pair.Key).Add("amount", pair.Value);
                eventManager.CallEvent(eventData1);

                var eventData2 = EventData.Create(GameEvent.CollectibleUsed, this)
                    .Add("reason", "construct a building")
                    .Add("objectId", building.State.ObjectId)
                    .Add("objectType", building.Profile.Type)
                    .Add("profileId", pair.Key).Add("time", now);
                eventManager.CallEvent(eventData2);
            }

            eventManager.CallEvent(eventData);

            // reward is the empty dictionary created above; this path grants nothing itself.
            if (onSuccess != null)
                onSuccess(reward);
        }

        void OnFailure()
        {
            ShowRequiredMissingResourcesMenu(cost, "EndBuildingConstruction", () =>
            {
                PayBuildingConstruction(building, onSuccess, onFailure);
            }, onFailure);
        }

        if (TransactionManager.CanTake(cost))
            OnSuccess();
        else
            OnFailure();
    }

    /// <summary>
    /// Finishes a construction whose end time has passed. It grants the construction reward,
    /// prepares any first-build reward and applies per-type effects, then raises BuildingFinished
    /// or BuildingUpgraded, recomputes residents or tourists where needed and passes the reward to
    /// onSuccess.
    /// </summary>
    public void EndBuildingConstruction(BuildingController building, bool isLoadedFromStorage,
        LevelController levelController, Action<ResourceDictionary> onSuccess = null, Action onFailure = null)
    {
        void FailAndHideView()
        {
            if (onFailure != null)
                onFailure();
        }

        // A stored placement grants nothing, so onSuccess then gets this empty dictionary.
        var reward = ResourceDictionary.Create();
        long now = NanoTime.CurrentTime;

        ConstructionState construction = building.State.Construction;
        // Fails while the construction end time is still in the future.
        if (construction.EndTime > now)
        {
            FailAndHideView();
            return;
        }

        // Residential buildings must also report IsReadyForCollection.
        var residential = building as ResidentialBuildingController;
        if (residential != null && !residential.IsReadyForCollection)
        {
            FailAndHideView();
            return;
        }

        Dictionary<int, int> rewardCollectibles = null;
        Dictionary<int, int> rewardCollectiblesForPlacement = null;
        Dictionary<int, Dictionary<int, int>> generatedUpgradeCosts = null;

        // The reward is skipped only for a placement construction flagged as loaded from storage;
        // every upgrade and new placement pays out. This reads the construction's own flag,
        // whereas the blocks below use the isLoadedFromStorage argument.
        if (!(construction is PlacementConstructionState placementConstruction) ||
            !placementConstruction.isLoadedFromStorage)
        {
            // The reward is the upgrade's reward generated for the player's level, plus
            // collectibles rolled from its info and merged in.
            reward = construction.Upgrade.Reward.Generate(playerState.Level);
            rewardCollectiblesForPlacement = ResourceGenerator.GenerateCollectibles(construction.Upgrade.Reward.Info);
            reward.Add(ResourceDictionary.Create(collectibles: rewardCollectiblesForPlacement));

            TransactionManager.Give(reward);
        }

        // Level is read only after EndConstruction, so the checks below see the level this
        // construction produced.
        building.State.EndConstruction();

        // A first-level building that didn't come from storage gets a build reward. It is kept on
        // GeneratedBuildReward for CollectBuildingReward instead of being granted here.
        if (building.State.Level == 1 && !isLoadedFromStorage)
        {
            ResourceDictionary buildReward = building.Profile.BuildReward.Generate(playerState.Level);
            rewardCollectibles = ResourceGenerator.GenerateCollectibles(building.Profile.BuildReward.Info);
            buildReward.Add(ResourceDictionary.Create(collectibles: rewardCollectibles));

            // An empty build reward leaves GeneratedBuildReward untouched, so nothing waits for
            // collection.
            if (!buildReward.IsEmpty())
                building.State.GeneratedBuildReward = buildReward;

            // The tweet shows when the profile has a build message or there is a build reward.
            if (!String.IsNullOrEmpty(building.Profile.BuildMessage) ||
                !buildReward.IsEmpty())
                building.ShowConstructionTweet();
        }

        bool refreshResidents = false;
        bool refreshTourists = false;

        // Per-type effects. The flags defer resident and tourist recounts until after the event.
        switch (building.Profile.Type)
        {
            case LevelObjectProfile.ObjectType.Residential:
                GameState.LevelState.RemoveUpgradeable(building.State as ResidentialBuildingState);
                refreshResidents = true;
                break;
            case LevelObjectProfile.ObjectType.Celebrity:
                GameState.LevelState.RemoveUpgradeable(building.State as ResidentialBuildingState);
                refreshResidents = true;
                break;
            case LevelObjectProfile.ObjectType.Landmark:
                // RemoveBuilding can store a landmark with an int.MaxValue collection time. On
                // placement from storage a time still in the future is pulled back to now; a new
                // landmark starts its feature tutorial instead.
                if (isLoadedFromStorage)
                {
                    LandmarkBuildingState landmark = building.State as LandmarkBuildingState;
                    if (landmark != null && landmark.LastTimeTouristsCollected > now)
                        landmark.MarkTouristsCollected(now);
                }
                else
                {
                    GuideManager.Instance.StartFeatureTutorial("Feature_Landmark");
                }

                break;
            case LevelObjectProfile.ObjectType.BusinessDeco:
            {
                // Same clamp as landmarks for business decorations placed from storage. A new
                // decoration needs nothing here.
                if (isLoadedFromStorage)
                {
                    BusinessDecoBuildingState state = building.State as BusinessDecoBuildingState;
                    if (state != null)
                    {
                        if (state.LastTimeRewardCollected > now)
                        {
                            state.MarkRewardCollected(now);
                        }
                    }
                }

                break;
            }
            // A new city building regenerates its upgrade costs for the event. A positive tourist
            // limit triggers a tourist-limit recount after the event.
            case LevelObjectProfile.ObjectType.City:
            {
                CityBuildingState city = building.State as CityBuildingState;
                if (city == null)
                    break;

                if (!isLoadedFromStorage)
                {
                    city.ResetGeneratedUpgradeCosts();
                    generatedUpgradeCosts = city.GeneratedUpgradeCosts.ResourcesPerId;
                }

                if (city.TouristLimit > 0)
                {
                    refreshTourists = true;
                }
                
                
                break;
            }

            case LevelObjectProfile.ObjectType.Decoration:
                GuideManager.Instance.StartFeatureTutorial("Feature_Decoration");
                refreshResidents = true;
                break;
            // Buffs available at now are applied to the finished business. The profile id check
            // starts one specific feature tutorial.
            case LevelObjectProfile.ObjectType.Business:
                ((BusinessBuildingState) building.State).ApplyBuffsIfAvailable(now);
                if (building.Profile.ProfileId == 13010)
                {
                    eventManager.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial)
                        .Add("name", "Feature_HotelOpened"));
                }
                break;
        }

        // First-level buildings join zoning. A zoning object spreads its effect to neighbours
        // while powered, and any other building takes in the effect around it. The building is
        // then marked opened.
        if (building.State.Level == 1)
        {
            if (building.Profile.IsZoningObject)
            {
                if (building.State.IsPowered)
                    levelController.AddZoningToNeighbours(building);
            }
            else
            {
                GameState.LevelState.CalculateZoningEffectForBuilding(building.State);
            }

            building.State.IsOpened = true;
        }

        // The state is refreshed before the event so listeners see the finished building.
        building.RefreshState();

        // Level 1 is reported as a finished building; any higher level is reported as an upgrade.
        var eventData4 = EventData.Create(building.State.Level == 1
                ? GameEvent.BuildingFinished
                : GameEvent.BuildingUpgraded, this)
            .Add("profileId", building.State.ProfileId)
            .Add("objectId", building.State.ObjectId)
            .Add("objectType", building.Profile.Type)
            .Add("level", building.State.Level)
            .Add("time", now)
            .Add("fromStorage", isLoadedFromStorage ? 1 : 0)
            .Add("baseProfileId", building.State.BaseProfileId)
            .Add("building", building);

        // A business reports the buffs belonging to its new level: the last n entries of BuffList,
        // where n is the number of buff ids configured for that level. Example: 5 buffs with 2
        // configured gives GetRange(3, 2), entries 3 and 4.
        if (building.Profile.Type == LevelObjectProfile.ObjectType.Business)
        {
            int numberOfBuffs = Parameters.Instance
                .GetBusinessBuffIdForLevel(building.State.Level, building.Profile.IsDiamondVariant).Count;
            List<BusinessBuff> buffs = ((BusinessBuildingState) building.State).BuffList;
            List<BusinessBuff> newBuffs = buffs.GetRange(buffs.Count - numberOfBuffs, numberOfBuffs);
            eventData4.Add("buffs", newBuffs);
        }

        // The generated maps are added only when non-empty.
        if (generatedUpgradeCosts != null && generatedUpgradeCosts.Count > 0)
            eventData4.Add("generatedUpgrade", generatedUpgradeCosts);

        if (rewardCollectibles != null && rewardCollectibles.Count != 0)
            eventData4.Add("generatedCollectibles", rewardCollectibles);

        if (rewardCollectiblesForPlacement != null && rewardCollectiblesForPlacement.Count != 0)
            eventData4.Add("generatedCollectiblesForPlacement", rewardCollectiblesForPlacement);


        eventManager.CallEvent(eventData4);

        // Recounts run after the event, so its listeners see the resident and tourist values from
        // before this building counted.
        if (refreshResidents)
            RecalculateResidents();

        if (refreshTourists)
            RecalculateTouristLimit();

        if (onSuccess != null)
            onSuccess(reward);
    }

    /// <summary>
    /// Finishes a construction at once for the gem cost of its remaining time.
    /// </summary>
    public void SpeedupBuildingConstruction(BuildingController building, Action onSuccess = null,
        Action onFailure = null)
    {
        long time = NanoTime.CurrentTime;
        // Remaining seconds are cast to int before pricing. Example: an end time 90 seconds away
        // is priced as GetSpeedupGemsCostForDuration(90).
        int cost1 = Parameters.Instance.GetSpeedupGemsCostForDuration((int) (building.State.Construction.EndTime - time));
        int cost = cost1;
        ResourceDictionary cost2 = ResourceDictionary.Create(0, cost);

        void OnSuccess()
        {
            // The speed-up uses the time read before payment.
            building.State.SpeedupConstruction(time);
            var eventData = EventData.Create(GameEvent.BuildingConstructionSpeedup, this)
                .Add("objectId", building.State.ObjectId)
                .Add("objectType", building.Profile.Type)
                .Add("time", time);
            eventManager.CallEvent(eventData);
            if (onSuccess != null)
                onSuccess();
        }

        void OnFailure()
        {
            // The retry calls the method again, so the price and the time are recomputed.
            ShowRequiredMissingResourcesMenu(cost2, "SpeedupBuildingConstruction", () =>
            {
                SpeedupBuildingConstruction(building, onSuccess, onFailure);
            }, onFailure);
        }

        TransactionManager.TakeIfPossible(cost2, OnSuccess, OnFailure);
    }

    /// <summary>
    /// Grants a building's stored build reward once. Returns false for a null building or when
    /// nothing is stored.
    /// </summary>
    public bool CollectBuildingReward(BuildingState building, out ResourceDictionary reward)
    {
        var time = NanoTime.CurrentTime;
        reward = null;
        if (building != null && building.GeneratedBuildReward != null)
        {
            TransactionManager.Give(building.GeneratedBuildReward);
            reward = building.GeneratedBuildReward;
            // Clearing the stored reward makes a second call return false.
            building.GeneratedBuildReward = null;

            var eventData = EventData.Create(GameEvent.BuildingRewardCollected, this)
                .Add("objectId", building.ObjectId)
                .Add("objectType", building.Profile.Type)
                .Add("time", time);
            eventManager.CallEvent(eventData);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves a building to a new position and rotation, or restores it when the target doesn't fit.
    /// Zoning is removed at the start and re-added at the end in both outcomes, and residents are
    /// recounted either way.
    /// </summary>
    public bool MoveBuilding(BuildingController building, Vector2 toPositionOnGrid, int toRotation,
        LevelController levelController)
    {
        Vector2 fromPositionOnGrid = building.State.PositionOnGrid;
        int fromRotation = building.State.Rotation;

        // A powered zoning object first withdraws its effect from its old neighbours.
        if (building.Profile.IsZoningObject)
        {
            if (building.State.IsPowered)
                levelController.RemoveZoningFromNeighbours(building);
        }

        // The building leaves the grid before the check so its own cells don't block the new
        // placement.
        levelController.Grid.RemoveLevelObject(building);

        // The new transform is set before CanPlaceLevelObject, which checks the building at its
        // new position.
        building.State.SetTransform(toPositionOnGrid, toRotation);

        bool success;
        if (levelController.Grid.CanPlaceLevelObject(building))
        {
            levelController.Grid.AddLevelObject(building);
            building.RefreshPower(levelController.Grid, true, true);

            // A non-zoning building takes in the zoning effect around its new spot.
            if (!building.Profile.IsZoningObject)
                GameState.LevelState.CalculateZoningEffectForBuilding(building.State);

            var eventData = EventData.Create(GameEvent.BuildingMoved, this);
            eventData.Add("building", building);
            eventManager.CallEvent(eventData);

            success = true;
        }
        else
        {
            // On failure the old transform is restored and the building goes back on the grid, so
            // the state ends where it began.
            building.State.SetTransform(fromPositionOnGrid, fromRotation);
            levelController.Grid.AddLevelObject(building);
            Debug.LogWarning("Cannot move building!");

            success = false;
        }

        // Runs after either outcome, so a zoning object's effect reaches the neighbours of
        // wherever it now stands.
        if (building.Profile.IsZoningObject)
        {
            if (building.State.IsPowered)
                levelController.AddZoningToNeighbours(building);
        }

        // Residents are recomputed even when the move failed.
        RecalculateResidents();

        var city = building.State as CityBuildingState;
        if (city != null && city.TouristLimit > 0)
            RecalculateTouristLimit();

        return success;
    }

    /// <summary>
    /// Takes a building off the grid and out of the level. A storable one is kept in storage with
    /// its collection timers pushed forward. Its worth is subtracted from the player total in both
    /// cases, and StartBuildingConstruction adds it back when it is placed again.
    /// </summary>
    public void RemoveBuilding(BuildingController building, LevelController levelController)
    {
        levelController.Grid.RemoveLevelObject(building);
        var now = NanoTime.CurrentTime;

        // Only storable buildings go to storage. The inner block pushes the timers of landmarks
        // and business decorations whose collection isn't currently available.
        if (building.IsStorable)
        {
            {
                LandmarkBuildingState state = building.State as LandmarkBuildingState;
                if (state != null)
                {
                    if (!state.IsTouristsCollectable)
                    {
                        // max value means that it'll be available next day
                        state.MarkTouristsCollected(int.MaxValue);
                    }
                }
                else
                {
                    BusinessDecoBuildingState state1 = building.State as BusinessDecoBuildingState;
                    if (state1 != null)
                    {
                        if (!state1.IsRewardCollectable)
                        {
                            // max value means that it'll be available next day
                            state1.MarkRewardCollected(int.MaxValue);
                        }
                    }
                }

            }
            // Stored before RemoveLevelObject below, so the state moves from the level to storage.
            GameState.LevelState.AddLevelObjectToStorage(building.State);
        }

        // A powered zoning object withdraws its effect from its neighbours.
        if (building.Profile.IsZoningObject)
        {
            if (building.State.IsPowered)
                levelController.RemoveZoningFromNeighbours(building);
        }

        GameState.LevelState.RemoveLevelObject(building.State);
        playerState.TotalPlayerWorth -= building.State.Worth;

        var eventData = EventData.Create(GameEvent.BuildingRemoved, this);
        eventData.Add("objectId", building.State.ObjectId);
        eventData.Add("time", now);
        eventData.Add("building", building);
        eventManager.CallEvent(eventData);

        RecalculateResidents();

        var city = building.State as CityBuildingState;
        if (city != null && city.TouristLimit > 0)
            RecalculateTouristLimit();
    }

    /// <summary>
    /// Sells a sellable building for the value in Parameters. A building that isn't sellable is
    /// left unchanged, with no event.
    /// </summary>
    public void SellBuilding(BuildingController building, LevelController levelController)
    {
        var now = NanoTime.CurrentTime;

        if (building.IsSellable)
        {
            levelController.Grid.RemoveLevelObject(building);
            // GetBuildingSellValue takes no building argument. The copy is granted rather than the
            // dictionary Parameters returns.
            TransactionManager.Give(Parameters.Instance.GetBuildingSellValue().Copy());

            if (building.Profile.IsZoningObject)
            {
                if (building.State.IsPowered)
                    levelController.RemoveZoningFromNeighbours(building);
            }

            GameState.LevelState.RemoveLevelObject(building.State);
            playerState.TotalPlayerWorth -= building.State.Worth;

            var eventData = EventData.Create(GameEvent.BuildingSold, this);
            eventData.Add("objectId", building.State.ObjectId);
            eventData.Add("time", now);
            eventData.Add("building", building);
            eventManager.CallEvent(eventData);

            RecalculateResidents();
            var city = building.State as CityBuildingState;
            if (city != null && city.TouristLimit > 0)
                RecalculateTouristLimit();
        }
    }

    /// <summary>
    /// Applies a road edit. Entries with ObjectId 0 are new roads and are added; others copy their
    /// Neighbours onto the stored road with that id, and ids not found are skipped. Removed roads
    /// are taken out of the level.
    /// </summary>
    public void ChangeRoads(List<RoadState> addedOrChanged, List<RoadState> removed)
    {
        int added = 0;
        foreach (RoadState road in addedOrChanged)
        {
            if (road.ObjectId != 0)
            {
                var state = GameState.LevelState.GetLevelObject(road.ObjectId) as RoadState;
                if (state != null)
                {
                    state.Neighbours = road.Neighbours;
                }
            }
            else
            {
                GameState.LevelState.AddLevelObject(road);
                ++added;
            }
        }

        foreach (RoadState road in removed)
        {
            GameState.LevelState.RemoveLevelObject(road as RoadState);
        }

        var eventData = EventData.Create(GameEvent.RoadsChanged, this);
        // The event's profileId comes from the first changed road, or the first removed one when
        // none changed; with both lists empty it has none.
        if (addedOrChanged.Count > 0)
        {
            eventData.Add("profileId", addedOrChanged[0].Profile.ProfileId);
        }
        else if (removed.Count > 0)
        {
            eventData.Add("profileId", removed[0].Profile.ProfileId);
        }

        eventData.Add("addedOrChangedRoads", addedOrChanged);
        eventData.Add("removedRoads", removed);
        eventManager.CallEvent(eventData);

        // RoadsAdded counts only the new roads and fires even when the count is 0.
        var data2 = EventData.Create(GameEvent.RoadsAdded, this).Add("amount", added);
        eventManager.CallEvent(data2);
    }

    /// <summary>
    /// Announces a started buff together with the building LevelState links to it.
    /// </summary>
    public void StartBuff(BusinessBuff buff, long time)
    {
        BuildingState building = GameState.Instance.LevelState.GetBuildingForBuff(buff);
        EventData eventData =
            EventData.Create(GameEvent.BuffStarted, this).Add("buffs", buff).Add("buildingState", building)
                .Add("time", time);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// The cost is taken from the profile each time. Once it is paid the buff's end time moves, before
    /// the event fires.
    /// </summary>
    public void RenewBuff(BusinessBuff buff, long time, Action onSuccess = null, Action onFailure = null)
    {
        ResourceDictionary cost = buff.Profile.Cost;
        void OnSuccess()
        {
            // Reset uses the time passed in, not the current time.
            buff.Reset(time);
            BuildingState building = GameState.Instance.LevelState.GetBuildingForBuff(buff);
            EventData eventData =
                EventData.Create(GameEvent.BuffRenewed, this).Add("buffs", buff).Add("buildingState", building)
                .Add("time", time);
            eventManager.CallEvent(eventData);
            if (onSuccess != null)
                onSuccess();
        }
        void OnFailure()
        {
            // The retry reuses the time passed in, so after a purchase menu the buff is reset from
            // that earlier time.
            ShowRequiredMissingResourcesMenu(cost, "RenewBusinessBuff", () =>
            {
                RenewBuff(buff, time, onSuccess, onFailure);
            }, onFailure);
        }
        TransactionManager.TakeIfPossible(cost, OnSuccess, OnFailure);
    }

    public void BuffExpired(BusinessBuildingState building, BusinessBuff buff)
    {
        EventData data = EventData.Create(GameEvent.BuffExpired, this).Add("buffs", buff)
            .Add("buildingState", building);
        eventManager.CallEvent(data);
    }

    /// <summary>
    /// Starts a booster contract in a slot. It returns with no callback when the building's
    /// contract list isn't available or contract is null.
    /// </summary>
    public void StartContract(BuildingState building, ContractProfile contract, int slot, Action onSuccess,
        Action onFailure)
    {
        var contractList = GameState.CityState.GetContracts(building, CityState.BusinessType.Booster);
        if (!contractList.IsAvailable)
            return;
        if (contract == null)
            return;

        long time = NanoTime.CurrentTime;

        // The cost is generated once per call; the retry generates it again.
        ResourceDictionary resourceCost = contract.Cost.Generate();

        if (TransactionManager.CanTake(resourceCost))
        {
            TransactionManager.Take(resourceCost);
            // The active buffs are captured at start and handed to the city state with the
            // contract.
            List<BusinessBuff> buffs = building.GetActiveBuffs();

            // The city state assigns the contract a unique id, which the event reports.
            string uniqueId = GameState.CityState.StartContract(building, slot, contract.ProfileId, time, buffs);
            EventData eventData = EventData.Create(GameEvent.ContractStarted, this).Add("objectId", building.ObjectId)
                .Add("profileId", contract.ProfileId).Add("uniqueId", uniqueId).Add("slot", slot).Add("time", time)
                .Add("buffs", buffs);
            eventManager.CallEvent(eventData);

            // If any reward collectible is tagged "material", the whole cash cost is reported once
            // as MaterialCashSpent; the break stops a second report.
            foreach (KeyValuePair<int, int> rewardPair in contract.Reward.Info.Collectibles)
            {
                CollectibleProfile collectibleProfile = gameProfile.GetProfile<CollectibleProfile>(rewardPair.Key);
                if (collectibleProfile != null && collectibleProfile.ContainsTag("material"))
                {
                    eventManager.CallEvent(EventData.Create(GameEvent.MaterialCashSpent, this)
                        .Add("amount", resourceCost.Cash));
                    break;
                }
            }

            if (onSuccess != null)
                onSuccess();
        }
        else
        {
            ShowRequiredMissingResourcesMenu(resourceCost, "StartContract", () =>
            {
                StartContract(building, contract, slot, onSuccess, onFailure);
            }, onFailure);
        }
    }

    /// <summary>
    /// Finishes one running contract. A free contract speed-up makes the gem cost 0 and uses one
    /// up; otherwise the price follows the remaining time.
    /// </summary>
    public void SpeedupContract(BuildingState building, int slot, Action onSuccess, Action onFailure)
    {
        ContractState state = GameState.CityState.GetContracts(building, CityState.BusinessType.Booster)
            .ContractAt(slot);

        // A missing or already ended contract fails at once.
        if (state == null || state.IsEnded)
        {
            if (onFailure != null)
                onFailure();
            return;
        }

        long now = NanoTime.CurrentTime;

        int freeSpeedups = playerState.GetSpeedupsOfType(SpeedupType.Contract);
        // Example: with 2 free speed-ups the cost is 0 and the count drops to 1; with none, a
        // contract ending 300 seconds from now costs GetSpeedupGemsCostForDuration(300).
        int amount = freeSpeedups > 0 ? 0 : Parameters.Instance.GetSpeedupGemsCostForDuration(state.EndTime - now);

        ResourceDictionary cost = ResourceDictionary.Create(0, amount);

        if (TransactionManager.CanTake(cost))
        {
            TransactionManager.Take(cost);
            state.SpeedUp(now);
            if (freeSpeedups > 0)
            {
                playerState.FreeSpeedups[SpeedupType.Contract] = freeSpeedups - 1;
            }

            // onSuccess runs before ContractSpeedup is raised.
            if (onSuccess != null)
                onSuccess();

            var eventData = EventData.Create(GameEvent.ContractSpeedup, this).Add("objectId", building.ObjectId)
                .Add("slot", slot).Add("time", now);
            eventManager.CallEvent(eventData);
        }
        else
        {
            ShowRequiredMissingResourcesMenu(cost, "SpeedupContract", () =>
            {
                SpeedupContract(building, slot, onSuccess, onFailure);
            }, onFailure);
        }
    }

    /// <summary>
    /// Speeds up every ongoing contract of a building. An empty list returns with no callback.
    /// </summary>
    public void SpeedupAllContracts(BuildingState building, Action onSuccess, Action onFailure)
    {
        ContractList contractList = GameState.CityState.GetContracts(building, CityState.BusinessType.Booster);
        if (contractList.Count == 0)
            return;

        int freeSpeedups = playerState.GetSpeedupsOfType(SpeedupType.Contract);

        // The total price comes from the contract list, given the active buffs and the free
        // speed-ups, and is checked once up front.
        int amount = contractList.GetTotalSpeedupGemCost(building.GetActiveBuffs(), freeSpeedups);
        ResourceDictionary cost = ResourceDictionary.Create(0, amount);
        if (TransactionManager.CanTake(cost))
        {
            // Each pass speeds up the first ongoing contract through SpeedupContract, which takes
            // its own price or free speed-up. The loop ends when no contract is ongoing.
            while (true)
            {
                var contract = contractList.GetFirstOngoingContract();
                if (contract == null)
                    break;
                int slot = contractList.SlotForContract(contract);
                SpeedupContract(building, slot, null, null);
            }

            if (onSuccess != null)
                onSuccess();
        }
        else
        {
            ShowRequiredMissingResourcesMenu(cost, "SpeedupAllContracts", () =>
            {
                SpeedupAllContracts(building, onSuccess, onFailure);
            }, onFailure);
        }
    }

    /// <summary>
    /// Collects a finished contract slot. On success it grants the reward, records factory items
    /// and material gains, and reports tourists and the collection. On failure it picks one of the
    /// two failure callbacks.
    /// </summary>
    public bool CollectContractSlot(BuildingState building, int slot, Action<ResourceDictionary> onSuccess,
        Action onTouristFail, Action onStorageFail)
    {
        ContractList contractList = GameState.CityState.GetContracts(building, CityState.BusinessType.Booster);
        if (contractList.CollectContract(GameState, slot, out var reward))
        {
            TransactionManager.Give(reward);

            // A collectible can carry both tags: "factory" adds to the factoryItemsProduced stat
            // and "material" raises MaterialGet, each with the collected amount.
            foreach (KeyValuePair<int, int> collectible in reward.Collectibles)
            {
                var profile = gameProfile.GetProfile<CollectibleProfile>(collectible.Key);
                if (profile != null)
                {
                    if (profile.ContainsTag("factory"))
                        GameState.PlayerState.Stats.Add("factoryItemsProduced", collectible.Value);

                    if (profile.ContainsTag("material"))
                        eventManager.CallEvent(EventData.Create(GameEvent.MaterialGet, this)
                            .Add("amount", collectible.Value));
                }
            }
            
            // onSuccess runs before the tourist and collection events.
            if (onSuccess != null)
                onSuccess(reward);

            if (reward.Tourists > 0)
            {
                var tourists = EventData.Create(GameEvent.TouristsAttracted, this)
                                        .Add("profileId", building.ProfileId)
                                            .Add("amount", reward.Tourists);
                eventManager.CallEvent(tourists);
            }
            var eventData = EventData.Create(GameEvent.ContractSlotCollected, this).Add("objectId", building.ObjectId)
                .Add("slot", slot).Add("resources", reward).Add("time", NanoTime.CurrentTime);
            eventManager.CallEvent(eventData);

            // CollectedAllContracts fires once no contracts and no leftovers remain.
            if (contractList.Count == 0 && contractList.Leftovers.IsEmpty())
            {
                eventData = EventData.Create(GameEvent.CollectedAllContracts, this)
                    .Add("objectId", building.ObjectId).Add("time", NanoTime.CurrentTime);
                eventManager.CallEvent(eventData);
            }

            return true;
        }

        // Storage is checked first. Example: 100 of a 100 limit calls onStorageFail; with room
        // left the failure is treated as a tourist limit and onTouristFail runs.
        if (cityState.NumberOfCollectibles() >= cityState.StorageLevel.Limit)
        {
            onStorageFail?.Invoke();
        }
        else if (onTouristFail != null)
        {
            onTouristFail();
        }

        return false;
    }

    /// <summary>
    /// Collects what storage and the tourist limit allow from a building's contract leftovers. The
    /// part not granted stays in Leftovers for later.
    /// </summary>
    public bool CollectContractLeftovers(BuildingState building, Action<ResourceDictionary> onSuccess,
        Action onTouristFail, Action onStorageFail)
    {
        ContractList contractList = GameState.CityState.GetContracts(building, CityState.BusinessType.Booster);

        if (contractList.Leftovers.IsEmpty())
            return false;

        // A copy is trimmed, so Leftovers changes only through the Subtract below.
        ResourceDictionary reward = contractList.Leftovers.Copy();

        if (cityState.IsOverStorageLimitIfAdded(reward))
        {
            // The free room is the limit minus the collectibles held. Example: limit 100 holding
            // 96 leaves room for 4; if 10 are left over, 4 are granted and 6 stay.
            reward.CutDownToStorageLimit(cityState.StorageLevel.Limit - cityState.NumberOfCollectibles());
            onStorageFail?.Invoke();
        }

        // Over the tourist limit, tourists are dropped from this collection while other resources
        // still go through.
        if (cityState.IsOverTouristLimit())
        {
            reward.Tourists = 0;

            if (onTouristFail != null)
                onTouristFail();
        }

        // When trimming leaves nothing, it returns false with Leftovers untouched, after any
        // failure callbacks have already run.
        if (reward.IsEmpty())
            return false;

        // Only the granted part is removed from the leftovers.
        contractList.Leftovers.Subtract(reward);

        TransactionManager.Give(reward);

        foreach (KeyValuePair<int, int> collectible in reward.Collectibles)
        {
            var profile = gameProfile.GetProfile<CollectibleProfile>(collectible.Key);
            if (profile != null)
            {
                if (profile.ContainsTag("factory"))
                    GameState.PlayerState.Stats.Add("factoryItemsProduced", collectible.Value);

                if (profile.ContainsTag("material"))
                    eventManager.CallEvent(EventData.Create(GameEvent.MaterialGet, this)
                        .Add("amount", collectible.Value));
            }
        }

        if (onSuccess != null)
            onSuccess(reward);
        
        if (reward.Tourists > 0)
        {
            var tourists = EventData.Create(GameEvent.TouristsAttracted, this)
                                    .Add("profileId", building.ProfileId)
                                        .Add("amount", reward.Tourists);
            eventManager.CallEvent(tourists);
        }

        var eventData = EventData.Create(GameEvent.ContractLeftoversCollected, this).Add("objectId", building.ObjectId)
            .Add("resources", reward).Add("time", NanoTime.CurrentTime);
        eventManager.CallEvent(eventData);

        if (contractList.Count == 0 && contractList.Leftovers.IsEmpty())
        {
            eventData = EventData.Create(GameEvent.CollectedAllContracts, this)
                .Add("objectId", building.ObjectId).Add("time", NanoTime.CurrentTime);
            eventManager.CallEvent(eventData);
        }

        return true;
    }

    /// <summary>
    /// Ends the contract in a slot and reports it. The contract is read first so its profile is
    /// still available for the events, and PostEndContract runs last, after the events.
    /// </summary>
    public void EndContractCountdown(BuildingState building, int slot)
    {
        ContractList contractList = GameState.CityState.GetContracts(building, CityState.BusinessType.Booster);
        ContractState contract = contractList.ContractAt(slot);
        
        if (contract == null)
            return;

        contractList.EndContract(GameState, slot);

        var eventData = EventData.Create(GameEvent.ContractFinished, this).Add("objectId", building.ObjectId)
            .Add("slot", slot).Add("time", NanoTime.CurrentTime)
            .Add("profileId", contract.Profile.ProfileId)
            .Add("businessType", (int) building.Profile.BusinessType)
            .Add("buildingProfile", building.ProfileId);
        eventManager.CallEvent(eventData);

        // Only booster businesses count towards eventsCompleted.
        if ((int) building.Profile.BusinessType == CityState.BusinessType.Booster)
            GameState.PlayerState.Stats.Add("eventsCompleted", 1);

        // FinishedAllContracts fires when this was the last running contract.
        if (!contractList.IsBusy)
        {
            eventData = EventData.Create(GameEvent.FinishedAllContracts, this)
                .Add("objectId", building.ObjectId)
                .Add("slot", slot).Add("time", NanoTime.CurrentTime)
                .Add("profileId", contract.Profile.ProfileId);
            eventManager.CallEvent(eventData);
        }

        contractList.PostEndContract(GameState, slot);
    }

    /// <summary>
    /// Unlocks the next contract slot for a price based on the current capacity. At the maximum,
    /// onFailure runs instead.
    /// </summary>
    public void UnlockContractSlot(BuildingState building, Action onSuccess, Action onFailure)
    {
        ContractList contractList = GameState.CityState.GetContracts(building, CityState.BusinessType.Booster);
        if (contractList.Capacity < contractList.MaxCapacity)
        {
            // Example: capacity 2 of a maximum 4 prices slot index 2 for this contract type, and
            // payment raises capacity to 3.
            ResourceDictionary cost =
                Parameters.Instance.GetUnlockCostForContractSlot(building.Profile.ContractType, contractList.Capacity);
            void OnSuccess()
            {
                ++contractList.Capacity;
                var eventData = EventData.Create(GameEvent.ContractSlotUnlocked, this)
                    .Add("objectId", building.ObjectId);
                eventManager.CallEvent(eventData);
                if (onSuccess != null)
                    onSuccess();
            }
            void OnFailure()
            {
                ShowRequiredMissingResourcesMenu(cost, "UnlockContractSlot", () =>
                {
                    UnlockContractSlot(building, onSuccess, onFailure);
                }, onFailure);
            }
            TransactionManager.TakeIfPossible(cost, OnSuccess, OnFailure);
        }
        else if (onFailure != null)
            onFailure();
    }

    /// <summary>
    /// Starts a quest that isn't activated yet, whose prerequisites are met and whose category is
    /// available; returns null otherwise.
    /// </summary>
    public Quests.ActiveQuestData UnlockQuest(QuestProfile quest)
    {
        if (!GameState.TasksState.IsQuestActivated(quest.ProfileId) &&
            quest.Prerequisites.IsFulfilled() &&
            GameState.TasksState.IsCategoryAvailable(quest.Category))
        {
            long now = NanoTime.CurrentTime;
            var activeQuest = GameState.TasksState.StartQuest(quest, now);

            EventData eventData = EventData.Create(GameEvent.QuestUnlocked, this);
            eventData.Add("profileId", quest.ProfileId);
            eventData.Add("time", now);
            eventManager.CallEvent(eventData);
            return activeQuest;
        }

        return null;
    }

    /// <summary>
    /// Marks the quest's dialogue viewed and reports the quest as started.
    /// </summary>
    public void ViewQuestDialogue(Quests.ActiveQuestData quest)
    {
        quest.DialogueViewed();
        var eventData = EventData.Create(GameEvent.QuestStarted, this).Add("profileId", quest.Profile.ProfileId);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Abandons an expired quest and records it as completed in TasksState, then reports the timed
    /// abandon.
    /// </summary>
    public void AbandonExpiredQuest(Quests.ActiveQuestData quest)
    {
        quest.AbandonExpired();
        GameState.TasksState.CompleteQuest(quest.Profile.ProfileId);
        var eventData = EventData.Create(GameEvent.QuestTimedAbandoned, this);
        eventData.Add("profileId", quest.Profile.ProfileId);
        eventData.Add("time", NanoTime.CurrentTime);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Renews an expired timed quest for its TimedExtensionCost in gems, renewing from the time
    /// read after payment.
    /// </summary>
    public void RenewExpiredQuest(Quests.ActiveQuestData quest, Action onSuccess = null, Action onFailure = null)
    {
        int requiredGems = quest.Profile.TimedExtensionCost;
        ResourceDictionary cost = ResourceDictionary.Create(0, requiredGems);

        void OnDone()
        {
            long now = NanoTime.CurrentTime;
            quest.RenewExpired(now);
            EventData eventData = EventData.Create(GameEvent.QuestTimedRenewed, this);
            eventData.Add("profileId", quest.Profile.ProfileId);
            eventData.Add("time", now);
            eventManager.CallEvent(eventData);
            if (onSuccess != null)
                onSuccess();
        }

        void OnFailure()
        {
            ShowRequiredMissingResourcesMenu(cost, "RenewExpiredQuests",
                () => { RenewExpiredQuest(quest, onSuccess, onFailure); }, onFailure);
        }

        TransactionManager.TakeIfPossible(cost, OnDone, OnFailure);
    }

    /// <summary>
    /// Skips a whole quest for the quest's SkipCost in gems.
    /// </summary>
    public void SkipQuest(Quests.ActiveQuestData quest, Action onSuccess = null, Action onFailure = null)
    {
        int skipCost = quest.SkipCost;
        ResourceDictionary cost = ResourceDictionary.Create(0, skipCost);

        void OnDone()
        {
            quest.Skip();
            EventData eventData = EventData.Create(GameEvent.QuestSkipped, this);
            eventData.Add("profileId", quest.Profile.ProfileId);
            eventManager.CallEvent(eventData);
            if (onSuccess != null)
                onSuccess();
        }

        void OnFailure()
        {
            ShowRequiredMissingResourcesMenu(cost, "SkipQuest", () => { SkipQuest(quest, onSuccess, onFailure); },
                onFailure);
        }

        TransactionManager.TakeIfPossible(cost, OnDone, OnFailure);
    }

    public void SkipQuestStep(Quests.ActiveQuestData quest, Action onSuccess = null, Action onFailure = null)
    {
        // The next step is looked up before the checks. A quest not in progress, or a step that
        // isn't skippable, fails without charge.
        var step = quest.Profile.Progression.GetStep(quest.NextStep);
        if (quest.IsInProgress && step.Skippable)
        {
            int skipCost = step.SkipCost;
            ResourceDictionary cost = ResourceDictionary.Create(0, skipCost);

            void OnDone()
            {
                quest.SkipNextStep();
                EventData eventData = EventData.Create(GameEvent.QuestStepSkipped, this);
                eventData.Add("profileId", quest.Profile.ProfileId);
                eventManager.CallEvent(eventData);
                if (onSuccess != null)
                    onSuccess();
            }

            void OnFailure()
            {
                ShowRequiredMissingResourcesMenu(cost, "SkipQuestStep", () =>
                {
                    SkipQuestStep(quest, onSuccess, onFailure);
                }, onFailure);
            }

            TransactionManager.TakeIfPossible(cost, OnDone, OnFailure);
        }
        else
        {
            if (onFailure != null)
                onFailure();
        }
    }

    /// <summary>
    /// Grants a ready quest's reward, generated for the player's level and current residents, and
    /// closes the quest. reward stays null when it isn't ready.
    /// </summary>
    public void CompleteQuest(Quests.ActiveQuestData quest, out ResourceDictionary reward)
    {
        reward = null;
        if (quest.IsRewardReady)
        {
            reward = quest.Profile.Reward.Generate(playerState.Level, cityState.Residents);
            TransactionManager.Give(reward);
            quest.RewardCollected();
            GameState.TasksState.CompleteQuest(quest.Profile.ProfileId);

            EventData eventData = EventData.Create(GameEvent.QuestFinished, this);
            eventData.Add("profileId", quest.Profile.ProfileId);
            eventManager.CallEvent(eventData);
            // Features unlock after QuestFinished. Each SetFeatureLockState raises its own event
            // when it changes a lock.
            foreach (var featureToUnlock in quest.Profile.UnlockingFeatures)
            {
                SetFeatureLockState(featureToUnlock, true);
            }
        }
    }

    /// <summary>
    /// Links the quest to a building, skipping the link and the event when it is already linked to
    /// that id.
    /// </summary>
    public void LinkBuildingToQuest(Quests.ActiveQuestData questData, LevelObjectState state)
    {
        if (questData.LinkedBuildingID == state.ObjectId)
            return;

        questData.Link(state);
        var eventData = EventData.Create(GameEvent.QuestBuildingLinked, this)
            .Add("profileId", questData.Profile.ProfileId)
            .Add("objectType", state.Profile.Type)
            .Add("objectId", state.ObjectId);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// -1 means no linked building; unlinking reuses QuestBuildingLinked with objectId -1 as a
    /// long.
    /// </summary>
    public void UnlinkBuildingFromQuest(Quests.ActiveQuestData questData)
    {
        if (questData.LinkedBuildingID == -1)
            return;

        questData.Unlink();
        var eventData = EventData.Create(GameEvent.QuestBuildingLinked, this);
        eventData.Add("profileId", questData.Profile.ProfileId);
        eventData.Add("objectId", -1L);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Marks every extension profile unlocked, leaving entries already unlocked alone, with no
    /// cost.
    /// </summary>
    public void ClearExtensions()
    {
        var allExtensions = gameProfile.GetAllProfiles<ExtensionProfile>();
        foreach (ExtensionProfile eProfile in allExtensions)
        {
            if (GameState.LevelState.UnlockedExtensions.Contains(eProfile))
                continue;

            GameState.LevelState.UnlockedExtensions.Add(eProfile);
        }

        var eventData = EventData.Create(GameEvent.AllExtensionsCleared, this);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Adds a level object to the state and the grid, spreads a powered zoning object's effect,
    /// recounts residents and tourist limit, then reports it.
    /// </summary>
    public void AddLevelObject(LevelObjectController levelObject, LevelController levelController)
    {
        GameState.LevelState.AddLevelObject(levelObject.State);
        levelController.Grid.AddLevelObject(levelObject);

        if (levelObject.Profile.IsZoningObject)
        {
            if (levelObject.State.IsPowered)
                levelController.AddZoningToNeighbours(levelObject);
        }

        RecalculateResidents();
        var city = levelObject.State as CityBuildingState;
        if (city != null && city.TouristLimit > 0)
            RecalculateTouristLimit();

        var eventData = EventData.Create(GameEvent.LevelObjectAdded, this);
        eventData.Add("state", levelObject.State);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Withdraws zoning before leaving the grid, optionally moves a storable object to storage,
    /// then removes it from the level and recounts.
    /// </summary>
    public void RemoveLevelObject(LevelObjectController levelObject, bool store,
        LevelController levelController)
    {
        if (levelObject.Profile.IsZoningObject)
        {
            if (levelObject.State.IsPowered)
                levelController.RemoveZoningFromNeighbours(levelObject);
        }

        levelController.Grid.RemoveLevelObject(levelObject);

        // Storage needs both the store flag and IsStorable; otherwise the object is dropped from
        // the level with nothing kept.
        if (store && levelObject.IsStorable)
        {
            GameState.LevelState.AddLevelObjectToStorage(levelObject.State);
        }

        GameState.LevelState.RemoveLevelObject(levelObject.State);

        RecalculateResidents();
        var city = levelObject.State as CityBuildingState;
        if (city != null && city.TouristLimit > 0)
            RecalculateTouristLimit();

        var eventData = EventData.Create(GameEvent.LevelObjectRemoved, this);
        eventData.Add("objectId", levelObject.State.ObjectId);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Grants resources directly and reports it as a cheat.
    /// </summary>
    public void GiveResources(ResourceDictionary resources)
    {
        TransactionManager.Give(resources);

        var eventData = EventData.Create(GameEvent.GiveResourcesCheat, this);
        eventData.Add("resources", resources);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// The seventh argument of Create is the city's own collectibles, so the take removes the
    /// stored collectibles.
    /// </summary>
    public void ClearStorage()
    {
        TransactionManager.Take(ResourceDictionary.Create(0, 0, 0, 0, 0, 0, cityState.Collectibles, null));

        var eventData = EventData.Create(GameEvent.ClearStorageCheat, this);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Shifts the user's clock offset by seconds; a negative value moves time back.
    /// </summary>
    public void ChangeTime(int seconds)
    {
        GameState.UserState.AddTimeOffset(seconds);

        var eventData = EventData.Create(GameEvent.TimeChangeCheat, this);
        eventData.Add("timeOffset", seconds);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Exchanges the profile's gem price for its cash reward, generated for the player's level,
    /// that price and the cash factor. No purchase menu opens on failure; onFailure just runs.
    /// </summary>
    public void BuyCash(InAppProfile iap, Action onSuccess, Action onFailure)
    {
        TransactionManager.TakeIfPossible(ResourceDictionary.Create(0, iap.PriceInGems), () =>
        {
            TransactionManager.Give(iap.Reward.GenerateInAppPurchaseReward(playerState.Level, iap.PriceInGems,
                iap.CashFactor, null));

            EventData eventData = EventData.Create(GameEvent.CashBought, this);
            eventData.Add("profileId", iap.ProfileId);
            eventManager.CallEvent(eventData);

            if (onSuccess != null)
                onSuccess();
        }, () =>
        {
            if (onFailure != null)
                onFailure();
        });
    }

    /// <summary>
    /// Marks a matching flow offer PurchaseInProgress when a store purchase begins. Unknown product
    /// ids are ignored.
    /// </summary>
    public void InAppStart(string productId)
    {
        InAppProfile iap = gameProfile.GetInAppForProductId(productId);

        if (iap != null)
        {
            var time = (long) NanoTime.CurrentTime;
            SetFlowOfferStatus(iap, FlowOfferStatus.NotBought, FlowOfferStatus.PurchaseInProgress);

            EventData eventData = EventData.Create(GameEvent.InAppStarted, this);
            eventData.Add("productId", productId);
            eventData.Add("profileId", iap.ProfileId);
            eventData.Add("time", time);
            eventManager.CallEvent(eventData);
        }
    }

    /// <summary>
    /// Grants a completed store purchase. Returns false for an unknown product id. A flow-offer
    /// purchase adds the buildings of the offer that is PurchaseInProgress for this in-app profile,
    /// and the offer is then Bought.
    /// </summary>
    public bool InAppSuccess(string productId, string transactionId)
    {
        InAppProfile iap = gameProfile.GetInAppForProductId(productId);

        if (iap != null)
        {
            var time = (long) NanoTime.CurrentTime;
            List<int> rewardBuildings = null;

            // The in-progress offer becomes Bought, and its reward buildings go into the reward; a
            // non-flow purchase passes null.
            FlowOfferState offer = SetFlowOfferStatus(iap, FlowOfferStatus.PurchaseInProgress, FlowOfferStatus.Bought);
            if (offer != null)
                rewardBuildings = offer.RewardBuildings;

            // The reward is generated from the reward info's own gem amount and the cash factor,
            // at the player's level.
            ResourceDictionary reward = iap.Reward.GenerateInAppPurchaseReward(playerState.Level, iap.Reward.Info.Gems,
                iap.CashFactor, rewardBuildings);
            TransactionManager.Give(reward);

            // Recorded before the event, so totalSpent already includes this purchase.
            GameState.UserState.PurchaseCompleted(iap.ProductId, transactionId, time, iap.PriceInDollars);

            EventData eventData = EventData.Create(GameEvent.InAppSuccess, this);
            eventData.Add("transactionId", transactionId);
            eventData.Add("profileId", iap.ProfileId);
            eventData.Add("productId", productId);
            eventData.Add("totalSpent", GameState.UserState.TotalSpent);
            eventData.Add("time", time);
            eventManager.CallEvent(eventData);

            // Purchases already holds this purchase, so a count of 1 marks the player's first
            // purchase.
            AnalyticsController.PurchaseCompleted(
                iap,
                GameState.UserState.Purchases.Count == 1,
                reward,
                transactionId);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns an in-progress flow offer to NotBought and reports the failure with its reason.
    /// </summary>
    public void InAppFail(string productId, string failureReason, bool transactionFinished)
    {
        InAppProfile iap = gameProfile.GetInAppForProductId(productId);

        if (iap != null)
        {
            var time = (long) NanoTime.CurrentTime;
            SetFlowOfferStatus(iap, FlowOfferStatus.PurchaseInProgress, FlowOfferStatus.NotBought);

            EventData eventData = EventData.Create(GameEvent.InAppFail, this);
            eventData.Add("time", time);
            eventData.Add("profileId", iap.ProfileId);
            eventData.Add("productId", productId);
            eventData.Add("transactionFinished", transactionFinished);
            eventData.Add("failureReason", failureReason);
            eventManager.CallEvent(eventData);
        }
    }

    /// <summary>
    /// Moves the flow offer of a flow-offer in-app profile from one status to the next and returns
    /// it; null when no offer of that profile has the status.
    /// </summary>
    private FlowOfferState SetFlowOfferStatus(InAppProfile iap, FlowOfferStatus from, FlowOfferStatus to)
    {
        // Only flow-offer profiles are searched, and the first offer type in enum order that
        // matches the profile and from status is changed.
        if (iap.Type == InAppType.FlowOffer)
        {
            foreach (FlowOfferType flowType in Enum.GetValues(typeof(FlowOfferType)))
            {
                FlowOfferState offer = GameState.UserState.GetFlowOffer(flowType);
                if (offer != null && offer.Status == from && offer.Profile.InAppId == iap.ProfileId)
                {
                    offer.Status = to;
                    return offer;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Grants the configured daily gems and records the collection time.
    /// </summary>
    public void CollectDailyInAppReward()
    {
        var now = (long) NanoTime.CurrentTime;

        int gems = Parameters.Instance.DailyInAppRewardGems();
        ResourceDictionary reward = ResourceDictionary.Create(0, gems);
        TransactionManager.Give(reward);

        GameState.UserState.DailyInAppRewardCollected(now);

        var eventData = EventData.Create(GameEvent.DailyInAppRewardCollected, this);
        eventData.Add("time", now);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Stores a new flow offer of the given type and reports it with its reward buildings.
    /// </summary>
    public void StartNewFlowOffer(FlowOfferType type, int profileId, long time, List<int> rewardBuildings)
    {
        GameState.UserState.StartFlowOffer(type, profileId, time, rewardBuildings);

        var eventData = EventData.Create(GameEvent.FlowOfferStarted, this);
        eventData.Add("time", time);
        eventData.Add("profileId", profileId);
        eventData.Add("rewardBuildings", rewardBuildings);
        eventData.Add("type", type);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Indexes FlowOffers directly, so the type must already have an offer or a
    /// KeyNotFoundException is thrown.
    /// </summary>
    public void StartNewFlowOfferSession(FlowOfferType type, long time)
    {
        GameState.UserState.FlowOffers[type].StartSession(time);

        var eventData = EventData.Create(GameEvent.FlowOfferSessionStarted, this);
        eventData.Add("time", time);
        eventData.Add("type", type);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// The three tutorial methods update TutorialState first and then report the tutorial name.
    /// </summary>
    public void TutorialStarted(string tutorial)
    {
        GameState.TutorialState.StartTutorial(tutorial);

        var eventData = EventData.Create(GameEvent.TutorialStarted, this);
        eventData.Add("name", tutorial);
        eventManager.CallEvent(eventData);
    }

    public void TutorialCheckpointReached(IGuideAction activeTutorial, int checkpointId, string description)
    {
        GameState.TutorialState.CheckpointReached(activeTutorial, checkpointId);

        var eventData = EventData.Create(GameEvent.TutorialCheckpointReached, this);
        eventData.Add("name", activeTutorial.Name);
        eventData.Add("checkpointId", checkpointId);
        eventData.Add("description", description);
        eventManager.CallEvent(eventData);
    }

    public void TutorialFinished(string tutorial)
    {
        GameState.TutorialState.FinishTutorial(tutorial);

        var eventData = EventData.Create(GameEvent.TutorialFinished, this);
        eventData.Add("name", tutorial);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Grants the reward of the achievement's current level when it is ready to collect; reward is
    /// null otherwise.
    /// </summary>
    public void CollectAchievementReward(AchievementData data, out ResourceDictionary reward)
    {
        if (data.AchievementPhase == AchievementPhase.ReadyToCollect)
        {
            reward = data.Profile.Levels[data.Level].Reward.Generate(playerState.Level);
            TransactionManager.Give(reward);
            data.Complete();

            EventData eventData = EventData.Create(GameEvent.AchievementCollected, this);
            eventData.Add("profileId", data.Profile.ProfileId);
            eventManager.CallEvent(eventData);
        }
        else
        {
            reward = null;
        }
    }

    /// <summary>
    /// Announces a received demand tweet with the given time.
    /// </summary>
    public void TweetDemandReceived(DemandTweet demandTweet, long time)
    {
        EventData eventData = EventData.Create(GameEvent.TweetDemandReceived, this);
        eventData.Add("demandTweet", demandTweet);
        eventData.Add("time", time);
        eventManager.CallEvent(eventData);
    }

    public void TweetDemandCompleted(DemandTweet demandTweet, BaseTweet responseTweet, long time)
    {
        EventData eventData = EventData.Create(GameEvent.TweetDemandCompleted, this);
        eventData.Add("demandTweet", demandTweet);
        eventData.Add("responseTweet", responseTweet);
        eventData.Add("time", time);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Grants the response tweet's reward as stored on it and reports the collection.
    /// </summary>
    public void TweetDemandCollect(ResponseTweet responseTweet, out ResourceDictionary reward)
    {
        var time = NanoTime.CurrentTime;
        reward = responseTweet.Reward;
        TransactionManager.Give(reward);
        var eventData = EventData.Create(GameEvent.TweetDemandCollected, this);
        eventData.Add("responseTweet", responseTweet);
        eventData.Add("time", time);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Builds one reward cycle starting at startingDay. Each day gets its profile's reward
    /// generated for the player's level and the new modifier, plus the next qualifying building
    /// when the profile lists any, a fallback when empty, and an optional backup reward.
    /// </summary>
    public void GenerateDailyRewards(int startingDay, double newModifier)
    {
        var rewardCycle = Parameters.Instance.GetDailyRewardCycleNumber();
        List<DailyRewardObject> rewards = new List<DailyRewardObject>();
        List<Dictionary<int, int>> collectibles = new List<Dictionary<int, int>>();
        playerState.DailyRewardData.Modifier = newModifier;

        // Example: startingDay 8 with a cycle of 7 builds days 8 to 14.
        for (int i = startingDay; i < startingDay + rewardCycle; i++)
        {
            DailyRewardProfile profile = gameProfile.GetRewardForDay(i);
            ResourceDictionary reward = profile.RewardTemplate.Generate(playerState.Level, playerState.DailyRewardData.Modifier);
            int buildingId = 0;

            if (profile.Buildings.Count > 0)
            {
                // The search starts one past the stored counter and wraps around. Example: counter
                // 0 with 3 buildings starts at index 1; if that one's requirement is met, its id
                // is taken and the counter becomes 1.
                int loopCounter = playerState.DailyRewardData.BuildingCounter;
                int index = (loopCounter + 1) % profile.Buildings.Count;
                while (true)
                {
                    BuildingProfile buildingProfile = gameProfile.GetProfile<BuildingProfile>(profile.Buildings[index]);
                    if (buildingProfile != null && buildingProfile.Requirement.IsFulfilled())
                    {
                        buildingId = profile.Buildings[index];
                        break;
                    }
                    // It stops when it wraps back to the counter's index, leaving buildingId 0.
                    index = (index + 1) % profile.Buildings.Count;
                    if (index == loopCounter)
                        break;
                }
                // The counter moves by the distance walked, so it ends at the chosen index.
                // Example: counter 2 with 3 buildings picks index 0 and adds -2, leaving 0.
                playerState.DailyRewardData.BuildingCounter += (index - loopCounter);
                reward.Buildings.Add(buildingId);
            }

            // An empty reward gets the fallback from Parameters.
            if (reward.IsEmpty())
                reward.Add(Parameters.Instance.GetDailyRewardFallback());

            ResourceDictionary backupReward = null;
            if (profile.BackupRewardTemplate != null)
            {
                backupReward = profile.BackupRewardTemplate.Generate(playerState.Level, playerState.DailyRewardData.Modifier);
            }

            DailyRewardObject reward2 = new DailyRewardObject(reward, backupReward, i);
            rewards.Add(reward2);
            collectibles.Add(reward.Collectibles);
        }

        // The new cycle replaces the stored rewards.
        playerState.DailyRewardData.Rewards = rewards;

        EventData eventData = EventData.Create(GameEvent.DailyRewardsGenerated, this);
        eventData.Add("collectibles", collectibles);
        eventManager.CallEvent(eventData);
    }

    public void MissDailyReward(DailyRewardObject reward)
    {
        if (reward != null)
        {
            reward.Missed = true;
        }
    }

    /// <summary>
    /// Grants today's reward, or its backup when at least three rewards in the stored cycle were
    /// missed and the backup isn't empty.
    /// </summary>
    public void CollectDailyReward(out ResourceDictionary reward)
    {
        var rewardObject = DailyRewardManager.Instance.GetRewardForDay(DailyRewardManager.Instance.CurrentDay);

        int missed = 0;
        foreach (var rewards in playerState.DailyRewardData.Rewards)
        {
            if (rewards.Missed) missed++;
        }

        // Example: 3 missed days and a non-empty backup give the backup; 2 missed days give the
        // regular reward.
        reward = missed >= 3 && rewardObject.BackupReward != null && !rewardObject.BackupReward.IsEmpty()
            ? rewardObject.BackupReward
            : rewardObject.Reward;

        TransactionManager.Give(reward);

        long now = NanoTime.CurrentTime;
        playerState.CollectDailyReward(now);

        var eventData = EventData.Create(GameEvent.DailyRewardCollected, this);
        eventData.Add("time", now);
        eventManager.CallEvent(eventData);

        // The reward objects are refreshed after the collection is recorded.
        DailyRewardManager.Instance.RefreshRewardObjects();
    }

    /// <summary>
    /// Collects a landmark's periodic reward while it is collectable and tourists are under the
    /// limit; onFailure runs otherwise.
    /// </summary>
    public void CollectDailyTourists(LandmarkBuildingState landmark, Action<ResourceDictionary> onSuccess,
        Action onFailure = null)
    {
        if (landmark.IsTouristsCollectable && cityState.Tourists < cityState.TouristLimit)
        {
            ResourceDictionary reward = landmark.Profile.PeriodicReward;

            TransactionManager.Give(reward);

            var now = NanoTime.CurrentTime;
            landmark.MarkTouristsCollected(now);

            if (onSuccess != null)
                onSuccess(reward);

            var eventData = EventData.Create(GameEvent.DailyTouristsCollected, this).Add("objectId", landmark.ObjectId)
                .Add("time", now);
            eventManager.CallEvent(eventData);
        }
        else
        {
            if (onFailure != null)
                onFailure();
        }
    }

    /// <summary>
    /// Collects a business decoration's periodic reward when collectable. There is no failure
    /// callback, and the deco tutorial is started after every collection.
    /// </summary>
    public void CollectPeriodicReward(BusinessDecoBuildingState deco, Action<ResourceDictionary> onSuccess)
    {
        if (deco.IsRewardCollectable)
        {
            ResourceDictionary reward = deco.Profile.PeriodicReward;

            TransactionManager.Give(reward);

            var now = NanoTime.CurrentTime;
            deco.MarkRewardCollected(now);

            var eventData = EventData.Create(GameEvent.PeriodicRewardCollected, this).Add("objectId", deco.ObjectId)
                .Add("objectType", deco.Profile.Type).Add("time", now);
            eventManager.CallEvent(eventData);

            // PeriodicCashEarned is raised only when the reward includes cash.
            if (reward.Cash > 0)
            {
                var eventData2 = EventData.Create(GameEvent.PeriodicCashEarned, this).Add("amount", reward.Cash)
                    .Add("time", now);
                eventManager.CallEvent(eventData2);
            }

            if (onSuccess != null)
                onSuccess(reward);
            GuideManager.Instance.StartFeatureTutorial("Feature_BusinessDeco");
        }
    }

    /// <summary>
    /// Collects a celebrity building's periodic reward. It fails when the profile has none, it
    /// isn't collectable, or tourists are at the limit.
    /// </summary>
    public void CollectCelebrityBuildingPeriodicReward(CelebrityBuildingState celebrityBuilding,
        Action<ResourceDictionary> onSuccess = null, Action onFailure = null)
    {
        var detectedReward = celebrityBuilding.Profile.PeriodicReward;
        if (detectedReward == null || !celebrityBuilding.IsRewardCollectable ||
            cityState.Tourists >= cityState.TouristLimit)
        {
            if (onFailure != null)
                onFailure();

            return;
        }

        TransactionManager.Give(detectedReward);

        var now = NanoTime.CurrentTime;
        celebrityBuilding.MarkRewardCollected(now);

        var eventData = EventData.Create(GameEvent.PeriodicRewardCollected, this)
            .Add("objectId", celebrityBuilding.ObjectId)
            .Add("objectType", celebrityBuilding.Profile.Type).Add("time", now);
        eventManager.CallEvent(eventData);

        if (onSuccess != null)
            onSuccess(detectedReward);
    }

    public void CollectCelebrityVenuePeriodicReward(CelebrityVenueBuildingController venue, Action<ResourceDictionary> onSuccess = null, Action onFailure = null)
    {        
        var detectedReward = venue.GetPeriodicReward();
        if (!venue.IsRewardCollectable() ||
            cityState.Tourists >= cityState.TouristLimit)
        {
            if (onFailure != null)
                onFailure();

            return;
        }

        TransactionManager.Give(detectedReward);

        var now = NanoTime.CurrentTime;
        // The collection time is stored on the airport task state, not on the venue.
        GameState.TasksState.Airport.MarkRewardCollected(now);

        var eventData = EventData.Create(GameEvent.CelebrityVenueRewardCollected, this)
            .Add("objectId", venue.State.ObjectId)
            .Add("time", now);
        eventManager.CallEvent(eventData);

        if (onSuccess != null)
            onSuccess(detectedReward);
    }

    /// <summary>
    /// Replaces every market buy offer, bought or not, with new ones, one per configured maximum
    /// buy offer.
    /// </summary>
    public void GenerateNewOffers(bool isSpedUp = false, string fyberTransactionId = null)
    {
        var now = NanoTime.CurrentTime;

        cityState.MarketOffers = new List<IMarketOffer>();

        // first and offerCount are passed by reference, so each offer constructor sees and updates
        // the values left by the previous one.
        bool first = true;
        int offerCount = 0;
        int amount = Parameters.Instance.MarketMaxAmountOfBuyOffers();
        List<float> modifiers = new List<float>(amount);
        for (var i = 0; i < amount; i++)
        {
            float modifier = Parameters.Instance.GetRandomMarketModifier();
            modifiers.Add(modifier);
            cityState.MarketOffers.Add(new OfflineMarketOffer(playerState.Level, modifier, ref first, ref offerCount));
        }

        // The refresh time is stored, and SpeedupMarketRefresh measures from it.
        cityState.MarketLastRefreshed = now;

        EventData eventData = EventData.Create(GameEvent.MarketRefreshed, this);
        eventData.Add("offers", cityState.MarketOffers);
        eventData.Add("modifiers", modifiers);
        eventData.Add("isSpedUp", isSpedUp);
        eventData.Add("time", now);
        if (fyberTransactionId != null)
            eventData.Add("fyberTransactionId", fyberTransactionId);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Refreshes the market early. Example: refreshed at 1000 with a wait of 3600, a call at 4000
    /// finds 600 seconds left and proceeds; at 4600 or later nothing happens.
    /// </summary>
    public void SpeedupMarketRefresh(string fyberTransactionId = null)
    {
        var now = NanoTime.CurrentTime;

        var secondsLeft = (int)(GameState.CityState.MarketLastRefreshed + Parameters.Instance.MarketWaitingTime() - now);

        if (secondsLeft > 0)
        {
            // A transaction id makes the refresh free, and it is passed on to the refresh event.
            int cost = fyberTransactionId != null ? 0 : Parameters.Instance.GetMarketRefreshSpeedupGemsCost();
            ResourceDictionary speedUpCost = ResourceDictionary.Create(0, cost);

            void OnSuccess()
            {               
                GenerateNewOffers(true, fyberTransactionId);
            }

            void OnFailure()
            {
                // The menu gets no failure callback here.
                ShowRequiredMissingResourcesMenu(speedUpCost, "SpeedupMarketRefresh", () => { SpeedupMarketRefresh(fyberTransactionId); });
            }

            TransactionManager.TakeIfPossible(speedUpCost, OnSuccess, OnFailure);
        }
    }

    /// <summary>
    /// Buys a listed offer whose resource fits the storage; otherwise onFailure runs without a
    /// menu.
    /// </summary>
    public void BuyMarketOffer(IMarketOffer offer, Action onSuccess = null, Action onFailure = null)
    {
        ResourceDictionary cost = offer.Cost.Copy();

        if (OfflineMarketManager.Instance.GetOffers().Contains(offer) &&
            !cityState.IsOverStorageLimitIfAdded(offer.Resource))
        {
            void OnDone()
            {
                TransactionManager.Give(offer.Resource);

                offer.IsBought = true;

                EventData eventData = EventData
                    .Create(GameEvent.MarketOfferBought, this)
                    .Add("offer", offer)
                    .Add("time", NanoTime.CurrentTime);

                eventManager.CallEvent(eventData);

                // Every market purchase adds one to marketTransactions.
                playerState.Stats.Add("marketTransactions", 1);

                int cashAmount = cost.Cash;
                if (cashAmount > 0)
                {
                    EventData eventData2 = EventData
                        .Create(GameEvent.MarketCashSpent, this)
                        .Add("amount", cashAmount)
                        .Add("time", NanoTime.CurrentTime);

                    eventManager.CallEvent(eventData2);
                }

                if (onSuccess != null)
                    onSuccess();
            }

            void OnFailure()
            {
                ShowRequiredMissingResourcesMenu(cost, "BuyMarketOffer", () => { BuyMarketOffer(offer, onSuccess, onFailure); }, onFailure);
            }

            TransactionManager.TakeIfPossible(cost, OnDone, OnFailure);
        }
        else
        {
            if (onFailure != null)
                onFailure();
        }
    }

    /// <summary>
    /// Same as BuyMarketOffer for another player's listing, reporting the offer's unique id and the
    /// seller's username.
    /// </summary>
    public void BuyOnlineMarketOffer(IMarketOffer offer, string username, Action onSuccess = null,
        Action onFailure = null)
    {
        ResourceDictionary cost = offer.Cost.Copy();

        if (OnlineMarketManager.Instance.GetOffers().Contains(offer) &&
            !cityState.IsOverStorageLimitIfAdded(offer.Resource))
        {
                void OnDone()
                {
                    TransactionManager.Give(offer.Resource);

                    offer.IsBought = true;

                    EventData eventData = EventData
                        .Create(GameEvent.MarketOfferBoughtOnline, this)
                        .Add("uniqueId", offer.UniqueID)
                        .Add("username", username)
                        .Add("time", NanoTime.CurrentTime);

                    eventManager.CallEvent(eventData);

                    playerState.Stats.Add("marketTransactions", 1);

                    int cashAmount = cost.Cash;
                    if (cashAmount > 0)
                    {
                        EventData eventData2 = EventData
                            .Create(GameEvent.MarketCashSpent, this)
                            .Add("amount", cashAmount)
                            .Add("time", NanoTime.CurrentTime);

                        eventManager.CallEvent(eventData2);
                    }

                    if (onSuccess != null)
                        onSuccess();
                }

                void OnFailure()
                {
                    ShowRequiredMissingResourcesMenu(cost, "BuyMarketOffer",
                        () => { BuyOnlineMarketOffer(offer, username, onSuccess, onFailure); }, onFailure);
                }

                TransactionManager.TakeIfPossible(cost, OnDone, OnFailure);
        }
        else
        {
            if (onFailure != null)
                onFailure();
        }
    }

    /// <summary>
    /// Marks the player's own listed offer with this id as bought; returns false when none matches.
    /// </summary>
    public bool MarkOnlineMarketOfferBought(string offerId)
    {
        foreach (KeyValuePair<int, IMarketOffer> pair in OfflineMarketManager.Instance.GetMyOffers())
        {
            if (pair.Value.UniqueID == offerId)
            {
                pair.Value.IsBought = true;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Puts an item up for sale in a free slot. An occupied slot does nothing.
    /// </summary>
    public void SetMarketOfferForSale(ResourceDictionary item, ResourceDictionary cost, float modifier, int slot)
    {
        if (!cityState.MarketSales.ContainsKey(slot))
        {
            void OnSuccess()
            {
                var time1 = NanoTime.CurrentTime;
                // The sale time depends on the price modifier.
                long wTime = Parameters.Instance.GetMarketSellTime(modifier);
                IMarketOffer offer = new OfflineMarketOffer(item, cost, modifier, time1, wTime);
                cityState.MarketSales.Add(slot, offer);

                EventData eventData = EventData
                    .Create(GameEvent.MarketOfferSetForSale, this)
                    .Add("offer", offer)
                    .Add("time", time1)
                    .Add("duration", wTime)
                    .Add("slot", slot)
                    .Add("modifier", modifier);

                eventManager.CallEvent(eventData);
            }

            // The item is taken from the player's resources; with no failure callback, a shortfall
            // leaves the slot empty.
            TransactionManager.TakeIfPossible(item, OnSuccess, null);
        }
    }

    /// <summary>
    /// Completes an own listing at once for gems, priced by the amount of its first collectible.
    /// </summary>
    public void QuickSellMarketOffer(IMarketOffer offer, Action onSuccess = null, Action onFailure = null)
    {
        if (cityState.MarketSales.ContainsValue(offer) && !offer.IsBought
            && offer.Resource.Collectibles.ContainsKey(offer.Resource.GetFirstCollectible()))
        {
            int amount =
                Parameters.Instance.MarketQuickSellCost(offer.Resource.Collectibles[offer.Resource
                    .GetFirstCollectible()]);
            ResourceDictionary speedUpCost = ResourceDictionary.Create(0, amount);

            void OnSuccess()
            {
                offer.IsBought = true;

                EventData eventData = EventData
                    .Create(GameEvent.MarketOfferQuickSell, this)
                    .Add("offer", offer)
                    .Add("time", NanoTime.CurrentTime);

                eventManager.CallEvent(eventData);

                if (onSuccess != null)
                    onSuccess();
            }

            void OnFailure()
            {
                ShowRequiredMissingResourcesMenu(speedUpCost, "BuyQuickSellGems",
                    () => { QuickSellMarketOffer(offer, onSuccess, onFailure); }, onFailure);
            }

            TransactionManager.TakeIfPossible(speedUpCost, OnSuccess, OnFailure);
        }
        else
        {
            if (onFailure != null)
                onFailure();
        }
    }

    /// <summary>
    /// Pays out a sold listing and frees its slot.
    /// </summary>
    public void CollectMarketOffer(IMarketOffer offer)
    {
        if (cityState.MarketSales.ContainsValue(offer) && offer.IsBought)
        {
            TransactionManager.Give(offer.Cost);

            // The slot is found by scanning; the last matching entry wins, and ContainsValue above
            // ensures there is one.
            int slot = 0;
            foreach (KeyValuePair<int, IMarketOffer> pair in cityState.MarketSales)
            {
                if (pair.Value == offer)
                    slot = pair.Key;
            }

            cityState.MarketSales.Remove(slot);

            EventData eventData = EventData.Create(GameEvent.MarketOfferCollected, this)
                .Add("offer", offer)
                .Add("time", NanoTime.CurrentTime);

            eventManager.CallEvent(eventData);

            playerState.Stats.Add("marketTransactions", 1);

            int cashAmount = offer.Cost.Cash;
            if (cashAmount > 0)
            {
                EventData eventData2 = EventData.Create(GameEvent.MarketCashEarned, this)
                    .Add("amount", cashAmount)
                    .Add("time", NanoTime.CurrentTime);

                eventManager.CallEvent(eventData2);
            }
        }
    }

    /// <summary>
    /// Buys the next market buy slot, priced by the current count. Example: 3 slots price index 3
    /// and raise the count to 4; at the maximum, onFailure runs.
    /// </summary>
    public void PurchaseMarketBuySlot(Action onSuccess = null, Action onFailure = null)
    {
        int currentSlots = cityState.MarketBuySlotCount;

        if (currentSlots < Parameters.Instance.MarketMaxAmountOfBuyOffers())
        {
            int amount = Parameters.Instance.GetGemCostForMarketBuySlot(currentSlots);
            ResourceDictionary cost = ResourceDictionary.Create(0, amount);

            void OnSuccess()
            {
                cityState.MarketBuySlotCount++;

                EventData eventData = EventData
                    .Create(GameEvent.MarketBuySlotBought, this)
                    .Add("time", NanoTime.CurrentTime);

                eventManager.CallEvent(eventData);

                if (onSuccess != null)
                    onSuccess();
            }

            void OnFailure()
            {
                ShowRequiredMissingResourcesMenu(cost, "BuyMarketBuySlot", () => { PurchaseMarketBuySlot(onSuccess, onFailure); },
                    onFailure);
            }

            TransactionManager.TakeIfPossible(cost, OnSuccess, OnFailure);
        }
        else
        {
            onFailure?.Invoke();
        }
    }

    /// <summary>
    /// The same for sell slots, with their own maximum and pricing.
    /// </summary>
    public void PurchaseMarketSellSlot(Action onSuccess = null, Action onFailure = null)
    {
        int currentSlots = cityState.MarketSellSlotCount;

        if (currentSlots < Parameters.Instance.MarketMaxAmountOfSellOffers())
        {
            int amount = Parameters.Instance.GetGemCostForMarketSellSlot(currentSlots);
            ResourceDictionary cost = ResourceDictionary.Create(0, amount);

            void OnSuccess()
            {
                cityState.MarketSellSlotCount++;

                EventData eventData = EventData
                    .Create(GameEvent.MarketSellSlotBought, this)
                    .Add("time", NanoTime.CurrentTime);

                eventManager.CallEvent(eventData);

                if (onSuccess != null)
                    onSuccess();
            }

            void OnFailure()
            {
                ShowRequiredMissingResourcesMenu(cost, "BuyMarketSellSlot", () => { PurchaseMarketSellSlot(onSuccess, onFailure); },
                    onFailure);
            }

            TransactionManager.TakeIfPossible(cost, OnSuccess, OnFailure);
        }
        else
        {
            onFailure?.Invoke();
        }
    }

    /// <summary>
    /// Generates a port order without delay and appends it, or inserts it at withIndex to keep
    /// positions.
    /// </summary>
    public void StartPortOrder(int withIndex = -1)
    {
        PortOrderData order = GenerateNextPortOrder(false);

        if (withIndex < 0)
        {
            GameState.TasksState.Port.Orders.Add(order);
        }
        else
        {
            GameState.TasksState.Port.Orders.Insert(withIndex, order);
        }

        EventData eventData = EventData.Create(GameEvent.PortOrderStarted, this)
            .Add("time", NanoTime.CurrentTime)
            .Add("ordersToGold", GameState.TasksState.Port.OrdersToGold)
            .Add("ordersToToken", GameState.TasksState.Port.OrdersToToken)
            .Add("index", withIndex)
            .Add("order", order)
            .Add("profileId", order.ProfileId);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Pays for an order and marks it shipped by index. Nothing happens without funds or while
    /// another order is shipped.
    /// </summary>
    public void CompletePortOrder(PortOrderData order, Action onSuccess)
    {
        if (TransactionManager.CanTake(order.Cost) && GameState.TasksState.Port.ShippedOrder == null)
        {
            TransactionManager.Take(order.Cost);

            int index = GameState.TasksState.Port.GetOrderIndex(order);
            GameState.TasksState.Port.ShippedOrderIndex = index;

            playerState.Stats.Add("ordersCompleted", 1);
            EventData eventData = EventData.Create(GameEvent.PortOrderCompleted, this)
                .Add("index", index)
                .Add("destination", order.Destination);
            eventManager.CallEvent(eventData);

            if (onSuccess != null)
                onSuccess();
        }
    }

    /// <summary>
    /// Grants the shipped order's reward, removes it and starts a replacement at the same index, so
    /// other orders keep their positions.
    /// </summary>
    public void CollectPortOrder(Action<ResourceDictionary> onSuccess = null)
    {
        if (GameState.TasksState.Port.ShippedOrder == null)
            return;

        int withIndex = GameState.TasksState.Port.ShippedOrderIndex;
        ResourceDictionary reward = GameState.TasksState.Port.ShippedOrder.Reward;

        TransactionManager.Give(reward);

        GameState.TasksState.Port.Orders.RemoveAt(withIndex);

        GameState.TasksState.Port.ShippedOrderIndex = -1;
        EventData eventData = EventData.Create(GameEvent.PortOrderCollected, this);
        eventManager.CallEvent(eventData);

        if (onSuccess != null)
            onSuccess(reward);

        StartPortOrder(withIndex);
    }

    /// <summary>
    /// Builds the next port order. A configured profile for this level and order index is used when
    /// one exists; otherwise a generated Standard, Gold or Token order is built. OrderIndex
    /// advances in both cases.
    /// </summary>
    private PortOrderData GenerateNextPortOrder(bool delayed)
    {
        var profile = GameProfile.Instance.GetProfile<PortOrderProfile>(Parameters.Instance.GetPortOrderForLevel(GameState.PlayerState.Level, GameState.TasksState.Port.OrderIndex));

        // A delayed order, as from a shuffle, ends the shuffle wait after the configured time.
        var endTime = NanoTime.CurrentTime + (delayed ? Parameters.Instance.GetPortOrderShuffleTime() : 0);
        // The destination is generated against the current orders; during a shuffle the replaced
        // order has already been removed.
        string destination = PortGenerator.GenerateDestination(GameState.TasksState.Port.Orders);
        GameState.TasksState.Port.OrderIndex++;

        if (profile != null)
        {
            return PortOrderData.Create(profile.Cost.Generate(), profile.Reward.Generate(GameState.PlayerState.Level), profile.ProfileId, destination, endTime);
        }
        else
        {
            PortOrderData.Type type = PortOrderData.Type.Standard;
            bool goldGenerationLevel = GameState.PlayerState.Level >= Parameters.Instance.GetPortOrderGoldLevelRequirement();
            bool tokenGenerationLevel = GameState.PlayerState.Level >= Parameters.Instance.GetPortOrderTokenLevelRequirement();
            // Token takes priority over Gold when both countdowns are due.
            if (tokenGenerationLevel && GameState.TasksState.Port.OrdersToToken <= 0)
            {
                type = PortOrderData.Type.Token;
            }
            else if (goldGenerationLevel && GameState.TasksState.Port.OrdersToGold <= 0)
            {
                type = PortOrderData.Type.Gold;
            }

            var cost = PortGenerator.GenerateCost(GameState.PlayerState.Level);

            var reward = PortGenerator.GenerateReward(cost, type);

            // After a Gold order its countdown restarts at a random value between the lower and
            // upper limits; Random.Range excludes its int maximum, hence the +1. Otherwise the
            // countdown drops by one once the gold level is reached.
            if (type == PortOrderData.Type.Gold)
            {
                GameState.TasksState.Port.OrdersToGold =
                    UnityEngine.Random.Range(Parameters.Instance.GetPortOrderGoldPeriodLowerLimit(),
                        Parameters.Instance.GetPortOrderGoldPeriodUpperLimit() + 1);
            }
            else if (goldGenerationLevel)
            {
                GameState.TasksState.Port.OrdersToGold--;
            }

            // Example: both countdowns at 0 gives a Token order; gold drops to -1, the token count
            // restarts, and gold is raised to 1, so the next order is Standard and the one after
            // it Gold.
            if (type == PortOrderData.Type.Token)
            {
                GameState.TasksState.Port.OrdersToToken =
                    UnityEngine.Random.Range(Parameters.Instance.GetPortOrderTokenPeriodLowerLimit(),
                        Parameters.Instance.GetPortOrderTokenPeriodUpperLimit() + 1);

                if (GameState.TasksState.Port.OrdersToGold <= 0)
                    GameState.TasksState.Port.OrdersToGold = 1;
            }
            else if (tokenGenerationLevel)
            {
                GameState.TasksState.Port.OrdersToToken--;
            }

            return PortOrderData.Create(cost, reward, 0, destination, endTime);
        }
    }

    /// <summary>
    /// Replaces the order at an index with a delayed new one.
    /// </summary>
    public void ShufflePortOrder(int orderIndex)
    {
        var withIndex = orderIndex;

        PortOrderData oldOrder = GameState.TasksState.Port.GetOrder(withIndex);

        GameState.TasksState.Port.Orders.RemoveAt(withIndex);

        PortOrderData generatedOrder = GenerateNextPortOrder(true);
        GameState.TasksState.Port.Orders.Insert(withIndex, generatedOrder);

        EventData eventData = EventData.Create(GameEvent.PortOrderShuffled, this)
            .Add("time", NanoTime.CurrentTime)
            .Add("oldDestination", oldOrder.Destination)
            .Add("index", withIndex)
            .Add("ordersToGold", GameState.TasksState.Port.OrdersToGold)
            .Add("ordersToToken", GameState.TasksState.Port.OrdersToToken)
            .Add("order", generatedOrder)
            .Add("profileId", generatedOrder.ProfileId);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Ends a port order's shuffle wait at once for the gem cost of the remaining seconds. The
    /// menu's retry reprices it.
    /// </summary>
    public void SpeedupPortOrderShuffle(PortOrderData order)
    {
        long time = NanoTime.CurrentTime;
        int amount = Parameters.Instance.GetSpeedupGemsCostForDuration(order.ShuffleEndTime - time);

        ResourceDictionary speedupCost = ResourceDictionary.Create(0, amount);

        void OnSuccess()
        {
            long now = NanoTime.CurrentTime;
            order.ShuffleEndTime = now;

            EventData eventData = EventData.Create(GameEvent.PortOrderShuffleSpedUp, this)
                .Add("order", order)
                .Add("index", GameState.TasksState.Port.Orders.IndexOf(order))
                .Add("time", now);

            eventManager.CallEvent(eventData);
        }

        void OnFailure()
        {
            ShowRequiredMissingResourcesMenu(speedupCost, "SpeedupPortOrderShuffle",
                () => { SpeedupPortOrderShuffle(order); });
        }

        TransactionManager.TakeIfPossible(speedupCost, OnSuccess, OnFailure);
    }

    /// <summary>
    /// Opens the airport only once the AirportRequests feature is unlocked; otherwise the call does
    /// nothing.
    /// </summary>
    public void AirportConstructionOpen(AirportBuildingController airport)
    {
        if (playerState.IsUnlocked(Feature.AirportRequests))
        {
            GameState.TasksState.Airport.OpenAirport();

            var eventData = EventData.Create(GameEvent.AirportConstructionFinished, this);
            eventData.Add("time", NanoTime.CurrentTime);
            eventData.Add("profileId", airport.Profile.ProfileId);
            eventManager.CallEvent(eventData);

            // The manager updates after the event.
            AirportManager.Instance.Update();
        }
    }

    /// <summary>
    /// Creates an airport order using now as the previous end time, then appends or inserts it.
    /// </summary>
    public void StartAirportOrder(bool isTimed = false, int withIndex = -1, bool isDelayed = false)
    {
        long now = NanoTime.CurrentTime;

        AirportOrderData order = GenerateNextAirportOrder(isTimed, isDelayed, now);

        if (withIndex < 0)
        {
            GameState.TasksState.Airport.Orders.Add(order);
        }
        else
        {
            GameState.TasksState.Airport.Orders.Insert(withIndex, order);
        }

        EventData eventData = EventData.Create(GameEvent.AirportOrderStarted, this)
            .Add("time", now)
            .Add("index", withIndex)
            .Add("order", order)
            .Add("profileId", order.ProfileId);

        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Like CompletePortOrder, and it also counts the completion; timed orders are reported as VIP.
    /// </summary>
    public void CompleteAirportOrder(AirportOrderData order, Action onSuccess)
    {
        if (TransactionManager.CanTake(order.Cost) && GameState.TasksState.Airport.ShippedOrder == null)
        {
            TransactionManager.Take(order.Cost);

            int index = GameState.TasksState.Airport.GetOrderIndex(order);
            GameState.TasksState.Airport.ShippedOrderIndex = index;
            GameState.TasksState.Airport.TotalOrdersCompleted++;

            playerState.Stats.Add("ordersCompleted", 1);
            EventData eventData = EventData.Create(GameEvent.AirportOrderCompleted, this)
                .Add("index", index)
                .Add("type", order.IsTimed ? "VIP" : "Terminal")
                .Add("time", NanoTime.CurrentTime);

            eventManager.CallEvent(eventData);

            if (onSuccess != null)
                onSuccess();
        }
    }

    public void CollectAirportOrder(Action<ResourceDictionary> onSuccess = null)
    {
        if (GameState.TasksState.Airport.ShippedOrder == null)
            return;

        // The VIP gift preference is reset on every collection.
        NanoPrefs.SetBool(PreferenceParameters.AirportVIPGiftViewed, false);
        int withIndex = GameState.TasksState.Airport.ShippedOrderIndex;
        AirportOrderData oldOrder = GameState.TasksState.Airport.ShippedOrder;
        ResourceDictionary reward = GameState.TasksState.Airport.ShippedOrder.Reward;

        TransactionManager.Give(reward);

        GameState.TasksState.Airport.Orders.RemoveAt(withIndex);

        GameState.TasksState.Airport.ShippedOrderIndex = -1;

        EventData eventData = EventData.Create(GameEvent.AirportOrderCollected, this)
            .Add("time", NanoTime.CurrentTime);
        eventManager.CallEvent(eventData);

        if (onSuccess != null)
            onSuccess(reward);

        // The replacement keeps the timed kind, and timed replacements are delayed.
        StartAirportOrder(oldOrder.IsTimed, withIndex, oldOrder.IsTimed);
    }

    /// <summary>
    /// Timed orders come from the configured timed order list; the others use a configured profile
    /// or a generated order.
    /// </summary>
    private AirportOrderData GenerateNextAirportOrder(bool isTimed, bool delayed, long previousEndTime)
    {
        AirportOrderProfile profile;

        long now = NanoTime.CurrentTime;
        // Example: previous end 1000, delay 600, now 1200 gives 1600; without delay, max(1000,
        // 1200) gives 1200.
        long endTime = Math.Max(previousEndTime + (delayed ? Parameters.Instance.GetPortOrderShuffleTime() : 0), now);

        AirportGenerator generator = new AirportGenerator();

        if (isTimed)
        {
            profile = GameProfile.Instance.GetProfile<AirportOrderProfile>(Parameters.Instance.GetAirportTimedOrderForLevel(GameState.PlayerState.Level, GameState.TasksState.Airport.TimedOrderIndex));
            GameState.TasksState.Airport.TimedOrderIndex++;
            // duration here holds an absolute time: endTime plus the profile's duration.
            var duration = endTime + profile.Duration;

            return AirportOrderData.Create(profile.Cost.Generate(), profile.Reward.Generate(GameState.PlayerState.Level), profile.ProfileId, endTime, duration);
        }
        else
        {
            profile = GameProfile.Instance.GetProfile<AirportOrderProfile>(Parameters.Instance.GetAirportOrderForLevel(GameState.PlayerState.Level, GameState.TasksState.Airport.OrderIndex));
            GameState.TasksState.Airport.OrderIndex++;
            if (profile != null)
            {
                return AirportOrderData.Create(profile.Cost.Generate(), profile.Reward.Generate(GameState.PlayerState.Level), profile.ProfileId, endTime, 0);
            }
            else
            {
                var cost = generator.GenerateCost(GameState.PlayerState.Level);

                var reward = generator.GenerateReward(cost);

                return AirportOrderData.Create(cost, reward, 0, endTime, 0);
            }
        }
    }

    /// <summary>
    /// Replaces an airport order. With expire set, the delay counts from the old order's end time
    /// rather than now, but never from before now.
    /// </summary>
    public void ShuffleAirportOrder(int orderIndex, bool expire = false)
    {
        var withIndex = orderIndex;

        AirportOrderData oldOrder = GameState.TasksState.Airport.GetOrder(withIndex);

        GameState.TasksState.Airport.Orders.RemoveAt(withIndex);        

        var now = NanoTime.CurrentTime;
        AirportOrderData generatedOrder = GenerateNextAirportOrder(oldOrder.IsTimed, true, expire ? oldOrder.OrderEndTime : now);
        GameState.TasksState.Airport.Orders.Insert(withIndex, generatedOrder);

        EventData eventData = EventData.Create(GameEvent.AirportOrderShuffled, this)
            .Add("time", now)
            .Add("index", withIndex)
            .Add("order", generatedOrder)
            .Add("profileId", generatedOrder.ProfileId);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Ends an airport order's shuffle wait. A timed order with a profile gets its full duration
    /// from now; others have OrderEndTime set to 0.
    /// </summary>
    public void SpeedupAirportOrderShuffle(AirportOrderData order)
    {
        var time = NanoTime.CurrentTime;
        int amount = Parameters.Instance.GetSpeedupGemsCostForDuration(order.ShuffleEndTime - time);

        ResourceDictionary speedupCost = ResourceDictionary.Create(0, amount);

        void OnSuccess()
        {
            var now = NanoTime.CurrentTime;
            order.ShuffleEndTime = now;
            if(order.IsTimed && order.ProfileId != 0)             
                order.OrderEndTime = now + order.Profile.Duration;            
            else
                order.OrderEndTime = 0;

            EventData eventData = EventData.Create(GameEvent.AirportOrderShuffleSpedUp, this)
                                   .Add("order", order)
                                   .Add("index", GameState.TasksState.Airport.Orders.IndexOf(order))
                                   .Add("time", now);

            eventManager.CallEvent(eventData);
        }

        void OnFailure()
        {
            ShowRequiredMissingResourcesMenu(speedupCost, "SpeedupAirportOrderShuffle", () => { SpeedupAirportOrderShuffle(order); });
        }

        TransactionManager.TakeIfPossible(speedupCost, OnSuccess, OnFailure);
    }

    /// <summary>
    /// Starts a city event not yet spent. A recently cancelled one waits out the cooldown. Example:
    /// cancelled at 1000 with a 3600 cooldown, it may restart from 4600, and the cancellation
    /// record is then dropped.
    /// </summary>
    public CityEventData StartCityEvent(CityEventProfile profile)
    {
        CityEventState cityEventState = cityState.CityEvents;

        if (!cityEventState.IsEventSpent(profile.ProfileId))
        {
            var now = NanoTime.CurrentTime;

            if (cityEventState.CanceledEvents.ContainsKey(profile.ProfileId))
            {
                if (now >= cityEventState.CanceledEvents[profile.ProfileId] +
                    Parameters.Instance.CityEventCooldown())                                       
                    cityEventState.CanceledEvents.Remove(profile.ProfileId);
                else
                    return null;
            }

            // The event data is built and registered as active before costs and rewards are read
            // for the event report.
            CityEventData cityEventData = new CityEventData(profile, GameState, now);
            cityState.CityEvents.EventStarted(now);
            cityState.CityEvents.ActiveEvents.Add(profile.ProfileId, cityEventData);

            Dictionary<int, Dictionary<int, int>> costCollectibles = new Dictionary<int, Dictionary<int, int>>();
            Dictionary<int, Dictionary<int, int>> rewardCollectibles = new Dictionary<int, Dictionary<int, int>>();

            foreach (CityEventBranch branch in profile.Branches)
            {
                costCollectibles.Add(branch.Number, cityEventData.CostForBranch(branch.Number).Collectibles);
                rewardCollectibles.Add(branch.Number, cityEventData.RewardForBranch(branch.Number).Collectibles);
            }

            EventData eventData = EventData.Create(GameEvent.CityEventStarted, this)
                .Add("time", now)
                .Add("profileId", profile.ProfileId)
                .Add("costCollectibles", costCollectibles)
                .Add("rewardCollectibles", rewardCollectibles);
            eventManager.CallEvent(eventData);

            return cityEventData;
        }

        return null;
    }

    /// <summary>
    /// Completes an active event with a branch below the branch count; trade events go to
    /// CompleteTradeEvent, the rest to CompleteSelectionEvent.
    /// </summary>
    public CityEventData CompleteCityEvent(CityEventProfile profile, int branch, Action onSuccess = null,
        Action onFailure = null)
    {
        Debug.Log("City Event completing: " + profile.ProfileId);
        if (cityState.CityEvents.IsEventActive(profile.ProfileId) && branch < profile.Branches.Count)
        {
            if (profile.Type == CityEventType.Trade)
                return CompleteTradeEvent(profile, branch, onSuccess, onFailure);

            return CompleteSelectionEvent(profile, branch, onSuccess, onFailure);
        }

        if (onFailure != null)
            onFailure();

        return null;
    }

    /// <summary>
    /// Pays the trade branch cost now, then moves the event to uncollected. The data is returned
    /// even when payment is still pending behind the menu.
    /// </summary>
    private CityEventData CompleteTradeEvent(CityEventProfile profile, int branch, Action onSuccess = null,
        Action onFailure = null)
    {
        CityEventData data = cityState.CityEvents.ActiveEvents[profile.ProfileId];
        ResourceDictionary totalCost = data.CostForBranch(branch);

        void OnDone()
        {
            var now = NanoTime.CurrentTime;

            data.ChosenBranch = branch;
            cityState.CityEvents.ActiveEvents.Remove(profile.ProfileId);
            cityState.CityEvents.UncollectedEvents.Add(profile.ProfileId, data);

            EventData eventData = EventData.Create(GameEvent.CityEventFinished, this)
                .Add("time", now)
                .Add("profileId", profile.ProfileId)
                .Add("branch", branch);
            eventManager.CallEvent(eventData);

            if (onSuccess != null)
                onSuccess();
        }

        void OnFailure()
        {
            ShowRequiredMissingResourcesMenu(totalCost, "CompleteCityTradeEvent",
                () => { CompleteCityEvent(profile, branch, onSuccess, onFailure); }, onFailure);
        }

        TransactionManager.TakeIfPossible(totalCost, OnDone, OnFailure);

        return data;
    }

    /// <summary>
    /// Selection events are recorded without payment; CollectCityEvent charges their cost later.
    /// </summary>
    private CityEventData CompleteSelectionEvent(CityEventProfile profile, int branch, Action onSuccess = null,
        Action onFailure = null)
    {
        CityEventData data = cityState.CityEvents.ActiveEvents[profile.ProfileId];

        var now = NanoTime.CurrentTime;

        data.ChosenBranch = branch;
        cityState.CityEvents.ActiveEvents.Remove(profile.ProfileId);
        cityState.CityEvents.UncollectedEvents.Add(profile.ProfileId, data);

        EventData eventData = EventData.Create(GameEvent.CityEventFinished, this)
            .Add("time", now)
            .Add("profileId", profile.ProfileId)
            .Add("branch", branch);
        eventManager.CallEvent(eventData);

        if (onSuccess != null)
            onSuccess();

        return data;
    }

    /// <summary>
    /// Collects a completed event. For selection events the branch cost is passed to TakeIfPossible
    /// with no callbacks; the branch reward is granted afterwards, and the event is moved to
    /// completed with its branch.
    /// </summary>
    public void CollectCityEvent(CityEventProfile profile, Action onComplete = null)
    {
        Debug.Log("City Event collecting: " + profile.ProfileId);
        if (cityState.CityEvents.IsEventReadyToCollect(profile.ProfileId))
        {
            CityEventData data = cityState.CityEvents.UncollectedEvents[profile.ProfileId];

            var now = NanoTime.CurrentTime;

            if (profile.Type == CityEventType.Selection)
            {
                ResourceDictionary cost = data.CostForBranch(data.ChosenBranch);
                TransactionManager.TakeIfPossible(cost);
            }

            TransactionManager.Give(data.RewardForBranch(data.ChosenBranch));

            cityState.CityEvents.UncollectedEvents.Remove(profile.ProfileId);
            cityState.CityEvents.CompletedEvents.Add(profile.ProfileId, data.ChosenBranch);

            EventData eventData = EventData.Create(GameEvent.CityEventCollected, this)
                .Add("time", now)
                .Add("profileId", profile.ProfileId)
                .Add("branch", data.ChosenBranch);
            eventManager.CallEvent(eventData);

            if (onComplete != null)
                onComplete();
        }
    }

    /// <summary>
    /// Cancels an active event and records the cancel time, which StartCityEvent uses for the
    /// cooldown.
    /// </summary>
    public CityEventData TimeoutEvent(CityEventProfile profile)
    {
        Debug.Log("City Event timing out: " + profile.ProfileId);

        if (cityState.CityEvents.IsEventActive(profile.ProfileId))
        {
            CityEventData data = cityState.CityEvents.ActiveEvents[profile.ProfileId];
            cityState.CityEvents.ActiveEvents.Remove(profile.ProfileId);

            var now = NanoTime.CurrentTime;
            cityState.CityEvents.CanceledEvents.Add(profile.ProfileId, now);

            EventData eventData = EventData.Create(GameEvent.CityEventCanceled, this)
                .Add("profileId", data.ProfileId)
                .Add("time", now);
            eventManager.CallEvent(eventData);
            return data;
        }

        return null;
    }

    public void AddMoodlet(ResidentialBuildingState building, MoodletProfile profile,
                ResidentialBuildingState toRemove)
    {
        // && binds tighter than ||. A moodlet is set when toRemove is this same building, or when
        // the building has none. Example: building 7 with a moodlet and toRemove 7 replaces it;
        // building 7 with a moodlet and toRemove 8 does nothing.
        if (toRemove != null && building.ObjectId == toRemove.ObjectId || building.Moodlet == null)
        {
            if (toRemove != null)
                toRemove.Moodlet = null;

            var now = NanoTime.CurrentTime;
            building.Moodlet = MoodletState.Create(profile, now);
            cityState.LastMoodletStartTime = now;

            var eventData = EventData.Create(GameEvent.MoodletAdded, this)
                .Add("time", now)
                .Add("objectId", building.ObjectId)
                .Add("profileId", building.Moodlet.Profile.ProfileId);
            if (toRemove != null)
                eventData.Add("removedId", toRemove.ObjectId);

            eventManager.CallEvent(eventData);
        }
    }

    /// <summary>
    /// Rolls a moodlet reward from a random entry of its reward category and stores it on the
    /// moodlet.
    /// </summary>
    public void SatisfyMoodlet(ResidentialBuildingState building)
    {
        if (building.Moodlet == null)
            return;

        int count = Parameters.Instance.GetMoodletRewardCategoryCount(building.Moodlet.Profile.RewardCategory);

        // Random.Range with int arguments excludes the maximum, so count 4 gives 0 to 3.
        var randomFactor = UnityEngine.Random.Range(0, count);

        MoodletRewardGenerator generator = new MoodletRewardGenerator(
            Parameters.Instance.GetMoodletRewardForCategoryAndIndex(building.Moodlet.Profile.RewardCategory,
                randomFactor));
        Dictionary<int, int> collectibles = generator.GenerateCollectibles();
        building.Moodlet.Reward = generator.Generate(playerState.Level, collectibles);

        var eventData = EventData.Create(GameEvent.MoodletSatisfied, this)
            .Add("objectId", building.ObjectId)
            .Add("randomFactor", randomFactor)
            .Add("collectibles", collectibles);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Grants a moodlet's stored reward, unlocks the moodlet tutorial on the first collection and
    /// clears the moodlet.
    /// </summary>
    public void CollectMoodletReward(ResidentialBuildingState building, out ResourceDictionary reward)
    {
        reward = null;
        if (building.Moodlet == null)
            return;

        reward = building.Moodlet.Reward;
        TransactionManager.Give(reward);

        if (!playerState.IsUnlocked(Feature.MoodletTutorial))
            SetFeatureLockState(Feature.MoodletTutorial, true);

        building.Moodlet = null;
        var eventData = EventData.Create(GameEvent.MoodletRewardCollected, this)
            .Add("objectId", building.ObjectId);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Opens the right purchase menu. A cost containing unmarketable collectibles runs onFailure; a
    /// cost without gems opens the missing-resources popup, and a cost with gems opens the in-app
    /// menu.
    /// </summary>
    public void ShowRequiredMissingResourcesMenu(ResourceDictionary cost, string purpose, Action onSuccess = null,
        Action onFailure = null)
    {
        if (!CanBuyResources(cost, TransactionManager))
        {
            if (onFailure != null)
                onFailure();
            return;
        }

        if (cost.Gems == 0)
        {
            MenuManager.Instance.ShowMenu(
                MissingResourcesPopup.Create(cost, purpose, TransactionManager, onSuccess, onFailure),
                MenuManager.MenuDisplayMode.Instant);
        }
        else
        {
            MenuManager.Instance.ShowMenu(InAppMenu.CreateForCost(cost, onSuccess, onFailure),
                MenuManager.MenuDisplayMode.Instant);
        }
    }

    /// <summary>
    /// Subtracts the player's resources from a copy of the cost and fails when any collectible in
    /// the difference isn't marketable.
    /// </summary>
    public static bool CanBuyResources(ResourceDictionary cost, TransactionManager manager)
    {
        ResourceDictionary missing = cost.Copy();
        missing.Subtract(manager.CreatePlayerResourceDictionary());

        foreach (KeyValuePair<int, int> pair in missing.Collectibles)
        {
            if (!GameProfile.Instance.GetProfile<CollectibleProfile>(pair.Key).IsMarketable)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Applies buffs retroactively only to a business without any, and reports it when buffs were
    /// applied.
    /// </summary>
    public void RetroactivelyApplyBusinessBuffs(BusinessBuildingState business)
    {
        var now = NanoTime.CurrentTime;
        bool retroactivityApplied = false;
        if (business.BuffList.Count == 0)
        {
            retroactivityApplied = business.RetroactivelyApplyBuffs(now);
        }

        if (retroactivityApplied)
        {
            EventData eventData = EventData.Create(GameEvent.RefreshBuffsOnBuilding, this)
              .Add("buffs", business.BuffList)
              .Add("buildingState", business)
              .Add("time", now);
            EventManager.Instance.CallEvent(eventData);
        }
    }

    #region Trains
    /// <summary>
    /// Loads a train whose previous order is fully collected (or that never had one) with a new
    /// request for each wagon the profile defines at the player's level. Other trains are left
    /// alone, so this can run on every tick.
    /// </summary>
    public void StartTrainOrder(TrainState train)
    {
        // A train not ready to start is left alone.
        if (!train.IsReadyToStart)
            return;

        List<CollectibleProfile> available = train.Profile.AvailableCollectibles();
        List<int> requested = new List<int>();
        List<TrainStep> steps = new List<TrainStep>();
        RequestProperties properties;
        // One request per wagon, stopping at the first wagon with no properties for the player's
        // level. The requested list gives each generator the collectibles already requested.
        for (int wagon = 0; (properties = train.Profile.WagonPropertiesForLevel(wagon, playerState.Level)) != null; wagon++)
        {
            ResourceDictionary request = new TrainGenerator(properties.RequestInfo)
                .GenerateRequest(GameState, available, requested, properties.MinRequest, properties.MaxRequest);
            requested.AddRange(request.Collectibles.Keys);

            TrainStep step = new TrainStep();
            step.Initialize(request);
            steps.Add(step);
        }

        // With no wagons, the old steps and state remain.
        if (steps.Count == 0)
            return;

        long now = NanoTime.CurrentTime;
        // The steps are replaced before Create stamps the start time.
        train.Steps.Clear();
        train.Steps.AddRange(steps);
        train.Create(now);

        var eventData = EventData.Create(GameEvent.TrainOrderStarted, this)
            .Add("profileId", train.ProfileId)
            .Add("train", train)
            .Add("time", now);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Gives every packed step of a returned train its reward, once; steps already rewarded keep
    /// theirs.
    /// </summary>
    public void GenerateTrainRewards(TrainState train)
    {
        List<CollectibleProfile> available = train.Profile.AvailableCollectibles();
        List<int> generated = new List<int>();
        bool anyGenerated = false;
        for (int i = 0; i < train.Steps.Count; i++)
        {
            TrainStep step = train.Steps[i];
            if (!step.IsReadyForReward)
                continue;

            // Wagon index i selects the properties for step i; steps without properties get no
            // reward.
            RequestProperties properties = train.Profile.WagonPropertiesForLevel(i, playerState.Level);
            if (properties == null)
                continue;

            ResourceDictionary reward = new TrainGenerator(properties.RewardInfo)
                .GenerateReward(playerState.Level, available, generated, properties.MinReward, properties.MaxReward, false);
            // Keys already generated are passed to the next generator.
            generated.AddRange(reward.Collectibles.Keys);
            step.InitializeReward(reward);
            anyGenerated = true;
        }

        if (anyGenerated)
        {
            var eventData = EventData.Create(GameEvent.TrainOrderRewardGenerated, this)
                .Add("profileId", train.ProfileId)
                .Add("train", train)
                .Add("time", NanoTime.CurrentTime);
            eventManager.CallEvent(eventData);
        }
    }

    /// <summary>
    /// Pays the step's request and packs it. When that was the last step to pack, the train leaves
    /// and returns after the profile's waiting time.
    /// </summary>
    public void PackTrainOrderStep(TrainState train, int stepIndex, Action onSuccess = null, Action onFailure = null)
    {
        // An invalid index or a step not in progress returns silently.
        if (stepIndex < 0 || stepIndex >= train.Steps.Count || !train.Steps[stepIndex].IsInProgress)
            return;

        TrainStep step = train.Steps[stepIndex];
        ResourceDictionary request = step.Request;

        void OnSuccess()
        {
            long now = NanoTime.CurrentTime;
            step.Pack();
            // The train leaves once this packing makes it ready.
            if (train.IsReadyToLeave)
                train.Leave(now);

            var eventData = EventData.Create(GameEvent.TrainOrderStepPacked, this)
                .Add("profileId", train.ProfileId)
                .Add("step", stepIndex)
                .Add("request", request)
                .Add("time", now);
            eventManager.CallEvent(eventData);

            if (onSuccess != null)
                onSuccess();
        }

        void OnFailure()
        {
            ShowRequiredMissingResourcesMenu(request, "PackTrainOrderStep",
                () => { PackTrainOrderStep(train, stepIndex, onSuccess, onFailure); }, onFailure);
        }

        TransactionManager.TakeIfPossible(request, OnSuccess, OnFailure);
    }

    /// <summary>
    /// Grants the reward of a packed step once the train is back; returns false when there is
    /// nothing to collect or the reward does not fit the storage.
    /// </summary>
    public bool CollectTrainOrderStep(TrainState train, int stepIndex, Action onSuccess = null)
    {
        if (stepIndex < 0 || stepIndex >= train.Steps.Count)
            return false;

        TrainStep step = train.Steps[stepIndex];
        // Needs a packed step, a reward, a train that is back, and a reward that fits.
        if (!step.IsPacked || step.Reward == null || train.IsWaiting || !TransactionManager.CanGive(step.Reward))
            return false;

        ResourceDictionary reward = step.Reward;
        TransactionManager.Give(reward);
        step.Collect();

        var eventData = EventData.Create(GameEvent.TrainOrderStepCollected, this)
            .Add("profileId", train.ProfileId)
            .Add("step", stepIndex)
            .Add("resources", reward)
            .Add("time", NanoTime.CurrentTime);
        eventManager.CallEvent(eventData);

        if (onSuccess != null)
            onSuccess();
        return true;
    }

    /// <summary>
    /// Brings a travelling train back at once, for the gem cost of the remaining time.
    /// </summary>
    public void TrainOrderSpeedup(TrainState train, Action onSuccess = null)
    {
        long time = NanoTime.CurrentTime;
        // The price follows the seconds until ReturnTime, and the retry reprices it.
        TakeSpeedupCost(train.ReturnTime - time, "TrainOrderSpeedup", speedupCost =>
        {
            long now = NanoTime.CurrentTime;
            train.Speedup(now);

            var eventData = EventData.Create(GameEvent.TrainOrderSpeedup, this)
                .Add("profileId", train.ProfileId)
                .Add("gems", speedupCost.Gems)
                .Add("time", now);
            eventManager.CallEvent(eventData);

            if (onSuccess != null)
                onSuccess();
        }, () => { TrainOrderSpeedup(train, onSuccess); });
    }
    #endregion

    /// <summary>
    /// Takes the gem cost of the remaining time, then runs onPaid with it. When the gems are
    /// missing, the missing-resources menu opens, and retry runs once they are bought.
    /// </summary>
    private void TakeSpeedupCost(long remaining, string purpose, Action<ResourceDictionary> onPaid, Action retry)
    {
        // A gem-only cost built from the remaining time.
        ResourceDictionary speedupCost = ResourceDictionary.Create(0,
            Parameters.Instance.GetSpeedupGemsCostForDuration(remaining));

        TransactionManager.TakeIfPossible(speedupCost, () => { onPaid(speedupCost); },
            () => { ShowRequiredMissingResourcesMenu(speedupCost, purpose, retry); });
    }

    /// <summary>
    /// Collects a business's contract leftovers (CollectContractLeftovers) and hands the granted
    /// part back through reward, which is null when nothing was collected.
    /// </summary>
    public bool CollectContractReward(BuildingState building, out ResourceDictionary reward, Action onSuccess,
        Action onStorageFail, Action onTouristFail)
    {
        // The leftovers' onSuccess stores the granted part, and this wrapper then runs its own
        // onSuccess.
        ResourceDictionary collected = null;
        bool result = CollectContractLeftovers(building, r => collected = r, onTouristFail, onStorageFail);
        reward = collected;
        if (result && onSuccess != null)
            onSuccess();
        return result;
    }

    /// <summary>
    /// Ends the flight of a celebrity's ongoing order at once, for the gem cost of the remaining
    /// time.
    /// </summary>
    public void AirportOrderSpeedup(CelebrityState celebrity, Action onSuccess = null)
    {
        // Only a waiting ongoing order can be sped up.
        AirportOrderData order = celebrity.OngoingOrder;
        if (order == null || !order.IsWaiting)
            return;

        long time = NanoTime.CurrentTime;
        TakeSpeedupCost(order.OrderEndTime - time, "AirportOrderSpeedup", speedupCost =>
        {
            long now = NanoTime.CurrentTime;
            order.OrderEndTime = now;

            var eventData = EventData.Create(GameEvent.AirportOrderSpedUp, this)
                .Add("celebrity", celebrity.Profile.ProfileId)
                .Add("profileId", order.ProfileId)
                .Add("gems", speedupCost.Gems)
                .Add("time", now);
            eventManager.CallEvent(eventData);

            if (onSuccess != null)
                onSuccess();
        }, () => { AirportOrderSpeedup(celebrity, onSuccess); });
    }

    /// <summary>
    /// Finishes the port's construction at once, for the gem cost of the remaining time; the port
    /// is then ready to open.
    /// </summary>
    public void PortConstructionSpeedup(CityPortBuildingController cityPort, Action onSuccess = null)
    {
        PortOrderData port = GameState.TasksState.PortOrder;
        long time = NanoTime.CurrentTime;
        // The remaining time is the construction start plus the port's duration, minus now.
        TakeSpeedupCost(port.PortConstructionStartTime + cityPort.Profile.Duration - time, "PortConstructionSpeedup", speedupCost =>
        {
            port.SpeedupPortConstruction();

            var eventData = EventData.Create(GameEvent.PortConstructionSpeedup, this)
                .Add("profileId", cityPort.Profile.ProfileId)
                .Add("gems", speedupCost.Gems)
                .Add("time", NanoTime.CurrentTime);
            eventManager.CallEvent(eventData);

            // The port state updates after the event.
            port.UpdatePortState(cityPort, true);

            if (onSuccess != null)
                onSuccess();
        }, () => { PortConstructionSpeedup(cityPort, onSuccess); });
    }

    /// <summary>
    /// Buys the boost: the player's HR rises by its amount for its duration. HRBoostEnded is raised
    /// when it runs out.
    /// </summary>
    public void BuyHrBoost(HRBoostProfile profile, Action onSuccess = null, Action onFailure = null)
    {
        void OnSuccess()
        {
            long now = NanoTime.CurrentTime;
            playerState.AddHRBoost(profile, now + profile.Duration);

            // Schedules a check for when this boost ends. HrBoostsExpired removes every boost
            // expired by then and reports each one.
            NanoScheduler.ScheduleIn(HrBoostsExpired, profile.Duration);

            if (onSuccess != null)
                onSuccess();
        }

        void OnFailure()
        {
            ShowRequiredMissingResourcesMenu(profile.Cost, "BuyHrBoost",
                () => { BuyHrBoost(profile, onSuccess, onFailure); }, onFailure);
        }

        TransactionManager.TakeIfPossible(profile.Cost, OnSuccess, OnFailure);
    }

    private void HrBoostsExpired()
    {
        foreach (HRBoostState boost in playerState.RemoveExpiredHRBoosts(NanoTime.CurrentTime))
        {
            eventManager.CallEvent(EventData.Create(GameEvent.HRBoostEnded, this)
                .Add("profileId", boost.Profile.ProfileId));
        }
    }

    /// <summary>
    /// From a visit, speeds up a running contract of the visited city while speed-ups are left: the
    /// sent speed-up is counted, its reward (the remoteSpeedupRewards entry of the speed-ups sent
    /// before) is given, the contract ends in the visited city as a remote speed-up and the owner is
    /// told.
    /// </summary>
    public void SpeedupContractRemotely(BuildingState building, ContractState contract)
    {
        VisitManager visitManager = GameController.Instance.VisitManager;
        PlayerVisitState visitState = GameState.PlayerVisitState;
        if (contract == null || contract.IsEnded || visitState.RemainingOutgoingSpeedups <= 0)
            return;

        long now = NanoTime.CurrentTime;
        // The reward index is the number of speed-ups already sent. Example: limit 5 with 3 left
        // uses entry 2.
        ResourceInfo info = Parameters.Instance.GetRemoteSpeedupReward(Parameters.Instance.OutgoingSpeedupLimit() - visitState.RemainingOutgoingSpeedups);
        Dictionary<int, int> collectibles;
        TransactionManager.Give(new ContractSpeedupRewardGenerator(info).GenerateSpeedupReward(playerState.Level, out collectibles));
        // The speed-up is counted after the reward, noting whether the visited player is the
        // default friend.
        visitState.AddOutgoingSpeedup(now, visitManager.IsDefaultFriend);

        // The visited city's own contract manager ends it, as the owner's will on the push.
        eventManager.CallEvent(EventData.Create(GameEvent.ContractSpeedupRemoteReceived, visitManager.VisitStateManager)
            .Add("objectId", building.ObjectId).Add("time", (double) now).Add("uniqueId", contract.UniqueId));
        eventManager.CallEvent(EventData.Create(GameEvent.ContractSpeedupRemoteSent, this).Add("time", now)
            .Add("name", visitManager.VisitUsername).Add("objectId", building.ObjectId)
            .Add("uniqueId", contract.UniqueId).Add("collectibles", collectibles));
    }

    /// <summary>
    /// Generates the collectibles of the visit gift chest, kept until the chest is collected.
    /// </summary>
    public void GenerateVisitChestCollectibles()
    {
        PlayerVisitState visitState = GameState.PlayerVisitState;
        ResourceInfo info = visitState.RewardInfo;
        // A null reward info gives an empty collectible map.
        visitState.VisitChestGeneratedCollectibles = info != null
            ? new VisitChestRewardGenerator(info).GenerateCollectibles()
            : new Dictionary<int, int>();

        var eventData = EventData.Create(GameEvent.VisitChestGenerated, this)
            .Add("collectibles", visitState.VisitChestGeneratedCollectibles)
            .Add("time", NanoTime.CurrentTime);
        eventManager.CallEvent(eventData);
    }

    /// <summary>
    /// Grants the visit gift once a day. reward is null when the gift cannot be collected now.
    /// </summary>
    public void CollectVisitChestReward(out ResourceDictionary reward)
    {
        PlayerVisitState visitState = GameState.PlayerVisitState;
        if (!visitState.IsVisitGiftCollectable)
        {
            reward = null;
            return;
        }

        // Granted and then stamped with the collection time.
        reward = visitState.GetReward();
        TransactionManager.Give(reward);

        long now = NanoTime.CurrentTime;
        visitState.VisitGiftCollected(now);

        var eventData = EventData.Create(GameEvent.VisitChestCollected, this)
            .Add("resources", reward)
            .Add("time", now);
        eventManager.CallEvent(eventData);
    }
}
