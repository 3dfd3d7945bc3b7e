/*
 * Persisted state of a residential building: wealth, population, payment flag, a random given
 * name, an optional moodlet and a table of generated upgrade costs. ApplyZoning derives wealth and
 * population from the zoning effect. ResetGeneratedUpgradeCosts fills the cost table according to
 * the current upgrade level, and GetAllUpgradeCosts, GetGeneratedUpgradeCost and GetGeneratedShape
 * read it back. Encode and Decode persist these fields next to the base building data, skipping
 * values equal to Decode's defaults.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResidentialBuildingState : BuildingState {
    public int Wealth = 1;
    public int Population;
    public long LastUpgradeTime;
    public GeneratedResources GeneratedUpgradeCosts = new GeneratedResources();

    /// <summary>
    /// True while the upgrade costs are being shuffled (until GeneratedUpgradeCosts'
    /// LastRefreshEndTime).
    /// </summary>
    public bool IsRefreshingUpgradeCost
    {
        get { return GeneratedUpgradeCosts.LastRefreshEndTime > NanoTime.CurrentTime; }
    }
    public bool IsPaid;

    private string givenName;
    public MoodletState Moodlet;

    public ResidentialBuildingState() {
    }

    public ResidentialBuildingState(int profileId) : base(profileId) {
        // New buildings get a random name from the Residential.Names string list, and random base
        // colours unless colours are already set.
        givenName = GameController.Instance.Strings.GetRandomStringFromList("Residential.Names");
        if (colors.Count == 0)
            SetRandomBaseColors();
    }

    #region Properties

    public override string Name {
        get {
            // A root, non-reward profile is named by its given name, falling back to the profile
            // name when that is empty.
            if (Profile.IsRoot && !Profile.IsReward)
                return string.IsNullOrEmpty(givenName) ? Profile.Name : givenName;
            // Walks passed upgrades from newest to oldest, stopping before index 0, and takes the
            // first that is neither a colour nor an empty upgrade; with [base, shape, colour] the
            // shape's name is returned, and with [base, colour] the base name is.
            for (int i = passedUpgrades.Count - 1; i > 0; i--) {
                UpgradeProfile up = GameProfile.Instance.GetProfile<UpgradeProfile>(passedUpgrades[i]);
                if (!(up is ColorUpgradeProfile || up is EmptyUpgradeProfile))
                    return up.Name;
            }

            return base.Name;
        }
    }

    #endregion

    public override void ApplyZoning() {
        base.ApplyZoning();

        Wealth = Profile.WealthOptions.MinWealth;
        // Wealth climbs from the profile minimum while the zoning effect meets the next rank's
        // requirement, capped at the maximum: with minimum 1, maximum 3 and requirements 10 and 20
        // for ranks 2 and 3, an effect of 15 gives wealth 2.
        while (ZoningEffect >= Parameters.Instance.GetRequirementForWealthRank(Wealth + 1) &&
               Wealth < Profile.WealthOptions.MaxWealth)
            Wealth++;

        // Unpowered buildings house nobody.
        Population = IsPowered ? Parameters.Instance.CalculatePopulationForZoning(BasePopulation, ZoningEffect) : 0;
    }

    public override int BasePopulation {
        get {
            // Residents come from the newest passed upgrade; with none, base population is 0.
            return PassedUpgrades.Count > 0
                    ? GameProfile.Instance.GetProfile<UpgradeProfile>(PassedUpgrades[PassedUpgrades.Count - 1]).Residents
                    : 0;
        }
    }

    public override LevelObjectProfile.LevelObjectUpgrade GetCurrentUpgradeLevel() {
        if (Construction is PlacementConstructionState)
            return LevelObjectProfile.LevelObjectUpgrade.Place;

        return base.GetCurrentUpgradeLevel();
    }

    public override List<ResourceDictionary> GetAllUpgradeCosts() {
        List<ResourceDictionary> toReturn = new List<ResourceDictionary>();

        UpgradeProfile up;
        foreach (KeyValuePair<int, Dictionary<int, int>> pair in GeneratedUpgradeCosts.ResourcesPerId) {
            up = GameProfile.Instance.GetProfile<UpgradeProfile>(pair.Key);
            toReturn.Add(up.Cost.Generate(pair.Value));
        }

        return toReturn;
    }

    public void ClearGeneratedUpgradeCosts() {
        GeneratedUpgradeCosts.Reset();
    }

    public bool ResetGeneratedUpgradeCosts() {
        GeneratedUpgradeCosts.Reset();

        LevelObjectProfile.LevelObjectUpgrade upgrade = GetCurrentUpgradeLevel();

        bool usedResidentialProfile;
        if (upgrade.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Shape) {
            // Shape levels price a single randomly chosen upgrade, so the table holds one id;
            // GetGeneratedShape returns the first id it finds, which is that one.
            int index = Random.Range(0, upgrade.UpgradeIds.Count);
            GeneratedUpgradeCosts.Set(upgrade.UpgradeIds[index],
                GetUpgradeCost(upgrade.GetUpgradeForIndex(index).Cost, out usedResidentialProfile));
        } else if (upgrade.Type == LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Place) {
            GeneratedUpgradeCosts.Set(ProfileId, GetUpgradeCost(Profile.OpeningCost, out usedResidentialProfile));
        } else {
            // Other levels generate one cost from the first upgrade and store it under every
            // upgrade id.
            Dictionary<int, int> costs = GetUpgradeCost(upgrade.GetUpgradeForIndex(0).Cost, out usedResidentialProfile);
            for (int i = 0; i < upgrade.UpgradeIds.Count; i++)
                GeneratedUpgradeCosts.Set(upgrade.UpgradeIds[i], costs);
        }

        return usedResidentialProfile;
    }

    private Dictionary<int, int> GetUpgradeCost(UpgradeCostGenerator generator, out bool usedPredefined) {
        GameState state = GameState.Instance;
        // Celebrity buildings and generators flagged to generate skip the lookup; otherwise a
        // predefined cost profile is chosen from the player level, the next building level and its
        // cost index, and a failed lookup also falls back to the generator.
        bool useGenerator = this is CelebrityBuildingState || generator.ShouldGenerateCost;
        ResidentialCostProfile profile = useGenerator ?
                                                null :
                                                GameProfile.Instance.GetProfile<ResidentialCostProfile>(
                                                        Parameters.Instance.GetResidentialCostForLevelAndBuildingLevel(state.PlayerState.Level, level + 1, state.LevelState.GetCostIndex(level + 1)));
        usedPredefined = profile != null;

        return usedPredefined ?
                profile.Cost.Generate().Collectibles :
                generator.GenerateResidentialCollectibles(state);
    }

    public Dictionary<int, int> GetGeneratedUpgradeCost(int id) {
        return GeneratedUpgradeCosts.Get(id);
    }

    public int GetGeneratedShape() {
        foreach (KeyValuePair<int, Dictionary<int, int>> pair in GeneratedUpgradeCosts.ResourcesPerId)
            return pair.Key;
        return 0;
    }

    public override bool Decode(IDecoder coder) {
        coder.Get("lastUpgradeTime", out LastUpgradeTime, 0);
        coder.Get("generatedUpgradeCosts", ref GeneratedUpgradeCosts);
        coder.Get("givenName", out givenName, string.Empty);
        coder.Get("isPaid", out IsPaid, false);
        coder.Get("moodlet", ref Moodlet);

        return base.Decode(coder);
    }

    public override void Encode(IEncoder coder) {
        base.Encode(coder);

        if (LastUpgradeTime > 0)
            coder.Add("lastUpgradeTime", LastUpgradeTime);

        if (GeneratedUpgradeCosts.ResourcesPerId.Count > 0)
            coder.Add("generatedUpgradeCosts", GeneratedUpgradeCosts);

        if (!string.IsNullOrEmpty(givenName))
            coder.Add("givenName", givenName);

        coder.Add("moodlet", Moodlet);
        coder.Add("isPaid", IsPaid);
    }
}
