/*
 * Controls a tourist resort that the player builds. A tap opens the resort menu with this building
 * unless an upgrade is in progress. An upgrade billboard is kept in step with whether an upgrade
 * can start, and it is checked again on tourist changes and on construction events for this
 * object.
 */
using System.Collections.Generic;
using UnityEngine;

public class TouristResortBuildingController : CityBuildingController, IEventListener
{
	public CityBuildingState State
	{
		get
		{
			return (CityBuildingState)this.state;
		}
		set
		{
			this.state = value;
		}
	}

	protected override bool CanFinishConstruction()
	{
		return GameState.Instance.PlayerState.IsUnlocked(Feature.TouristCap);
	}

	protected override void HandleTap()
	{
		// While a construction is running, a tap shows a floating text instead of the menu.
		if (this.State.Construction == null)
		{
			MenuManager.Instance.ShowMenu(TouristResortMenu.Create(this), MenuManager.MenuDisplayMode.Single);
		}
		else
		{
			FloatingTextBillboard.CreateAsBillboard("Currently being upgraded!", this.MeshInfo.gameObject, this.GetTopPosition());
		}
	}

	protected override void InitObject(LevelObjectState objState)
	{
		base.InitObject(objState);
		this.RefreshUpgradeBillboard();
		AddSubs();
	}

	private readonly List<EventSubscription> subs = new List<EventSubscription>();

	private void AddSubs()
	{
		subs.Add(EventSubscription.Create(GameEvent.TouristsChanged, this.OnTouristsChanged, null));
		subs.Add(EventSubscription.Create(GameEvent.BuildingUpgraded, this.OnBuildingConstruction, null));
		subs.Add(EventSubscription.Create(GameEvent.BuildingUpgradeStarted, this.OnBuildingConstruction, null));
		subs.Add(EventSubscription.Create(GameEvent.BuildingFinished, this.OnBuildingConstruction, null));
		
		EventManager.Instance.Subscribe(this);
	}

	public List<EventSubscription> GetSubscriptions()
	{
		return subs;
	}

	private void OnTouristsChanged(EventData data)
	{
		this.RefreshUpgradeBillboard();
	}

	private void OnBuildingConstruction(EventData data)
	{
		long objectId = data.Get<long>("objectId");
		// These construction events arrive for every building, so only ones carrying this object's
		// id are handled.
		if (objectId == this.state.ObjectId)
		{
			this.RefreshUpgradeBillboard();
		}
	}

	private void RefreshUpgradeBillboard()
	{
		if (GameState.Instance != null)
		{
			LevelObjectProfile.LevelObjectUpgrade currentUpgradeLevel = this.State.GetCurrentUpgradeLevel();
			// An upgrade needs a level that is not Final, no running construction and a fulfilled
			// requirement on upgrade 0. The conditions are checked in order, so upgrade 0 is only
			// read once the first two hold.
			bool canUpgrade = currentUpgradeLevel.Type != LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final && this.State.Construction == null && currentUpgradeLevel.GetUpgradeForIndex(0).Requirement.IsFulfilled();
			TouristResortUpgradableBillboard billboard = this.GetBillboard<TouristResortUpgradableBillboard>();
			// A billboard is added only when none exists and closed only when one does, so
			// repeated refreshes never stack billboards.
			if (billboard == null && canUpgrade)
			{
				MenuManager.Instance.BillboardManager.AddBillboardMenu(TouristResortUpgradableBillboard.Create(this), 0f);
			}
			else if (billboard != null && !canUpgrade)
			{
				billboard.Close();
			}
		}
	}

	public override void OnDestroy()
	{
		EventManager.Instance.Unsubscribe(this);
		base.OnDestroy();
	}
}
