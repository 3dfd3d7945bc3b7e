/*
 * Pins a billboard above a tourist resort and shows a checkmark when the player can afford an
 * upgrade. It checks on Start and again on each PlayerResourcesChanged event, unsubscribing on
 * destroy. A click plays a tap sound and forwards to the building.
 */
using UnityEngine;

public class TouristResortUpgradableBillboard : BillboardBaseMenu
{
    private TouristResortBuildingController targetBuilding;

    [SerializeField]
    private GameObject checkmark;

    private int duration;

	public static TouristResortUpgradableBillboard Create(TouristResortBuildingController building)
	{
		TouristResortUpgradableBillboard component = Load<TouristResortUpgradableBillboard>();
        component.TrackedObject = building.gameObject;
        component.Offset = building.GetTopPosition();
		component.targetBuilding = building;
		return component;
	}
    
    public void Start()
    {
        RefreshUpgradeAvailability();
        AddSubs();
    }

    public void OnDestroy()
    {
        RemoveSubs();
    }

	public void OnClick()
	{
		if (targetBuilding != null)
		{
            SoundManager.Instance.PlaySoundEffect("mycity_quest_tap_new_quest_pin");
            targetBuilding.OnTap();
		}
	}

	private void AddSubs()
	{
		EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.PlayerResourcesChanged, OnResourcesChanged, StateManager.Instance));
	}

	private void RemoveSubs()
	{
		EventManager.Instance.Unsubscribe(EventSubscription.Create(GameEvent.PlayerResourcesChanged, OnResourcesChanged, StateManager.Instance));
	}

	private void OnResourcesChanged(EventData data)
	{
        RefreshUpgradeAvailability();
	}

    /// <summary>
    /// Checks the current level's upgrades in order and stops at the first whose generated cost
    /// CanTake accepts; with no upgrade ids the checkmark stays hidden.
    /// </summary>
    public void RefreshUpgradeAvailability()
    {
        bool upgradable = false;
        LevelObjectProfile.LevelObjectUpgrade upgrade = targetBuilding.State.GetCurrentUpgradeLevel();
        
        for (int i = 0; i < upgrade.UpgradeIds.Count; i++)
        {
            UpgradeProfile upgradeProfile = GameProfile.Instance.GetProfile<UpgradeProfile>(upgrade.UpgradeIds[i]);
            if (TransactionManager.Instance.CanTake(upgradeProfile.Cost.Generate(targetBuilding.State.GeneratedUpgradeCosts.Get(upgradeProfile.ProfileId))))
            {
                upgradable = true;
                break;
            }
        }
        
        checkmark.SetActive(upgradable);
    }

    public override void RefreshOffset()
    {
        Offset = targetBuilding.GetTopPosition();
    }
}
