/*
 * Holds a manager's profile, a level for each perk and at most one pending perk upgrade. The
 * overall level is one plus the sum of perk levels. Preview copies can count the pending upgrade
 * as finished before a time limit. Serialization stores perk profiles as integer ids and resolves
 * them back through GameProfile.
 */
using System.Collections.Generic;
using UnityEngine;

public class ManagerState : IMultiSerializable
{
	protected int profileId;
	protected ManagerUpgradeState currentUpgrade;
	/// <summary>
	/// The keys are profile objects in memory but profile ids on disk; Encode and Decode convert
	/// between the two.
	/// </summary>
	protected Dictionary<ManagerPerkProfile, int> perkLevels = new Dictionary<ManagerPerkProfile, int>();

	public delegate void ManagerLevelUpgradeHandler();
	public event ManagerLevelUpgradeHandler ManagerLevelUpgraded;
	public ManagerProfile Profile { get; protected set; }
	public int ProfileId
	{
		get { return profileId; }
		// The lookup runs only when the id actually changes, so assigning the same id keeps the
		// current Profile.
		protected set {
			if(profileId != value) {
				profileId = value;
				Profile = GameProfile.Instance.GetProfile<ManagerProfile>(profileId);
			}
		}
	}
	public ManagerUpgradeState CurrentUpgrade { get { return currentUpgrade; } set { currentUpgrade = value; } }

	/// <summary>
	/// Returns null for a null profile. Otherwise the starting perk levels are copied from the
	/// profile's PerkProfiles.
	/// </summary>
	public static ManagerState Create(ManagerProfile profile)
	{
		if(profile != null)
		{
			var state = new ManagerState();
			state.profileId = profile.ProfileId;
			state.Profile = profile;
			
			foreach (var kvp in profile.PerkProfiles)
			{
				state.perkLevels.Add(kvp.Key, kvp.Value);
			}
			
			return state;
		}
		return null;
	}

	/// <summary>
	/// When copyUnimproved is false, perks at level 0 or below are left out.
	/// </summary>
	private Dictionary<ManagerPerkProfile, int> CopyPerks(bool copyUnimproved = true)
	{
		var perks = new Dictionary<ManagerPerkProfile, int>();
		
		foreach (var kvp in perkLevels)
		{
			if (copyUnimproved || kvp.Value > 0)
				perks.Add(kvp.Key, kvp.Value);
		}
		
		return perks;
	}

	/// <summary>
	/// Example: a perk at level 2 with an upgrade ending at 100 becomes 3 when the limit is 150,
	/// and stays 2 when the limit is 100 because the test is strict. A perk that is missing, for
	/// instance one filtered out at level 0, is added at 1.
	/// </summary>
	public Dictionary<ManagerPerkProfile, int> CopyUpgradedPerks(long upgradeEndLimit, bool copyUnimproved = true)
	{
		var perks = CopyPerks(copyUnimproved);
		
		if (CurrentUpgrade != null && CurrentUpgrade.EndTime < upgradeEndLimit)
		{
			int level;
			if (perks.TryGetValue(CurrentUpgrade.Perk, out level))
			{
				perks[CurrentUpgrade.Perk] = level + 1;
			}
			else
			{
				perks.Add(CurrentUpgrade.Perk, 1);
			}
		}
		
		return perks;
	}
	
	public int GetLevelForPerk(ManagerPerkProfile profile)
	{
		int value;
		if (perkLevels.TryGetValue(profile, out value))
		{
			return value;
		}
		
		return 0;
	}

	/// <summary>
	/// An unknown perk starts at level 1. ManagerLevelUpgraded fires after the change.
	/// </summary>
	public void UpgradePerk(ManagerPerkProfile profile)
	{
		int value;
		if (perkLevels.TryGetValue(profile, out value))
		{
			perkLevels[profile] = (value+1);
		}
		else
		{
			perkLevels.Add(profile, 1);
		}
		
		if (ManagerLevelUpgraded != null)
			ManagerLevelUpgraded();
	}

	/// <summary>
	/// Each perk adjusts the same duration in turn through ref, so the result is the chain of all
	/// adjustments in dictionary order.
	/// </summary>
	public long ApplyDuration(long duration)
	{
		foreach (var perk in perkLevels)
		{
			perk.Key.Perk.ApplyDuration(ref duration, perk.Value, perk.Key);
		}
		
		return duration;
	}

	/// <summary>
	/// Example: perks at levels 2 and 1 give 1 + 2 + 1 = 4.
	/// </summary>
	public int GetLevel()
	{
		int level = 1;
		
		foreach (var perk in perkLevels)
		{
			level += perk.Value;
		}
		
		return level;
	}

	/// <summary>
	/// Perks are added to the existing dictionary, which must not already hold them because Add
	/// throws on a duplicate key. Ids that no longer resolve to a perk profile are dropped.
	/// </summary>
	public bool Decode(IDecoder coder)
	{
		var success = true;
		
		success &= coder.Get("profileId", out profileId, 0);
		Profile = GameProfile.Instance.GetProfile<ManagerProfile>(profileId);
		
		coder.Get("upgrade", ref currentUpgrade);
		
		Dictionary<int, int> profileLevels;
		coder.Get("perks", out profileLevels);
		if (profileLevels != null)
		{
			foreach (var kvp in profileLevels)
			{
				var perk = GameProfile.Instance.GetProfile<ManagerPerkProfile>(kvp.Key);
				if (perk != null)
				{
					perkLevels.Add(perk, kvp.Value);
				}
			}
		}
		
		return true;
	}
	
	public void Encode(IEncoder coder)
	{
		coder.Add("profileId", profileId);
		coder.Add("upgrade", currentUpgrade);
		
		// The perks key is omitted when there are no levels. Decode then reads null and leaves the
		// dictionary empty.
		if (perkLevels.Count > 0)
		{
			var data = new Dictionary<int, int>();
			foreach (var kvp in perkLevels)
			{
				data.Add(kvp.Key.ProfileId, kvp.Value);
			}
			coder.Add("perks", data);
		}
	}
}

/// <summary>
/// A pending upgrade of one perk that ends at endTime. Encode reads perk.ProfileId, so perk must be
/// set.
/// </summary>
public class ManagerUpgradeState : IMultiSerializable
{
	protected long endTime;
	protected ManagerPerkProfile perk;

	public long EndTime { get { return endTime; } }
	public ManagerPerkProfile Perk { get { return perk; } }

	public static ManagerUpgradeState Create(ManagerPerkProfile perk, long endTime)
	{
		return new ManagerUpgradeState( ) { endTime = endTime, perk = perk };
	}
	
	public bool Decode(IDecoder coder)
	{
		// A missing endTime reads as 0.
		coder.Get("endTime", out endTime, 0L);
		
		int tmp;
		coder.Get("perk", out tmp, 0);
		perk = GameProfile.Instance.GetProfile<ManagerPerkProfile>(tmp);
		
		return true;
	}
	
	public void Encode(IEncoder coder)
	{
		coder.Add("endTime", endTime);
		coder.Add("perk", perk.ProfileId);
	}
}
