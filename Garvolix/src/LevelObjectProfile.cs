/*
 * Base for placeable map objects. Decode reads grid size, region id, an optional level-based
 * amount cap, one upgrade step per level, zoning strengths by area and wealth bounds, then the
 * UpgradeProfile fields. Upgrade steps hold ids that are turned into profiles through GameProfile
 * only when asked for, and Region is looked up and cached the same way. Subclasses supply the
 * prefab and material paths.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;


public abstract class LevelObjectProfile : UpgradeProfile
{

    public enum ObjectType
    {
        Residential,
        Business,
        Landmark,
        Decoration,
        City,
        Road,
        Extension,
        BusinessDeco,
        Celebrity
    };

    /// <summary>
    /// One upgrade step: its kind, a contract value and the ids of the upgrade profiles it offers.
    /// </summary>
    public class LevelObjectUpgrade : IDecodable
    {
        public enum UpgradeType
        {
            Empty,
            Addon,
            Color,
            Shape,
            Place,
            /// <summary>
            /// Set by Decode whenever a step lists no ids, and returned for levels past the last
            /// step.
            /// </summary>
            Final = -1
        }

        /// <summary>
        /// Shared instances: GetUpgradeForLevel hands the same Final to every caller, so changing
        /// its fields changes it everywhere.
        /// </summary>
        public static LevelObjectUpgrade Final = new LevelObjectUpgrade(UpgradeType.Final);
        public static LevelObjectUpgrade Place = new LevelObjectUpgrade(UpgradeType.Place);

        public UpgradeType Type;
        public int Contract;
        public List<int> UpgradeIds = new List<int>();

        public LevelObjectUpgrade()
        {
        }

        public LevelObjectUpgrade(UpgradeType type)
        {
            Type = type;
        }

        public T GetUpgradeForIndex<T>(int index)
            where T : UpgradeProfile
        {
            // An index outside UpgradeIds gives null instead of throwing.
            if (index >= UpgradeIds.Count
                || index < 0)
            {
                return null;
            }
            return GameProfile.Instance.GetProfile<T>(UpgradeIds[index]);
        }

        public UpgradeProfile GetUpgradeForIndex(int index)
        {
            if (index >= UpgradeIds.Count
                || index < 0)
            {
                return null;
            }

            return GameProfile.Instance.GetProfile<UpgradeProfile>(UpgradeIds[index]);

        }

        public bool Decode(IDecoder coder)
        {
            string type;
            coder.Get("type", out type, UpgradeType.Empty.ToString());
            Type = Utility.EnumFromString<UpgradeType>(type, UpgradeType.Empty);
            coder.Get("contract", out Contract, 0);
            IDecoder idDecoder;
            if (coder.Get("ids", out idDecoder))
            {
                for (int i = 0; i < idDecoder.Count; i++)
                {
                    int id;
                    // Ids that fail to decode are skipped, so UpgradeIds can be shorter than the
                    // list.
                    if (idDecoder.Get(i, out id))
                    {
                        UpgradeIds.Add(id);
                    }
                }
            }

            // A step without ids becomes Final, whatever its declared type.
            if (UpgradeIds.Count == 0)
            {
                Type = UpgradeType.Final;
            }
            return true;
        }
    }

    /// <summary>
    /// Null when maxAmount is absent, which makes the amount unlimited.
    /// </summary>
    protected InterpolatedPoints maxAmountForLevel;
    protected int regionId;

    private RegionProfile region;

    protected LevelObjectProfile()
    {
    }
    
    public string TypePrefabName { get; protected set; }
    public Vector2 SizeOnGrid { get; protected set; }
    public bool IsRoot { get; protected set; }
    public bool IsAlwaysPowered { get; protected set; }
    public bool IsReward { get; protected set; }
    public bool SilentUnlock { get; protected set; }
    public ObjectType Type { get; protected set; }

    public List<LevelObjectUpgrade> Upgrades { get; protected set; }

    public Dictionary<Vector2, int> ZoningEffect { get; private set; }

    public bool IsZoningObject
    {
        get { return ZoningEffect.Count > 0; }
    }

    public RegionProfile Region
    {
        get
        {
            // The region is fetched again when the cached one no longer matches regionId, so a
            // later Decode with a new region takes effect.
            if (region == null || region.ProfileId != regionId)
            {
                region = GameProfile.Instance.GetProfile<RegionProfile>(regionId);
            }
            return region;
        }
    }

    public WealthOptions WealthOptions { get; private set; }

    public bool IsAmountLimited
    {
        get { return !(maxAmountForLevel == null); }
    }

    public int GetMaximumAmount(int playerLevel)
    {
        // Without a cap the limit is int.MaxValue.
        return maxAmountForLevel == null ? int.MaxValue : (int)maxAmountForLevel.GetRoundedStepValue(playerLevel, 1);
    }


    /// <summary>
    /// Returns the x of the next curve point above playerLevel. With points at x 1, 5 and 10, level
    /// 0 gives 1, level 3 gives 5, level 7 gives 10, and level 10 or higher gives fallback. A level
    /// equal to the last point passes the first test but finds no larger point in the loop.
    /// </summary>
    public int GetNextAmountIncreaseLevel(int playerLevel, int fallback = -1)
    {
        if (maxAmountForLevel == null
            || maxAmountForLevel.Points.Count == 0
            || playerLevel > maxAmountForLevel.Points[maxAmountForLevel.Points.Count - 1].x)
        {
            return fallback;
        }
        if (playerLevel < maxAmountForLevel.Points[0].x)
        {
            return Mathf.RoundToInt(maxAmountForLevel.Points[0].x);
        }

        for (int i = 0; i < maxAmountForLevel.Points.Count - 1; i++)
        {
            if (playerLevel >= Mathf.RoundToInt(maxAmountForLevel.Points[i].x))
            {
                if (playerLevel < Mathf.RoundToInt(maxAmountForLevel.Points[i + 1].x))
                {
                    return Mathf.RoundToInt(maxAmountForLevel.Points[i + 1].x);
                }
            }
        }
        return fallback;
    }

    public Vector2 GetSizeForRotation(int someRotation)
    {
        // Even rotations keep SizeOnGrid and odd ones use GetSwapped. Since -1 % 2 is -1, rotation
        // -1 counts as odd.
        return (someRotation % 2) == 0 ? SizeOnGrid : SizeOnGrid.GetSwapped();
    }

    public LevelObjectUpgrade GetUpgradeForLevel(int level)
    {
        // Any level outside 0 to Count-1, including negative ones, yields the shared Final step.
        if (level >= 0 && level < Upgrades.Count)
        {
            return Upgrades[level];
        }

        return LevelObjectUpgrade.Final;
    }

    public override bool Decode(IDecoder coder)
    {
        bool success = true;
        Vector2 val;
        coder.Get("sizeOnGrid", out val, default(Vector2));
        SizeOnGrid = val;
        // The region id default applies when region is absent.
        coder.Get("region", out regionId, 140000);
        bool isRoot;
        coder.Get("isRoot", out isRoot, false);
        IsRoot = isRoot;
        coder.Get("maxAmount", ref maxAmountForLevel);

        string typeStr;
        coder.Get("type", out typeStr, ObjectType.Residential.ToString());
        Type = Utility.EnumFromString(typeStr, ObjectType.Residential);

        //Set up upgrades for each level
        Upgrades = new List<LevelObjectUpgrade>();
        IDecoder upgradeDecoder;
        if(coder.Get("upgrades", out upgradeDecoder))
        {
            // Each step is added even if it failed to decode, so list indexes stay aligned with
            // levels while success records the failure.
            for (int i = 0; i < upgradeDecoder.Count; i++)
            {
                LevelObjectUpgrade upgrade = new LevelObjectUpgrade();
                success &= upgradeDecoder.Get(i, ref upgrade);
                Upgrades.Add(upgrade);
            }
        }

		//Set up zoning
		ZoningEffect = new Dictionary<Vector2, int>();
		IDecoder zoningDecoder;
        if (coder.Get("zoning", out zoningDecoder))
        {
            for (int i = 0; i < zoningDecoder.Count; i++)
            {
                IDecoder zdecoder;
                zoningDecoder.Get(i, out zdecoder);
                Vector2 area;
                zdecoder.Get("area", out area, default(Vector2));
                int strength;
                zdecoder.Get("strength", out strength, 0);
                // Dictionary.Add throws when two entries share an area.
                ZoningEffect.Add(area, strength);
            }
        }

        
        WealthOptions wo = new WealthOptions();
        coder.Get("wealthOptions", ref wo);
        this.WealthOptions = wo;

        // Reset to false on every decode; no key sets it here.
        IsReward = false;

        bool isAlwaysPowered;
        coder.Get("alwaysPowered", out isAlwaysPowered, false);
        IsAlwaysPowered = isAlwaysPowered;

        bool silentUnlock;
        coder.Get("silentUnlock", out silentUnlock, false);
        SilentUnlock = silentUnlock;

        // base.Decode runs even when a step failed, because it is evaluated before success.
        return base.Decode(coder) && success;
    }

    public abstract string GetPrefabPath();
    public abstract string GetMaterialPath();

}

/// <summary>
/// Minimum and maximum wealth. The constructor and Decode use the same defaults, 0 and 3, so
/// missing keys match an undecoded instance.
/// </summary>
public sealed class WealthOptions : IDecodable
{
    public WealthOptions()
    {
        MinWealth = 0;
        MaxWealth = 3;
    }

    //Wealth
    public int MinWealth { get; private set; }
    public int MaxWealth { get; private set; }

    public bool Decode(IDecoder coder)
    {
        int someVal;
        coder.Get("minWealth", out someVal, 0);
        MinWealth = someVal;

        coder.Get("maxWealth", out someVal, 3);
        MaxWealth = someVal;

        return true;
    }
}
