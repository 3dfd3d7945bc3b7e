/*
 * Loads game configuration records, called profiles, from JSON files into one table keyed by id
 * and one list per record type, then answers lookups over them. The constructor registers each
 * file key with a generic pair of loaders. Load clears both tables and runs the file loader for
 * each key: it tries a copy downloaded under the persistent data path first and falls back to the
 * bundled asset text. Each successful type load replaces that type's list, merges records by
 * ProfileId and rebuilds the building-to-contract index. Hashes and UpdateProfiles let a server
 * compare files and replace them; new JSON is loaded into memory, written to disk, and the
 * parsed-file cache is dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using NanoUtils;

/// <summary>
/// Other code reaches this object through Instance, which reads it from GameController.
/// </summary>
public class GameProfile : ELVIVEX.IGameData
{
	/// <summary>
	/// Profile id of the in-app record that GetInAppRelativeDiscount, GetBaseGemsAmountForInApp and
	/// GetStandardInAppGemsPerDollar use as their gems-per-price baseline.
	/// </summary>
	private const int InAppIdGemsOnly = 64006;

	/// <summary>
	/// Holds every loaded record of every type, keyed by ProfileId, so when a later record reuses
	/// an id it takes that slot here.
	/// </summary>
	private readonly Dictionary<int, Profile> profiles = new Dictionary<int, Profile>();
	/// <summary>
	/// Keyed by the full type name from typeof(T).ToString(), which is also the key GetAllProfiles
	/// builds for its lookup.
	/// </summary>
	private readonly Dictionary<string, List<Profile>> profilesForTypes = new Dictionary<string, List<Profile>>();

	/// <summary>
	/// The JSON loader takes a registry key and an already parsed records array, and returns
	/// whether that array was loaded.
	/// </summary>
	private delegate bool LoadProfilesFromJSONDelegate(string profileTypeName, JSONObject profileTypeArray);
	/// <summary>
	/// The file loader takes the registry key, which is also the file name, and returns whether any
	/// source produced records.
	/// </summary>
	private delegate bool LoadProfilesFromFileDelegate(string filename);

	/// <summary>
	/// The one registry that drives Load, Hashes, UpdateProfiles and FilenameOfProfile; each key is
	/// a file name under both profile folders.
	/// </summary>
	private readonly Dictionary<string, GameProfile.ProfilesData> profilesDataDict = new Dictionary<string, GameProfile.ProfilesData> ();

	/// <summary>
	/// Parsed root object of each file read during Load, keyed by file key; it is null before the
	/// first Load and after UpdateProfiles, and Hashes then reads the files again.
	/// </summary>
	private Dictionary<string, JSONObject> cache = null;
	
	/// <summary>
	/// Maps a building profile id to every contract id named by its base list and its upgrades;
	/// GetBuildingsForContract reads it.
	/// </summary>
	private readonly Dictionary<int, List<int>> buildingContractDictionary = new Dictionary<int, List<int>>();
	
	private readonly string assetsProfilesPath = "Profiles/";
	/// <summary>
	/// Downloaded copies live under Unity's writable persistent data path, apart from the assets
	/// folder read through LoadAssetTextFile.
	/// </summary>
	private readonly string serverProfilesPath = Application.persistentDataPath + "/Profiles/";
	private static NanoLog logger = NanoLog.CreateLogger("GameProfile", new Color(0.71f, 1, 0.38f), true);

	private class ProfilesData
	{
		/// <summary>
		/// Ties one registry key to the two generic loaders for its type and to that type's name
		/// string.
		/// </summary>
		public ProfilesData(LoadProfilesFromJSONDelegate jsonDelegate, LoadProfilesFromFileDelegate fileDelegate, string typeName)
		{
			this.FileDelegate = fileDelegate;
			this.JsonDelegate = jsonDelegate;
			this.TypeName = typeName;
		}
		
		public LoadProfilesFromFileDelegate FileDelegate { get; private set; }
		public LoadProfilesFromJSONDelegate JsonDelegate { get; private set; }
		public string TypeName { get; private set; }
	}

	public GameProfile()
	{
		// The registry must be filled before Load, Hashes or UpdateProfiles can do anything, so it
		// is built here.
		InitProfilesData();
	}

	/// <summary>
	/// To add a profile type, add one entry here. The key names the file and is the key of server
	/// updates. The type name must equal typeof(T).ToString() or GetAllProfiles&lt;T&gt; will not
	/// find the list. Clear comes first because Dictionary.Add throws on a duplicate key if this
	/// runs twice.
	/// </summary>
	private void InitProfilesData()
	{
		this.profilesDataDict.Clear();
		this.profilesDataDict.Add("buildings", new ProfilesData(this.LoadProfiles<BuildingProfile>, this.LoadProfilesFile<BuildingProfile>, typeof(BuildingProfile).ToString()));
		this.profilesDataDict.Add("roads", new ProfilesData(this.LoadProfiles<RoadProfile>, this.LoadProfilesFile<RoadProfile>, typeof(RoadProfile).ToString()));
		this.profilesDataDict.Add("color_upgrades", new ProfilesData(this.LoadProfiles<ColorUpgradeProfile>, this.LoadProfilesFile<ColorUpgradeProfile>, typeof(ColorUpgradeProfile).ToString()));
		this.profilesDataDict.Add("addons", new ProfilesData(this.LoadProfiles<AddonUpgradeProfile>, this.LoadProfilesFile<AddonUpgradeProfile>, typeof(AddonUpgradeProfile).ToString()));
		this.profilesDataDict.Add("empty_upgrades", new ProfilesData(this.LoadProfiles<EmptyUpgradeProfile>, this.LoadProfilesFile<EmptyUpgradeProfile>, typeof(EmptyUpgradeProfile).ToString()));
		this.profilesDataDict.Add("traffic_types", new ProfilesData(this.LoadProfiles<TrafficTypeProfile>, this.LoadProfilesFile<TrafficTypeProfile>, typeof(TrafficTypeProfile).ToString()));
		this.profilesDataDict.Add("vehicles", new ProfilesData(this.LoadProfiles<VehicleProfile>, this.LoadProfilesFile<VehicleProfile>, typeof(VehicleProfile).ToString()));
		this.profilesDataDict.Add("vehicle_types", new ProfilesData(this.LoadProfiles<VehicleTypeProfile>, this.LoadProfilesFile<VehicleTypeProfile>, typeof(VehicleTypeProfile).ToString()));
		this.profilesDataDict.Add("extensions", new ProfilesData(this.LoadProfiles<ExtensionProfile>, this.LoadProfilesFile<ExtensionProfile>, typeof(ExtensionProfile).ToString()));
		this.profilesDataDict.Add("dialogues", new ProfilesData(this.LoadProfiles<DialogueProfile>, this.LoadProfilesFile<DialogueProfile>, typeof(DialogueProfile).ToString()));
		this.profilesDataDict.Add("regions", new ProfilesData(this.LoadProfiles<RegionProfile>, this.LoadProfilesFile<RegionProfile>, typeof(RegionProfile).ToString()));
		this.profilesDataDict.Add("contracts", new ProfilesData(this.LoadProfiles<ContractProfile>, this.LoadProfilesFile<ContractProfile>, typeof(ContractProfile).ToString()));
		this.profilesDataDict.Add("quests", new ProfilesData(this.LoadProfiles<QuestProfile>, this.LoadProfilesFile<QuestProfile>, typeof(QuestProfile).ToString()));
		this.profilesDataDict.Add("characters", new ProfilesData(this.LoadProfiles<CharacterProfile>, this.LoadProfilesFile<CharacterProfile>, typeof(CharacterProfile).ToString()));
		this.profilesDataDict.Add("celebrities", new ProfilesData(this.LoadProfiles<CelebrityProfile>, this.LoadProfilesFile<CelebrityProfile>, typeof(CelebrityProfile).ToString()));
		this.profilesDataDict.Add("managers", new ProfilesData(this.LoadProfiles<ManagerProfile>, this.LoadProfilesFile<ManagerProfile>, typeof(ManagerProfile).ToString()));
		this.profilesDataDict.Add("perks", new ProfilesData(this.LoadProfiles<ManagerPerkProfile>, this.LoadProfilesFile<ManagerPerkProfile>, typeof(ManagerPerkProfile).ToString()));
		this.profilesDataDict.Add("collectibles", new ProfilesData(this.LoadProfiles<CollectibleProfile>, this.LoadProfilesFile<CollectibleProfile>, typeof(CollectibleProfile).ToString()));
		this.profilesDataDict.Add("collectible_storage_levels", new ProfilesData(this.LoadProfiles<CollectibleStorageLevelProfile>, this.LoadProfilesFile<CollectibleStorageLevelProfile>, typeof(CollectibleStorageLevelProfile).ToString()));
		this.profilesDataDict.Add("city_levels", new ProfilesData(this.LoadProfiles<CityStatusProfile>, this.LoadProfilesFile<CityStatusProfile>, typeof(CityStatusProfile).ToString()));
		this.profilesDataDict.Add("achievements", new ProfilesData(this.LoadProfiles<AchievementProfile>, this.LoadProfilesFile<AchievementProfile>, typeof(AchievementProfile).ToString()));
		this.profilesDataDict.Add("daily_rewards", new ProfilesData(this.LoadProfiles<DailyRewardProfile>, this.LoadProfilesFile<DailyRewardProfile>, typeof(DailyRewardProfile).ToString()));
		this.profilesDataDict.Add("city_events", new ProfilesData(this.LoadProfiles<CityEventProfile>, this.LoadProfilesFile<CityEventProfile>, typeof(CityEventProfile).ToString()));
		this.profilesDataDict.Add("ships", new ProfilesData(this.LoadProfiles<ShipProfile>, this.LoadProfilesFile<ShipProfile>, typeof(ShipProfile).ToString()));
		this.profilesDataDict.Add("trains", new ProfilesData(this.LoadProfiles<TrainProfile>, this.LoadProfilesFile<TrainProfile>, typeof(TrainProfile).ToString()));
		this.profilesDataDict.Add("moodlets", new ProfilesData(this.LoadProfiles<MoodletProfile>, this.LoadProfilesFile<MoodletProfile>, typeof(MoodletProfile).ToString()));
		this.profilesDataDict.Add("airport_orders", new ProfilesData(this.LoadProfiles<AirportOrderProfile>, this.LoadProfilesFile<AirportOrderProfile>, typeof(AirportOrderProfile).ToString()));
		this.profilesDataDict.Add("port_orders", new ProfilesData(this.LoadProfiles<PortOrderProfile>, this.LoadProfilesFile<PortOrderProfile>, typeof(PortOrderProfile).ToString()));
		this.profilesDataDict.Add("residential_costs", new ProfilesData(this.LoadProfiles<ResidentialCostProfile>, this.LoadProfilesFile<ResidentialCostProfile>, typeof(ResidentialCostProfile).ToString()));
		this.profilesDataDict.Add("clothes", new ProfilesData(this.LoadProfiles<ClothesProfile>, this.LoadProfilesFile<ClothesProfile>, typeof(ClothesProfile).ToString()));
		this.profilesDataDict.Add("outfits", new ProfilesData(this.LoadProfiles<OutfitProfile>, this.LoadProfilesFile<OutfitProfile>, typeof(OutfitProfile).ToString()));
		this.profilesDataDict.Add("skins", new ProfilesData(this.LoadProfiles<SkinProfile>, this.LoadProfilesFile<SkinProfile>, typeof(SkinProfile).ToString()));
		this.profilesDataDict.Add("tans", new ProfilesData(this.LoadProfiles<TanProfile>, this.LoadProfilesFile<TanProfile>, typeof(TanProfile).ToString()));
		this.profilesDataDict.Add("faces", new ProfilesData(this.LoadProfiles<FaceProfile>, this.LoadProfilesFile<FaceProfile>, typeof(FaceProfile).ToString()));
		this.profilesDataDict.Add("inapps", new ProfilesData(this.LoadProfiles<InAppProfile>, this.LoadProfilesFile<InAppProfile>, typeof(InAppProfile).ToString()));
		this.profilesDataDict.Add("flow_offers", new ProfilesData(this.LoadProfiles<FlowOfferProfile>, this.LoadProfilesFile<FlowOfferProfile>, typeof(FlowOfferProfile).ToString()));
		this.profilesDataDict.Add("hr_boosts", new ProfilesData(this.LoadProfiles<HRBoostProfile>, this.LoadProfilesFile<HRBoostProfile>, typeof(HRBoostProfile).ToString()));
		this.profilesDataDict.Add("business_buffs", new ProfilesData(this.LoadProfiles<BusinessBuffProfile>, this.LoadProfilesFile<BusinessBuffProfile>, typeof(BusinessBuffProfile).ToString()));
	}

	#region Data
	/// <summary>
	/// Only usable once GameController.Instance exists and holds this object.
	/// </summary>
	public static GameProfile Instance {
		get { return GameController.Instance.GameProfile; }
	}
	
	/// <summary>
	/// Returns the live dictionary itself, so changes a caller makes alter the loaded data.
	/// </summary>
	public Dictionary<int, Profile> Profiles {
		get { return this.profiles; }
	}
	
	/// <summary>
	/// Returns the live per-type table itself, keyed by type name string.
	/// </summary>
	public Dictionary<string, List<Profile>> ProfileTypes {
		get { return this.profilesForTypes; }
	}
	#endregion

	#region Loading
	/// <summary>
	/// Must run before any lookup. It resets both tables and starts a fresh cache so that Hashes
	/// can reuse the parsed roots, then runs the file loader for each registered key.
	/// </summary>
	public void Load()
	{
		this.profiles.Clear();
		this.profilesForTypes.Clear ();

		this.cache = new Dictionary<string, JSONObject>();
		foreach (var profilesDatum in profilesDataDict) {
			profilesDatum.Value.FileDelegate (profilesDatum.Key);
		}
	}
	
	/// <summary>
	/// Parses the file text and passes the first key and value of the root object to LoadProfiles.
	/// That root key, not the file name, selects the registry entry there, so a file whose root key
	/// is not registered throws a KeyNotFoundException.
	/// </summary>
	private bool LoadProfilesFile<T> (string filename) where T : Profile, new()
	{
		bool ret = false;
		// Server copies are tried only when both config flags are on.
		if (GameController.Instance.Config.ServerEnabled && GameController.Instance.Config.ServerProfilesEnabled) {
			string text = Utility.LoadFile(serverProfilesPath + filename);
			// Empty text skips this source.
			if (text.Length > 0) {
				JSONObject profilesRoot = new JSONObject (text, int.MaxValue, false, false);
				if (profilesRoot.IsObject && profilesRoot.Count > 0) {
					string typeName = profilesRoot.keys[0];
					JSONObject profilesArray = profilesRoot.list[0];
					ret = this.LoadProfiles<T>(typeName, profilesArray);
					if (ret) {
						cache [filename] = profilesRoot;
					} else {
						// A server file whose data does not load as a non-empty array is deleted,
						// so it is not tried again, and the asset copy is used below.
						System.IO.File.Delete (serverProfilesPath + filename);
					}
				}
			}
		}
		else {
			// With server profiles off, the whole download folder is deleted; Load reaches this
			// once per key, and calls after the first find no folder.
			RemoveAllServerProfiles ();
		}

		// Also runs when server loading was on but gave nothing. Unlike the server branch, the
		// asset root is cached even when LoadProfiles returns false.
		if (!ret) {
			string text = Utility.LoadAssetTextFile (assetsProfilesPath + filename);
			if (text.Length > 0) {
				JSONObject profilesRoot = new JSONObject (text, int.MaxValue, false, false);
				if (profilesRoot.IsObject && profilesRoot.Count > 0) {
					string typeName = profilesRoot.keys[0];
					JSONObject profilesArray = profilesRoot.list[0];
					ret = this.LoadProfiles<T>(typeName, profilesArray);
					cache[filename] = profilesRoot;
				} else {
					logger.W("Unable to load any profiles from file: " + filename);
				}
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Needs keyName to be a registry key. A non-array or empty input returns false and leaves that
	/// type's data as it was. Otherwise the type's list is replaced by a new one and each element
	/// is decoded into a new T; elements whose Decode fails are skipped.
	/// </summary>
	private bool LoadProfiles<T>(string keyName, JSONObject profileTypeArray) where T : Profile, new()
	{
		if (profileTypeArray.IsArray && profileTypeArray.Count > 0) {	
			string typeName = this.profilesDataDict[keyName].TypeName;

			profilesForTypes.Remove(typeName);
			this.profilesForTypes.Add(typeName, new List<Profile>());
			foreach (JSONObject profileObject in profileTypeArray.list) {
				T profile = new T();
				
				if (profile.Decode (new JSONDecoder(profileObject))) {
					// The first time an id is seen it goes into both tables.
					if (!this.profiles.ContainsKey(profile.ProfileId)) {
						this.profiles.Add(profile.ProfileId, profile);
						this.profilesForTypes[typeName].Add(profile);
					}
					else {
						// When an id repeats, the newer record wins. For example, an array holding
						// two records with id 7 leaves only the second in this type's list and in
						// Profiles[7].
						this.profilesForTypes[typeName].Remove(this.profiles[profile.ProfileId]);
						this.profiles[profile.ProfileId] = profile;
						this.profilesForTypes[typeName].Add(profile);
					}
				}
			}
			
			// Rebuilt after every successful type load, whatever the type, so the index follows
			// the building list after Load and after server updates.
			this.LoadBuildingContractDict();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Same server-then-asset order and root checks as LoadProfilesFile, but it ignores the config
	/// flags and loads no records; Hashes uses it when no cache exists. It returns null when
	/// neither source yields a non-empty root object.
	/// </summary>
	private JSONObject ReadProfilesJSON(string filename)
	{
		string text = Utility.LoadFile (serverProfilesPath + filename);
		if (text.Length > 0) {
			JSONObject profilesRoot = new JSONObject (text, int.MaxValue, false, false);
			if (profilesRoot.IsObject && profilesRoot.Count > 0) {
				return profilesRoot;
			}
		}
		text = Utility.LoadAssetTextFile (assetsProfilesPath + filename);
		if (text.Length > 0) {
			JSONObject profilesRoot = new JSONObject (text, int.MaxValue, false, false);
			if (profilesRoot.IsObject && profilesRoot.Count > 0) {
				return profilesRoot;
			}
		}

		return null;
	}

	/// <summary>
	/// Each building's list holds its base contract ids followed by one contract id per upgrade, in
	/// upgrade order; repeated ids are kept.
	/// </summary>
	private void LoadBuildingContractDict()
	{
		this.buildingContractDictionary.Clear();
		foreach (var profile in this.GetAllProfiles<BuildingProfile>())
		{
			BuildingProfile buildingProfile = (BuildingProfile)profile;
			List<int> contractIds = new List<int>();
			contractIds.AddRange(buildingProfile.BaseContractIds);
			foreach (LevelObjectProfile.LevelObjectUpgrade upgrade in buildingProfile.Upgrades)
			{
				contractIds.Add(upgrade.Contract);
			}
			
			// The index is rebuilt from the current building records on every call, so changed
			// contracts are picked up after each load.
			if (!this.buildingContractDictionary.ContainsKey(buildingProfile.ProfileId))
			{
				this.buildingContractDictionary.Add(buildingProfile.ProfileId, contractIds);
			}
		}
	}
	
	#endregion

	#region Access

	/// <summary>
	/// An unknown id returns null, since TryGetValue leaves the out value at its default. A known
	/// id whose record is not a T throws InvalidCastException at the cast.
	/// </summary>
	public T GetProfile<T>(int profileId) where T : Profile
	{
		Profile profile;
		this.profiles.TryGetValue(profileId, out profile);
		return (T)profile;
	}
	
	/// <summary>
	/// Keeps the order of profileIds and drops unknown ids; a known id of the wrong type throws
	/// from GetProfile.
	/// </summary>
	public List<T> GetProfiles<T>(List<int> profileIds) where T : Profile
	{
		List<T> profileList = new List<T>();
		for (int i = 0; i < profileIds.Count; i++)
		{
			T profile = this.GetProfile<T>(profileIds[i]);
			if (profile != null)
			{
				profileList.Add(profile);
			}
		}
		
		return profileList;
	}
	
	/// <summary>
	/// Returns the stored list itself, so callers must not modify it. A type that was never loaded
	/// gets a new empty list. The key is the exact name of T, so records of a derived type are not
	/// returned for a base T.
	/// </summary>
	public List<Profile> GetAllProfiles<T>() where T : Profile
	{
		string typeName = typeof(T).ToString();
		
		if (this.profilesForTypes.ContainsKey(typeName))
		{
			return this.profilesForTypes[typeName];
		}
		else
		{
			return new List<Profile>();
		}
	}
	
	/// <summary>
	/// An unknown id gives an empty string rather than null.
	/// </summary>
	public string NameForProfile(int profileId)
	{
		Profile profile;
		if (this.profiles.TryGetValue(profileId, out profile))
		{
			return profile.Name;
		}
		else
		{
			return string.Empty;
		}
	}
	
	/// <summary>
	/// An unknown id gives typeof(Profile) rather than null.
	/// </summary>
	public System.Type TypeOfProfile(int profileId)
	{
		Profile profile;
		if (this.profiles.TryGetValue(profileId, out profile))
		{
			return profile.GetType();
		}
		else
		{
			return typeof(Profile);
		}
	}

	/// <summary>
	/// Reverse lookup from a record's runtime type name to its registry key. It returns null when
	/// the id is unknown or when no entry has that type name.
	/// </summary>
	public string FilenameOfProfile(int profileId)
	{
		string profileTypeName;
		Profile profile;
		if (this.profiles.TryGetValue(profileId, out profile))
		{
			profileTypeName = profile.GetType().ToString();
		}
		else
		{
			return null;
		}

		foreach (var profileDatum in this.profilesDataDict) {
			if (profileDatum.Value.TypeName == profileTypeName) {
				return profileDatum.Key;
			}
		}

		return null;
	}

	/// <summary>
	/// Each listed record is cast to CollectibleProfile; matches keep list order.
	/// </summary>
	public List<CollectibleProfile> GetCollectiblesWithTags(params string[] tags)
	{
		List<CollectibleProfile> collectibles = new List<CollectibleProfile>();
		foreach (CollectibleProfile profile in this.GetAllProfiles<CollectibleProfile>())
		{
			if (profile.ContainsAnyTag(tags))
			{
				collectibles.Add(profile);
			}
		}
		
		return collectibles;
	}

	/// <summary>
	/// A record qualifies when its required level is at most level and it has none of the excluded
	/// tags. For example, at level 5 records needing level 3 or 5 pass the level test and one
	/// needing 6 does not.
	/// </summary>
	public List<CollectibleProfile> GetCollectiblesWithoutTagsForLevel(int level, params string[] tagsToExclude)
	{
		List<CollectibleProfile> collectibles = new List<CollectibleProfile>();
		foreach (Profile profile in this.GetAllProfiles<CollectibleProfile>())
		{
			int requiredLvlAsInt = ((CollectibleProfile)profile).Requirements.GetConditionByType<LevelCondition> (RequirementCondition.RequirementTypeIDs.LEVEL);
			if (requiredLvlAsInt <= level)
			{
				CollectibleProfile cProfile = (CollectibleProfile)profile;
				if (!cProfile.ContainsAnyTag(tagsToExclude))
				{
					collectibles.Add(cProfile);
				}
			}
		}
		
		return collectibles;
	}

	/// <summary>
	/// Same level test as GetCollectiblesWithoutTagsForLevel, but a record is kept when it does
	/// have one of the given tags.
	/// </summary>
	public List<CollectibleProfile> GetCollectiblesWithTagsForLevel(int level, params string[] tagsToInclude)
	{
		List<CollectibleProfile> collectibles = new List<CollectibleProfile>();
		foreach (Profile profile in this.GetAllProfiles<CollectibleProfile>())
		{
			int requiredLvlAsInt = ((CollectibleProfile)profile).Requirements.GetConditionByType<LevelCondition> (RequirementCondition.RequirementTypeIDs.LEVEL);
			if (requiredLvlAsInt <= level)
			{
				CollectibleProfile cProfile = (CollectibleProfile)profile;
				if (cProfile.ContainsAnyTag(tagsToInclude))
				{
					collectibles.Add(cProfile);
				}
			}
		}
		
		return collectibles;
	}
	
	/// <summary>
	/// Returns the first contract, in list order, whose reward collectibles have the id as a key,
	/// or null when none does.
	/// </summary>
	public ContractProfile GetFirstContractForCollectible(int collectible)
	{
		foreach (ContractProfile cProfile in this.GetAllProfiles<ContractProfile>())
		{
			if (cProfile.Reward.Info.Collectibles.ContainsKey(collectible))
			{
				return cProfile;
			}
		}
		return null;
	}
	
	public List<Profile> GetAllContractsForCollectible(int collectible)
	{
		// FindAll returns every match in list order, or an empty list.
		return GetAllProfiles<ContractProfile>().FindAll(x => ((ContractProfile)x).Reward.Info.Collectibles.ContainsKey(collectible));
	}
	
	/// <summary>
	/// Scans the index built by LoadBuildingContractDict.
	/// </summary>
	public List<BuildingProfile> GetBuildingsForContract(int contract)
	{
		List<BuildingProfile> buildingProfiles = new List<BuildingProfile>();
		
		foreach (int profileId in this.buildingContractDictionary.Keys)
		{
			if (this.buildingContractDictionary[profileId].Contains(contract))
			{
				buildingProfiles.Add(this.GetProfile<BuildingProfile>(profileId));
			}
		}
		
		// Sorting on the bool puts non-diamond variants before diamond ones; List.Sort is not
		// stable, so order within each group is not kept.
		buildingProfiles.Sort((a,b) => (a.IsDiamondVariant).CompareTo(b.IsDiamondVariant));
		
		return buildingProfiles;
	}
	
	/// <summary>
	/// True as soon as one collectible of the category has its requirements fulfilled.
	/// </summary>
	public bool IsCategoryUnlocked(int category)
	{
		foreach (CollectibleProfile cProfile in this.GetAllProfiles<CollectibleProfile>())
		{
			if (cProfile.Requirements.IsFulfilled() && cProfile.Category == category)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Gathers the category of each collectible whose requirements are fulfilled; the set drops
	/// repeats.
	/// </summary>
	public HashSet<int> GetUnlockedCategoriesForLevel(int playerLevel)
	{
		HashSet<int> categories = new HashSet<int> ();
		List<Profile> profiles = GetAllProfiles<CollectibleProfile> ();

		foreach (CollectibleProfile cProfile in profiles) {
			if (cProfile.Requirements.IsFulfilled()) {
				categories.Add(cProfile.Category);
			}
		}

		return categories;
	}

	/// <summary>
	/// Compares product ids exactly and returns the first match, or null.
	/// </summary>
	public InAppProfile GetInAppForProductId(string productId)
	{
		foreach (var profile in GetAllProfiles<InAppProfile>())
		{
			InAppProfile inAppProfile = (InAppProfile)profile;
			if (inAppProfile.ProductId == productId)
			{
				return inAppProfile;
			}
		}

		return null;
	}

	/// <summary>
	/// Skips records of another type, welcome offers when they are excluded, and records whose
	/// requirement is unmet. For each remaining record it generates the reward at the given level
	/// and keeps the one closest to value; on a tie the earlier record stays. For example, with
	/// value 100 and rewards 80, 130 and 120, the diffs are 20, 30 and 20, so 80 wins; with
	/// onlyHigher, 80 is skipped and 120 wins.
	/// </summary>
	public InAppProfile GetNearestInApp(InAppType type, int value, int level, bool onlyHigher = false, bool includeWelcome = true)
	{
		InAppProfile result = null;
		int lastDiff = Int32.MaxValue;
		foreach (var profile in GetAllProfiles<InAppProfile>()) {
			InAppProfile inAppProfile = (InAppProfile)profile;

			if (inAppProfile.Type != type) continue;
			if (!includeWelcome && inAppProfile.IsWelcome) continue;
			if (!inAppProfile.Requirement.IsFulfilled()) continue;

			ResourceDictionary reward;
			switch (type) {
			// Cash offers scale their reward by gem price and cash factor; other types pass 0 and
			// 1.0.
			case InAppType.Cash:
				reward = inAppProfile.Reward.GenerateInAppPurchaseReward(level, inAppProfile.PriceInGems, inAppProfile.CashFactor);
				break;
			default:
				reward = inAppProfile.Reward.GenerateInAppPurchaseReward(level, 0, 1.0F);
				break;
			}

			// Cash offers are compared by cash, every other type by gems.
			int profileValue = type == InAppType.Cash ? reward.Cash : reward.Gems;

			if (onlyHigher && profileValue < value) {
				continue;
			}

			int diff = Mathf.Abs(profileValue - value);
			if (diff < lastDiff) {
				lastDiff = diff;
				result = inAppProfile;
			}
		}

		return result;
	}

	/// <summary>
	/// Walks the upgrade chain from the starting storage level and counts steps. For example, if
	/// start A upgrades to B and B to C, storageId C gives 3. An id not on the chain, or a missing
	/// starting profile, gives 1.
	/// </summary>
	public int GetStorageLevelForProfileId(int storageId)
	{
		CollectibleStorageLevelProfile storageProfile = GetProfile<CollectibleStorageLevelProfile>(Parameters.Instance.StartingStorageLevel());
		int level = 1;
		if (storageProfile != null) {
			while (storageProfile != null && storageProfile.ProfileId != storageId) {
				storageProfile = GetProfile<CollectibleStorageLevelProfile>(storageProfile.UpgradeId);
				level++;
			}
			if (storageProfile == null) {
				level = 1;
			}
		}

		return level;
	}

	/// <summary>
	/// Same chain walk as GetStorageLevelForProfileId, starting from the first city status; an id
	/// off the chain gives 1.
	/// </summary>
	public int GetCityStatusLevelForProfileId(int statusId)
	{
		CityStatusProfile profile = GetProfile<CityStatusProfile>(Parameters.Instance.StartingCityStatus());
		int level = 1;
		if (profile != null) {
			while (profile != null && profile.ProfileId != statusId) {
				profile = GetProfile<CityStatusProfile>(profile.UpgradeId);
				level++;
			}
			if (profile == null) {
				level = 1;
			}
		}
		return level;
	}

	/// <summary>
	/// Maps day onto a cycle of n rewards as (day - 1) % n + 1. With 7 rewards, day 9 gives 8 % 7 +
	/// 1 = 2, so the record whose Day is 2 is returned. It returns null when no record has that
	/// Day.
	/// </summary>
	public DailyRewardProfile GetRewardForDay(int day)
	{
		List<DailyRewardProfile> rewards = Utility.Cast<DailyRewardProfile> (GetAllProfiles<DailyRewardProfile>());
		for (int i = 0; i < rewards.Count; ++i) {
			if (rewards[i].Day == (day - 1) % rewards.Count + 1) return rewards[i];
		}

		return null;
	}

	/// <summary>
	/// Keeps offers flagged as first that match the given type, in list order.
	/// </summary>
	public List<FlowOfferProfile> GetFirstFlowOffers(FlowOfferType type)
	{
		var result = new List<FlowOfferProfile> ();
		List<FlowOfferProfile> flowOffers = Utility.Cast<FlowOfferProfile> (Instance.GetAllProfiles<FlowOfferProfile> ());
		
		foreach (var offer in flowOffers) {
			if (offer.IsFirst && offer.Type == type)
				result.Add (offer);
		}
		return result;
	}

	/// <summary>
	/// Returns the first welcome offer in list order, or null.
	/// </summary>
	public InAppProfile GetWelcomeInApp()
	{
		List<InAppProfile> inAppProfiles = Utility.Cast<InAppProfile> (GetAllProfiles<InAppProfile> ());
		
		foreach (var profile in inAppProfiles) {
			if (profile.IsWelcome) return profile;
		}

		return null;
	}

	/// <summary>
	/// For cash offers the result is CashFactor minus 1; a factor of 1.25 gives 0.25. For gems and
	/// flow offers it compares gems per localized price with the baseline record: baseline 100 gems
	/// at 1.0 and this record 550 gems at 5.0 give 110 / 100 - 1 = 0.1. Any other type gives 0.
	/// </summary>
	public float GetInAppRelativeDiscount(InAppProfile profile)
	{
		if (profile.Type == InAppType.Cash) {
			return profile.CashFactor - 1.0F;
		} else if (profile.Type == InAppType.Gems || profile.Type == InAppType.FlowOffer) {
			InAppProfile standardProfile = GameProfile.Instance.GetProfile<InAppProfile>(GameProfile.InAppIdGemsOnly);
			
			float standardPrice = InAppPurchaseManager.Instance.GetLocalizedPrice(standardProfile);
			float profilePrice = InAppPurchaseManager.Instance.GetLocalizedPrice(profile);
			
			float standardGems = standardProfile.Reward.Info.Gems / standardPrice;
			float profileGems = profile.Reward.Info.Gems / profilePrice;
			return profileGems / standardGems - 1.0F;
		}
		return 0.0F;
	}

	/// <summary>
	/// The baseline record returns its own gems. Any other record gets baseline gems per price
	/// times its own price, truncated by the int cast: a rate of 100 at price 4.99 gives 499.
	/// </summary>
	public int GetBaseGemsAmountForInApp(InAppProfile profile)
	{
		if (profile.ProfileId == InAppIdGemsOnly)
			return profile.Reward.Info.Gems;

		float standardGems = GetStandardInAppGemsPerDollar();
		float price = InAppPurchaseManager.Instance.GetLocalizedPrice(profile);

		return (int)(standardGems * price);
	}

	/// <summary>
	/// Baseline gems divided by the baseline's localized price; the float price makes this a float
	/// division.
	/// </summary>
	public float GetStandardInAppGemsPerDollar()
	{
		InAppProfile gemsProfile = GameProfile.Instance.GetProfile<InAppProfile>(GameProfile.InAppIdGemsOnly);
		float gemsProfilePrice = InAppPurchaseManager.Instance.GetLocalizedPrice(gemsProfile);
		float gemsPerDollar = gemsProfile.Reward.Info.Gems / gemsProfilePrice;
		return gemsPerDollar;
	}

	/// <summary>
	/// True if any building of the type has its requirement fulfilled and is not hidden in the
	/// menu.
	/// </summary>
	public bool HasUnlockedBuildingOfType(LevelObjectProfile.ObjectType type)
	{
		List<BuildingProfile> buildingProfiles = Utility.Cast<BuildingProfile> (GetAllProfiles<BuildingProfile> ());
		foreach (var building in buildingProfiles) {
			if (building.Type == type && building.Requirement.IsFulfilled() && !building.IsHiddenInMenu)
				return true;
		}
		
		return false;
	}

	#endregion

	#region Server profiles

	/// <summary>
	/// For each registry key, hashes the first value of the file root, the records array, with the
	/// given key. While the cache exists, only cached files are hashed; with no cache, each file is
	/// read from disk, server copy first. Keys with no data are left out of the result.
	/// </summary>
	public Dictionary<string, string> Hashes(string secretKey)
	{
		Dictionary<string, string> hashDictionary = new Dictionary<string, string>();
		foreach (var profileKeyDatum in profilesDataDict) {

			JSONObject jsonObject = null;
			if (cache != null) {
				if (cache.ContainsKey(profileKeyDatum.Key)) {
					jsonObject = cache[profileKeyDatum.Key];
				}
			} else {
				jsonObject = ReadProfilesJSON(profileKeyDatum.Key);
			}

			if (jsonObject != null && jsonObject.Count > 0) {
				string hash = Utility.GetHash(jsonObject.list[0], secretKey);
				hashDictionary.Add(profileKeyDatum.Key, hash);
			}
		}

		return hashDictionary;
	}

	/// <summary>
	/// Takes a map from file key to JSON text of a records array; keys not in the registry are
	/// ignored. On a successful load, memory already holds the new data, and the array is wrapped
	/// as {key: array} in the same shape as the asset files, so the next LoadProfilesFile reads it.
	/// A failed load is logged, and that key's file and memory stay as they were.
	/// </summary>
	public void UpdateProfiles(Dictionary<string, string> profiles)
	{
		foreach (KeyValuePair<string, string> profilesKeyVal in profiles) {
			string filename = profilesKeyVal.Key;
			if (profilesDataDict.ContainsKey(filename)) {
				JSONObject profile = new JSONObject(profilesKeyVal.Value, Int32.MaxValue, false, false);

				bool res = profilesDataDict[filename].JsonDelegate(filename, profile);
				if (res) {
					// The folder is created first, and the old file is removed before the new one
					// is written.
					CreateServerProfilesDir();
					RemoveServerProfiles(filename);
					Dictionary<string, JSONObject> dict = new Dictionary<string, JSONObject>()
					{
						{filename, profile}
					};
					JSONObject jsonObject = new JSONObject(dict);
					WriteServerProfiless (filename, jsonObject);
				}
				else {
					logger.W(string.Format("Loading server profiles - failed reading profile type: " + filename));
				}
			}			
		}
		// The cache no longer matches the disk, so it is dropped and the next Hashes call reads
		// the files again.
		cache = null;
	}

	private void CreateServerProfilesDir()
	{
		// CreateDirectory also creates any missing parent folders.
		if (!System.IO.Directory.Exists (serverProfilesPath)) {
			System.IO.Directory.CreateDirectory(serverProfilesPath);
		}
	}
	
	private void RemoveServerProfiles(string profileName)
	{
		if (System.IO.File.Exists(serverProfilesPath + profileName)) {
			System.IO.File.Delete(serverProfilesPath + profileName);
		}
	}

	private void RemoveAllServerProfiles()
	{
		if (System.IO.Directory.Exists (serverProfilesPath)) {
			// The recursive flag deletes every downloaded file along with the folder.
			System.IO.Directory.Delete(serverProfilesPath, true);
		}
	}

	private void WriteServerProfiless(string profileName, JSONObject json)
	{
		// WriteAllText replaces any existing file of that name.
		System.IO.File.WriteAllText (serverProfilesPath + profileName, json.ToString ());
	}
	
	#endregion
}
