/*
 * Models a building change that runs for a time and applies its effect when it finishes. Start
 * sets the phase to Started, or straight to Ended when the upgrade has zero duration. End in each
 * subclass applies its effect to the BuildingState, then calls the base End, which marks the phase
 * Collected. Subclasses choose the construction-site prefab path and the effect: add an addon, set
 * colors, switch the building's profile, level up only, record a placement, or show a ruin. Only
 * the end time, the upgrade's profile id and the phase are saved, and Decode looks the profile up
 * again in GameProfile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConstructionState : IMultiSerializable, IEncodable, IDecodable
{
	public long EndTime;
	public UpgradeProfile Upgrade;
	/// <summary>
	/// Defaults to NotStarted, the first enum value, until Start runs.
	/// </summary>
	public ConstructionPhase Phase;

	public ConstructionState()
	{
	}

	public ConstructionState(long endTime, UpgradeProfile upgrade)
	{
		EndTime = endTime;
		Upgrade = upgrade;
	}

	/// <summary>
	/// The base has no progress prefab; each subclass supplies one.
	/// </summary>
	public virtual string ProgressAnimation { get { return string.Empty; } }
	public virtual string EndedAnimation { get { return "Buildings/ConstructionSites/26002-prefab"; } }

	public virtual bool IsOpeningConstruction { get { return false; } }

	public virtual void Start(BuildingState state)
	{
		// Example: an upgrade with Duration 0 skips the running phase and is Ended at once, ready
		// for End.
		Phase = Upgrade.Duration == 0 ? ConstructionPhase.Ended : ConstructionPhase.Started;
	}

	public virtual void End(BuildingState state)
	{
		Phase = ConstructionPhase.Collected;
	}

	public virtual void Encode(IEncoder coder)
	{
		coder.Add("endTime", EndTime);
		coder.Add("upgradeId", Upgrade.ProfileId);
		coder.Add("phase", (int) Phase);
	}

	public virtual bool Decode(IDecoder coder)
	{
		coder.Get("endTime", out EndTime);
		int upgradeId;
		coder.Get("upgradeId", out upgradeId);
		Upgrade = GameProfile.Instance.GetProfile<UpgradeProfile>(upgradeId);
		int phase;
		coder.Get("phase", out phase);
		// The phase is stored as its int value and cast back, so reordering the enum changes what
		// saved data means.
		Phase = (ConstructionPhase) phase;
		return true;
	}

	public enum ConstructionPhase
	{
		NotStarted,
		Started,
		Ended,
		Collected
	}
}

public class AddonConstructionState : ConstructionState
{
	public AddonConstructionState() { }

	public AddonConstructionState(long endTime, UpgradeProfile upgrade) : base(endTime, upgrade)
	{
	}

	public override string ProgressAnimation { get { return "Buildings/ConstructionSites/26001-prefab"; } }

	/// <summary>
	/// The addon is added only if missing, so a repeated End does not duplicate it. The level-up
	/// and the passed-upgrade entry still happen on every call. The base End runs last so Collected
	/// is set after the effects.
	/// </summary>
	public override void End(BuildingState state)
	{
		if (!state.Addons.Contains(Upgrade as AddonUpgradeProfile))
		{
			state.Addons.Add(Upgrade as AddonUpgradeProfile);
		}
		state.LevelUp();
		state.PassedUpgrades.Add(Upgrade.ProfileId);
		base.End(state);
	}
}

public class ColorConstructionState : ConstructionState
{
	public Dictionary<int, Vector3> Colors = new Dictionary<int, Vector3>();

	public ColorConstructionState() { }

	public ColorConstructionState(long endTime, Dictionary<int, Vector3> colors, UpgradeProfile upgrade) : base(endTime, upgrade)
	{
		Colors.Clear();
		// Copies the caller's map, so later changes to the argument do not reach this state.
		Colors = new Dictionary<int, Vector3>(colors);
	}

	public override string ProgressAnimation { get { return "Buildings/ConstructionSites/26001-prefab"; } }

	public override void End(BuildingState state)
	{
		// The building receives this same dictionary instance, not a copy.
		state.Colors = Colors;
		state.LevelUp();
		state.PassedUpgrades.Add(Upgrade.ProfileId);
		base.End(state);
	}

	public override void Encode(IEncoder coder)
	{
		base.Encode(coder);

		IEncoder colors = coder.CreateEmpty();
		foreach (var pair in Colors)
		{
			colors.Add(pair.Key.ToString(), pair.Value);
		}
		coder.Add("colors", colors);
	}

	public override bool Decode(IDecoder coder)
	{
		base.Decode(coder);

		IDecoder colorsDecoder;
		// Missing vectors default to Vector3.one. Keys that are not integers are dropped. Entries
		// are written into the existing map without clearing it.
		if (coder.Get("colors", out colorsDecoder))
		{
			for (int i = 0; i < colorsDecoder.Count; ++i)
			{
				Vector3 vector;
				string key;
				colorsDecoder.GetKey(i, out key);
				colorsDecoder.Get(key, out vector, Vector3.one);
				int id;
				if (Int32.TryParse(key, out id))
				{
					Colors[id] = vector;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Looks up the vector chosen for this color slot, then the upgrade's option list for that
	/// slot, and returns the MenuColor of the option whose ObjectColor equals the vector exactly.
	/// It returns white when the slot, the list or a match is missing. Upgrade must be a
	/// ColorUpgradeProfile, or the cast throws.
	/// </summary>
	public Color GetMenuColor(int colorNum)
	{
		Vector3 colorVector;
		if (Colors.TryGetValue(colorNum, out colorVector))
		{
			ColorUpgradeProfile upgrade = (ColorUpgradeProfile) Upgrade;
			List<ColorUpgradeProfile.BuildingColor> colors;
			if (upgrade.Colors.TryGetValue(colorNum, out colors))
			{
				foreach (ColorUpgradeProfile.BuildingColor color in colors)
				{
					if (color.ObjectColor == colorVector)
					{
						return color.MenuColor;
					}
				}
			}
		}
		return Color.white;
	}
}

public class ShapeConstructionState : ConstructionState
{
	public ShapeConstructionState() { }

	public ShapeConstructionState(long endTime, UpgradeProfile upgrade) : base(endTime, upgrade)
	{
	}

	public override string ProgressAnimation { get { return "Buildings/ConstructionSites/26000-prefab"; } }

	public override void End(BuildingState state)
	{
		// Addons are cleared before the building switches to the new profile id.
		state.Addons.Clear();
		state.LevelUp();
		state.ProfileId = Upgrade.ProfileId;
		state.PassedUpgrades.Add(Upgrade.ProfileId);
		base.End(state);
	}
}

public class EmptyConstructionState : ConstructionState
{
	public EmptyConstructionState()
	{
	}

	public EmptyConstructionState(long endTime, UpgradeProfile upgrade): base(endTime, upgrade)
	{
	}

	public override string ProgressAnimation { get { return "Buildings/ConstructionSites/26001-prefab"; } }

	public override void End(BuildingState state)
	{
		state.LevelUp();
		state.PassedUpgrades.Add(Upgrade.ProfileId);
		base.End(state);
	}
}

public class PlacementConstructionState : ConstructionState
{
	public bool isLoadedFromStorage;

	public PlacementConstructionState()
	{
	}

	/// <summary>
	/// A LevelObjectProfile is passed as the upgrade, so placements reuse the upgrade fields for
	/// end time and id.
	/// </summary>
	public PlacementConstructionState(long endTime, LevelObjectProfile profile, bool loadFromStorage) : base(endTime, profile)
	{
		isLoadedFromStorage = loadFromStorage;
	}

	public override string ProgressAnimation { get { return "Buildings/ConstructionSites/26000-prefab"; } }
	public override bool IsOpeningConstruction { get { return true; } }

	public override void End(BuildingState state)
	{
		// Placements taken from storage are not recorded as passed upgrades.
		if (!isLoadedFromStorage)
		{
			state.PassedUpgrades.Add(Upgrade.ProfileId);
		}
		base.End(state);
	}

	public override void Encode(IEncoder coder)
	{
		base.Encode(coder);
		coder.Add("isLoadedFromStorage", isLoadedFromStorage);
	}

	public override bool Decode(IDecoder coder)
	{
		// The flag is read before the base fields; order does not matter because reads are by key.
		coder.Get("isLoadedFromStorage", out isLoadedFromStorage);
		return base.Decode(coder);
	}
}

public class RuinedConstructionState : ConstructionState
{
	public RuinedConstructionState()
	{
	}

	/// <summary>
	/// Both prefab paths are built from the upgrade id, so the ruin looks the same while running
	/// and after it ends.
	/// </summary>
	public override string ProgressAnimation
	{
		get
		{
			return "Buildings/BuildingAssets/" + Upgrade.ProfileId + "-ruined";
		}
	}

	public override string EndedAnimation
	{
		get
		{
			return "Buildings/BuildingAssets/" + Upgrade.ProfileId + "-ruined";
		}
	}

	public override void End(BuildingState state)
	{
		state.PassedUpgrades.Add(Upgrade.ProfileId);
		base.End(state);
	}

	public override bool IsOpeningConstruction { get { return true; } }
}
