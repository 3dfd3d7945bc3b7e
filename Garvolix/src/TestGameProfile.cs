/*
 * Loads game profile definitions from JSON into one dictionary keyed by profile id and one list
 * per profile type, then answers lookups over them, such as collectibles per level, the contract
 * rewarding a collectible and the building holding a contract. Each registered name is both a file
 * name and the top-level key inside that file, and a copy saved under the persistent data path is
 * read before the bundled asset. UpdateProfiles loads profile arrays received as strings and, if
 * loading succeeds, saves them in that same layout; Hashes reports a keyed hash of each type's
 * array.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using NanoUtils;

/**
 * The Test Version of Game Profile class
 */ 
    
public class TestGameProfile : ELVIVEX.IGameData
{
    /// <summary>
    /// Gets the profiles.
    /// </summary>
    /// <value>The profiles.</value>
    public Dictionary<int, Profile> Profiles{ get{ return profiles;} }

    /// <summary>
    /// Loads one registered name from disk; returns whether a non-empty profile array was read.
    /// </summary>
    private delegate bool LoadProfilesFromFileDelegate(string filename);

    private delegate bool LoadProfilesFromJSONDelegate(string profileTypeName, JSONObject profileTypeArray);

    /// <summary>
    /// Pairs the two loaders for one profile type with the type-name string used as the key of
    /// profilesForTypes.
    /// </summary>
    private class ProfilesData
    {
        public ProfilesData(LoadProfilesFromJSONDelegate jsonDelegate, LoadProfilesFromFileDelegate fileDelegate, string typeName)
        {
            FileDelegate = fileDelegate;
            JsonDelegate = jsonDelegate;
            TypeName = typeName;
        }

        public LoadProfilesFromFileDelegate FileDelegate { get; private set; }
        public LoadProfilesFromJSONDelegate JsonDelegate { get; private set; }
        public string TypeName { get; private set; }
    }
        
    private Dictionary <int, Profile> profiles = new Dictionary<int, Profile>();
    /// <summary>
    /// Keyed by typeof(T).ToString(), the same string GetAllProfiles&lt;T&gt; builds, so the lists
    /// match up without a separate registry.
    /// </summary>
    private Dictionary<string, List<Profile>> profilesForTypes = new Dictionary<string, List<Profile>>();
    private Dictionary<string, ProfilesData> profilesDataDict = new Dictionary<string, ProfilesData>();

    /// <summary>
    /// Maps a building profile id to the contract ids of its upgrades; read by
    /// GetBuildingForContract.
    /// </summary>
    private Dictionary<int, List<int>> buildingContractDictionary = new Dictionary<int, List<int>>();

    private string assetsProfilesPath = "Profiles/";
    private string serverProfilesPath = UnityEngine.Application.persistentDataPath + "/Profiles/";

    /// <summary>
    /// Initializes a new instance of the <see cref="TestGameProfile"/> class.
    /// </summary>
    public TestGameProfile()
    {
        InitProfilesData();
    }

    private void InitProfilesData()
    {
        profilesDataDict.Clear();
        // Only "characters" and "managers" are registered, so Load, Hashes and UpdateProfiles
        // touch only these two names.
        profilesDataDict.Add("characters", new ProfilesData(LoadProfiles<CharacterProfile>, LoadProfilesFile<CharacterProfile>, typeof(CharacterProfile).ToString()));
        profilesDataDict.Add("managers", new ProfilesData(LoadProfiles<ManagerProfile>, LoadProfilesFile<ManagerProfile>, typeof(ManagerProfile).ToString()));
    }

    /// <summary>
    /// Load this instance.
    /// </summary>
    public void Load()
    {
        // Both caches are emptied before reading, so a reload does not keep profiles from an
        // earlier Load.
        profiles.Clear();
        profilesForTypes.Clear();

        foreach (var item in profilesDataDict)
        {
            // Reads the saved server copy of each file, or the bundled asset copy when there is none.
            item.Value.FileDelegate(item.Key);
        }
    }

    private bool LoadProfilesFile<T>(string filename) where T : Profile, new()
    {
        bool ret = false;
        JSONObject json = ReadProfilesJSON(filename);
        if (json != null)
        {
            // The file's first key is passed on as the registered name, so it must be one of
            // profilesDataDict's keys or the lookup in LoadProfiles throws; only the first
            // top-level entry is read.
            string profileType = json.keys[0];
            JSONObject profileTypeArray = json.list[0];
      
            ret = LoadProfiles<T>(profileType, profileTypeArray);
        }
        else
        {
            UnityEngine.Debug.LogWarning("Unable to load any profiles from file: " + filename);
        }
        return ret;
    }

    private bool LoadProfiles<T>(string keyName, JSONObject profileTypeArray) where T : Profile, new()
    {
  
        // A value that is not an array, or an empty array, changes nothing and returns false.
        if (profileTypeArray.IsArray && profileTypeArray.Count > 0)
        {
            string typeName = profilesDataDict[keyName].TypeName;

            // Starts a fresh list for this type; lists of other types are left as they are.
            profilesForTypes.Remove(typeName);
            profilesForTypes.Add (typeName, new List<Profile>());

            foreach (var profileJSON in profileTypeArray.list)
            {
                T profile = new T();
                // Profiles whose Decode returns false are skipped without affecting the result.
                if (profile.Decode(new JSONDecoder(profileJSON)))
                {
                    // profiles is not cleared here, so a later profile with an already known id
                    // replaces the earlier one. Example: two entries with id 12 leave only the
                    // second in both profiles and this type's list.
                    if (!profiles.ContainsKey(profile.ProfileId))
                    {
                        profiles.Add(profile.ProfileId, profile);
                        profilesForTypes[typeName].Add(profile);
                    }
                    else
                    {
                        profilesForTypes[typeName].Remove(profiles[profile.ProfileId]);
                        profiles[profile.ProfileId] = profile;
                        profilesForTypes[typeName].Add(profile);
                    }
                }
            }

            // The building map is rebuilt after every successful load, and true is returned even
            // when no entry decoded.
            LoadBuildingContractDict();
            return true;
        }
        return false;
    }

	JSONObject ReadProfilesJSON(string filename)
	{
		// The saved server copy wins. An empty read, or a result that is not a non-empty JSON
		// object, falls through to the bundled asset, and null means neither qualified.
		string json = Utility.LoadFile(serverProfilesPath + filename);
		if (json.Length > 0)
		{
			JSONObject jj = new JSONObject(json);
			if(jj.IsObject && jj.Count > 0)
				return jj;
		}

		json = Utility.LoadAssetTextFile(assetsProfilesPath + filename);
		if (json.Length > 0)
		{
			JSONObject jj = new JSONObject(json);
			if(jj.IsObject && jj.Count > 0)
				return jj;
		}
		return null;
	}

    /// <summary>
    /// Loads the building contract dictionary.
    /// </summary>
    void LoadBuildingContractDict()
    {
        // For each building, collects its upgrades' Contract values in upgrade order; entries are
        // added only for building ids not yet in the map, so an existing entry is kept.
        var buildings = GetAllProfiles<BuildingProfile>();
        foreach (var profile in buildings)
        {
            BuildingProfile building = (BuildingProfile)profile;
            List<int> contractsForBuilding = new List<int>();
            foreach(LevelObjectProfile.LevelObjectUpgrade upgrade in building.Upgrades)
            {
                contractsForBuilding.Add(upgrade.Contract);
            }
            if(!buildingContractDictionary.ContainsKey(building.ProfileId))
            {
                buildingContractDictionary.Add(building.ProfileId, contractsForBuilding);
            }
        }
    }

    /// <summary>
    /// Profiles for id.
    /// </summary>
    /// <returns>The for identifier.</returns>
    /// <param name="profileId">Profile identifier.</param>
    /// <typeparam name="T">The 1st type parameter.</typeparam>
    public T GetProfile <T> (int profileId) where T : Profile
    {
        Profile profile = null;
        profiles.TryGetValue (profileId, out profile);
        // Returns null for an unknown id; a profile of another type makes this cast throw
        // InvalidCastException.
        return (T)profile;
    }

    public List<Profile> GetAllProfiles <T>() where T : Profile
    {
        string typeName = typeof(T).ToString();
        if (profilesForTypes.ContainsKey(typeName))
        {
            // The cached list itself is returned, so changes a caller makes to it change the
            // cache; an unknown type gets a new empty list.
            return profilesForTypes[typeName];
        }

        return new List<Profile>();
    }
    
    /// <summary>
    /// Profile name for a profile Id
    /// </summary>
    /// <returns>The for profile.</returns>
    /// <param name="profileId">Profile identifier.</param>
    public string NameForProfile (int profileId)
    {
        Profile profile = null;
        if (profiles.TryGetValue (profileId, out profile))
        {
            return profile.Name;
        }
        // Unknown ids give an empty name rather than null.
        return string.Empty;
    }

    public Type TypeOfProfile(int profileId)
    {
        Profile profile = null;
        if (profiles.TryGetValue(profileId, out profile))
        {
            return profile.GetType();
        }
        // Unknown ids give typeof(Profile) rather than null.
        return typeof(Profile);
    } 
        
    /// <summary>
    /// Special Collectbles List
    /// The function return all the Special Collectibles in game
    /// </summary>
    /// <returns>The special collectibles list</returns>
    public List<CollectibleProfile> GetSpecialCollectibles()
    {
        List<CollectibleProfile> specialCollectibles = new List<CollectibleProfile>();
        IEnumerable<Profile> collectibles = GetAllProfiles<CollectibleProfile>();
        
        foreach(var profile in collectibles)
        {
            if(((CollectibleProfile)profile).IsSpecial)
            {
                specialCollectibles.Add((CollectibleProfile)profile);
            }
        }
        return specialCollectibles;
    }

    /// <summary>
    /// Returns all collectibles that are available on this level
    /// </summary>
    /// <returns></returns>
    public List<CollectibleProfile> GetCollectiblesForLevel(int level, bool includeSpecial = false)
    {
        List<CollectibleProfile> result = new List<CollectibleProfile>();
        IEnumerable<Profile> collectibles = GetAllProfiles<CollectibleProfile>();

        foreach(var profile in collectibles)
        {
            // The required level comes from the collectible's Level condition. Example: for level
            // 3, a collectible requiring 2 is kept and one requiring 4 is left out.
            int collectibleLevel = ((CollectibleProfile)profile).Requirements.GetConditionByType<LevelCondition>(TestCondition.ConditionType.Level);
            if (collectibleLevel <= level)
            {
                CollectibleProfile collectible = (CollectibleProfile)profile;
                // Same as !IsSpecial || includeSpecial: special collectibles pass only when asked
                // for.
                if(!collectible.IsSpecial || (collectible.IsSpecial && includeSpecial))
                {
                    result.Add(collectible);
                }
            }
        }

        return result;
    }

    public List<CollectibleProfile> GetAvailableCollectibles(bool includeSpecial = false)
    {
        List<ContractProfile> availableContracks = GameState.Instance.LevelState.GetAllAvailableContracts();

        // Reward collectibles are keyed by profile id. The set holds each profile once even when
        // several contracts reward it, and the returned list's order is not tied to contract
        // order.
        HashSet<CollectibleProfile> collectibles = new HashSet<CollectibleProfile>();

        foreach (var contract in availableContracks)
        {
            foreach (var collectible in contract.Reward.Info.Collectibles)
            {
                CollectibleProfile cc = GetProfile<CollectibleProfile>(collectible.Key);
                if (!cc.IsSpecial || cc.IsSpecial && includeSpecial)
                    collectibles.Add(cc);
            }
    
        }

        return collectibles.ToList<CollectibleProfile>();
    }

    /// <summary>
    /// Gets contract that rewards this collectible
    /// </summary>
    /// <param name="collectible">Collectible profile Id</param>
    /// <returns>ContractProfile that rewards this collectible</returns>
    public ContractProfile GetContractForCollectible(int collectible)
    {
        IEnumerable<Profile> contracts = GetAllProfiles<ContractProfile>();
        // Returns the first matching contract in the contract list's loaded order, or null.
        foreach (var profile in contracts)
        {
            ContractProfile contract = (ContractProfile)profile;
            if(contract.Reward.Info.Collectibles.ContainsKey(collectible))
            {
                return contract;
            }
            
        }

        return null;
    }

    /// <summary>
    /// Gets building that holds this contract
    /// </summary>
    /// <param name="contract">Contract profile Id</param>
    /// <returns>BuildingProfile that owns this contract</returns>
    public BuildingProfile GetBuildingForContract(int contract)
    {
        // Scans every building's contract list; the first building found that lists the id wins,
        // otherwise null.
        foreach(KeyValuePair<int, List<int>> item in buildingContractDictionary)
        {
            if(item.Value.Contains(contract))
            {
                return GetProfile<BuildingProfile>(item.Key);
            }
        }
        
        return null;
    }
    /// <summary>
    /// Determines whether category is unlocked by specified category.
    /// </summary>
    /// <returns><c>true</c> if category is unlocked by the specified category; otherwise, <c>false</c>.</returns>
    /// <param name="category">Category.</param>
    public bool IsCategoryUnlocked(int category)
    {
        List<Profile> allCollectibles = GetAllProfiles<CollectibleProfile>();

        foreach (var collectible in allCollectibles)
        {
            CollectibleProfile p = (CollectibleProfile)collectible;
            // One collectible of the category with fulfilled requirements is enough to count the
            // category as unlocked.
            if (p.Requirements.IsFulfilled() && p.Category == category)
                return true;
        }

        return false;
    }

    public InAppProfile GetInAppForProductId(string productId)
    {
        IEnumerable<Profile> inApps = GetAllProfiles<InAppProfile>();

        foreach (var profile in inApps)
        {
            InAppProfile inApp = (InAppProfile)profile;
            // Exact, case-sensitive match on ProductId; null when no in-app profile matches.
            if (inApp.ProductId == productId)
            {
                return inApp;
            }
        }

        return null;
    }
    /// <summary>
    /// Hashes the profile types with the specified secretKey.
    /// </summary>
    /// <returns>The hash for each profile type.</returns>
    /// <param name="secretKey">Secret key.</param>
    public Dictionary<string, string> Hashes(string secretKey)
    {
        Dictionary<string, string> hashList = new Dictionary<string, string>();

        foreach (var item in profilesDataDict) 
        {
			// Reads in the same server-then-asset order as loading, so the hash reflects the file
			// Load would use; unreadable names are left out of the result.
			JSONObject jj = ReadProfilesJSON (item.Key);
			if(jj != null && jj.Count > 0)
			{
				// Hashes list[0], the profile array under the file's first key, not the whole
				// file.
				string srt = Utility.GetHash(jj.list[0], secretKey);
				hashList.Add(item.Key, srt);
			}
        }
        return hashList;
    }

    /// <summary>
    /// Updates the server profiles.
    /// </summary>
    /// <param name="profiles">Profiles.</param>
    public void UpdateProfiles (Dictionary<string, string> profiles)
    {
        foreach (var profile in profiles)
        {
            string name = profile.Key;
            // Names not registered in profilesDataDict are ignored.
            if (profilesDataDict.ContainsKey(name))
            {
                JSONObject json = new JSONObject(profile.Value);
                // The name given with the data is used as the registration key. The in-memory load
                // happens first, so a rejected payload leaves memory and the saved file unchanged.
                bool loaded = profilesDataDict[name].JsonDelegate(name, json);

                if (loaded)
                {
                    // File.WriteAllText does not create missing directories, so the folder is
                    // created first.
                    CreateServerProfilesDir();

                    RemoveServerProfiles(name);

                    // Wrapping the array as {name: array} reproduces the layout ReadProfilesJSON
                    // and LoadProfilesFile expect, so the next Load reads this saved copy before
                    // the asset.
                    var jsonDict = new Dictionary<string, JSONObject>{{name, json}};
                    JSONObject jsonNew = new JSONObject(jsonDict);

                    WriteServerProfiless(name, jsonNew);

                    UnityEngine.Debug.Log("Saved server profiles to " + serverProfilesPath + name);

                }
                else
                {
                    UnityEngine.Debug.LogWarning(String.Format("Loading server profiles - failed reading profile type: " + name));
                }
            }
        }
    }

    private void CreateServerProfilesDir()
    {
        if (!System.IO.Directory.Exists(serverProfilesPath))
        {
            System.IO.Directory.CreateDirectory(serverProfilesPath);
        }
    }

    private void RemoveServerProfiles(string profileName)
    {
        if (System.IO.File.Exists(serverProfilesPath + profileName))
        {
            System.IO.File.Delete(serverProfilesPath + profileName);
        }
    }

    private void RemoveAllServerProfiles()
    {
        // Deletes the whole server folder recursively, so Load falls back to bundled assets.
        if (System.IO.Directory.Exists(serverProfilesPath))
        {
            System.IO.Directory.Delete(serverProfilesPath, true);
        }
    }

    private void WriteServerProfiless(string profileName, JSONObject json)
    {
        System.IO.File.WriteAllText(serverProfilesPath + profileName, json.ToString());
    }
}
