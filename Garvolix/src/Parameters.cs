/*
 * Loads a flat table of game tuning values from JSON and answers typed queries against it. Load
 * prefers a parameters file saved earlier under the app's persistent data folder when both server
 * flags are on, and otherwise falls back to the bundled Config/Parameters text asset. Each parse
 * replaces the top-level key map and resets most of the lazily built formula and condition caches.
 * Getters read one key and return a hard-coded fallback when it is absent, while formula-backed
 * getters decode an interpolation object on first use through FetchFormula and keep it until the
 * next load. UpdateProfiles takes a fresh parameters string, parses it, and only on success
 * replaces the saved file; Hashes reports a hash of the last parsed root under the same
 * "parameters" key that UpdateProfiles reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NanoUtils;
using ELVIVEX;
using UnityEngine;

/// <summary>
/// Holds one parsed parameters document: parameters maps each top-level JSON key to its value node,
/// cache keeps the root node for hashing, and the remaining fields are lazily decoded views of
/// single keys that are meant to be rebuilt after Clear.
/// </summary>
public class Parameters : IGameData {

    /// <summary>
    /// Shared by all instances; the warnings for missing keys in ObjectForKey and DecoderForKey,
    /// and the load results, go through it.
    /// </summary>
    private static readonly NanoLog logger = NanoLog.CreateLogger("Parameters", new Color(0.50f, 0.57f, 0.67f), true);

    // JSON file with parameters overwriting default ones (optional).
    private const string ParametersFilename = "Parameters";

    // Path to JSON file with default parameters.
    private const string AssetsParametersPath = "Config/";

    /// <summary>
    /// Top-level key to value node, filled in document order by LoadFromJson; a key can appear at
    /// most once because Dictionary.Add throws on a repeat.
    /// </summary>
    private readonly Dictionary<string, JSONObject> parameters = new Dictionary<string, JSONObject>();
    /// <summary>
    /// Folder for the server-supplied copy; the file itself is this path plus ParametersFilename.
    /// The path is built once, when the instance is constructed.
    /// </summary>
    private readonly string serverParametersPath = Application.persistentDataPath + "/Parameters/";

    /// <summary>
    /// Root node of the last accepted parse, or null before any load, after Clear, or after
    /// UpdateProfiles; Hashes treats null as a reason to run Load again.
    /// </summary>
    private JSONObject cache;

    /// <summary>
    /// Lazily decoded formulas, most filled by FetchFormula on the first query of their key and set
    /// back to null by Clear. Field names mostly match their JSON keys, but not always:
    /// gemsCostForContractSlot reads gemCostForContractSlot and gemsToCashConversionRateForLevel
    /// reads conversionRateForLevel.
    /// </summary>
    private InterpolatedPoints levelXpForLevel;
    private InterpolatedPoints actionXpForLevel;
    private InterpolatedPoints speedupGemsCostForDuration;
    private InterpolatedPoints taxCashRewardForResidents;
    private InterpolatedPoints taxCashRewardForTourists;
    private InterpolatedPoints questCashRewardForResidents;
    private InterpolatedPoints upgradeableBuildingsLimitForLevel;
    private InterpolatedPoints upgradeableCelebrityBuildingsLimitForLevel;
    private InterpolatedPoints maximumPlotsForLevel;
    private InterpolatedPoints touristsFalloffPercentagePerDay;
    private InterpolatedPoints collectibleCashRewardForCategory;
    private InterpolatedPoints collectibleXpRewardForCategory;
    private InterpolatedPoints gemsCostForContractSlot;
    private InterpolatedPoints gemsToCashConversionRateForLevel;
    private InterpolatedPoints gemsToCashInappConversionRateForLevel;
    private InterpolatedPoints airportOrderLimitForLevel;
    private InterpolatedPoints airportTimedOrderLimitForLevel;
    private InterpolatedPoints airportTouristsForVenueLevel;
    private InterpolatedPoints airportTouristsForCompletedStages;
    private InterpolatedPoints airportRequestFactorForStage;
    private InterpolatedPoints airportRewardFactorForStage;
    private InterpolatedPoints airportOrderLowerSlotLimitForLevel;
    private InterpolatedPoints airportOrderUpperSlotLimitForLevel;
    private InterpolatedPoints airportOrderXpRewardForCategory;
    private InterpolatedPoints airportOrderTouristRewardForCategory;
    private InterpolatedPoints airportOrderStarsRewardForCategory;
    private InterpolatedPoints portOrderLimitForLevel;
    private InterpolatedPoints portOrderLowerSlotLimitForLevel;
    private InterpolatedPoints portOrderUpperSlotLimitForlevel;
    private InterpolatedPoints portOrderXpRewardForCategory;
    private InterpolatedPoints residentialUpgradeLowerSlotLimitForLevel;
    private InterpolatedPoints residentialUpgradeUpperSlotLimitForLevel;
    private InterpolatedPoints gemCostForMarketBuySlot;
    private InterpolatedPoints gemCostForMarketSellSlot;
    private InterpolatedPoints marketAmountForCollectibleCategory;
    private InterpolatedPoints constructionDurationFallback;
    private InterpolatedResources levelUpResourceRewardForLevel;
    /// <summary>
    /// Condition objects decoded on the first check by the two Is...Fulfilled methods and reset by
    /// Clear.
    /// </summary>
    private ConditionDictionary collectibleBuyCondition;
    private ConditionDictionary dailyInAppRewardCondition;

    /// <summary>
    ///     Creates new instance of Parameters Class. Use this constructor when you want to create Parameters
    ///     with default values.
    /// </summary>
    public Parameters() {
    }

    /// <summary>
    /// Picks the source of parameters and loads it, logging a warning rather than throwing when
    /// nothing could be loaded. If neither source yields an accepted parse, the map keeps whatever
    /// the last LoadFromString left in it, which is empty on first load or after a rejected parse.
    /// </summary>
    public void Load() {
        var loaded = false;
        // Both flags must be on for the saved server copy to be considered; otherwise the saved
        // folder is deleted, so a later Load with the flags on finds no file from an earlier
        // session.
        if (GameController.Instance.Config.ServerEnabled && GameController.Instance.Config.ServerProfilesEnabled) {
            // Try to fetch server parameters if available
            var json = NanoUtils.Utility.LoadFile(serverParametersPath + ParametersFilename);
            // An empty string skips parsing and leaves loaded false, which sends control on to the
            // bundled asset below.
            if (json.Length > 0) {
                loaded = LoadFromString(json);
            }
        } else {
            RemoveServerParameters();
        }

        // Also reached when a saved server file exists but is not a non-empty JSON object, so the
        // bundled asset is the fallback in every failing case.
        if (!loaded) {
            var json = NanoUtils.Utility.LoadAssetTextFile(AssetsParametersPath + ParametersFilename);
            if (json.Length > 0) {
                loaded = LoadFromString(json);
            }
        }

        if (!loaded) {
            logger.W("Loading local parameters failed.");
        } else {
            logger.I("Loaded {0} parameters!", parameters.Count);
        }
    }

    /// <summary>
    /// Clear runs before parsing, so a string that fails LoadFromJson's checks leaves the map and
    /// the formula caches empty rather than holding the previous document.
    /// </summary>
    private bool LoadFromString(string parametersJson) {
        Clear();
        var node = new JSONObject(parametersJson);
        return LoadFromJson(node);
    }

    private bool LoadFromJson(JSONObject node) {
        // Only a JSON object with at least one member is accepted; an array, a scalar or {}
        // returns false without setting cache. Keys and values are paired by index from the node's
        // parallel keys and list collections.
        if (node.IsObject && node.Count > 0) {
            cache = node;
            for (var i = 0; i < node.list.Count; i++) {
                parameters.Add(node.keys[i], node.list[i]);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Parses the same bundled asset as the Load fallback, but without consulting or deleting the
    /// saved server file and without logging; the result says whether the parse was accepted.
    /// </summary>
    public bool LoadFromDefaultJson() {
        var json = NanoUtils.Utility.LoadAssetTextFile("Config/Parameters");
        return json.Length > 0 && LoadFromString(json);
    }

    /// <summary>
    /// Resets the map, the cached root and the lazily built objects, so FetchFormula and the
    /// condition checks decode from the new document instead of returning a view of the old one.
    /// </summary>
    private void Clear() {
        parameters.Clear();
        cache = null;
        levelXpForLevel = null;
        actionXpForLevel = null;
        upgradeableCelebrityBuildingsLimitForLevel = null;
        constructionDurationFallback = null;
        speedupGemsCostForDuration = null;
        taxCashRewardForResidents = null;
        taxCashRewardForTourists = null;
        questCashRewardForResidents = null;
        upgradeableBuildingsLimitForLevel = null;
        maximumPlotsForLevel = null;
        touristsFalloffPercentagePerDay = null;
        collectibleCashRewardForCategory = null;
        collectibleXpRewardForCategory = null;
        levelUpResourceRewardForLevel = null;
        gemsCostForContractSlot = null;
        gemCostForMarketBuySlot = null;
        gemCostForMarketSellSlot = null;
        gemsToCashConversionRateForLevel = null;
        gemsToCashInappConversionRateForLevel = null;
        collectibleBuyCondition = null;
        dailyInAppRewardCondition = null;
        airportOrderLimitForLevel = null;
        airportTimedOrderLimitForLevel = null;
        airportTouristsForVenueLevel = null;
        airportTouristsForCompletedStages = null;
        airportRequestFactorForStage = null;
        airportRewardFactorForStage = null;
        airportOrderLowerSlotLimitForLevel = null;
        airportOrderUpperSlotLimitForLevel = null;
        airportOrderXpRewardForCategory = null;
        airportOrderTouristRewardForCategory = null;
        airportOrderStarsRewardForCategory = null;
        portOrderLimitForLevel = null;
        portOrderLowerSlotLimitForLevel = null;
        portOrderUpperSlotLimitForlevel = null;
        portOrderXpRewardForCategory = null;
        residentialUpgradeLowerSlotLimitForLevel = null;
        residentialUpgradeUpperSlotLimitForLevel = null;
    }

    /// <summary>
    /// Static accessor that returns the instance held by GameController, not necessarily the object
    /// it is called through.
    /// </summary>
    public static Parameters Instance {
        get { return GameController.Instance.Parameters; }
    }

    /// <summary>
    /// Each typed getter returns its fallback only when the key is absent; a present key is read
    /// straight from the node's matching field with no type check.
    /// </summary>
    public bool BoolForKey(string key, bool fallback = false) {
        JSONObject value;
        return this.parameters.TryGetValue(key, out value) ? value.b : fallback;
    }

    public int IntForKey(string key, int fallback = 0) {
        JSONObject value;
        return this.parameters.TryGetValue(key, out value) ? (int) value.i : fallback;
    }

    public long LongForKey(string key, long fallback = 0) {
        JSONObject value;
        return this.parameters.TryGetValue(key, out value) ? value.i : fallback;
    }

    public float FloatForKey(string key, float fallback = 0) {
        JSONObject value;
        return this.parameters.TryGetValue(key, out value) ? value.f : fallback;
    }

    public string StringForKey(string key, string fallback = "") {
        JSONObject value;
        return this.parameters.TryGetValue(key, out value) ? value.str : fallback;
    }

    /// <summary>
    /// Returns a new list on every call, empty when the key is absent, so callers may change it
    /// without affecting the stored node.
    /// </summary>
    public List<int> GetIntList(string key) {
        JSONObject holder;
        if (this.parameters.TryGetValue(key, out holder)) {
            return this.ReadIntList(holder, key);
        }

        return new List<int>();
    }

    /// <summary>
    /// Reads the array stored in holder's field named key and truncates each number to int, so 2.9
    /// becomes 2 and -2.9 becomes -2.
    /// </summary>
    private List<int> ReadIntList(JSONObject holder, string key) {
        var list = new List<int>();
        var jsonList = holder.GetField(key);
        for (var i = 0; i < jsonList.Count; i++) {
            list.Add((int) jsonList.list[i].n);
        }

        return list;
    }

    /// <summary>
    /// Builds a fresh dictionary on each call by pairing the stored object's member names with
    /// their values truncated to int; an absent key gives an empty dictionary, and a repeated
    /// member name would make Add throw.
    /// </summary>
    public Dictionary<string, int> GetStringIntDictionary(string key) {
        var d = new Dictionary<string, int>();
        JSONObject holder;
        if (this.parameters.TryGetValue(key, out holder)) {
            for (var i = 0; i < holder.Count; i++) {
                d.Add(holder.keys[i], (int) holder[i].n);
            }
        }

        return d;
    }

    /// <summary>
    /// For each member of the stored object, reads that member's array through ReadIntList, so
    /// {"3": [1, 2]} becomes "3" mapped to the list [1, 2].
    /// </summary>
    public Dictionary<string, List<int>> GetStringToIntListDictionary(string key) {
        var d = new Dictionary<string, List<int>>();
        JSONObject holder;
        if (this.parameters.TryGetValue(key, out holder)) {
            for (var i = 0; i < holder.Count; i++) {
                d.Add(holder.keys[i], this.ReadIntList(holder, holder.keys[i]));
            }
        }

        return d;
    }

    /// <summary>
    /// Same walk as GetStringIntDictionary, but keeps each value's str field.
    /// </summary>
    public Dictionary<string, string> GetStringStringDictionary(string key) {
        var d = new Dictionary<string, string>();
        JSONObject holder;
        if (this.parameters.TryGetValue(key, out holder)) {
            for (var i = 0; i < holder.Count; i++) {
                d.Add(holder.keys[i], holder[i].str);
            }
        }

        return d;
    }

    /// <summary>
    /// Constructs a fresh T and lets it decode itself from the stored node, so each call returns a
    /// new object. A missing key logs a warning and returns default(T), which is null for reference
    /// types such as InterpolatedPoints.
    /// </summary>
    public T ObjectForKey<T>(string key) where T : IDecodable, new() {
        JSONObject value;
        if (this.parameters.TryGetValue(key, out value)) {
            var t = new T();
            t.Decode(new JSONDecoder(value));
            return t;
        }

        logger.W("Failed to locate an object: " + key);
        return default(T);
    }

    /// <summary>
    /// Wraps the stored node in a decoder on each call; the result is null, with a warning, when
    /// the key is absent.
    /// </summary>
    public IDecoder DecoderForKey(string key) {
        JSONObject value;
        if (this.parameters.TryGetValue(key, out value)) {
            return new JSONDecoder(value);
        }

        logger.W("Failed to locate an object: " + key);
        return null;
    }

    public Vector2 Vector2ForKey(string key) {
        JSONObject value = null;
        this.parameters.TryGetValue(key, out value);
        return value.ToVector2();
    }

    public Rect RectForKey(string key) {
        JSONObject value = null;
        this.parameters.TryGetValue(key, out value);
        return value.ToRect();
    }

    public int TimeInBackgroundForGameReload() {
        return this.IntForKey("timeInBackgroundForGameReload", 60);
    }

    /// <summary>
    /// Step lookup over level with 1 passed as the extra argument to GetRoundedStepValue; 60 is
    /// returned only when the constructionDurationFallback key is missing.
    /// </summary>
    public long ConstructionDurationFallback(int level) {
        if (FetchFormula(ref constructionDurationFallback, "constructionDurationFallback")) {
            return constructionDurationFallback.GetRoundedStepValue(level, 1);
        }

        return 60;
    }

    public Rect GridRectangle() {
        return this.RectForKey("gridRectangle");
    }

    /// <summary>
    /// Decodes formula from key on first use and stores it through the ref parameter, so the
    /// caller's field becomes the cache. When the key is missing the field stays null, so every
    /// later call tries again and logs another warning; the return value tells the caller whether
    /// to use the formula or its own fallback.
    /// </summary>
    public bool FetchFormula(ref InterpolatedPoints formula, string key) {
        if (formula == null) {
            formula = ObjectForKey<InterpolatedPoints>(key);
        }

        return formula != null;
    }

    /// <summary>
    /// Same caching pattern for the resource and request-property formula types.
    /// </summary>
    public bool FetchFormula(ref InterpolatedResources formula, string key) {
        if (formula == null) {
            formula = ObjectForKey<InterpolatedResources>(key);
        }

        return formula != null;
    }

    public bool FetchFormula(ref InterpolatedRequestProperties formula, string key) {
        if (formula == null) {
            formula = ObjectForKey<InterpolatedRequestProperties>(key);
        }

        return formula != null;
    }

    /// <summary>
    /// Returns every feature whose unlock level in featureUnlocks is at most level; with unlocks at
    /// 3 and 8, level 5 yields only the first. Names are converted with Feature.None passed as the
    /// fallback argument, and a feature is added once even if two names convert to it.
    /// </summary>
    public List<Feature> GetFeaturesForLevel(int level) {
        var list = this.GetStringIntDictionary("featureUnlocks");
        var features = new List<Feature>();
        foreach (var kp in list) {
            if (kp.Value <= level) {
                var f = NanoUtils.Utility.EnumFromString(kp.Key, Feature.None);
                if (!features.Contains(f)) {
                    features.Add(f);
                }
            }
        }

        return features;
    }

    /// <summary>
    /// Scans featureUnlocks for the first entry converting to feature; when none does, level is set
    /// to 1 and false is returned, so callers should check the result before trusting level.
    /// </summary>
    public bool GetLevelForFeatureIfApplicable(Feature feature, out int level) {
        var list = this.GetStringIntDictionary("featureUnlocks");
        foreach (var kp in list) {
            var f = NanoUtils.Utility.EnumFromString(kp.Key, Feature.None);
            if (f == feature) {
                level = kp.Value;
                return true;
            }
        }

        level = 1;
        return false;
    }

    /// <summary>
    /// Finds the tutorial whose key equals level written as decimal text, so 4 matches "4" but not
    /// "04"; null when no entry matches.
    /// </summary>
    public string GetTutorialForLevel(int level) {
        var list = this.GetStringStringDictionary("tutorialsForLevel");
        var lv = level.ToString();
        foreach (var kp in list) {
            if (kp.Key == lv) {
                return kp.Value;
            }
        }

        return null;
    }

    /// <summary>
    /// Forward lookup of a quest category's advisor; 70000 is returned when the category is not
    /// listed.
    /// </summary>
    public int GetAdvisorForCategory(string category) {
        var d = this.GetStringIntDictionary("questCategoryAdvisors");
        foreach (var kp in d) {
            if (kp.Key == category) {
                return kp.Value;
            }
        }

        return 70000;
    }

    /// <summary>
    /// Reverse lookup returning the first category, in enumeration order, whose advisor equals
    /// advisor, so if two categories share an advisor only one is found; unlisted advisors map to
    /// the Construction category name.
    /// </summary>
    public string GetCategoryForAdvisor(int advisor) {
        var d = this.GetStringIntDictionary("questCategoryAdvisors");
        foreach (var kp in d) {
            if (kp.Value == advisor) {
                return kp.Key;
            }
        }

        return QuestCategory.Construction.ToString();
    }

    /// <summary>
    /// Chooses the diamond or normal table, then returns the id list stored under the level's
    /// decimal text; an unlisted level gives an empty list.
    /// </summary>
    public List<int> GetBusinessBuffIdForLevel(int level, bool forDiamondVariant = false) {
        var key = forDiamondVariant ? "diamondBusinessBuffsForLevel" : "businessBuffsForLevel";
        var list = this.GetStringToIntListDictionary(key);
        var lv = level.ToString();
        foreach (var kp in list) {
            if (kp.Key == lv) {
                return kp.Value;
            }
        }

        return new List<int>();
    }

    /// <summary>
    /// Keeps every BusinessBuffProfile known to GameProfile whose ProfileId is in the id list; the
    /// result follows profile order, not id order, and ids with no matching profile are simply
    /// absent.
    /// </summary>
    public List<BusinessBuffProfile> GetBusinessBuffsForLevel(int level, bool forDiamondVariant = false) {
        var ids = this.GetBusinessBuffIdForLevel(level, forDiamondVariant);
        return GameProfile.Instance.GetAllProfiles<BusinessBuffProfile>().Where(p => ids.Contains(p.ProfileId)).Cast<BusinessBuffProfile>().ToList();
    }

    /// <summary>
    /// The scalar getters from here on each read one key and return their literal fallback when it
    /// is absent; the fallback is not written back, so a later reload can still supply the key.
    /// </summary>
    public int MinimumLevelForFyberVideos() {
        return this.IntForKey("minimumLevelForFyberVideos", 9);
    }

    public int NewUserFyberVideoCooldown() {
        // The fallback expression evaluates to 86400.
        return this.IntForKey("newUserFyberVideoCooldown", 1 * 24 * 60 * 60);
    }

    public int FyberVideoAdViewCooldown() {
        return this.IntForKey("fyberVideoAdViewCooldown", 0);
    }

    public int AppOnBoardMaxAdViewsPerDay() {
        return this.IntForKey("appOnBoardMaxAdViewsPerDay", 1);
    }

    /// <summary>
    /// Uses the decoded object when present; a missing key, already warned by ObjectForKey, gives a
    /// freshly created dictionary instead.
    /// </summary>
    public ResourceDictionary AppOnBoardReward() {
        var reward = this.ObjectForKey<ResourceDictionary>("appOnBoardReward");
        return reward ?? ResourceDictionary.Create(0, 1, 0, 0, 0, 0, null, null);
    }

    /// <summary>
    /// Decodes every entry of commercialMenuRewards, generates a concrete reward for playerLevel
    /// and keeps the entries IsValid accepts. totalChance is the divisor used for rescaling below.
    /// </summary>
    public List<CommercialMenuReward> GetCommercialMenuRewardsForLevel(int playerLevel) {
        var list = new List<CommercialMenuReward>();
        var totalChance = 0d;
        var decoder = this.DecoderForKey("commercialMenuRewards");
        if (decoder != null) {
            for (var i = 0; i < decoder.Count; i++) {
                IDecoder rewardDecoder;
                decoder.Get(i, out rewardDecoder);
                var menuReward = new CommercialMenuReward();
                rewardDecoder.Get("chance", out menuReward.Chance);
                rewardDecoder.Get("minLevel", out menuReward.MinimumLevel);
                var info = new ResourceInfo();
                rewardDecoder.Get("reward", ref info);
                // Added before the IsValid check, so rejected entries still count toward the
                // total.
                totalChance += menuReward.Chance;
                var generator = new CommercialMenuRewardGenerator(info);
                var reward = generator.Generate(playerLevel);
                menuReward.Reward = reward;

                if (menuReward.IsValid(playerLevel)) {
                    list.Add(menuReward);
                }
            }
        }

        var rescaled = new List<CommercialMenuReward>();

        //Rescale chances where summed chances greater than 1 doesn't equal to 100%
        if (Math.Abs(totalChance - 1) > 0.001) {
            foreach (var menuReward in list) {
                var newChance = menuReward.Chance / totalChance;
                var rescaledReward = new CommercialMenuReward() {
                    Chance = newChance,
                    Reward = menuReward.Reward
                };

                rescaled.Add(rescaledReward);
            }
        } else {
            // When the total is within 0.001 of 1, the original entries are returned unchanged,
            // including their MinimumLevel.
            rescaled = list;
        }

        return rescaled;
    }

    /// <summary>
    /// Weighted pick by running sum after sorting by ascending chance. Example: chances 0.2, 0.3
    /// and 0.5 give running sums 0.2, 0.5 and 1.0, so a roll of 0.45 picks the second entry.
    /// </summary>
    public CommercialMenuReward GetRandomCommercialMenuRewardForLevel(int playerLevel) {
        var rewards = this.GetCommercialMenuRewardsForLevel(playerLevel);

        Comparison<CommercialMenuReward> comparer = (a, b) => a.Chance.CompareTo(b.Chance);
        rewards.Sort(comparer);
        // The float overload of Random.Range can return both 0 and 1.
        var randomRoll = UnityEngine.Random.Range(0f, 1f);
        var chance = 0d;
        for (var i = 0; i < rewards.Count; i++) {
            var menuReward = rewards[i];
            chance += menuReward.Chance;
            if (randomRoll < chance) {
                return menuReward;
            }
        }

        // Reached when the roll is not below the final running sum, as with a roll of 1 or chances
        // summing below 1; it then returns the lowest-chance entry, or null for an empty list.
        return rewards.FirstOrDefault();
    }

    public ResourceDictionary GetDailyRewardFallback() {
        var reward = this.ObjectForKey<ResourceDictionary>("dailyRewardFallback");
        return reward ?? ResourceDictionary.Create(0, 1, 0, 0, 0, 0, null, null);
    }

    public float FyberInterstitialDelay() {
        return this.FloatForKey("fyberInterstitialDelay", 7);
    }

    public int GetDailyRewardCycleNumber() {
        return this.IntForKey("dailyRewardCycleNumber", 10);
    }

    public int GetCityNameCharacterLimit() {
        return this.IntForKey("cityNameCharacterLimit", 15);
    }

    public int GetCityNameLowerCharacterLimit() {
        return this.IntForKey("cityNameLowerCharacterLimit", 4);
    }

    public long MarketWaitingTime() {
        return this.LongForKey("marketWaitingTime", 300);
    }

    public int MarketMaxAmountOfBuyOffers() {
        return this.IntForKey("marketMaxAmountOfBuyOffers", 8);
    }

    public int MarketMaxAmountOfSellOffers() {
        return this.IntForKey("marketMaxAmountOfSellOffers", 12);
    }

    public int MarketMaxSellAmount() {
        return this.IntForKey("marketMaxSellAmount", 5);
    }

    public float MarketMinSellPercentage() {
        return this.FloatForKey("marketMinSellPercentage", 0.8f);
    }

    public float MarketMaxSellPercentage() {
        return this.FloatForKey("marketMaxSellPercentage", 1.2f);
    }

    public float MarketSellPercentageStep() {
        return this.FloatForKey("marketSellPercentageStep", 0.05f);
    }

    public int MarketTokenAppearanceFactor() {
        return this.IntForKey("marketTokenAppearanceFactor", 10);
    }

    /// <summary>
    /// Linear cost: the base of 5 used when the key is absent, times an amount of 3, gives 15.
    /// </summary>
    public int MarketQuickSellCost(int amount) {
        return this.IntForKey("marketQuickSellBaseCost", 5) * amount;
    }

    public int StartingCityStatus() {
        return this.IntForKey("firstCityStatus", 63000);
    }

    public int StartingStorageLevel() {
        return this.IntForKey("firstStorageLevel", 62000);
    }

    public int GetRejectedRequestsLimit() {
        return this.IntForKey("rejectedRequestsLimit", 5);
    }

    public int DailyInAppRewardGems() {
        return this.IntForKey("dailyInAppRewardGems", 1);
    }

    public int DailyInAppRewardHours() {
        return this.IntForKey("dailyInAppRewardHours", 8);
    }

    public int FacebookLikeUsPopupMinLevel() {
        return this.IntForKey("facebookLikeUsPopupMinLevel", 6);
    }

    public string FacebookLikeUrl() {
        return this.StringForKey("facebookLikeUrl", "https://social.example/fanpage/");
    }

    public int VerificationAttempts() {
        return this.IntForKey("verificationAttempts", 3);
    }

    /// <summary>
    /// Weighted pick of a multiplier whose keys are float strings and whose values are integer
    /// weights; an empty or absent table returns 1.
    /// </summary>
    public float GetRandomMarketModifier() {
        var modifiers = this.GetStringIntDictionary("marketModifierChances");
        if (modifiers != null) {
            var totalWeight = 0;
            foreach (var kv in modifiers) {
                totalWeight += kv.Value;
            }

            // The int overload of Random.Range excludes its upper bound, so randomValue runs from
            // 0 to totalWeight inclusive.
            var randomValue = UnityEngine.Random.Range(0, totalWeight + 1);

            totalWeight = 0;
            // Walks running weights in enumeration order and returns the first key whose total
            // reaches randomValue. Example: {"0.8":1,"1":2,"1.2":1} totals 4; values 0 and 1 pick
            // 0.8, 2 and 3 pick 1, and 4 picks 1.2, so the first entry gets one extra outcome. A
            // key that fails invariant-culture parsing is passed over and the next key is tried.
            foreach (var kv in modifiers) {
                totalWeight += kv.Value;
                if (randomValue <= totalWeight) {
                    float modifier;
                    if (float.TryParse(kv.Key, NumberStyles.Float, CultureInfo.InvariantCulture, out modifier)) {
                        return modifier;
                    }
                }
            }
        }

        return 1.0f;
    }

    /// <summary>
    /// Same running-weight pick over the category's table, returning the chosen amount, or 1 when
    /// the category has no entry.
    /// </summary>
    public int GetMarketAmountForCollectibleCategory(int category) {
        var parametersDecoder = this.DecoderForKey("marketAmountForCollectibleCategory");
        IDecoder categoryDecoder;
        parametersDecoder.Get(category.ToString(), out categoryDecoder);
        if (categoryDecoder != null) {
            int totalWeight = 0;
            var possibleAmounts = new Dictionary<int, int>();
            for (int i = 0; i < categoryDecoder.Count; i++) {
                string key;
                int weight;
                categoryDecoder.GetKey(i, out key);
                categoryDecoder.Get(i, out weight);
                totalWeight += weight;

                // int.Parse throws FormatException on a key that is not an integer, and a repeated
                // amount would make Add throw.
                possibleAmounts.Add(int.Parse(key), weight);
            }

            // Range 0 to totalWeight inclusive, as in GetRandomMarketModifier, so the first amount
            // again gets one extra outcome.
            var randomValue = UnityEngine.Random.Range(0, totalWeight + 1);

            totalWeight = 0;
            foreach (var kv in possibleAmounts) {
                totalWeight += kv.Value;
                if (randomValue <= totalWeight) {
                    return kv.Key;
                }
            }
        }

        return 1;
    }

    public float TaxesAvailabilityPercentage() {
        return this.FloatForKey("taxesAvailabilityPercentage", 0.2f);
    }

    public long DailyCityEventLimit() {
        return this.LongForKey("dailyCityEventLimit", 2);
    }

    public long CityEventTimeout() {
        return this.LongForKey("cityEventTimeout", 86400);
    }

    public long CityEventCooldown() {
        return this.LongForKey("cityEventCooldown", 86400);
    }

    public float CityEventResultDelay() {
        return this.FloatForKey("cityEventResultDelay", 5);
    }

    public int MaximumCityEvents() {
        return this.IntForKey("maximumCityEvents", 1);
    }

    public int OutgoingSpeedupLimit() {
        return this.IntForKey("outgoingSpeedupLimit", 3);
    }

    public int IncomingSpeedupLimit() {
        return this.IntForKey("incomingSpeedupLimit", 10);
    }

    /// <summary>
    /// TryGetValue leaves requirement at 0 when the rank is unlisted, so 0 is the implicit
    /// fallback.
    /// </summary>
    public int GetRequirementForWealthRank(int rank) {
        int requirement;
        var wealthRankRequirements = this.GetStringIntDictionary("wealthRankRequirements");
        wealthRankRequirements.TryGetValue(rank.ToString(), out requirement);
        return requirement;
    }

    /// <summary>
    /// Unmapped ids are returned unchanged.
    /// </summary>
    public int GetMaxLevelBuildingForBaseBuilding(int baseBuildingId) {
        int buildingId;
        var maxLevelBuildings = this.GetStringIntDictionary("maxLevelBuildings");

        if (maxLevelBuildings.TryGetValue(baseBuildingId.ToString(), out buildingId)) {
            return buildingId;
        }

        return baseBuildingId;
    }

    /// <summary>
    /// Decoded once per document and cached in a field that Clear resets; IsFulfilled is evaluated
    /// anew on each call.
    /// </summary>
    public bool IsCollectibleBuyConditionFulfilled() {
        if (this.collectibleBuyCondition == null) {
            this.collectibleBuyCondition = this.ObjectForKey<ConditionDictionary>("collectibleBuyCondition");
        }

        return this.collectibleBuyCondition.IsFulfilled();
    }

    public bool IsDailyInAppRewardConditionFulfilled() {
        if (this.dailyInAppRewardCondition == null) {
            this.dailyInAppRewardCondition = this.ObjectForKey<ConditionDictionary>("dailyInAppRewardCondition");
        }

        return this.dailyInAppRewardCondition.IsFulfilled();
    }

    public int MoodletAppearanceLimit() {
        return this.IntForKey("moodletAppearanceLimit", 5);
    }

    public int MoodletAppearanceDelay() {
        return this.IntForKey("moodletAppearanceDelay", 24 * 60 * 60);
    }

    public int GetManagerUnlockBuildingLevel() {
        return this.IntForKey("managerUnlockBuildingLevel", 2);
    }

    public int GetBaseTouristLimit() {
        return this.IntForKey("baseTouristLimit");
    }

    public float GetRankFetchDelay() {
        return this.FloatForKey("rankFetchDelay", 6f);
    }

    public float GetRankFetchPause() {
        return this.FloatForKey("rankFetchPause", 120f);
    }

    public float GetRankFetchFailedPause() {
        return this.FloatForKey("rankFetchFailedPause", 30f);
    }

    public int GetDefaultMoodletId() {
        return this.IntForKey("defaultMoodletId", 170026);
    }

    /// <summary>
    /// The fallback is a dictionary created with a cash amount of 1000 only.
    /// </summary>
    public ResourceDictionary GetBuildingSellValue() {
        var sellValue = this.ObjectForKey<ResourceDictionary>("buildingSellValue");
        return sellValue ?? ResourceDictionary.Create(cash: 1000);
    }

    public int GetPortOrderGoldLevelRequirement() {
        return this.IntForKey("portOrderGoldLevelRequirement", 7);
    }

    public int GetPortOrderGoldPeriodLowerLimit() {
        return this.IntForKey("portOrderGoldPeriodLowerLimit", 5);
    }

    public int GetPortOrderGoldPeriodUpperLimit() {
        return this.IntForKey("portOrderGoldPeriodUpperLimit", 10);
    }

    public int GetPortOrderTokenLevelRequirement() {
        return this.IntForKey("portOrderTokenLevelRequirement", 7);
    }

    public int GetPortOrderTokenPeriodLowerLimit() {
        return this.IntForKey("portOrderTokenPeriodLowerLimit", 8);
    }

    public int GetPortOrderTokenPeriodUpperLimit() {
        return this.IntForKey("portOrderTokenPeriodUpperLimit", 10);
    }

    public int GetMarketRefreshSpeedupGemsCost() {
        return this.IntForKey("marketRefreshSpeedupGemsCost", 5);
    }

    public int GetPortOrderShuffleTime() {
        return this.IntForKey("portOrderShuffleDuration", 900);
    }

    public int GetTimeBetweenTouristTax() {
        return this.IntForKey("timeBetweenTouristTax", 14400);
    }

    public int GetTimeBetweenResidentTax() {
        return this.IntForKey("timeBetweenResidentTax", 14400);
    }

    public int GetManagerBusinessBuff() {
        return this.IntForKey("managerBusinessBuff", 210000);
    }

    /// <summary>
    /// Shared shape of the formula getters below: FetchFormula loads and caches the curve, and the
    /// getter's own constant is returned only while the key is missing.
    /// </summary>
    public int GetSpeedupGemsCostForDuration(float duration) {
        if (FetchFormula(ref speedupGemsCostForDuration, "speedupGemsCostForDuration")) {
            return speedupGemsCostForDuration.GetRoundedValue(duration);
        }

        return 0;
    }

    public int GetTaxCashRewardForResidents(float residents) {
        if (FetchFormula(ref taxCashRewardForResidents, "taxCashRewardForResidents")) {
            return taxCashRewardForResidents.GetRoundedValue(residents);
        }

        return 0;
    }

    public int GetTaxCashRewardForTourists(float tourists) {
        if (FetchFormula(ref taxCashRewardForTourists, "taxCashRewardForTourists")) {
            return taxCashRewardForTourists.GetRoundedValue(tourists);
        }

        return 0;
    }

    public int GetQuestCashRewardForResidents(float residents) {
        if (FetchFormula(ref questCashRewardForResidents, "questCashRewardForResidents")) {
            // Passes 50 as the second argument to GetRoundedValue, unlike the tax getters above.
            return questCashRewardForResidents.GetRoundedValue(residents, 50);
        }

        return 0;
    }

    /// <summary>
    /// Returns 100 when levelXpForLevel is missing.
    /// </summary>
    public int GetExperienceForLevelSingle(int level) {
        if (FetchFormula(ref levelXpForLevel, "levelXpForLevel")) {
            return levelXpForLevel.GetRoundedValue(level);
        }

        return 100;
    }

    /// <summary>
    /// Scales the level's action XP by weight in tenths and rounds: 40 XP with weight 15 gives 40 *
    /// 15 / 10 = 60, and weight 10 leaves the value unchanged. Without a formula the base stays 0
    /// and so does the result.
    /// </summary>
    public int GetExperienceForAction(int level, int weight) {
        var experienceForAction = 0;
        if (FetchFormula(ref actionXpForLevel, "actionXpForLevel")) {
            experienceForAction = actionXpForLevel.GetRoundedValue(level);
        }

        return Mathf.RoundToInt(experienceForAction * weight / 10f);
    }

    public int GetUpgradeableBuildingsLimit(int level) {
        if (FetchFormula(ref upgradeableBuildingsLimitForLevel, "upgradeableBuildingsLimitForLevel")) {
            return upgradeableBuildingsLimitForLevel.GetRoundedStepValue(level);
        }

        return 0;
    }

    public int GetUpgradeableCelebrityBuildingsLimit(int level) {
        if (FetchFormula(ref upgradeableCelebrityBuildingsLimitForLevel, "upgradeableCelebrityBuildingsLimitForLevel")) {
            return upgradeableCelebrityBuildingsLimitForLevel.GetRoundedStepValue(level);
        }

        return 0;
    }

    /// <summary>
    /// Both bounds default to 1 and are replaced independently, so a document with only one of the
    /// two keys yields a mixed pair.
    /// </summary>
    public Pair<int, int> GetResidentialUpgradeSlotRange(int level) {
        var lower = 1;
        var upper = 1;
        if (FetchFormula(ref residentialUpgradeLowerSlotLimitForLevel, "residentialUpgradeLowerSlotLimitForLevel")) {
            lower = residentialUpgradeLowerSlotLimitForLevel.GetRoundedStepValue(level);
        }

        if (FetchFormula(ref residentialUpgradeUpperSlotLimitForLevel, "residentialUpgradeUpperSlotLimitForLevel")) {
            upper = residentialUpgradeUpperSlotLimitForLevel.GetRoundedStepValue(level);
        }

        return new Pair<int, int>(lower, upper);
    }

    /// <summary>
    /// Offsets both differences by level: lower adds 2 * clamp(level, 2, 52) - 4 and upper adds
    /// twice 2 * min(level, 52) - 4. Example: minDiff 1, maxDiff 3, level 10 gives (17, 35); from
    /// level 52 on the offsets stay at 100 and 200. Only the lower side is clamped from below, so
    /// level 1 gives lower 1 but upper 3 - 4 = -1.
    /// </summary>
    public Pair<int, int> GetResidentialUpgradeValueRange(int minDiff, int maxDiff, int level) {
        return new Pair<int, int>(minDiff + 2 * Mathf.Clamp(level, 2, 52) - 4, maxDiff + (2 * Mathf.Min(level, 52) - 4) * 2);
    }

    /// <summary>
    /// Returns 2 plots when maximumPlotsForLevel is missing.
    /// </summary>
    public int GetMaximumPlotsForLevel(int level) {
        if (FetchFormula(ref maximumPlotsForLevel, "maximumPlotsForLevel")) {
            return maximumPlotsForLevel.GetRoundedStepValue(level);
        }

        return 2;
    }

    /// <summary>
    /// Unrounded step value per day; 0 without a formula.
    /// </summary>
    public float GetTouristsFalloffPercentagePerDay(int day) {
        if (FetchFormula(ref this.touristsFalloffPercentagePerDay, "touristsFalloffPercentagePerDay")) {
            return this.touristsFalloffPercentagePerDay.GetStepValue(day);
        }

        return 0f;
    }

    /// <summary>
    /// Raises population by zoning percent and rounds up: 7 with zoning 10 gives ceil(7.7) = 8, and
    /// zoning 0 leaves 7. Negative zoning lowers it, so 10 with -15 gives ceil(8.5) = 9.
    /// </summary>
    public int CalculatePopulationForZoning(int population, int zoning) {
        return (int) Math.Ceiling(population * (1 + zoning / 100d));
    }

    public int GetCollectibleCashRewardForCategory(int category) {
        if (FetchFormula(ref collectibleCashRewardForCategory, "collectibleCashRewardForCategory")) {
            return collectibleCashRewardForCategory.GetRoundedValue(category);
        }

        return 1;
    }

    public int GetCollectibleXpRewardForCategory(int category) {
        if (FetchFormula(ref collectibleXpRewardForCategory, "collectibleXpRewardForCategory")) {
            return collectibleXpRewardForCategory.GetRoundedValue(category);
        }

        return 0;
    }

    /// <summary>
    /// Passes a list holding only GameResource.Cash to GetValues along with the level; without the
    /// key it returns an empty ResourceInfo.
    /// </summary>
    public ResourceInfo GetLevelUpResourceRewardForLevel(int level) {
        if (FetchFormula(ref levelUpResourceRewardForLevel, "levelUpResourceRewardForLevel")) {
            return levelUpResourceRewardForLevel.GetValues(level, new List<GameResource> {GameResource.Cash});
        }

        return new ResourceInfo();
    }

    /// <summary>
    /// Reads the gemCostForContractSlot key into gemsCostForContractSlot; 5 gems without it.
    /// </summary>
    public int GetGemCostForContractSlot(int slotIndex) {
        if (FetchFormula(ref gemsCostForContractSlot, "gemCostForContractSlot")) {
            return gemsCostForContractSlot.GetRoundedStepValue(slotIndex);
        }

        return 5;
    }

    /// <summary>
    /// Any type other than Sequential reads the simultaneous table. The slot index is looked up as
    /// decimal text, and an absent table or slot gives a cost of 5 gems.
    /// </summary>
    public ResourceDictionary GetUnlockCostForContractSlot(ContractType type, int slotIndex) {
        var key = type == ContractType.Sequential ? "unlockCostForSequentialContractSlot" : "unlockCostForSimultaneousContractSlot";
        var decoder = this.DecoderForKey(key);
        if (decoder != null) {
            ResourceDictionary val = null;
            if (decoder.Get(slotIndex.ToString(), ref val)) {
                return val;
            }
        }

        return ResourceDictionary.Create(gems: 5);
    }

    /// <summary>
    /// -1 is the fallback for both market slot costs when their formula is missing, unlike the
    /// positive fallbacks elsewhere.
    /// </summary>
    public int GetGemCostForMarketSellSlot(int slotIndex) {
        if (FetchFormula(ref gemCostForMarketSellSlot, "gemCostForMarketSellSlot")) {
            return gemCostForMarketSellSlot.GetRoundedStepValue(slotIndex);
        }

        return -1;
    }

    public int GetGemCostForMarketBuySlot(int slotIndex) {
        if (FetchFormula(ref gemCostForMarketBuySlot, "gemCostForMarketBuySlot")) {
            return gemCostForMarketBuySlot.GetRoundedStepValue(slotIndex);
        }

        return -1;
    }

    /// <summary>
    /// Finds the entry for the formatted modifier in marketSellTimeProperties and returns
    /// Distribution.GetTriangularDistributionValue of its min, max and mid, truncated to long; each
    /// missing bound reads as 0, and 600 is returned when no key matches.
    /// </summary>
    public long GetMarketSellTime(float modifier) {
        // The modifier is formatted with at most two decimals to match the table keys. For
        // example, 1.2f gives "1.2" and 1f gives "1". Formatting uses the invariant culture.
        var key = modifier.ToString("0.##", CultureInfo.InvariantCulture);
        var decoder = this.DecoderForKey("marketSellTimeProperties");
        // Linear scan comparing keys as strings, so a table key written "1.20" would not match
        // 1.2f formatted as "1.2".
        for (var i = 0; i < decoder.Count; i++) {
            string itemKey;
            decoder.GetKey(i, out itemKey);
            if (key.Equals(itemKey)) {
                IDecoder modifierDecoder;
                decoder.Get(i, out modifierDecoder);
                if (modifierDecoder != null) {
                    int min;
                    modifierDecoder.Get("min", out min, 0);
                    int max;
                    modifierDecoder.Get("max", out max, 0);
                    int mid;
                    modifierDecoder.Get("mid", out mid, 0);
                    return (long) Distribution.GetTriangularDistributionValue(min, max, mid);
                }
            }
        }

        return 600;
    }

    /// <summary>
    /// resources is null when facebookConnectReward is missing and buildingId is 0 when
    /// facebookConnectBuilding is; the two keys are read independently.
    /// </summary>
    public void GetFacebookConnectReward(out ResourceDictionary resources, out int buildingId) {
        resources = this.ObjectForKey<ResourceDictionary>("facebookConnectReward");
        buildingId = IntForKey("facebookConnectBuilding");
    }

    /// <summary>
    /// Unrounded rate from the conversionRateForLevel key, 100 without it; the in-app variant below
    /// reads inappConversionRateForLevel.
    /// </summary>
    public float GetConversionRateForLevel(int playerLevel) {
        if (FetchFormula(ref gemsToCashConversionRateForLevel, "conversionRateForLevel")) {
            return gemsToCashConversionRateForLevel.GetValue(playerLevel);
        }

        return 100;
    }

    public float GetInappConversionRateForLevel(int playerLevel) {
        if (FetchFormula(ref gemsToCashInappConversionRateForLevel, "inappConversionRateForLevel")) {
            return gemsToCashInappConversionRateForLevel.GetValue(playerLevel);
        }

        return 100;
    }

    /// <summary>
    /// Reassigns decoder to the category's nested node and returns its entry count, 0 if the table
    /// or category is missing.
    /// </summary>
    public int GetMoodletRewardCategoryCount(int category) {
        var decoder = this.DecoderForKey("moodletRewardCategories");
        if (decoder != null) {
            if (decoder.Get(category.ToString(), out decoder)) {
                return decoder.Count;
            }
        }

        return 0;
    }

    /// <summary>
    /// Same descent, then decodes the entry at index; a missing table, category or index gives an
    /// empty ResourceInfo.
    /// </summary>
    public ResourceInfo GetMoodletRewardForCategoryAndIndex(int category, int index) {
        var decoder = this.DecoderForKey("moodletRewardCategories");
        if (decoder != null) {
            if (decoder.Get(category.ToString(), out decoder)) {
                ResourceInfo info = null;
                if (decoder.Get(index, ref info)) {
                    return info;
                }
            }
        }

        return new ResourceInfo();
    }

    /// <summary>
    /// Unlike the moodlet lookup, a missing table or entry yields null rather than an empty
    /// ResourceInfo.
    /// </summary>
    public ResourceInfo GetRemoteSpeedupReward(int relativeIndex) {
        var decoder = this.DecoderForKey("remoteSpeedupRewards");
        if (decoder != null) {
            ResourceInfo info = null;
            if (decoder.Get(relativeIndex.ToString(), ref info)) {
                return info;
            }
        }

        return null;
    }

    /// <summary>
    /// Copies the array into a new list in document order; an absent key gives an empty list, as in
    /// the list getters that follow.
    /// </summary>
    public List<int> GetDefaultFriendStartingContracts() {
        var decoder = this.DecoderForKey("defaultFriendStartingContracts");
        if (decoder != null) {
            var contracts = new List<int>();
            for (var i = 0; i < decoder.Count; i++) {
                int contract;
                decoder.Get(i, out contract);
                contracts.Add(contract);
            }

            return contracts;
        }

        return new List<int>();
    }

    public List<int> GetDefaultFriendRandomContracts() {
        var decoder = this.DecoderForKey("defaultFriendRandomContracts");
        if (decoder != null) {
            var contracts = new List<int>();
            for (var i = 0; i < decoder.Count; i++) {
                int contract;
                decoder.Get(i, out contract);
                contracts.Add(contract);
            }

            return contracts;
        }

        return new List<int>();
    }

    /// <summary>
    /// Reads model names as strings from gpusDisableReflections.
    /// </summary>
    public List<string> GetGPUsWithWonkyReflections() {
        var decoder = this.DecoderForKey("gpusDisableReflections");
        if (decoder != null) {
            var result = new List<string>();
            for (var i = 0; i < decoder.Count; i++) {
                string modelName;
                decoder.Get(i, out modelName);
                result.Add(modelName);
            }

            return result;
        }

        return new List<string>();
    }

    public List<int> GetFallbackFlowOfferRewardBuildings() {
        var decoder = this.DecoderForKey("fallbackFlowOfferRewardBuildings");
        if (decoder != null) {
            var buildingProfileIds = new List<int>();
            for (var i = 0; i < decoder.Count; i++) {
                int profileId;
                decoder.Get(i, out profileId);
                buildingProfileIds.Add(profileId);
            }

            return buildingProfileIds;
        }

        return new List<int>();
    }

    /// <summary>
    /// Levels come back in document order, without sorting or removing repeats.
    /// </summary>
    public List<int> GetRateShowLevels() {
        var decoder = this.DecoderForKey("rateShowLevels");
        if (decoder != null) {
            var levels = new List<int>();
            for (var i = 0; i < decoder.Count; i++) {
                int level;
                decoder.Get(i, out level);
                levels.Add(level);
            }

            return levels;
        }

        return new List<int>();
    }

    /// <summary>
    /// Multiplies a celebrity order's requested amounts at the given stage; 1 without a formula.
    /// </summary>
    public float GetAirportRequestFactor(int stageNumber) {
        if (FetchFormula(ref airportRequestFactorForStage, "airportRequestFactorForStage")) {
            return airportRequestFactorForStage.GetStepValue(stageNumber);
        }

        return 1f;
    }

    /// <summary>
    /// Multiplies a celebrity order's tourist reward at the given stage; 1 without a formula.
    /// </summary>
    public float GetAirportRewardFactor(int stageNumber) {
        if (FetchFormula(ref airportRewardFactorForStage, "airportRewardFactorForStage")) {
            return airportRewardFactorForStage.GetStepValue(stageNumber);
        }

        return 1f;
    }

    /// <summary>
    /// Order limit falls back to 1, while the timed variant below falls back to 0.
    /// </summary>
    public int GetAirportOrderLimit(int playerLevel) {
        if (FetchFormula(ref airportOrderLimitForLevel, "airportOrderLimitForLevel")) {
            return airportOrderLimitForLevel.GetRoundedStepValue(playerLevel);
        }

        return 1;
    }

    public int GetAirportTimedOrderLimit(int playerLevel) {
        if (FetchFormula(ref airportTimedOrderLimitForLevel, "airportTimedOrderLimitForLevel")) {
            return airportTimedOrderLimitForLevel.GetRoundedStepValue(playerLevel);
        }

        return 0;
    }

    public int GetTouristRewardForVenueLevel(int venueLevel) {
        if (FetchFormula(ref airportTouristsForVenueLevel, "airportTouristsForVenueLevel")) {
            return airportTouristsForVenueLevel.GetRoundedStepValue(venueLevel);
        }

        return 1;
    }

    /// <summary>
    /// Uses GetRoundedValue rather than the step lookup used for venue level.
    /// </summary>
    public int GetTouristRewardForCompletedStages(int stagesCompleted) {
        if (FetchFormula(ref airportTouristsForCompletedStages, "airportTouristsForCompletedStages")) {
            return airportTouristsForCompletedStages.GetRoundedValue(stagesCompleted);
        }

        return 1;
    }

    /// <summary>
    /// Picks the table entry for the highest numeric key not above level, then returns the id at
    /// index. Example: keys 1, 5 and 10 with level 7 select 5. Keys that do not parse become -1 and
    /// are never chosen; when no key fits, maxKey stays -1 and the lookup of "-1" decides the
    /// result.
    /// </summary>
    public int GetAirportOrderForLevel(int level, int index) {
        var decoder = this.DecoderForKey("airportOrdersForLevel");
        if (decoder != null) {
            var maxKey = -1;
            for (var i = 0; i < decoder.Count; i++) {
                string itemKey;
                decoder.GetKey(i, out itemKey);
                var val = NanoUtils.Utility.ParseInt(itemKey, -1);
                if (val > maxKey && val <= level) {
                    maxKey = val;
                }
            }

            int id;
            // decoder is reassigned to the chosen level's array; the Count check before Get makes
            // an index beyond the array return -1 instead of being read.
            if (decoder.Get(maxKey.ToString(), out decoder) && decoder.Count > index && decoder.Get(index, out id)) {
                return id;
            }
        }

        return -1;
    }

    /// <summary>
    /// Same floor-key selection as GetAirportOrderForLevel, but the index wraps around the chosen
    /// array.
    /// </summary>
    public int GetAirportTimedOrderForLevel(int level, int index) {
        var decoder = this.DecoderForKey("airportTimedOrdersForLevel");
        if (decoder != null) {
            var maxKey = -1;
            for (var i = 0; i < decoder.Count; i++) {
                string itemKey;
                decoder.GetKey(i, out itemKey);
                var val = NanoUtils.Utility.ParseInt(itemKey, -1);
                if (val > maxKey && val <= level) {
                    maxKey = val;
                }
            }

            if (decoder.Get(maxKey.ToString(), out decoder)) {
                int id;
                // Wraps the index: with 3 ids, index 4 reads the id at 1.
                if (decoder.Get(index % decoder.Count, out id)) {
                    return id;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Exact key match only, unlike the floor lookup: with keys 1 and 5, level 3 returns false.
    /// </summary>
    public bool GetAirportOrderLevelExists(int level) {
        var decoder = this.DecoderForKey("airportOrdersForLevel");
        return decoder != null && decoder.Get(level.ToString(), out decoder);
    }

    public bool GetAirportTimedOrderLevelExists(int level) {
        var decoder = this.DecoderForKey("airportTimedOrdersForLevel");
        return decoder != null && decoder.Get(level.ToString(), out decoder);
    }

    public int GetAirportLowerSlotLimitForLevel(int playerLevel) {
        if (FetchFormula(ref airportOrderLowerSlotLimitForLevel, "airportOrderLowerSlotLimitForLevel")) {
            return airportOrderLowerSlotLimitForLevel.GetRoundedStepValue(playerLevel);
        }

        return 1;
    }

    public int GetAirportUpperSlotLimitForLevel(int playerLevel) {
        if (FetchFormula(ref airportOrderUpperSlotLimitForLevel, "airportOrderUpperSlotLimitForLevel")) {
            return airportOrderUpperSlotLimitForLevel.GetRoundedStepValue(playerLevel);
        }

        return 1;
    }

    public int GetAirportOrderXpRewardForCategory(int category) {
        if (FetchFormula(ref airportOrderXpRewardForCategory, "airportOrderXpRewardForCategory")) {
            return airportOrderXpRewardForCategory.GetRoundedStepValue(category);
        }

        return 0;
    }

    public int GetAirportTouristRewardForCategory(int category) {
        if (FetchFormula(ref airportOrderTouristRewardForCategory, "airportOrderTouristRewardForCategory")) {
            return airportOrderTouristRewardForCategory.GetRoundedStepValue(category);
        }

        return 0;
    }

    /// <summary>
    /// Unrounded step value, unlike the rounded XP and tourist rewards above.
    /// </summary>
    public float GetAirportStarsRewardForCategory(int category) {
        if (FetchFormula(ref airportOrderStarsRewardForCategory, "airportOrderStarsRewardForCategory")) {
            return airportOrderStarsRewardForCategory.GetStepValue(category);
        }

        return 0;
    }

    /// <summary>
    /// Floor-key selection by playerLevel, then descent into the category's object for its lower
    /// and upper amounts; a bound missing inside a found entry reads as 0, while a missing level or
    /// category sets both to 1.
    /// </summary>
    public void GetAirportOrderCollectibleAmountForLevelAndCategory(int category, int playerLevel, out int lower, out int upper) {
        var decoder = this.DecoderForKey("airportOrderCollectibleAmountForLevelAndCategory");
        if (decoder != null) {
            var maxKey = -1;
            for (var i = 0; i < decoder.Count; i++) {
                string itemKey;
                decoder.GetKey(i, out itemKey);
                var val = NanoUtils.Utility.ParseInt(itemKey, -1);
                if (val > maxKey && val <= playerLevel) {
                    maxKey = val;
                }
            }

            if (decoder.Get(maxKey.ToString(), out decoder) && decoder.Get(category.ToString(), out decoder)) {
                decoder.Get("upper", out upper, 0);
                decoder.Get("lower", out lower, 0);
                return;
            }
        }

        upper = 1;
        lower = 1;
    }

    /// <summary>
    /// Rebuilds the dictionary from plotsForBuildings on each call; -1 marks a building with no
    /// plot.
    /// </summary>
    public int GetPlotForCelebrityBuilding(int buildingId) {
        var decoder = this.GetStringIntDictionary("plotsForBuildings");
        if (decoder.ContainsKey(buildingId.ToString())) {
            return decoder[buildingId.ToString()];
        }

        return -1;
    }

    public int GetGoldToCashConversionRate() {
        return this.IntForKey("goldToCashConversionRate", 1000);
    }

    public int GetPortOrderLimitForLevel(int playerLevel) {
        if (FetchFormula(ref portOrderLimitForLevel, "portOrderLimitForLevel")) {
            return portOrderLimitForLevel.GetRoundedStepValue(playerLevel);
        }

        return 1;
    }

    public int GetPortLowerSlotLimitForLevel(int playerLevel) {
        if (FetchFormula(ref portOrderLowerSlotLimitForLevel, "portOrderLowerSlotLimitForLevel")) {
            return portOrderLowerSlotLimitForLevel.GetRoundedStepValue(playerLevel);
        }

        return 1;
    }

    /// <summary>
    /// The field name ends in Forlevel, but the JSON key read is portOrderUpperSlotLimitForLevel.
    /// </summary>
    public int GetPortUpperSlotLimitForLevel(int playerLevel) {
        if (FetchFormula(ref portOrderUpperSlotLimitForlevel, "portOrderUpperSlotLimitForLevel")) {
            return portOrderUpperSlotLimitForlevel.GetRoundedStepValue(playerLevel);
        }

        return 1;
    }

    /// <summary>
    /// Falls back to 1 here, whereas the airport XP reward falls back to 0.
    /// </summary>
    public int GetPortOrderXpRewardForCategory(int category) {
        if (FetchFormula(ref portOrderXpRewardForCategory, "portOrderXpRewardForCategory")) {
            return portOrderXpRewardForCategory.GetRoundedStepValue(category);
        }

        return 1;
    }

    /// <summary>
    /// Same selection and fallbacks as the airport collectible amounts, over the port table.
    /// </summary>
    public void GetPortOrderCollectibleAmountForLevelAndCategory(int category, int playerLevel, out int lower, out int upper) {
        var decoder = this.DecoderForKey("portOrderCollectibleAmountForLevelAndCategory");
        if (decoder != null) {
            var maxKey = -1;
            for (var i = 0; i < decoder.Count; i++) {
                string itemKey;
                decoder.GetKey(i, out itemKey);
                var val = NanoUtils.Utility.ParseInt(itemKey, -1);
                if (val > maxKey && val <= playerLevel) {
                    maxKey = val;
                }
            }

            if (decoder.Get(maxKey.ToString(), out decoder) && decoder.Get(category.ToString(), out decoder)) {
                decoder.Get("upper", out upper, 0);
                decoder.Get("lower", out lower, 0);
                return;
            }
        }

        upper = 1;
        lower = 1;
    }

    /// <summary>
    /// Floor-key selection and bounds check as in GetAirportOrderForLevel; -1 when no id is found.
    /// </summary>
    public int GetPortOrderForLevel(int level, int index) {
        var decoder = this.DecoderForKey("portOrdersForLevel");
        if (decoder != null) {
            var maxKey = -1;
            for (var i = 0; i < decoder.Count; i++) {
                string itemKey;
                decoder.GetKey(i, out itemKey);
                var val = NanoUtils.Utility.ParseInt(itemKey, -1);
                if (val > maxKey && val <= level) {
                    maxKey = val;
                }
            }

            int id;
            if (decoder.Get(maxKey.ToString(), out decoder) && decoder.Count > index && decoder.Get(index, out id)) {
                return id;
            }
        }

        return -1;
    }

    public bool GetPortOrderLevelExists(int level) {
        var decoder = this.DecoderForKey("portOrdersForLevel");
        return decoder != null && decoder.Get(level.ToString(), out decoder);
    }

    /// <summary>
    ///     Returns residential upgrade cost based on player level, building level and index.
    /// </summary>
    /// <param name="level">Player level.</param>
    /// <param name="buildingLevel">Residential level.</param>
    /// <param name="index">Index of residential upgrade.</param>
    /// <returns></returns>
    public int GetResidentialCostForLevelAndBuildingLevel(int level, int buildingLevel, int index) {
        // Example: tables keyed "1" and "10", player level 12, buildingLevel 3, index 2: table
        // "10" is chosen, its first range containing 3, such as "1-5", is taken, and the third
        // cost in that range's array is returned.
        var decoder = this.DecoderForKey("residentialCostsForLevelAndBuildingLevel");
        if (decoder != null) {
            // Get the latest pricing based on player level.
            var maxKey = -1;
            for (var i = 0; i < decoder.Count; i++) {
                string itemKey;
                decoder.GetKey(i, out itemKey);
                var val = NanoUtils.Utility.ParseInt(itemKey, -1);
                if (val > maxKey && val <= level) {
                    maxKey = val;
                }
            }

            if (decoder.Get(maxKey.ToString(), out decoder)) {
                // Get the next pricing based on building level range.
                for (var i = 0; i < decoder.Count; i++) {
                    string key;
                    decoder.GetKey(i, out key);
                    // Only keys made of two parts around a single '-' count as ranges; bounds are
                    // inclusive and ranges are tried in document order, so the first one
                    // containing buildingLevel wins.
                    var split = key.Split('-');
                    IDecoder valueDecoder;
                    int cost;
                    // Short-circuiting keeps the Get calls from running for ranges that do not
                    // contain buildingLevel; an index beyond the array makes that range fail and
                    // the scan moves on to the next one.
                    if (split.Length == 2 && buildingLevel >= NanoUtils.Utility.ParseInt(split[0]) && buildingLevel <= NanoUtils.Utility.ParseInt(split[1]) && decoder.Get(i, out valueDecoder) && valueDecoder.Count > index && valueDecoder.Get(index, out cost)) {
                        return cost;
                    }
                }
            }
        }

        return -1;
    }

    /// <summary>
    ///     Returns building levels based on player level and building level.
    /// </summary>
    /// <param name="level">Player level.</param>
    /// <param name="buildingLevel">Residential level.</param>
    /// <returns></returns>
    public List<int> GetResidentialCostBuildingLevelGroup(int level, int buildingLevel) {
        // Uses the same floor-key selection and returns every level in the first range containing
        // buildingLevel, so range 6-10 with buildingLevel 7 gives [6, 7, 8, 9, 10]; the list is
        // empty when no range fits.
        var list = new List<int>();
        var decoder = this.DecoderForKey("residentialCostsForLevelAndBuildingLevel");
        if (decoder != null) {
            // Get the latest pricing based on player level.
            var maxKey = -1;
            for (var i = 0; i < decoder.Count; i++) {
                string itemKey;
                decoder.GetKey(i, out itemKey);
                var val = NanoUtils.Utility.ParseInt(itemKey, -1);
                if (val > maxKey && val <= level) {
                    maxKey = val;
                }
            }

            if (decoder.Get(maxKey.ToString(), out decoder)) {
                // Get the next pricing based on building level range.
                for (var i = 0; i < decoder.Count; i++) {
                    string key;
                    decoder.GetKey(i, out key);
                    var split = key.Split('-');
                    if (split.Length == 2 && buildingLevel >= NanoUtils.Utility.ParseInt(split[0]) && buildingLevel <= NanoUtils.Utility.ParseInt(split[1])) {
                        for (var j = NanoUtils.Utility.ParseInt(split[0]); j <= NanoUtils.Utility.ParseInt(split[1]); j++) {
                            list.Add(j);
                        }

                        return list;
                    }
                }
            }
        }

        return list;
    }

    /// <summary>
    ///     Returns group of buildings levels where cost are reset on building upgrade.
    /// </summary>
    /// <param name="level">Player level.</param>
    /// <returns></returns>
    public List<int> GetResidentialCostLevelResetGroup(int level) {
        // Unlike the two methods above, the player level must match a key exactly; every range in
        // that entry is expanded and concatenated, so "1-3" and "4-5" give [1, 2, 3, 4, 5].
        var list = new List<int>();
        var decoder = this.DecoderForKey("residentialCostsForLevelAndBuildingLevel");
        if (decoder != null) {
            if (decoder.Get(level.ToString(), out decoder)) {
                for (var i = 0; i < decoder.Count; i++) {
                    string key;
                    decoder.GetKey(i, out key);
                    var split = key.Split('-');
                    if (split.Length == 2) {
                        for (var j = NanoUtils.Utility.ParseInt(split[0]); j <= NanoUtils.Utility.ParseInt(split[1]); j++) {
                            list.Add(j);
                        }
                    }
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Returns an empty dictionary, or one entry under "parameters" holding GetHash of the cached
    /// root with secretKey. A null cache, as after UpdateProfiles, triggers a full Load first,
    /// which re-reads the files and rebuilds the map and caches.
    /// </summary>
    public Dictionary<string, string> Hashes(string secretKey) {
        var hashes = new Dictionary<string, string>();
        if (cache == null) {
            Load();
        }

        if (cache != null) {
            var hash = NanoUtils.Utility.GetHash(cache, secretKey);
            hashes["parameters"] = hash;
        }

        return hashes;
    }

    /// <summary>
    /// Parses the server copy into memory first and touches disk only when it is accepted: the old
    /// folder is deleted, recreated, and the string written verbatim as the new file. A rejected
    /// string leaves the saved file as it was, and a call without "parameters" still clears cache.
    /// </summary>
    public void UpdateProfiles(Dictionary<string, string> profiles) {
        // Store the server parameters on disk, replacing previous ones
        if (profiles.ContainsKey("parameters")) {
            var loaded = LoadFromString(profiles["parameters"]);
            if (loaded) {
                // The folder must exist before WriteAllText runs, since File.WriteAllText does not
                // create missing directories.
                RemoveServerParameters();
                CreateServerParametersDir();
                WriteServerParameters(profiles["parameters"]);
            } else {
                logger.E("Loading server parameters failed.");
            }
        }

        // With cache cleared, the next Hashes call runs Load, which reads back the file just
        // written.
        cache = null; // we don't need this until next run
    }

    private void CreateServerParametersDir() {
        if (!Directory.Exists(this.serverParametersPath)) {
            Directory.CreateDirectory(this.serverParametersPath);
        }
    }

    /// <summary>
    /// Deletes the folder recursively with everything in it; nothing happens if it does not exist.
    /// </summary>
    private void RemoveServerParameters() {
        if (Directory.Exists(this.serverParametersPath)) {
            Directory.Delete(this.serverParametersPath, true);
        }
    }

    /// <summary>
    /// Creates or overwrites the file inside the folder, which the caller creates first.
    /// </summary>
    private void WriteServerParameters(string parametersStr) {
        File.WriteAllText(this.serverParametersPath + ParametersFilename, parametersStr);
    }
}
