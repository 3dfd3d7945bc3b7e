/*
 * Holds the per-level game state: placed objects and stored (off-map) objects in two dictionaries
 * keyed by object ID, plus upgrade-candidate lists, unlocked extensions, zoning objects, buildable
 * plots and per-building-level cost indices. Encode writes these into an IEncoder, and Decode
 * rebuilds them from an IDecoder by adding to the collections the constructor created rather than
 * clearing them, so it expects a freshly constructed instance. AddLevelObject and
 * AddLevelObjectToStorage assign IDs from objectIdCounter when an object has ID 0, and
 * AddLevelObject and RemoveLevelObject keep ZoningObjects in step with the placed dictionary.
 * FindNewUpgradeableBuildingsForLevel proposes buildings for each UpgradeableType in a shape
 * AddUpgradeables accepts, and RemoveUpgradeable takes a building out again and raises
 * UpgradeableRemoved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NanoUtils;
using UnityEngine;

[System.Serializable]
public class LevelState : IMultiSerializable
{
    /// <summary>
    /// Shared logger for this class; the GetLevelObject lookups use it to warn when an ID is absent
    /// from the placed objects.
    /// </summary>
    private static NanoLog logger = NanoLog.CreateLogger("LevelState", Color.green, true);
    /// <summary>
    /// On a fresh state the object ID counter starts here, so IDs handed out by GetNextObjectId
    /// begin at 10000. Decode also uses it as the fallback when a save has no counter.
    /// </summary>
    private const long STARTING_VALUE_FOR_OBJECT_IDS = 10000;

    /// <summary>
    /// Writes the state as named entries: object maps keyed by the ID as decimal text, upgradeables
    /// keyed by the enum's integer value as text with an array of IDs each, then the ID counter.
    /// Extensions and zoning objects are written only when non-empty, so Decode has to cope with
    /// their absence.
    /// </summary>
    public void Encode(IEncoder coder)
    {
        IEncoder levelObjectsEncoder = coder.CreateEmpty();
        foreach (KeyValuePair<long, LevelObjectState> entry in levelObjects)
        {
            // Encoder keys are strings, so the long ID is stored as text and parsed back to a long
            // in Decode.
            levelObjectsEncoder.Add(entry.Key.ToString(), entry.Value);
        }
        coder.Add("levelObjects", levelObjectsEncoder);

        IEncoder storageObjectsEncoder = coder.CreateObject();
        foreach (KeyValuePair<long, LevelObjectState> entry in storedLevelObjects)
        {
            storageObjectsEncoder.Add(entry.Key.ToString(), entry.Value);
        }
        coder.Add("storedObjects", storageObjectsEncoder);
        

        IEncoder upgradeablesEncoder = coder.CreateEmpty();
        foreach (KeyValuePair<UpgradeableType, List<long>> entry in UpgradeableBuildings)
        {
            IEncoder upgradeableEncoder = upgradeablesEncoder.CreateArray();
            for (int j = 0; j < entry.Value.Count; j++)
            {
                upgradeableEncoder.Add(entry.Value[j]);
            }
            // The key is the enum's numeric value, e.g. HighestLevel becomes "1"; Decode maps it
            // back through Utility.EnumFromString.
            upgradeablesEncoder.Add(((int) entry.Key).ToString(), upgradeableEncoder);
        }
        coder.Add("upgradeables", upgradeablesEncoder);

        // staticObjectIdCounter is not written here, so it starts from zero on every new instance.
        coder.Add("objectIdCounter", objectIdCounter);

        if (UnlockedExtensions.Count > 0)
        {
            IEncoder extensionsEncoder = coder.CreateArray();
            for (int i = 0; i < UnlockedExtensions.Count; i++)
            {
                // Only the profile ID is saved; Decode resolves it back to the profile through
                // GameProfile.
                extensionsEncoder.Add(UnlockedExtensions[i].ProfileId);
            }
            coder.Add("extensions", extensionsEncoder);
        }

        if(ZoningObjects.Count > 0)
        {
            IEncoder zoningObjectsEncoder = coder.CreateArray();
            for (int i = 0; i < ZoningObjects.Count; i++)
            {
                // Zoning objects are saved by ID only, since the objects themselves are already
                // written under levelObjects; Decode looks them up after the placed objects are
                // rebuilt.
                zoningObjectsEncoder.Add(ZoningObjects[i].ObjectId);
            }
            coder.Add("zoningObjects", zoningObjectsEncoder);
        }
        
        coder.Add("costIndexForBuildingLevel", CostIndexForBuildingLevel);
    }

    /// <summary>
    /// Rebuilds the state in a fixed order: counter, placed objects, stored objects, upgradeables,
    /// extensions, zoning objects, cost indices. Zoning objects must come after placed objects
    /// because they are resolved through GetLevelObject. Returns true whenever it completes.
    /// </summary>
    public bool Decode(IDecoder coder)
    {
        // Falls back to 10000 when the save holds no counter.
        coder.Get("objectIdCounter", out objectIdCounter, STARTING_VALUE_FOR_OBJECT_IDS);

        DecodeLevelObjects(coder);

        IDecoder storedObjectsDecoder;
        coder.Get("storedObjects", out storedObjectsDecoder);
		// A missing storedObjects entry leaves storage empty.
		if(storedObjectsDecoder != null) {
			for (int i = 0; i < storedObjectsDecoder.Count; i++) {
				string objectId;
				if (storedObjectsDecoder.GetKey(i, out objectId)) {
					// long.Parse throws on a non-numeric key, unlike the TryParse used for placed
					// objects.
					long key = long.Parse(objectId);
					LevelObjectState levelObject = null;
					storedObjectsDecoder.Get<LevelObjectState>(objectId, ref levelObject);
					// Dictionary.Add throws if the same ID is already in storage.
					storedLevelObjects.Add(key, levelObject);
				}
			}			
		}

        IDecoder upgradeablesDecoder;
        coder.Get("upgradeables", out upgradeablesDecoder);
		if(upgradeablesDecoder != null) {
			for (int i = 0; i < upgradeablesDecoder.Count; i++) {
				IDecoder upgradeableDecoder;
				string typeIndexString;
				if (upgradeablesDecoder.Get(i, out upgradeableDecoder) && upgradeablesDecoder.GetKey(i, out typeIndexString)) {
					// OldestUnupgraded is passed as the fallback type for this conversion.
					UpgradeableType upgradeableType = Utility.EnumFromString(typeIndexString, UpgradeableType.OldestUnupgraded);
					for (int j = 0; j < upgradeableDecoder.Count; j++) {
						long objectId;
						if (upgradeableDecoder.Get(j, out objectId)) {
							// Each of the three enum values has a list from the constructor, so
							// this indexing finds one.
							UpgradeableBuildings[upgradeableType].Add(objectId);
						}
					}
				}
			}
		}

        IDecoder extensionsDecoder;
        if (coder.Get("extensions", out extensionsDecoder))
        {
            for (int i = 0; i < extensionsDecoder.Count; i++)
            {
                int profileID;
                extensionsDecoder.Get(i, out profileID);
                // Profiles that no longer resolve are skipped rather than added as null.
                ExtensionProfile extensionProfile = GameProfile.Instance.GetProfile<ExtensionProfile>(profileID);
                if (extensionProfile != null)
                {
                    UnlockedExtensions.Add(extensionProfile);
                }
            }
        }

        IDecoder zoningObjectsDecoder;
        if (coder.Get("zoningObjects", out zoningObjectsDecoder))
        {
            for (int i = 0; i < zoningObjectsDecoder.Count; i++)
            {
                int objectId;
                zoningObjectsDecoder.Get(i, out objectId);
                // Resolved among the placed objects that DecodeLevelObjects rebuilt earlier in
                // Decode.
                ZoningObjects.Add(GetLevelObject(objectId));
            }
        }

        Dictionary<int, int> indexDictionary;
        // Replaces the whole dictionary rather than merging into it; when the entry is absent, the
        // empty dictionary from the constructor stays.
        if (coder.Get("costIndexForBuildingLevel", out indexDictionary))
        {
            CostIndexForBuildingLevel = indexDictionary;
        }

        return true;
    }

    //this might not be necessary when everyone has persisted since dec18
    private void DecodeLevelObjects(IDecoder coder)
    {
        // Accepts two layouts of the levelObjects entry: a flat map from numeric ID to object, as
        // Encode writes it, or a collection of groups, each either holding its objects under an
        // "objects" key or being such a map itself. Only the first key is tested: if it parses as
        // a long, the whole entry is read as flat.
        IDecoder levelObjectsDecoder;
        coder.Get("levelObjects", out levelObjectsDecoder);

        string key;
        bool decodesAllObjects = false;
        // An empty entry leaves decodesAllObjects false, and the group branch then loops zero
        // times.
        if (levelObjectsDecoder.Count > 0)
        {
            if (levelObjectsDecoder.GetKey(0, out key))
            {
                long testValue;
                decodesAllObjects = long.TryParse(key, out testValue);
            }
        }

        if (decodesAllObjects)
        {
            for (int i = 0; i < levelObjectsDecoder.Count; i++)
            {
                string objectId;
                long parsedId;
                // Keys that are not numbers are skipped instead of failing the decode.
                if (levelObjectsDecoder.GetKey(i, out objectId) && long.TryParse(objectId, out parsedId))
                {
                    LevelObjectState levelObject = null;
                    levelObjectsDecoder.Get<LevelObjectState>(objectId, ref levelObject);
                    levelObjects.Add(parsedId, levelObject);
                }
            }
        }
        else
        {
            for (int i = 0; i < levelObjectsDecoder.Count; i++)
            {
                IDecoder decoder;
                if (levelObjectsDecoder.Get(i, out decoder))
                {
                    IDecoder objectsDecoder;
                    bool hasObjects = decoder.Get("objects", out objectsDecoder);
                    // A group without an "objects" key is itself read as the ID map.
                    IDecoder dec = hasObjects ? objectsDecoder : decoder;
                    for (int j = 0; j < dec.Count; j++)
                    {
                        string objectId;
                        long parsedId;
                        if (dec.GetKey(j, out objectId) && long.TryParse(objectId, out parsedId))
                        {
                            LevelObjectState levelObject = null;
                            dec.Get<LevelObjectState>(objectId, ref levelObject);
                            // Dictionary.Add throws if two groups carry the same ID.
                            levelObjects.Add(parsedId, levelObject);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Returns the current value, then increments; this counter is separate from objectIdCounter,
    /// starts at 0 for each new instance and is not saved by Encode.
    /// </summary>
    public long GetNextStaticObjectId()
    {
        return staticObjectIdCounter++;
    }

    private long GetNextObjectId()
    {
        // Post-increment: a fresh state hands out 10000, then 10001, and so on.
        return objectIdCounter++;
    }

    public List<LevelObjectState> GetAllLevelObjects()
    {
        // Returns a new list, so callers may add or remove entries without touching the
        // dictionary; the objects in it are the same instances.
        List<LevelObjectState> list = new List<LevelObjectState>();
        list.AddRange(levelObjects.Values);
        return list;
    }

    public List<LevelObjectState> GetAllStoredLevelObjects()
    {
        List<LevelObjectState> list = new List<LevelObjectState>();
        list.AddRange(storedLevelObjects.Values);
        return list;
    }
    
    public List<LevelObjectState> GetLevelAndStoredObjects()
    {
        List<LevelObjectState> list = new List<LevelObjectState>();
        // Stored objects come first in the result, then placed ones.
        list.AddRange(storedLevelObjects.Values);
        list.AddRange(levelObjects.Values);
        return list;
    }

    public LevelObjectState GetLevelObject(long objectId)
    {
        LevelObjectState levelObject;
        // On a miss TryGetValue leaves levelObject null, so the caller gets null after the
        // warning.
        if (!levelObjects.TryGetValue(objectId, out levelObject))
        {
            logger.W("LevelObjectState:GetLevelObject - Level object " + objectId + " not found!");
        }
        return levelObject;
    }
    
    public LevelObjectState GetLevelOrStoredObject(long objectId)
    {
        LevelObjectState levelObject;
        // Placed objects are checked first and stored objects only on a miss; no warning is
        // logged, so null is an ordinary result here.
        if (!levelObjects.TryGetValue(objectId, out levelObject))
        {
            storedLevelObjects.TryGetValue(objectId, out levelObject);
        }
        return levelObject;
    }

    public T GetLevelObject<T>(long objectId) where T : LevelObjectState
    {
        LevelObjectState levelObject;
        if (!levelObjects.TryGetValue(objectId, out levelObject))
        {
            logger.W("LevelObjectState:GetLevelObject - Level object " + objectId + " not found!");
        }
        // Returns null both when the ID is absent and when the object is not a T.
        return levelObject as T;
    }

    public List<T> GetAllLevelObjectsWithType<T>() where T : LevelObjectState
    {
        List<T> matchingTypes = new List<T>();

        foreach (LevelObjectState item in levelObjects.Values)
        {
            // The is test also matches subclasses of T.
            if (item is T)
            {
                matchingTypes.Add((T)item);
            }
        }

        return matchingTypes;
    }

    public List<T> GetAllStoredObjectsWithType<T>() where T : LevelObjectState
    {
        List<T> matchingTypes = new List<T>();

        foreach (LevelObjectState item in storedLevelObjects.Values)
        {
            if (item is T)
            {
                matchingTypes.Add((T)item);
            }
        }

        return matchingTypes;
    }
    
    public List<T> GetAllLevelObjectsWithProfileId<T>(int profileId) where T : LevelObjectState
    {
        List<T> statesWithThisProfile = new List<T>();

        foreach (LevelObjectState state in levelObjects.Values)
        {
            // Both the type and the exact ProfileId must match.
            if (state is T && state.ProfileId == profileId)
            {
                statesWithThisProfile.Add((T)state);
            }
        }

        return statesWithThisProfile;
    }
    
    public List<T> GetAllLevelObjectsWithBaseProfileId<T>(int profileId) where T : LevelObjectState
    {
        List<T> statesWithThisProfile = new List<T>();

        foreach (LevelObjectState state in levelObjects.Values)
        {
            // Matches on BaseProfileId rather than ProfileId.
            if (state is T && state.BaseProfileId == profileId)
            {
                statesWithThisProfile.Add((T)state);
            }
        }

        return statesWithThisProfile;
    }
    
    public List<T> GetAllLevelAndStoredObjectsWithType<T>() where T : LevelObjectState
    {
        // Placed objects first, then stored ones, in one list.
        List<T> buildingsOfRightType = GetAllLevelObjectsWithType<T>();
        buildingsOfRightType.AddRange(GetAllStoredObjectsWithType<T>());
        return buildingsOfRightType;
    }

    public List<BuildingState> GetAllBuildingsWithObjectType(LevelObjectProfile.ObjectType type)
    {
        List<BuildingState> matchingTypes = new List<BuildingState>();

        foreach (LevelObjectState item in levelObjects.Values)
        {
            // Non-building objects are skipped before Profile.Type is read.
            if (item is BuildingState && ((BuildingState)item).Profile.Type == type)
            {
                matchingTypes.Add((BuildingState)item);
            }
        }

        return matchingTypes;
    }

    public List<BuildingState> GetAllBuildingsWithObjectTypeFromStorage(LevelObjectProfile.ObjectType type)
    {
        List<BuildingState> matchingTypes = new List<BuildingState>();

        foreach (LevelObjectState item in storedLevelObjects.Values)
        {
            if (item is BuildingState && ((BuildingState)item).Profile.Type == type)
            {
                matchingTypes.Add((BuildingState)item);
            }
        }

        return matchingTypes;
    }

    public List<ContractProfile> GetAllAvailableContracts()
    {
        // Business buildings in storage count as well as placed ones.
        List<BusinessBuildingState> businessBuildings = GetAllLevelObjectsWithType<BusinessBuildingState>();
        businessBuildings.AddRange(GetAllStoredObjectsWithType<BusinessBuildingState>());

        List<ContractProfile> availableContracts = new List<ContractProfile>();
        foreach (BusinessBuildingState businessBuilding in businessBuildings)
        {
            List<int> unlocedContracts = businessBuilding.GetUnlockedContracts();
            for (int i = 0; i < unlocedContracts.Count; i++)
            {
                // A contract unlocked by several buildings is added once per building, so the list
                // may hold repeats.
                availableContracts.Add(GameProfile.Instance.GetProfile<ContractProfile>(unlocedContracts[i]));
            }
        }

        return availableContracts;
    }

    public BusinessBuildingState GetBuildingForBuff(BusinessBuff buff)
    {
        // Returns the first business building, placed or stored, whose buff list contains this
        // buff, or null if none does.
        return GetAllLevelAndStoredObjectsWithType<BusinessBuildingState>().Find(x => x.BuffList.Contains(buff));
    }

    public int AmountOfLevelObjectsWithProfileId(int profileId)
    {
        int amount = 0;

        foreach (LevelObjectState item in levelObjects.Values)
        {
            if (item.ProfileId == profileId)
            {
                amount += 1;
            }
        }

        return amount;
    }

    public int AmountOfLevelAndStoredObjectsWithProfileId(int profileId)
    {
        int amount = 0;

        // Counts stored objects too, through the combined list.
        foreach (LevelObjectState item in GetLevelAndStoredObjects())
        {
            if (item.ProfileId == profileId)
            {
                amount += 1;
            }
        }

        return amount;
    }

    public bool IsContractAvailableForCollectible(int collectible)
    {
        // Builds the full contract list on each call, then checks whether any contract tied to the
        // collectible is in it; returns false if none is, including when the collectible has no
        // contracts.
        List<ContractProfile> availableContracts = GetAllAvailableContracts();
        List<Profile> contractsForCollectible = GameProfile.Instance.GetAllContractsForCollectible(collectible);

        foreach (Profile contract in contractsForCollectible)
        {
            if (availableContracts.Contains(contract as ContractProfile))
            {
                return true;
            }
        }

        return false;
    }

    public int AmountOfBuildingsWithObjectType(LevelObjectProfile.ObjectType type)
    {
        int amount = 0;

        // Only placed objects that are BuildingState are counted.
        foreach (BuildingState item in GetAllLevelObjectsWithType<BuildingState>())
        {
            if (item.Profile.Type == type)
            {
                amount += 1;
            }
        }

        return amount;
    }

    public int AmountOfLevelAndStoredBuildingsWithObjectType(LevelObjectProfile.ObjectType type)
    {
        int amount = 0;

        // Unlike the placed-only count, this reads Profile.Type on every object, not only
        // buildings.
        foreach (LevelObjectState item in GetLevelAndStoredObjects())
        {
            if (item.Profile.Type == type)
            {
                amount += 1;
            }
        }

        return amount;
    }

    public int AmountOfBuildingsWithBaseProfileId(int baseProfileId)
    {
        int amount = 0;

        // Placed buildings only; compare with the level-and-stored variant below.
        foreach (BuildingState item in GetAllLevelObjectsWithType<BuildingState>())
        {
            if (item.BaseProfileId == baseProfileId)
            {
                amount += 1;
            }
        }

        return amount;
    }

    public int AmountOfLevelAndStoredBuildingsWithBaseProfileId(int baseProfileId)
    {
        int amount = 0;

        // Stored buildings are included through GetAllLevelAndStoredObjectsWithType.
        foreach (BuildingState item in GetAllLevelAndStoredObjectsWithType<BuildingState>())
        {
            if (item.BaseProfileId == baseProfileId)
            {
                amount += 1;
            }
        }

        return amount;
    }

    /// <summary>
    /// Adds an object to the placed map and returns false without other changes if its ID is
    /// already present. An ID of 0 means unassigned and is replaced from objectIdCounter first, so
    /// the counter advances even if the add then fails.
    /// </summary>
    public bool AddLevelObject(LevelObjectState levelObject)
    {
        if (levelObject.ObjectId == 0)
        {
            levelObject.ObjectId = GetNextObjectId();
        }

        if (!levelObjects.ContainsKey(levelObject.ObjectId))
        {
            levelObjects.Add(levelObject.ObjectId, levelObject);

            // Zoning objects are also listed in ZoningObjects, so CalculateZoningEffectForBuilding
            // can scan just them.
            if (levelObject.Profile.IsZoningObject)
            {
                ZoningObjects.Add(levelObject);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Same ID handling as AddLevelObject, but for storage; ZoningObjects is not touched.
    /// </summary>
    public bool AddLevelObjectToStorage(LevelObjectState levelObject)
    {
        if (levelObject.ObjectId == 0)
        {
            levelObject.ObjectId = GetNextObjectId();
        }

        // An object with no recorded upgrades gets its own ProfileId as the first entry.
        if (levelObject.PassedUpgrades.Count == 0)
        {
            levelObject.PassedUpgrades.Add(levelObject.ProfileId);
        }

        if (!storedLevelObjects.ContainsKey(levelObject.ObjectId))
        {
            storedLevelObjects.Add(levelObject.ObjectId, levelObject);
            return true;
        }

        return false;
    }

    /// <summary>
    /// True only if the ID resolves to a BuildingProfile and the number of placed and stored
    /// buildings with that base profile ID is below its maximum for the player level; e.g. a
    /// maximum of 3 with 3 already owned gives false. An unknown profile gives false.
    /// </summary>
    public bool CanAddLevelObjectToState(int profileId, int playerLevel)
    {
        BuildingProfile profile = GameProfile.Instance.GetProfile<BuildingProfile>(profileId);

        if (profile != null)
        {
            int amountOfBuildingsWithProfile = AmountOfLevelAndStoredBuildingsWithBaseProfileId(profileId);
            return amountOfBuildingsWithProfile < profile.GetMaximumAmount(playerLevel);
        }

        return false;
    }

    public void RemoveLevelObjectFromStorage(long objectId)
    {
        // Dictionary.Remove does nothing for an absent ID.
        storedLevelObjects.Remove(objectId);
    }

    public void RemoveLevelObject(LevelObjectState levelObject)
    {
        // Removes the object from the placed map and, for a zoning object, from ZoningObjects. A
        // residential building is also taken out of the upgradeable lists through
        // RemoveUpgradeable, which raises UpgradeableRemoved.
        if (levelObject.Profile.IsZoningObject)
        {
            ZoningObjects.Remove(levelObject);
        }
        
        levelObjects.Remove(levelObject.ObjectId);

        ResidentialBuildingState resState = levelObject as ResidentialBuildingState;
        
        if(resState != null)
            RemoveUpgradeable(resState);
    }

    /// <summary>
    /// True if any stored object has this exact ProfileId; placed objects are not checked.
    /// </summary>
    public bool ExistsInStorage(int profileId)
    {
        foreach (KeyValuePair<long, LevelObjectState> entry in storedLevelObjects)
        {
            if (entry.Value.ProfileId == profileId)
                return true;
        }

        return false;
    }

    public void AddCostIndex(int buildingLevel)
    {
        // Keeps a running count per building level; the first call for a level sets it to 1, later
        // calls add one.
        if (CostIndexForBuildingLevel.ContainsKey(buildingLevel))
        {
            CostIndexForBuildingLevel[buildingLevel]++;
        }
        else
        {
            CostIndexForBuildingLevel[buildingLevel] = 1;
        }
    }

    public void ResetCostIndex(int buildingLevel)
    {
        // Removing the entry makes GetCostIndex return 0 again for that level.
        if (CostIndexForBuildingLevel.ContainsKey(buildingLevel))
        {
            CostIndexForBuildingLevel.Remove(buildingLevel);
        }
    }

    public int GetCostIndex(int buildingLevel)
    {
        // 0 for levels never counted or since reset.
        return (CostIndexForBuildingLevel.ContainsKey(buildingLevel) ? CostIndexForBuildingLevel[buildingLevel] : 0);
    }

    public void AddUpgradeable(LevelState.UpgradeableType type, ResidentialBuildingState building)
    {
		// A null building is ignored; otherwise its ID is appended to the list for the given type.
		if (building == null) {
			return;
		}
        UpgradeableBuildings[type].Add(building.ObjectId);

        // Cost indices are raised only when ResetGeneratedUpgradeCosts returns true: each building
        // level in the group Parameters returns for the player's level and the building's next
        // level (Level + 1) gets one added through AddCostIndex.
        if (building.ResetGeneratedUpgradeCosts())
        {
            List<int> buildingLevels = Parameters.Instance.GetResidentialCostBuildingLevelGroup(GameState.Instance.PlayerState.Level, building.Level + 1);

            for (int i = 0; i < buildingLevels.Count; i++)
            {
                AddCostIndex(buildingLevels[i]);
            }
        }
    }

    public void AddUpgradeables(Dictionary<UpgradeableType, List<ResidentialBuildingState>> buildings)
    {
        // Calls AddUpgradeable for every building of every type, in dictionary order; the result
        // of FindNewUpgradeableBuildingsForLevel has this shape.
        foreach (KeyValuePair<LevelState.UpgradeableType, List<ResidentialBuildingState>> entry in buildings)
        {
            for (int i = 0; i < entry.Value.Count; i++)
            {
                AddUpgradeable(entry.Key, entry.Value[i]);
            }
        }
    }

    public void RemoveUpgradeable(ResidentialBuildingState building)
    {
        if (building != null)
        {
            foreach (KeyValuePair<UpgradeableType, List<long>> entry in UpgradeableBuildings)
            {
                // Only the first list holding the ID loses it; the break ends the search there.
                if (entry.Value.Contains(building.ObjectId))
                {
                    entry.Value.Remove(building.ObjectId);
                    break;
                }
            }

            // Generated upgrade costs are cleared and the event raised even when the ID was in no
            // list.
            building.ClearGeneratedUpgradeCosts();

            if (UpgradeableRemoved != null)
            {
                UpgradeableRemoved(building.ObjectId);
            }
        }
    }
    
    public bool UpgradeableExists(long objectId)
    {
        foreach (KeyValuePair<UpgradeableType, List<long>> entry in UpgradeableBuildings)
        {
            // Searches all three type lists.
            if (entry.Value.Contains(objectId))
            {
                return true;
            }
        }

        return false;
    }

    public int UpgradeablesCount()
    {
        int count = 0;

        // Total number of IDs across all types.
        foreach (KeyValuePair<UpgradeableType, List<long>> entry in UpgradeableBuildings)
        {
            count += entry.Value.Count;
        }

        return count;
    }

    //Can the upgrade be paid with gems, meaning it is a diamonduprade
    private bool IsBuildingADiamondUpgradeable(long objectId)
    {
        // Looks the ID up among placed, then stored objects, and checks the result as a
        // residential building.
        return IsBuildingADiamondUpgradeable(GetLevelOrStoredObject(objectId) as ResidentialBuildingState);
    }

    //Can the upgrade be paid with gems, meaning it is a diamonduprade
    private bool IsBuildingADiamondUpgradeable(ResidentialBuildingState building)
    {
        // A building counts as a diamond upgradeable when its current upgrade level is not Final,
        // lists at least one upgrade ID, and the first upgrade's cost needs more than zero gems.
        LevelObjectProfile.LevelObjectUpgrade currentUpgrade = building.GetCurrentUpgradeLevel();
        return currentUpgrade.Type != LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final && 
               currentUpgrade.UpgradeIds.Count > 0 && 
               currentUpgrade.GetUpgradeForIndex(0).Cost.Info.Gems > 0;
    }

    //Does the upgradeables list allow for another diamonduprade, diamonduprades are only allowed once in the upgradeable list
    private bool IsDiamondUpgradeLimitReached()
    {
        // Returns true as soon as any ID in any of the three lists refers to a diamond upgradeable
        // building.
        foreach (KeyValuePair<LevelState.UpgradeableType, List<long>> entry in UpgradeableBuildings)
        {
            foreach (long building in entry.Value)
            {
                if (IsBuildingADiamondUpgradeable(building))
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    
    
    public void CalculateZoningEffectForBuilding(BuildingState building)
    {
        // Recomputes from zero on each call, so repeated calls don't accumulate. Zoners with no
        // passed upgrades or no power are skipped; for each remaining zoner, every ZoningEffect
        // entry of its profile whose key puts the building in zone adds its value, e.g. two
        // powered zoners each matching one entry worth 5 give 10. ApplyZoning then runs with the
        // total.
        building.ZoningEffect = 0;

        foreach (var zonerEntry in this.ZoningObjects)
        {
            if(zonerEntry.PassedUpgrades.Count == 0 || !zonerEntry.IsPowered) continue;
            foreach (var grid in zonerEntry.Profile.ZoningEffect)
            {
                if (building.IsInZone(zonerEntry, grid.Key))
                {
                    building.ZoningEffect += grid.Value;
                }
            }
        }

        building.ApplyZoning();
    }

    public int GetTotalResidents()
    {
        // Sums Population over placed residential buildings only; stored ones are left out.
        List<ResidentialBuildingState> residentialBuildingStates = GetAllLevelObjectsWithType<ResidentialBuildingState>();

        int residents = 0;
        foreach (ResidentialBuildingState state in residentialBuildingStates)
        {
            residents += state.Population;
        }

        return residents;
    }

    public int GetTouristLimit()
    {
        int limit = 0;

        foreach (CityBuildingState cityBuilding in GetAllLevelObjectsWithType<CityBuildingState>())
        {
            // Only powered city buildings whose construction is not a ruin add to the limit.
            if (cityBuilding.IsPowered && !(cityBuilding.Construction is RuinedConstructionState))
            {
                limit += cityBuilding.TouristLimit;
            }
        }
        
        // The base limit from Parameters is always added, so with no qualifying buildings the
        // limit is just that base.
        limit += Parameters.Instance.GetBaseTouristLimit();
        
        return limit;
    }

    /// <summary>
    /// Picks new upgrade candidates for a player level without changing the stored lists.
    /// Candidates are placed residential buildings not already upgradeable, not under construction,
    /// not at a Final upgrade level, whose every next upgrade has its requirement fulfilled and
    /// only cost categories unlocked at this level, and that are not diamond upgradeables when one
    /// is already listed. Slots are then filled as HighestLevel, LowestLevel and OldestUnupgraded,
    /// in that order, until the total reaches the limit for the level.
    /// </summary>
    public Dictionary<UpgradeableType, List<ResidentialBuildingState>> FindNewUpgradeableBuildingsForLevel(int level)
    {
        // Work clean first.
        HashSet<int> unlockedCategories = GameProfile.Instance.GetUnlockedCategoriesForLevel(level);
        List<ResidentialBuildingState> buildings = GetAllLevelObjectsWithType<ResidentialBuildingState>();
        // Computed once before any picks; later picks keep the single-diamond rule by purging
        // diamond candidates from the list instead.
        bool diamondUpgradeLimitReached = IsDiamondUpgradeLimitReached();
        buildings.RemoveAll(delegate (ResidentialBuildingState state) {
            // RemoveAll drops every building for which this is true; e.g. a building whose upgrade
            // needs a category not in unlockedCategories fails TrueForAll and is dropped.
            return UpgradeableExists(state.ObjectId) || state.Construction != null
                                                     || state.GetCurrentUpgradeLevel().Type ==
                                                     LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final
                                                     || !state.GetCurrentUpgradeLevel().UpgradeIds.TrueForAll(
                                                         delegate(int id) {
                                                             UpgradeProfile upgrade =
                                                                 GameProfile.Instance.GetProfile<UpgradeProfile>(id);
                                                             return upgrade.Requirement.IsFulfilled() && unlockedCategories
                                                                        .IsSupersetOf(upgrade.Cost.Info.Categories
                                                                            .Keys);
                                                         }) || (diamondUpgradeLimitReached &&
                                                                IsBuildingADiamondUpgradeable(state));
        });
        
        // Place the chosen buildings in this.
        Dictionary<UpgradeableType, List<ResidentialBuildingState>> chosen = new Dictionary<UpgradeableType, List<ResidentialBuildingState>>();
        
        // Count how many buildings we have finalized.
        int count = 0;
        // Count how many buildings we have currently.
        int currentCount = UpgradeablesCount();
        // Get the maximum amount of upgradeable buildings.
        int max = Parameters.Instance.GetUpgradeableBuildingsLimit(level);
        
        //Same for celebrities
        int celebrityCount = GetAllLevelObjectsWithType<CelebrityBuildingState>().Count(state => UpgradeableExists(state.ObjectId));
        // celebrityCount starts from celebrity buildings already in the upgrade lists and rises
        // with each celebrity picked here; once it reaches celebrityMax, celebrity buildings are
        // passed over.
        int celebrityMax = Parameters.Instance.GetUpgradeableCelebrityBuildingsLimit(level);

        // Get the first (normal) building.
        ResidentialBuildingState firstBuilding = GetFirstForUpgrade(buildings, celebrityCount < celebrityMax);
        // If we have an actual «normal» building, and do not still have a list of those in our state.
        if (firstBuilding != null && UpgradeableBuildings[UpgradeableType.HighestLevel].Count == 0 &&
            currentCount + count < max) {
            // We won't need our choice anymore after this, so no need to actually assign it.
            for (int i = 1; i < buildings.Count; i++) { // This is done easier, but otherwise we compare to an entry itself, unnecessarily.
                // Ineligible celebrity buildings are skipped, so neither the seed from
                // GetFirstForUpgrade nor any replacement breaks the celebrity limit.
                if (buildings[i] is CelebrityBuildingState && celebrityCount >= celebrityMax) continue;
                // Strictly greater, so ties keep the earliest; e.g. levels 3, 5, 5 pick the first
                // level-5 building.
                if (buildings[i].Level > firstBuilding.Level) {
                    firstBuilding = buildings[i];
                }
            }
            
            if (chosen.ContainsKey(UpgradeableType.HighestLevel)) {
                chosen[UpgradeableType.HighestLevel].Add(firstBuilding);
            }
            else {
                chosen.Add(UpgradeableType.HighestLevel, new List<ResidentialBuildingState> { firstBuilding });
            }
            // Removing the pick keeps it from being chosen again for a later type.
            buildings.Remove(firstBuilding);
            // If the pick is a diamond upgradeable, every remaining diamond candidate is removed,
            // so a run adds at most one.
            if (IsBuildingADiamondUpgradeable(firstBuilding)) {
                buildings.RemoveAll(IsBuildingADiamondUpgradeable);
            }

            if (firstBuilding is CelebrityBuildingState) {
                celebrityCount++;
            }
            // count holds picks made here and is added to currentCount when checking against max.
            count++;
        }

        // This slot is tried even if the first was not filled; it proceeds only if the LowestLevel
        // list is empty and room remains under max.
        ResidentialBuildingState secondBuilding = GetFirstForUpgrade(buildings, celebrityCount < celebrityMax);

        // If we have an actual «normal» building, and do not still have a list of those in our state.
        if (secondBuilding != null && UpgradeableBuildings[UpgradeableType.LowestLevel].Count == 0 &&
            currentCount + count < max) {
            // We won't need our choice anymore after this, so no need to actually assign it.
            for (int i = 1; i < buildings.Count; i++) { // This is done easier, but otherwise we compare to an entry itself, unnecessarily.
                if (buildings[i] is CelebrityBuildingState && celebrityCount >= celebrityMax) continue;
                // Strictly smaller, so among equal levels the earliest stays.
                if (buildings[i].Level < secondBuilding.Level) {
                    secondBuilding = buildings[i];
                }
            }
            
            if (chosen.ContainsKey(UpgradeableType.LowestLevel)) {
                chosen[UpgradeableType.LowestLevel].Add(secondBuilding);
            }
            else {
                chosen.Add(UpgradeableType.LowestLevel, new List<ResidentialBuildingState> { secondBuilding });
            }
            buildings.Remove(secondBuilding);
            if (IsBuildingADiamondUpgradeable(secondBuilding)) {
                buildings.RemoveAll(IsBuildingADiamondUpgradeable);
            }
            if (secondBuilding is CelebrityBuildingState) {
                celebrityCount++;
            }
            count++;
        }

        // Time to just pick our last ones.
        for (int i = currentCount + count; i < max; i++) {
            ResidentialBuildingState lastBuilding = GetFirstForUpgrade(buildings, celebrityCount < celebrityMax);

            if (lastBuilding != null) {
                // We won't need our choice anymore after this, so no need to actually assign it.
                for (int j = 1; j < buildings.Count; j++) {
                    if (buildings[j] is CelebrityBuildingState && celebrityCount >= celebrityMax) continue;
                    // Smallest LastUpgradeTime wins; ties keep the earlier building.
                    if (buildings[j].LastUpgradeTime < lastBuilding.LastUpgradeTime) {
                        lastBuilding = buildings[j];
                    }
                }

                if (chosen.ContainsKey(UpgradeableType.OldestUnupgraded)) {
                    chosen[UpgradeableType.OldestUnupgraded].Add(lastBuilding);
                }
                else {
                    chosen.Add(UpgradeableType.OldestUnupgraded, new List<ResidentialBuildingState> { lastBuilding });
                }
                buildings.Remove(lastBuilding);
                if (IsBuildingADiamondUpgradeable(lastBuilding)) {
                    buildings.RemoveAll(IsBuildingADiamondUpgradeable);
                }
                if (lastBuilding is CelebrityBuildingState) {
                    celebrityCount++;
                }
                count++;
            }
        }

        return chosen;
    }

    //Gets the first item in the list that is not a celebritybuilding if specified, used to make sure we don't have more than the limit celebritybuilding upgradeables
    private ResidentialBuildingState GetFirstForUpgrade(List<ResidentialBuildingState> states, bool celebrityBuildingsAllowed)
    {
        // Returns null when the list is empty or holds only celebrity buildings that are not
        // allowed.
        for (int i = 0; i < states.Count; i++)
        {
            if (states[i] is CelebrityBuildingState && !celebrityBuildingsAllowed)
            {
                continue;
            }

            return states[i];
        }

        return null;
    }

    public void AddPlot(long objectId)
    {
        // Called for its side effect: it builds buildablePlots from the placed objects on first
        // use, so the list exists before it is changed.
        GetAmountOfPlots();
        buildablePlots.Add(objectId);
    }

    public void RemovePlot(long objectId)
    {
        // Makes sure the lazily built list exists before removing from it.
        GetAmountOfPlots();
        if (buildablePlots.Contains(objectId))
        {
            buildablePlots.Remove(objectId);
        }
    }

    public int GetAmountOfPlots()
    {
        // Built once on first use: a plot is a placed residential building whose profile has an
        // opening cost, which is still in placement construction and unpaid. After that only
        // AddPlot and RemovePlot change the list.
        if (buildablePlots == null)
        {
            buildablePlots = new List<long>();
            foreach (LevelObjectState item in levelObjects.Values)
            {
                ResidentialBuildingState resbuildingState = item as ResidentialBuildingState;
                if (resbuildingState != null && resbuildingState.Profile.HasOpeningCost && resbuildingState.Construction is PlacementConstructionState && !resbuildingState.IsPaid)
                {
                    buildablePlots.Add(resbuildingState.ObjectId);
                }
            }
        }

        return buildablePlots.Count;
    }
    
    public static int GetPopulationDifferenceForUpgrade(UpgradeProfile upgrade, BuildingState currentState)
    {
        // Difference between population after and before the upgrade, both adjusted for the
        // building's current zoning effect; e.g. if the calculation gives 12 for the base
        // population and 18 for the upgrade's residents, the result is 6.
        return Parameters.Instance.CalculatePopulationForZoning(upgrade.Residents, currentState.ZoningEffect) - Parameters.Instance.CalculatePopulationForZoning(currentState.BasePopulation, currentState.ZoningEffect);
    }

    /// <summary>
    /// Which rule chose an upgradeable building; the integer values are what Encode writes as keys,
    /// so changing them changes how existing saves are read.
    /// </summary>
    public enum UpgradeableType : int
    {
        OldestUnupgraded = 0,
        HighestLevel = 1,
        LowestLevel = 2
    };

    /// <summary>
    /// Raised by RemoveUpgradeable with the removed building's ID.
    /// </summary>
    public event UpgradeableRemovedHandler UpgradeableRemoved;
    public delegate void UpgradeableRemovedHandler(long objectId);

    /// <summary>
    /// Placed objects keyed by their ObjectId; the add methods use the object's own ObjectId as the
    /// key.
    /// </summary>
    private Dictionary<long, LevelObjectState> levelObjects;
    /// <summary>
    /// Objects in storage, keyed the same way; GetLevelOrStoredObject consults it only after the
    /// placed map.
    /// </summary>
    private Dictionary<long, LevelObjectState> storedLevelObjects;

    /// <summary>
    /// One ID list per UpgradeableType, all three created in the constructor, so code indexes it
    /// directly by type.
    /// </summary>
    public Dictionary<UpgradeableType, List<long>> UpgradeableBuildings;
    
    /// <summary>
    /// Flattens all three lists into a new list, ordered by dictionary enumeration.
    /// </summary>
    public List<long> ListOfUpgradeableBuildings => new List<long>(UpgradeableBuildings.SelectMany(pair => pair.Value));
    public List<ExtensionProfile> UnlockedExtensions { get; private set; } 
    /// <summary>
    /// Placed objects whose profile is a zoning object, kept in step by AddLevelObject and
    /// RemoveLevelObject and rebuilt from IDs by Decode.
    /// </summary>
    public List<LevelObjectState> ZoningObjects { get; private set; }

    /// <summary>
    /// Null until first needed; see GetAmountOfPlots.
    /// </summary>
    private List<long> buildablePlots;
    /// <summary>
    /// Returns a copy, so changes to the result do not affect the tracked plots.
    /// </summary>
    public List<long> ListOfBuildablePlots => new List<long>(buildablePlots);

    /// <summary>
    /// Maps a building level to a running count raised by AddCostIndex and cleared by
    /// ResetCostIndex.
    /// </summary>
    public Dictionary<int, int> CostIndexForBuildingLevel { get; private set; }
    
    /// <summary>
    /// Marked for Unity serialization as well as written by Encode.
    /// </summary>
    [UnityEngine.SerializeField]
    private long objectIdCounter = STARTING_VALUE_FOR_OBJECT_IDS;

    /// <summary>
    /// Starts at 0 for each instance and is not persisted.
    /// </summary>
    private long staticObjectIdCounter;

    public LevelState() : base()
    {
        // Every collection is created here, so the rest of the class assumes these members are
        // non-null; buildablePlots alone is built lazily.
        levelObjects = new Dictionary<long, LevelObjectState>();
        storedLevelObjects = new Dictionary<long, LevelObjectState>();
        ZoningObjects = new List<LevelObjectState>();
        UnlockedExtensions = new List<ExtensionProfile>();
        CostIndexForBuildingLevel = new Dictionary<int, int>();
        
        // Initialize the list with empty lists for each category.
        UpgradeableBuildings = new Dictionary<UpgradeableType, List<long>>()
        {
            {UpgradeableType.HighestLevel, new List<long>()},
            {UpgradeableType.LowestLevel, new List<long>()},
            {UpgradeableType.OldestUnupgraded, new List<long>()},
        };
    }

    

}
