/*
 * Holds one city's saved state: its name, status and storage-level profiles, cached resident and
 * tourist counts with their records, per-day tourist arrivals, collectibles, tax timestamps,
 * likes, market offers and one contract list per building object id. Subclasses change the counts
 * through the protected fields and the On...Changed methods, which raise the events and raise the
 * record values when they are exceeded. The tourist total is recomputed from day buckets whose
 * weight falls off with age. Encode and Decode use fixed keys, and Decode ends by adding any
 * market slots that cost no gems.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NanoUtils;
using UnityEngine;

public class CityState : IMultiSerializable
{
    /// <summary>
    /// Contract list capacities the state managers ask for: a business (booster) keeps two
    /// contracts, as GetContracts defaults to.
    /// </summary>
    public static class BusinessType
    {
        public const int Booster = 2;
    }

    public delegate void ResidentsChangedHandler(int diff);
    public delegate void TouristsChangedHandler(int diff);
    public delegate void RecordResidentsChangedHandler(int current, int gain);
    public delegate void RecordTouristsChangedHandler(int current, int gain);
    public delegate void TouristLimitChangedHandler(int current);
    public delegate void CollectibleChangedHandler(int id = 0, int diff = 0);
    public delegate void CollectibleStorageLevelChangedHandler();
    public delegate void CityStatusChangedHandler(CityStatusProfile newLevel);

    public string CityName;

    public event ResidentsChangedHandler ResidentsChanged;
    public event TouristsChangedHandler TouristsChanged;
    public event RecordResidentsChangedHandler RecordResidentsChanged;
    public event RecordTouristsChangedHandler RecordTouristsChanged;
    public event TouristLimitChangedHandler TouristLimitChanged;
    public event CollectibleChangedHandler CollectibleChanged;
    public event CollectibleStorageLevelChangedHandler CollectibleStorageLevelChanged;
    public event CityStatusChangedHandler CityStatusChanged;

    /// <summary>
    /// Only each profile's ProfileId is saved, and Decode looks the profile up again through
    /// GameProfile.
    /// </summary>
    protected CityStatusProfile cityStatus;
    protected CollectibleStorageLevelProfile storageLevel;
    protected int residentsCache;
    /// <summary>
    /// touristsCache and touristLimitCache are not written by Encode, so after Decode they stay
    /// zero until RefreshTouristCache runs or a subclass sets the limit.
    /// </summary>
    protected int touristsCache;
    protected int touristLimitCache;
    /// <summary>
    /// The record values only ever grow: they are raised in OnResidentsChanged and
    /// CheckRecordTourists when the current value passes them.
    /// </summary>
    protected int recordResidents;
    protected int recordTourists;

    /// <summary>
    /// The key is a day index (time divided by NanoTime.SecondsInADay) and the value is the number
    /// of tourists added during that day.
    /// </summary>
    protected Dictionary<int, int> touristBuckets = new Dictionary<int, int>();
    protected Dictionary<int, int> collectibles = new Dictionary<int, int>();

    protected long lastTimeTouristTaxCollected;
    protected long lastTimeResidentTaxCollected;

    public long LastPopulationSampleTime;

    public List<int> PopulationTracking = new List<int>();
    public long LastIntroAnimationTime;
    public int NumOfLikes;
    public Dictionary<string, long> LikesSent = new Dictionary<string, long>();
    /// <summary>
    /// Keyed by an int that Encode writes as a string. The dictionary is rebuilt by Decode.
    /// </summary>
    public Dictionary<int, IMarketOffer> MarketSales;
    public List<IMarketOffer> MarketOffers = new List<IMarketOffer>();
    public long MarketLastRefreshed;
    public int MarketBuySlotCount;
    public int MarketSellSlotCount;
    public long LastMoodletStartTime;

    /// <summary>
    /// The key is the building object id. Lists are created on first request by the Get...Contracts
    /// methods and restored by Decode.
    /// </summary>
    private Dictionary<long, ContractList> contracts = new Dictionary<long, ContractList>();
    public CityEventState CityEvents = new CityEventState();

    /// <summary>
    /// Maps a profile's contract type to the factory for its list kind. Any type not listed here
    /// makes GetContracts return null.
    /// </summary>
    private Dictionary<ContractType, Func<int, ContractList>> contractTypeSwitch = new Dictionary<ContractType, Func<int, ContractList>>
    {
        { ContractType.Sequential, CreateSequential },
        { ContractType.Simultaneous, CreateSimultaneous },
    };

    public CityState()
    {
        CityName = "My City";
    }

    public int Residents
    {
        get { return residentsCache; }
    }

    public int Tourists
    {
        get { return touristsCache; }
    }

    public int RecordResidents
    {
        get { return recordResidents; }
    }

    public int RecordTourists
    {
        get { return recordTourists; }
    }

    public int LimitedTourists
    {
        // Caps the tourist count to the range 0 to limit. For example, 120 tourists with a limit
        // of 100 gives 100.
        get { return Mathf.Clamp(touristsCache, 0, touristLimitCache); }
    }

    public int TouristLimit
    {
        get { return touristLimitCache; }
    }

    public Dictionary<long, ContractList> AllContractLists
    {
        get { return contracts; }
    }

    public Dictionary<int, int> Collectibles
    {
        get { return collectibles; }
    }

    /// <summary>
    /// Listeners get the diff first, and then the record is updated. For example, with record 50
    /// and residents now at 65, the gain is 15 and the record becomes 65.
    /// </summary>
    protected void OnResidentsChanged(int diff)
    {
        if (ResidentsChanged != null)
        {
            ResidentsChanged(diff);
        }
        if (Residents > recordResidents)
        {
            int gain = Residents - recordResidents;
            recordResidents = Residents;
            if (RecordResidentsChanged != null)
            {
                RecordResidentsChanged(recordResidents, gain);
            }
        }
    }

    protected void OnTouristsChanged(int diff)
    {
        if (TouristsChanged != null)
        {
            TouristsChanged(diff);
        }
        // Both a tourist change and a limit change can raise the capped count, so both paths check
        // the record.
        CheckRecordTourists ();
    }

    protected void OnCollectiblesChanged(int id, int diff)
    {
        if (CollectibleChanged != null)
        {
            CollectibleChanged(id, diff);
        }
    }

    protected void OnTouristLimitChanged(int current)
    {
        if (TouristLimitChanged != null)
        {
            TouristLimitChanged(current);
        }
        CheckRecordTourists ();
    }

    public int GetCollectibleAmount(int id)
    {
        int amount;
        // An id that is not present leaves amount at its default of 0.
        collectibles.TryGetValue(id, out amount);
        return amount;
    }

    public CollectibleStorageLevelProfile StorageLevel
    {
        get { return storageLevel; }
        set
        {
            storageLevel = value;
            if (CollectibleStorageLevelChanged != null)
            {
                CollectibleStorageLevelChanged();
            }
        }
    }

    public CityStatusProfile CityStatus
    {
        get { return cityStatus; }
        set
        {
            cityStatus = value;
            if (CityStatusChanged != null)
            {
                CityStatusChanged(cityStatus);
            }
        }
    }

    public int GetTotalTourists(long time)
    {
        // The current day index is used to age every bucket. For example, a bucket from day 10
        // read on day 13 has age 3 and adds floor(value × falloff(3)).
        int currentBucket = (int)(time / NanoTime.SecondsInADay);
        int result = 0;
        foreach (KeyValuePair<int, int> pair in touristBuckets)
        {
            int age = currentBucket - pair.Key;
            // Buckets older than seven days are ignored. A bucket newer than the given time has a
            // negative age, which also passes this check and is passed to the falloff lookup.
            if (age <= 7)
            {
                result += Mathf.FloorToInt(pair.Value * Parameters.Instance.GetTouristsFalloffPercentagePerDay(age));
            }
        }

        return result;
    }

    public List<int> GetTotalTouristsForThePastWeek()
    {
        List<int> result = new List<int>();
        // Produces eight totals, oldest first: index 0 is seven days ago and the last entry is
        // now.
        for (int i = 7; i >= 0; i--)
        {
            result.Add(GetTotalTourists(NanoTime.CurrentTime - (NanoTime.SecondsInADay * i)));
        }
        return result;
    }

    void CheckRecordTourists()
    {
        // Uses the capped LimitedTourists, so a record is never set above the limit that applied
        // at that moment.
        if (LimitedTourists > recordTourists)
        {
            int gain = LimitedTourists - recordTourists;
            recordTourists = LimitedTourists;
            if (RecordTouristsChanged != null)
            {
                RecordTouristsChanged(recordTourists, gain);
            }
        }
    }

    public bool IsMoodletTimeCorrect(double time)
    {
        // True once more than MoodletAppearanceDelay has passed since LastMoodletStartTime.
        return (NanoTime.CurrentTime - LastMoodletStartTime) > Parameters.Instance.MoodletAppearanceDelay();
    }

    public void RefreshTouristCache()
    {
        int oldAmount = touristsCache;
        touristsCache = GetTotalTourists(NanoTime.CurrentTime);
        // Listeners get the new total minus the old one, which can be negative when buckets age
        // out.
        OnTouristsChanged(touristsCache - oldAmount);
    }

    public static bool IsNameValid(string input, ref string errorMessage)
    {
        if (string.IsNullOrEmpty(input))
        {
            // Empty input fails with an empty message, unlike the other failures.
            errorMessage = string.Empty;
            return false;
        }

        int cityNameMinCharacters = Parameters.Instance.GetCityNameLowerCharacterLimit();
        int cityNameMaxCharacters = Parameters.Instance.GetCityNameCharacterLimit();
        if (input.Length < cityNameMinCharacters || input.Length > cityNameMaxCharacters)
        {
            errorMessage = string.Format("Please use between {0} and {1} characters!", cityNameMinCharacters, cityNameMaxCharacters);
            return false;
        }

        // This pattern is unanchored and only needs one ASCII letter somewhere. The next pattern
        // is anchored and requires every character to be a letter, a digit, an underscore, !, #,
        // +, a space or a hyphen. For example, "123" fails here and "Ab@" fails the next check.
        if (!Regex.IsMatch(input, "[a-zA-Z]+"))
        {
            errorMessage = "Please use at least one latin character!";
            return false;
        }

        if (!Regex.IsMatch(input, "^[a-zA-Z0-9_!#+ -]+$"))
        {
            errorMessage = "Please use only allowed characters!";
            return false;
        }

        return true;
    }

    public static char IsValidNameCharacter(string text, int charindex, char addedchar)
    {
        // Returns the added character if it belongs to the same set as IsNameValid's anchored
        // pattern, and '\0' otherwise.
        bool isValid = Regex.IsMatch(addedchar.ToString(), "[a-zA-Z0-9_!#+ -]{1}");
        return isValid ? addedchar : '\0';
    }

    public bool IsTouristTaxCollectable
    {
        get
        {
            // Both must hold: the configured interval has passed since the last collection, and
            // TransactionManager reports positive cash for the span since then.
            return lastTimeTouristTaxCollected < (NanoTime.CurrentTime - Parameters.Instance.GetTimeBetweenTouristTax())
                && TransactionManager.Instance.GetTotalTouristTax(lastTimeTouristTaxCollected, NanoTime.CurrentTime).Cash > 0;
        }
    }
    public bool IsResidentsTaxCollectable
    {
        get
        {
            return lastTimeResidentTaxCollected < (NanoTime.CurrentTime - Parameters.Instance.GetTimeBetweenResidentTax())
                && TransactionManager.Instance.GetResidentTax(lastTimeResidentTaxCollected, NanoTime.CurrentTime).Cash > 0;
        }
    }

    public void MarkTouristTaxGenerated(long time)
    {
        // Only stores the timestamp. IsTouristTaxCollectable then measures the interval and the
        // tax from this value.
        lastTimeTouristTaxCollected = time;
    }

    public void MarkResidentTaxCollected(long time)
    {
        lastTimeResidentTaxCollected = time;
    }

    public long GetLastTimeResidentsTaxCollected()
    {
        return lastTimeResidentTaxCollected;
    }

    public long GetLastTimeTouristTaxCollected()
    {
        return lastTimeTouristTaxCollected;
    }

    public bool DidViewIntroAnimationToday()
    {
        // Compares calendar dates rather than elapsed seconds: the current date minus the date of
        // LastIntroAnimationTime. A view earlier today gives 0 days and true, and any view
        // yesterday gives 1 and false.
        DateTime lastTimeViewed = NanoTime.ConvertSecondsToDateTime(NanoTime.CurrentTime).Date;
        DateTime lastViewTime = NanoTime.ConvertSecondsToDateTime(LastIntroAnimationTime).Date;
        int daysAgo = (lastTimeViewed - lastViewTime).Days;
        return daysAgo <= 0;
    }

    public bool IsOverStorageLimitIfAdded(ResourceDictionary resources)
    {
        int addedAmount = resources.NumberOfCollectibles();
        // Adding nothing never counts as over the limit. With a limit of 100 and 95 held, adding 6
        // makes 101 and returns true, while adding 5 returns false.
        return addedAmount > 0 && NumberOfCollectibles() + addedAmount > StorageLevel.Limit;
    }

    public bool IsOverTouristLimit()
    {
        // Uses the uncapped count, and reaching the limit exactly counts as over.
        return Tourists >= TouristLimit;
    }

    public int NumberOfCollectible(int id)
    {
        int amount;
        collectibles.TryGetValue(id, out amount);
        return amount;
    }

    public int NumberOfCollectibles()
    {
        int amount = 0;
        foreach (KeyValuePair<int, int> pair in Collectibles)
        {
            amount += pair.Value;
        }
        return amount;
    }

    void RefreshMarketSlots()
    {
        Parameters parameters = Parameters.Instance;
        // Each slot index with a gem cost of zero that is at or past the current count adds one.
        // For example, with a count of 0 and costs [0, 0, 50], the count becomes 2.
        for (int i = 0; i < parameters.MarketMaxAmountOfBuyOffers(); i++)
        {
            if (parameters.GetGemCostForMarketBuySlot(i) == 0 && i >= MarketBuySlotCount)
            {
                MarketBuySlotCount++;
            }    
        }

        for (int i = 0; i < parameters.MarketMaxAmountOfSellOffers(); i++)
        {
            if (parameters.GetGemCostForMarketSellSlot(i) == 0 && i >= MarketSellSlotCount)
            {
                MarketSellSlotCount++;
            }    
        }
    }

    /// <summary>
    /// Creates a list only when the id has none, so capacity applies only on first creation. An
    /// existing list of either kind is returned unchanged.
    /// </summary>
    public ContractList GetMaterialShopContracts(long objectId, int capacity = 2)
    {
        if (!contracts.ContainsKey(objectId))
        {
            contracts[objectId] = CreateSimultaneous(capacity);
        }
        return contracts[objectId];
    }

    public ContractList GetFactoryContracts(long objectId, int capacity = 2)
    {
        if (!contracts.ContainsKey(objectId))
        {
            contracts[objectId] = CreateSequential(capacity);
        }
        return contracts[objectId];
    }

    public ContractList GetBusinessContracts(long objectId, int capacity = 2)
    {
        if (!contracts.ContainsKey(objectId))
        {
            contracts[objectId] = CreateSequential(capacity);
        }
        return contracts[objectId];
    }

    public string StartContract(BuildingState building, int slot, int contractId, long startTime, List<BusinessBuff> buffs = null)
    {
        // The slot, start time and buffs go straight to the building's list, and the string that
        // AddContract returns is passed back.
        return GetContracts(building).AddContract(contractId, startTime, buffs, slot);
    }

    public ContractList GetContracts(BuildingState building, int capacity = 2)
    {
        if (!contracts.ContainsKey(building.ObjectId))
        {
            // For an unlisted contract type nothing is stored and null is returned, so a later
            // call checks again.
            if (contractTypeSwitch.ContainsKey(building.Profile.ContractType))
            {
                contracts[building.ObjectId] = contractTypeSwitch[building.Profile.ContractType](capacity);
            }
            else
            {
                return null;
            }
        }
        return contracts[building.ObjectId];
    }

    public ContractList GetContracts(long objectId)
    {
        if (contracts.ContainsKey(objectId))
        {
            return contracts[objectId];
        }
        return null;
    }

    public long GetObjectIdForContract(ContractState contract)
    {
        // Linear search over every list. Returns -1 when no list contains the contract.
        foreach (KeyValuePair<long, ContractList> pair in contracts)
	    {
            if (pair.Value.Contains(contract))
	        {
                return pair.Key;
	        }
	    }
        return -1;
    }

    static SimultaneousContractList CreateSimultaneous(int capacity)
    {
        return new SimultaneousContractList() { Capacity = capacity };
    }

    static SequentialContractList CreateSequential(int capacity)
    {
        return new SequentialContractList() { Capacity = capacity };
    }

    #region Saving
    public void Encode(IEncoder coder)
    {
        coder.Add("cityName", CityName);
        // Status and storage level are written as profile ids. Encode reads cityStatus and
        // StorageLevel directly.
        coder.Add("cityStatus", cityStatus.ProfileId);
        coder.Add("storageLevel", StorageLevel.ProfileId);
        coder.Add("touristBuckets", touristBuckets);
        coder.Add("collectibles", collectibles);
        coder.Add("lastTimeTouristTaxCollected", lastTimeTouristTaxCollected);
        coder.Add("lastTimeResidentTaxCollected", lastTimeResidentTaxCollected);
        coder.Add("populationTracking", PopulationTracking);
        coder.Add("lastPopulationSampleTime", LastPopulationSampleTime);
        coder.Add("lastMoodletStartTime", LastMoodletStartTime);
        coder.Add("lastIntroAnimationTime", LastIntroAnimationTime);
        coder.Add("numOfLikes", NumOfLikes);
        coder.Add("residentsCache", residentsCache);
        coder.Add("recordResidents", recordResidents);
        coder.Add("recordTourists", recordTourists);
        // Likes are written as a nested object that maps each key to its time.
        IEncoder likes = coder.CreateObject();
        foreach (KeyValuePair<string, long> pair in LikesSent)
        {
            likes.Add(pair.Key, pair.Value);
        }
        coder.Add("likesSent", likes);
        coder.Add("marketLastRefreshed", MarketLastRefreshed);
        IEncoder marketSales = coder.CreateArray();
        foreach (KeyValuePair<int, IMarketOffer> pair in MarketSales)
        {
            marketSales.Add(pair.Key.ToString(), pair.Value);
        }
        coder.Add("marketSales", marketSales);
        IEncoder marketOffers = coder.CreateArray();
        foreach (IMarketOffer offer in MarketOffers)
        {
            marketOffers.Add(offer);
        }
        coder.Add("marketOffers", marketOffers);
        coder.Add("marketBuySlotCount", MarketBuySlotCount);
        coder.Add("marketSellSlotCount", MarketSellSlotCount);
        coder.Add("cityEvents", CityEvents);

        // Object ids are written as string keys, and Decode parses them back with
        // Utility.ParseInt.
        IEncoder contractsCoder = coder.CreateObject();
        foreach (KeyValuePair<long, ContractList> pair in contracts)
        {
            contractsCoder.Add(pair.Key.ToString(), pair.Value);
        }
        coder.Add("contracts", contractsCoder);
    }

    public bool Decode(IDecoder coder)
    {
        coder.Get("cityName", out CityName, "My City");
        int id;
        // The starting storage level and city status from Parameters are passed as the defaults
        // for the ids.
        if (coder.Get("storageLevel", out id, Parameters.Instance.StartingStorageLevel()))
        {
            storageLevel = GameProfile.Instance.GetProfile<CollectibleStorageLevelProfile>(id);
        }
        int statusId;
        if (coder.Get("cityStatus", out statusId, Parameters.Instance.StartingCityStatus()))
        {
            cityStatus = GameProfile.Instance.GetProfile<CityStatusProfile>(statusId);
        }
        // These locals shadow the fields, so this. is needed for the assignment. A missing entry
        // keeps the current dictionary.
        Dictionary<int, int> touristBuckets;
        if (coder.Get("touristBuckets", out touristBuckets))
        {
            this.touristBuckets = touristBuckets;
        }
        Dictionary<int, int> collectibles;
        if (coder.Get("collectibles", out collectibles))
        {
            this.collectibles = collectibles;
        }
        coder.Get("lastTimeTouristTaxCollected", out lastTimeTouristTaxCollected, 0L);
        coder.Get("lastTimeResidentTaxCollected", out lastTimeResidentTaxCollected, 0L);
        coder.Get("lastMoodletStartTime", out LastMoodletStartTime, 0L);
        List<int> populationTracking; 
        if(coder.Get("populationTracking", out populationTracking))
        {
            PopulationTracking = populationTracking;
        }
        coder.Get("lastPopulationSampleTime", out LastPopulationSampleTime, 0L);
        coder.Get("lastIntroAnimationTime", out LastIntroAnimationTime, 0L);
        coder.Get("numOfLikes", out NumOfLikes, 0);
        coder.Get("residentsCache", out residentsCache, 0);
        coder.Get("recordResidents", out recordResidents, 0);
        coder.Get("recordTourists", out recordTourists, 0);
        IDecoder loadedLikes;
        if (coder.Get("likesSent", out loadedLikes))
        {
            for (int i = 0; i < loadedLikes.Count; i++)
		    {
                string uId;
                long time;
                if (loadedLikes.GetKey(i, out uId) && loadedLikes.Get(uId, out time, 0L))
	            {
                    // Entries are added to the existing LikesSent, and Dictionary.Add throws on a
                    // key that is already present.
                    LikesSent.Add(uId, time);
	            }
		    }
        }
        // Market sales and offers are replaced, not merged. Each entry decodes as an
        // OfflineMarketOffer, and null entries are dropped.
        MarketSales = new Dictionary<int, IMarketOffer>();
        IDecoder savedMarketSales;
        coder.Get("marketSales", out savedMarketSales);
        if (savedMarketSales != null)
        {
            for (int i = 0; i < savedMarketSales.Count; i++)
            {
                string uId;
                savedMarketSales.GetKey(i, out uId);
                OfflineMarketOffer offer = null;
                savedMarketSales.Get<OfflineMarketOffer>(i, ref offer);
                if (offer != null)
                {
                    // int.Parse throws on a key that is not numeric.
                    MarketSales.Add(int.Parse(uId), offer);
                }
            }
        }
        MarketOffers = new List<IMarketOffer>();
        IDecoder savedMarketOffers;
        coder.Get("marketOffers", out savedMarketOffers);
        if (savedMarketOffers != null)
        {
            for (int i = 0; i < savedMarketOffers.Count; i++)
            {
                OfflineMarketOffer offer = null;
                savedMarketOffers.Get<OfflineMarketOffer>(i, ref offer);
                if (offer != null)
                {
                    MarketOffers.Add(offer);
                }
            }
        }
        coder.Get("marketLastRefreshed", out MarketLastRefreshed, 0L);
        coder.Get("marketBuySlotCount", out MarketBuySlotCount, 0);
        coder.Get("marketSellSlotCount", out MarketSellSlotCount, 0);
        coder.Get("cityEvents", ref CityEvents);

        IDecoder decoder;
        if (coder.Get("contracts", out decoder))
        {
            for (int i = 0; i < decoder.Count; i++)
            {
                string key;
                ContractList list = null;
                decoder.GetKey(i, out key);
                decoder.GetNullable(i, ref list);
                int objectId = Utility.ParseInt(key, -1);
                // Keys that parse to zero or below, including the -1 given on a parse failure, are
                // skipped, as are null lists. contracts.Add throws if an id is already present.
                if (objectId > 0 && list != null)
                {
                    contracts.Add(objectId, list);
                }
            }
        }

        // Runs after the saved slot counts are read, so free slots are counted on top of them.
        RefreshMarketSlots();
        return true;
    }
	#endregion
}
