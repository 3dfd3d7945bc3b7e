using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

/// <summary>
/// Profile of a building.
/// </summary>
public class BuildingProfile : LevelObjectProfile
{
	public BuildingProfile() : base() {}
	public int ManagerId = 0;

	/// <summary>
	/// Gets the base cost or generates it for the opening.
	/// </summary>
	/// <value>The base cost.</value>
	public UpgradeCostGenerator OpeningCost { get; protected set; }
	/// <summary>
	/// Gets the ids of the addon upgrades.
	/// </summary>
	/// <value>The addon ids.</value>
	public List<int> AddonIds = new List<int>();
	public List<int> BaseContractIds;
	public ContractType ContractType;
	/// <summary>
	/// Gets the ids of the color upgrades.
	/// </summary>
	/// <value>The color ids.</value>
	public List<int> ColorIds = new List<int>();
	/// <summary>
	/// Gets the base color upgrades if they are available.
	/// </summary>
	/// <value>The base colors.</value>
	public Dictionary<int, List<Vector3>> BaseColors = new Dictionary<int, List<Vector3>>();
	/// <summary>
	/// Reads zero when no periodic reward is configured.
	/// </summary>
	public int DailyTourists { get { return PeriodicReward != null ? PeriodicReward.Tourists : 0; } }
	public int PeriodicPeriod;
	public ResourceDictionary PeriodicReward;

	/// <summary>
	/// CatchUp: Gets the addons info.
	/// </summary>
	/// <value>The addon ids.</value>
	protected AddonUpgradeProfile[] addons;
	public AddonUpgradeProfile[] Addons
	{
		get
		{
			// Resolved lazily on first access and cached; ids added to AddonIds later are not
			// picked up.
			if (addons == null)
			{
				addons = new AddonUpgradeProfile[AddonIds.Count];
				for (int i = 0; i < AddonIds.Count; i++) addons[i] = GameProfile.Instance.GetProfile<AddonUpgradeProfile>(AddonIds[i]);
			}
			return addons;
		}
	}

	/// <summary>
	/// CatchUp: Gets the info about color upgrades.
	/// </summary>
	/// <value>The color ids.</value>
	protected ColorUpgradeProfile[] colors;
	public ColorUpgradeProfile[] Colors
	{
		get
		{
			// Cached on first access like Addons; later changes to ColorIds are ignored.
			if (colors == null)
			{
				colors = new ColorUpgradeProfile[ColorIds.Count];
				for (int i = 0; i < ColorIds.Count; i++) colors[i] = GameProfile.Instance.GetProfile<ColorUpgradeProfile>(ColorIds[i]);
			}
			return colors;
		}
	}

	/// <summary>
	/// Gets the traffic type.
	/// </summary>
	/// <value>The traffic type.</value>
	public int TrafficTypeId { get; private set; }
	public bool IsHiddenInMenu { get; private set; }
	public string BuildMessage { get; private set; }
	public int BuildCharacter { get; private set; }
	public DirectRewardGenerator BuildReward { get; private set; }

	public string TapSound { get; private set; }
	public string MenuSound { get; private set; }
	public int MenuSortPriority { get; private set; }

	/// <summary>
	/// Check which level correspond with the contractId.
	/// </summary>
	/// <returns>The level for contract.</returns>
	/// <param name="contractId">Contract id.</param>
	public int GetLevelForContract(int contractId)
	{
		// Base contracts belong to level 1, and the upgrade at index i unlocks level i + 2. For
		// example, Upgrades[0] maps to level 2. The method returns -1 when the contract is
		// unknown.
		if (BaseContractIds.Contains(contractId))
		{
			return 1;
		}
		for (int i = 0; i < Upgrades.Count; i++)
		{
			if (Upgrades[i].Contract == contractId)
			{
				return i + 2;
			}
		}
		return -1;
	}

	public List<int> GetAllContracts()
	{
		List<int> contracts = new List<int>();
		contracts.AddRange(BaseContractIds);

		for (int i = 0; i < Upgrades.Count; i++)
		{
			// A contract id of 0 marks an upgrade that has no contract.
			if (Upgrades[i].Contract != 0)
			{
				contracts.Add(Upgrades[i].Contract);
			}
		}
		return contracts;
	}

	/// <summary>
	/// Gets a value indicating whether this instance has an opening cost information.
	/// </summary>
	/// <value><c>true</c> if this instance has an opening cost; otherwise, <c>false</c>.</value>
	public bool HasOpeningCost
	{
		get
		{
			return OpeningCost != null && !OpeningCost.Info.IsEmpty;
		}
	}

	/// <summary>
	/// Gets a value indicating whether this building is a variant of a cash building that is sold for diamonds.
	/// </summary>
	/// <value><c>true</c> if this instance is a building sold for diamonds; otherwise, <c>false</c>.</value>
	private int isDiamondVariant = -1;
	public bool IsDiamondVariant
	{
		get
		{
			// -1 means not computed yet. The result is cached as 1 or 0 after the first call to
			// Cost.Generate().
			if (isDiamondVariant == -1)
			{
				isDiamondVariant = Cost.Generate().Gems > 0 ? 1 : 0;
			}
			return isDiamondVariant > 0;
		}
	}

	public bool IsFactory
	{
		get
		{
			// The IsFactory and IsMaterialShop checks match the prefab name's suffix. Factory is
			// tested first in BusinessType.
			return TypePrefabName.EndsWith("FactoryBuildingPrefab");
		}
	}

	public bool IsMaterialShop
	{
		get
		{
			return TypePrefabName.EndsWith("MaterialShopBuildingPrefab");
		}
	}

	public BusinessType BusinessType
	{
		get
		{
			if (IsFactory)
				return BusinessType.Factory;

			if (IsMaterialShop)
				return BusinessType.MaterialShop;

			return BusinessType.Business;
		}
	}

	/// <summary>
	/// Extracts profile data from coder, where coder should contain dictionary with 'string' keys and appropriate values.
	/// </summary>
	/// <param name="coder">IDecoder object to extract the data from.</param>
	/// <returns>True if all the data was successfully extracted, false otherwise.</returns>
	public override bool Decode(IDecoder coder)
	{
		// The base runs first here, unlike in most profiles, so Upgrades, Type and ProfileId are
		// already set for the steps below.
		bool success = base.Decode(coder);

		int trafficTypeId;
		coder.Get("trafficTypeId", out trafficTypeId, 0);
		TrafficTypeId = trafficTypeId;

		string prefab;
		// With no "prefab" key, the name is built from Type, for example a Type of "Shop" gives
		// "ShopBuildingPrefab".
		coder.Get("prefab", out prefab, Type + "BuildingPrefab");
		TypePrefabName = "Buildings/BuildingTypePrefabs/" + prefab;

		bool isReward;
		coder.Get("isReward", out isReward, false);
		IsReward = isReward;

		bool isHidden;
		coder.Get("isHidden", out isHidden, false);
		IsHiddenInMenu = isHidden;

		string buildMessage;
		coder.Get("buildMessage", out buildMessage, string.Empty);
		BuildMessage = buildMessage;

		int buildCharacter;
		coder.Get("buildCharacter", out buildCharacter, 0);
		BuildCharacter = buildCharacter;

		ResourceInfo reward = null;
		coder.Get<ResourceInfo>("buildReward", ref reward);
		// The generator is created even when the reward is absent, so BuildReward is never null
		// after decoding.
		BuildReward = new DirectRewardGenerator(reward);

		string tapSound;
		coder.Get("tapSound", out tapSound, string.Empty);
		TapSound = tapSound;

		string menuSound;
		coder.Get("menuSound", out menuSound, string.Empty);
		MenuSound = menuSound;

		int menuSort;
		coder.Get("menuSortPriority", out menuSort, 0);
		MenuSortPriority = menuSort;

		// Must be non-null, since GetLevelForContract and GetAllContracts use it without a check.
		if (!coder.Get("contracts", out BaseContractIds))
		{
			BaseContractIds = new List<int>();
		}

		coder.Get("manager", out ManagerId, 0);

		string contractType;
		coder.Get("contractType", out contractType, "Standard");
		ContractType = contractType.ToEnum<ContractType>(ContractType.Standard);
		
		// Collects the addon and color ids from every upgrade, skipping duplicates, in the order
		// they first appear.
		for (int i = 0; i < Upgrades.Count; i++)
		{
			switch (Upgrades[i].Type)
			{
				case LevelObjectUpgrade.UpgradeType.Addon:
					for (int j = 0; j < Upgrades[i].UpgradeIds.Count; j++)
					{
						if (!AddonIds.Contains(Upgrades[i].UpgradeIds[j]))
						{
							AddonIds.Add(Upgrades[i].UpgradeIds[j]);
						}
					}
					break;
				case LevelObjectUpgrade.UpgradeType.Color:
					for (int j = 0; j < Upgrades[i].UpgradeIds.Count; j++)
					{
						if (!ColorIds.Contains(Upgrades[i].UpgradeIds[j]))
						{
							ColorIds.Add(Upgrades[i].UpgradeIds[j]);
						}
					}
					break;
			}
		}

		IDecoder baseColors;
		if (coder.Get("baseColors", out baseColors))
		{
			for (int i = 0; i < baseColors.Count; i++)
			{
				var list = new List<Vector3>();

				IDecoder color;
				if (baseColors.Get(i, out color))
				{
					for (int j = 0; j < color.Count; j++)
					{
						Vector3 baseColor;
						color.Get(j, out baseColor);
						list.Add(baseColor);
					}
				}
				else
				{
					logger.W("BuildingProfile " + ProfileId + " is missing a base color shift.");
				}

				int key;
				string val;
				// Keys must parse as ints. Entries with a bad key are logged and dropped, and a
				// duplicate key makes Add throw.
				if (baseColors.GetKey(i, out val) && int.TryParse(val, out key))
				{
					BaseColors.Add(key, list);
				}
				else
				{
					logger.W("BuildingProfile " + ProfileId + " wrong base color key: " + val);
				}
			}
		}

		int tourists;
		coder.Get("dailyTourists", out tourists, 0);
		// "dailyTourists" gives a tourists-only reward, but a "periodicReward" entry read
		// afterwards replaces it.
		if (tourists > 0)
		{
			PeriodicReward = ResourceDictionary.Create(tourists: tourists);
		}
		// The default period is 86400 seconds, which is one day.
		coder.Get("periodicPeriod", out PeriodicPeriod, 86400);
		coder.Get<ResourceDictionary>("periodicReward", ref PeriodicReward);

		ResourceInfo openingCost = null;
		coder.Get<ResourceInfo>("openingCost", ref openingCost);
		OpeningCost = new UpgradeCostGenerator(openingCost);

		return success;
	}

	/// <summary>
	/// Gets the resource path of the model for a building of this profile.
	/// </summary>
	public string GetModelPath()
	{
		return "Buildings/BuildingAssets/" + ProfileId + "-building";
	}

	public string GetDiffPath()
	{
		return "Buildings/BuildingAssets/" + ProfileId + "-diffuse";
	}

	public string GetSpecPath()
	{
		return "Buildings/BuildingAssets/" + ProfileId + "-special";
	}

	public override string GetPrefabPath()
	{
		return "Buildings/BuildingAssets/" + ProfileId + "-prefab";
	}

	public override string GetMaterialPath()
	{
		return "Buildings/Materials/" + ProfileId + "-diffuse";
	}

	private TrafficTypeProfile typeProfile;
	public TrafficTypeProfile TrafficTypeProfile
	{
		get { return typeProfile ?? (typeProfile = GameProfile.Instance.GetProfile<TrafficTypeProfile>(TrafficTypeId)); }
	}

	/// <summary>
	/// Check if building costs cash
	/// </summary>
	/// <returns><c>true</c>, if building costs cash, <c>false</c> otherwise.</returns>
	public bool CostsCash(LevelState state)
	{
		// A flat cash cost, or the formula flag, is enough. Otherwise a non-empty formula is
		// evaluated against how many buildings with this profile id are already placed.
		if (Cost.Info.Cash > 0 || Cost.Info.UseCashFormula)
		{
			return true;
		}
		if (Cost.Info.CashFormula.IsEmpty())
		{
			return false;
		}
		ResourceDictionary placementCost = Cost.GeneratePlacement(state.AmountOfBuildingsWithBaseProfileId(this.ProfileId));
		return placementCost.Cash > 0;
	}
}
