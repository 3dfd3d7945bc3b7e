/*
 * Extends a building with business features: buffs granted per building level from Parameters,
 * hired managers with one of them selected, and contracts unlocked through upgrades. A buff is
 * added at most once per buff profile id and stays in BuffList after it ends; GetActiveBuffs
 * filters out the ended ones. Decode reads its own keys before calling the base Decode.
 */
using System.Collections.Generic;
using System.Linq;

public class BusinessBuildingState : BuildingState
{
	public List<BusinessBuff> BuffList = new List<BusinessBuff>();
	/// <summary>
	/// Managers hired for this business; SelectedManager is the one at work, or null.
	/// </summary>
	public List<ManagerState> BoughtManagers = new List<ManagerState>();
	public ManagerState SelectedManager;

	public BusinessBuildingState() : base()
	{
		BuffList = new List<BusinessBuff>();
	}

	public BusinessBuildingState(int profileId) : base(profileId)
	{
		BuffList = new List<BusinessBuff>();
	}

	public BusinessBuff ManagerBusinessBuff
	{
		// The first buff whose profile id equals the manager buff id from Parameters, or null when
		// no such buff was granted.
		get { return BuffList.FirstOrDefault(bb => bb.Profile.ProfileId == Parameters.Instance.GetManagerBusinessBuff()); }
	}

	public bool IsManagerUnlocked
	{
		get
		{
			// Unlocked when the profile has no upgrades, when the level reaches the configured
			// threshold, or when the profile is a diamond variant.
			return Profile.Upgrades.Count == 0 || Level >= Parameters.Instance.GetManagerUnlockBuildingLevel() ||
			       Profile.IsDiamondVariant;
		}
	}
	
	public List<int> GetUnlockedContracts()
	{
		List<int> contracts = new List<int>();
		contracts.AddRange(Profile.BaseContractIds);
		// Only upgrades already passed count: with shapeLevel 2, the contracts of upgrades 0 and 1
		// are added. A Contract of 0 means that upgrade has no contract.
		for (int upgrade = 0; upgrade < shapeLevel; upgrade++)
		{
			if (profile.Upgrades[upgrade].Contract != 0)
				contracts.Add(profile.Upgrades[upgrade].Contract);
		}

		return contracts;
	}
	
	public List<int> GetAllContracts()
	{
		List<int> contracts = new List<int>();
		contracts.AddRange(Profile.BaseContractIds);
		for (int upgrade = 0; upgrade < profile.Upgrades.Count; upgrade++)
		{
			if (profile.Upgrades[upgrade].Contract != 0)
				contracts.Add(profile.Upgrades[upgrade].Contract);
		}

		return contracts;
	}

	public override List<ResourceDictionary> GetAllUpgradeCosts()
	{
		var level = GetCurrentUpgradeLevel();
		var retVal = new List<ResourceDictionary>(); 
		for (int i = 0; i < level.UpgradeIds.Count; ++i)
		{
			// Produces one generated cost per upgrade option offered at the current upgrade step.
			retVal.Add(level.GetUpgradeForIndex(i).Cost.Generate(null));
		}
		
		return retVal;
	}

	public override List<BusinessBuff> GetActiveBuffs()
	{
		return BuffList.Where(b => !b.IsEnded).ToList();
	}

	public void ApplyBuffsIfAvailable(long time)
	{
		ApplyBuffForLevel(time, Level);
	}

	private bool ApplyBuffForLevel(long time, int buildingLevel)
	{
		List<int> buffIds = Parameters.Instance.GetBusinessBuffIdForLevel(buildingLevel, Profile.IsDiamondVariant);

		if (buffIds.Count == 0)
		{
			return false;
		}

		bool result = false;
		
		foreach(int buff in buffIds)
		{
			// ContainsBuff also matches ended buffs, so a buff id is never granted twice.
			if (!ContainsBuff(buff))
			{
				BusinessBuff newBuff = BusinessBuff.Create(buff);

				if (BuffList == null)
				{
					BuffList = new List<BusinessBuff>();
				}

				BuffList.Add(newBuff);

				newBuff.StartBuff(time);
				result = true;
			}
		}
		// True if at least one new buff was started.
		return result;
	}

	public bool ContainsBuff(int profileId)
	{
		foreach (BusinessBuff buff in BuffList)
		{
			if (buff.Profile.ProfileId == profileId)
			{
				return true;
			}
		}

		return false;
	}

	public bool RetroactivelyApplyBuffs(long time)
	{
		bool result = false;
		// Applies levels 1 through Level in turn. ApplyBuffForLevel is called before the OR, so
		// every level still runs after result becomes true.
		for (int i = 1; i <= Level; ++i)
		{
			bool applyResult = ApplyBuffForLevel(time, i);
			result = result || applyResult;
		}
		return result;
	}

	public override void Encode(IEncoder coder)
	{
		base.Encode(coder);

		coder.Add("buffs", BuffList);
		coder.Add("boughtManagers", BoughtManagers);
		coder.Add("selectedManager", SelectedManager != null ? SelectedManager.ProfileId : 0);
	}

	public override bool Decode(IDecoder coder)
	{
		List<BusinessBuff> buffs;
		coder.Get("buffs", out buffs);

		if (buffs != null)
		{
			BuffList = buffs;
		}

		List<ManagerState> managers;
		if (coder.Get("boughtManagers", out managers) && managers != null)
		{
			BoughtManagers = managers;
		}
		int selectedId;
		coder.Get("selectedManager", out selectedId, 0);
		// The selected manager is saved as its profile id. An id of 0, or one that is not among
		// the bought managers, leaves SelectedManager null.
		SelectedManager = BoughtManagers.Find(manager => manager.ProfileId == selectedId);

		return base.Decode(coder);
	}
}
