/*
 * Persisted state of a city building that keeps a per-upgrade table of generated upgrade costs on
 * top of the shared building state. ResetGeneratedUpgradeCosts fills the table, and
 * GetAllUpgradeCosts and GetGeneratedUpgradeCost read it back. Encode and Decode carry the table
 * through saves alongside the base building data. TouristLimit follows the newest passed upgrade.
 */
using System.Collections.Generic;

public class CityBuildingState : BuildingState {
    public GeneratedResources GeneratedUpgradeCosts = new GeneratedResources();

    public CityBuildingState() {
    }

    public CityBuildingState(int profileId) : base(profileId) {
    }

    public CityBuildingState(int profileId, UnityEngine.Vector2 positionOnGrid, int rotation) : base(profileId, positionOnGrid, rotation) {
    }
    public int TouristLimit {
        get {
            // With no passed upgrade the base profile's limit is used; otherwise the last passed
            // upgrade's limit counts.
            return passedUpgrades.Count > 0
                    ? GameProfile.Instance.GetProfile<UpgradeProfile>(passedUpgrades[passedUpgrades.Count - 1]).TouristLimit
                    : Profile.TouristLimit;
        }
    }

    /// <summary>
    /// Builds one resource set per stored upgrade id by feeding the stored amounts back into that
    /// upgrade's cost generator, so the result is empty when nothing has been generated.
    /// </summary>
    public override List<ResourceDictionary> GetAllUpgradeCosts() {
        List<ResourceDictionary> toReturn = new List<ResourceDictionary>();

        UpgradeProfile up;
        foreach (KeyValuePair<int, Dictionary<int, int>> pair in GeneratedUpgradeCosts.ResourcesPerId) {
            up = GameProfile.Instance.GetProfile<UpgradeProfile>(pair.Key);
            toReturn.Add(up.Cost.Generate(pair.Value));
        }

        return toReturn;
    }

    public void ResetGeneratedUpgradeCosts() {
        GeneratedUpgradeCosts.Reset();

        LevelObjectProfile.LevelObjectUpgrade upgrade = GetCurrentUpgradeLevel();
        // A Final level has no next upgrade, so the table stays empty; otherwise only the first
        // upgrade id gets a cost.
        if (upgrade.Type != LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final) {
            UpgradeProfile afterUpgrade = upgrade.GetUpgradeForIndex(0);
            GeneratedUpgradeCosts.Set(upgrade.UpgradeIds[0], afterUpgrade.Cost.GenerateTouristResortCollectibles(GameState.Instance));
        }
    }

    public Dictionary<int, int> GetGeneratedUpgradeCost(int profileId) {
        return GeneratedUpgradeCosts.Get(profileId);
    }

    public override bool Decode(IDecoder coder) {
        coder.Get("generatedUpgradeCosts", ref GeneratedUpgradeCosts);

        return base.Decode(coder);
    }

    public override void Encode(IEncoder coder) {
        base.Encode(coder);

        if (GeneratedUpgradeCosts.ResourcesPerId.Count > 0)
            coder.Add("generatedUpgradeCosts", GeneratedUpgradeCosts);
    }
}
