/*
 * Holds the saved state of one placed building: its level and upgrade shape step, add-ons,
 * per-slot colors, ongoing construction, zoning and worth values, and a generated reward. Create
 * picks the concrete subclass from the profile's object type, and subclasses override the virtual
 * members for costs, buffs, population and residents. Every setter and LevelUp call OnStateChanged
 * after changing the field. Construction runs as StartConstruction, then optionally
 * SpeedupConstruction, then EndConstruction, which raises BuildingConstructionCollected. Encode
 * omits fields that are at their default and Decode supplies the same defaults, so the two must
 * change together.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using Random = UnityEngine.Random;

public class BuildingState : LevelObjectState
{
	public delegate void BuildingConstructionChangedHandler();
	public event BuildingConstructionCollectedHandler BuildingConstructionCollected;
	public delegate void BuildingConstructionCollectedHandler();

	/// <summary>
	/// Index into the profile's upgrade list for the current shape. It starts at 0, LevelUp
	/// advances it and the ProfileId setter resets it, but that setter does not reset level, so the
	/// two can differ.
	/// </summary>
	protected int shapeLevel;
	
	protected int level = 1;
	public int ZoningEffect;
	public int Worth;
	protected List<AddonUpgradeProfile> addons = new List<AddonUpgradeProfile>();
	protected ConstructionState construction;
	protected Dictionary<int, Vector3> colors = new Dictionary<int, Vector3>();
	public bool IsOpened;

	public ResourceDictionary GeneratedBuildReward;
	
	public BuildingState()
		: base()
	{
	}

	public BuildingState(int profileId) : base(profileId)
	{
	}

	public BuildingState(int profileId, Vector2 positionOnGrid, int rotation)
		: base(profileId, positionOnGrid, rotation)
	{
	}

	/// <summary>
	/// Returns null for a null profile or for an object type with no case below, so callers must
	/// check the result.
	/// </summary>
	public static BuildingState Create(BuildingProfile profile)
	{
		if (profile == null)
		{
			return null;
		}

		switch (profile.Type)
		{
			case LevelObjectProfile.ObjectType.Business:
				return new BusinessBuildingState(profile.ProfileId);
			case LevelObjectProfile.ObjectType.Residential:
				return new ResidentialBuildingState(profile.ProfileId);
			case LevelObjectProfile.ObjectType.City:
				return new CityBuildingState(profile.ProfileId);
			case LevelObjectProfile.ObjectType.Decoration:
				return new DecorationBuildingState(profile.ProfileId);
			case LevelObjectProfile.ObjectType.Landmark:
				return new LandmarkBuildingState(profile.ProfileId);
			case LevelObjectProfile.ObjectType.BusinessDeco:
				return new BusinessDecoBuildingState(profile.ProfileId);
			case LevelObjectProfile.ObjectType.Celebrity:
				return new CelebrityBuildingState(profile.ProfileId);

			default:
				return null;
		}
	}

	public static BuildingState Create(int profileId)
	{
		return Create(GameProfile.Instance.GetProfile<BuildingProfile>(profileId));
	}

	public override int ProfileId
	{
		get { return profileId; }
		set
		{
			profileId = value;
			// Cleared together with shapeLevel, so that no data from the old id stays paired with
			// the new one.
			profile = null;
			shapeLevel = 0;
			OnStateChanged();
		}
	}

	public List<AddonUpgradeProfile> Addons
	{
		get { return addons; }
		set
		{
			addons = value;
			OnStateChanged();
		}
	}

	public Dictionary<int, Vector3> Colors
	{
		get { return colors; }
		set
		{
			colors = value;
			OnStateChanged();
		}
	}

	public int Level
	{
		get { return level; }
	}

	public ConstructionState Construction
	{
		get { return construction; }
		set
		{
			construction = value;
			OnStateChanged();
		}
	}

	public virtual int ResidentCharacterId
	{
		get { return 0; }
	}

	public virtual string Name
	{
		get { return Profile.Name; }
	}
	
	public BuildingProfile Profile
	{
		get { return (BuildingProfile)base.Profile; }
	}
	
	public virtual LevelObjectProfile.LevelObjectUpgrade GetCurrentUpgradeLevel()
	{
		return Profile.GetUpgradeForLevel(shapeLevel);
	}
	
	/// <summary>
	/// Returns whether this building will not be available for building after the next upgrade
	/// </summary>
	public bool IsNextUpgradeFinal()
	{
		//invalid state: no final after current upgrade
		if (Profile.GetUpgradeForLevel(shapeLevel + 1).Type != LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final
			|| this.Construction is PlacementConstructionState)
		{
			// Reached when the step after the current one is not Final, or while a placement
			// construction is in progress.
			return false;
		}

		//final after building upgrade
		if ((Profile.GetUpgradeForLevel(shapeLevel).Type != LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Shape
		     && Profile.GetUpgradeForLevel(shapeLevel + 1).Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final)
		    //final after business times
		    || (Profile.GetUpgradeForLevel(shapeLevel).Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Shape
		        && Profile.GetUpgradeForLevel(shapeLevel).GetUpgradeForIndex<BuildingProfile>(0)
			        .GetUpgradeForLevel(0).Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final))
		{
			// Reached when the next step is Final and either the current step is not a Shape, or
			// it is a Shape whose first sub-profile's level-0 upgrade is Final.
			return true;
		}

		// The current step is a Shape whose first sub-profile does not start with Final.
		return false;
	}

	/// <summary>
	/// Base buildings offer no upgrades, so HasEnoughResourcesForAtLeastOneUpgrade returns false
	/// unless a subclass overrides this.
	/// </summary>
	public virtual List<ResourceDictionary> GetAllUpgradeCosts()
	{
		var retVal = new List<ResourceDictionary>(); 
		
		return retVal;
	}

	/// <summary>
	/// True as soon as TransactionManager can take any one cost; an empty list gives false.
	/// </summary>
	public bool HasEnoughResourcesForAtLeastOneUpgrade()
	{
		foreach (var cost in GetAllUpgradeCosts())
		{
			if (TransactionManager.Instance.CanTake(cost))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Raises level and shapeLevel by one each and returns the new level. From a fresh state (1,
	/// 0), two calls give level 3 and shapeLevel 2.
	/// </summary>
	public int LevelUp()
	{
		level++;
		shapeLevel++;
		OnStateChanged();

		return level;
	}

	public virtual void ApplyZoning()
	{
	}

	public virtual int BasePopulation
	{
		get { return 0; }
	}
	
	public virtual List<BusinessBuff> GetActiveBuffs()
	{
		return new List<BusinessBuff>();
	}
	
	public void SetRandomBaseColors()
	{
		SetRandomBaseColors(Profile);
	}
	
	/// <summary>
	/// For each color slot in the profile, this picks a listed color at random; the int overload of
	/// Random.Range excludes its upper bound, so the index is 0 to Count-1. The chosen color
	/// overwrites the slot, and slots with no listed colors keep their current value.
	/// </summary>
	public void SetRandomBaseColors(BuildingProfile bProf)
	{
		if (bProf != null)
		{
			foreach (KeyValuePair<int, List<Vector3>> kvp in bProf.BaseColors)
			{
				if (kvp.Value.Count > 0)
				{
					Vector3 col = kvp.Value[Random.Range(0, kvp.Value.Count)];
					colors[kvp.Key] = col;
				}
			}
		}
		else
		{
			logger.W("BuildingState.SetRandomBaseColors - building profile is null!");
		}
	}

	/// <summary>
	/// Start runs before the assignment, so the state is already started when OnStateChanged fires
	/// from the Construction setter.
	/// </summary>
	public void StartConstruction(ConstructionState state)
	{
		state.Start(this);
		Construction = state;
	}

	public void SpeedupConstruction(long time)
	{
		Construction.EndTime = time;
	}

	/// <summary>
	/// The order matters: End runs first, then the BuildingConstructionCollected handlers still see
	/// Construction set, and only then is it cleared. Without a construction this does nothing.
	/// </summary>
	public void EndConstruction()
	{
		if (Construction != null)
		{
			Construction.End(this);
			OnConstructionCompleted();
			Construction = null;
		}
	}

	protected void OnConstructionCompleted()
	{
		if (BuildingConstructionCollected != null)
		{
			BuildingConstructionCollected();
		}
	}

	public override bool Decode(IDecoder coder)
	{
		bool result = base.Decode(coder);

		// These defaults match the values Encode skips, so a field omitted on save comes back with
		// the same value.
		coder.Get("level", out level, 1);
		coder.Get("shapeLevel", out shapeLevel, 0);
		coder.Get("constructionState", ref construction);
		coder.Get("zoning", out ZoningEffect, 0);
		coder.Get("worth", out Worth, 0);
		coder.Get("isOpened", out IsOpened, false);
		coder.Get("generatedBuildReward", ref GeneratedBuildReward);

		IDecoder arrayDecoder;
		// Addons are saved as profile ids and resolved to profiles here; each one is appended to
		// the existing list.
		if (coder.Get("addons", out arrayDecoder))
		{
			for (int i = 0; i < arrayDecoder.Count; i++)
			{
				int addonId;
				arrayDecoder.Get(i, out addonId);
				addons.Add(GameProfile.Instance.GetProfile<AddonUpgradeProfile>(addonId));
			}
		}

		IDecoder colorDecoder;
		// Color keys are stored as strings. Keys that don't parse as int are dropped, and a
		// missing value becomes Vector3.one.
		if (coder.Get("colors", out colorDecoder))
		{
			for (int i = 0; i < colorDecoder.Count; i++)
			{
				Vector3 color;
				string key;
				colorDecoder.GetKey(i, out key);
				colorDecoder.Get(key, out color, Vector3.one);

				int index;
				if (int.TryParse(key, out index))
				{
					colors[index] = color;
				}
			}
		}

		// The profile is loaded from the decoded id before ApplyZoning, so overrides can read it
		// along with the other decoded fields.
		profile = GameProfile.Instance.GetProfile<LevelObjectProfile>(profileId);
		ApplyZoning();
		
		return result;
	}

	public override void Encode(IEncoder coder)
	{
		base.Encode(coder);

		if (level != 1)
		{
			coder.Add("level", level);
		}

		if (shapeLevel != 0)
		{
			coder.Add("shapeLevel", shapeLevel);
		}

		if (construction != null)
		{
			coder.Add("constructionState", construction);
		}

		if (ZoningEffect != 0)
		{
			coder.Add("zoning", ZoningEffect);
		}

		if (Worth != 0)
		{
			coder.Add("worth", Worth);
		}

		// isOpened is always written, unlike the fields above, which are skipped at their
		// defaults.
		coder.Add("isOpened", IsOpened);
		
		if (GeneratedBuildReward != null && !GeneratedBuildReward.IsEmpty())
		{
			coder.Add("generatedBuildReward", GeneratedBuildReward);
		}

		if (addons.Count > 0)
		{
			IEncoder addonEncoder = coder.CreateArray();
			for (int i = 0; i < addons.Count; i++)
			{
				addonEncoder.Add(addons[i].ProfileId);
			}
			coder.Add("addons", addonEncoder);
		}

		if (colors.Count > 0)
		{
			IEncoder colorEncoder = coder.CreateArray();
			foreach (var kvp in colors)
			{
				colorEncoder.Add(kvp.Key.ToString(), kvp.Value);
			}
			coder.Add("colors", colorEncoder);
		}
	}
}
