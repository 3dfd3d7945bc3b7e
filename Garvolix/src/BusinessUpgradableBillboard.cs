/*
 * Puts a pin over an upgradable building and shows a checkmark on it while at least one upgrade of
 * the building's current level is affordable. The check runs on Start and again on every
 * PlayerResourcesChanged event, which is subscribed in Start and removed in OnDestroy. Tapping
 * plays a sound and passes the tap to the building.
 */
using UnityEngine;

public class BusinessUpgradableBillboard : BillboardBaseMenu {

    BuildingController targetBuilding;

    [SerializeField]
    GameObject checkmark;
    int duration;

    public static BusinessUpgradableBillboard Create(BuildingController building) {
        BusinessUpgradableBillboard billboard = Load<BusinessUpgradableBillboard>();
        billboard.TrackedObject = building.gameObject;
        billboard.Offset = building.GetTopPosition();
        billboard.targetBuilding = building;
        
        return billboard;
    }

    public void Start() {
        RefreshUpgradeAvailability();
        AddSubs();
    }

    public void OnDestroy() {
        RemoveSubs();
    }

    public void OnClick() {
        // Does nothing when the factory did not assign a building.
        if(targetBuilding != null) {
            SoundManager.Instance.PlaySoundEffect("mycity_quest_tap_new_quest_pin");
            targetBuilding.OnTap();
        }
    }

    // Event Listener Callbacks

    void AddSubs() {
        EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.PlayerResourcesChanged, OnResourcesChanged, StateManager.Instance));
    }

    void RemoveSubs() {
        // Builds a subscription with the same event, handler and owner as AddSubs in order to
        // remove it.
        EventManager.Instance.Unsubscribe(EventSubscription.Create(GameEvent.PlayerResourcesChanged, OnResourcesChanged, StateManager.Instance));
    }
    void OnResourcesChanged(EventData data) {
        RefreshUpgradeAvailability();
    }

    public void RefreshUpgradeAvailability() {
        // Stops at the first upgrade whose generated cost the player can pay. An empty upgrade
        // list leaves the checkmark hidden.
        bool upgradeAvailable = false;
        
        LevelObjectProfile.LevelObjectUpgrade upgrade = targetBuilding.State.GetCurrentUpgradeLevel();
        for (int i = 0; i < upgrade.UpgradeIds.Count; i++) {
            UpgradeProfile profile = GameProfile.Instance.GetProfile<UpgradeProfile>(upgrade.UpgradeIds[i]);
            if (TransactionManager.Instance.CanTake(profile.Cost.Generate())) {
                upgradeAvailable = true;
                break;
            }
        }

        checkmark.SetActive(upgradeAvailable);
    }

    public override void RefreshOffset() {
        Offset = targetBuilding.GetTopPosition();
    }

}
