/*
 * Drives a material-shop building by binding to this building's contract list in the city state
 * and mirroring it on screen. It plays looping contract audio and the busy animation while the
 * list is busy. It shows a reward billboard with the total of ended slots plus leftovers, and an
 * idle billboard when the shop is not busy. Game-start, contract-finished and feature-unlock
 * events, and the list's own ContractListChanged event, all lead to RefreshContractList, which
 * ends in RefreshBillboard. The billboard's collect button runs OnCollectClicked, which collects
 * through StateManager and animates the combined reward; subscriptions made in InitObject are
 * undone in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaterialShopBuildingController : BuildingController, IEventListener
{
	/// <summary>
	/// Null until RefreshContractList first runs with a positive object id. After that it is never
	/// reassigned, and its change event calls RefreshContractList again.
	/// </summary>
	public ContractList Contracts;

	/// <summary>
	/// Rebuilt by AddSubs and handed out through GetSubscriptions to meet the IEventListener
	/// contract.
	/// </summary>
	private readonly List<EventSubscription> subs = new List<EventSubscription>();

	protected override bool ShouldOpenAfterConstruction
	{
		get
		{
			return false;
		}
	}

	public override bool IsBusy
	{
		get
		{
			return base.IsBusy || IsBusyWithInternalWork;
		}
	}

	/// <summary>
	/// Reads Contracts without a null check, so it expects RefreshContractList to have bound the
	/// list already.
	/// </summary>
	public override bool IsBusyWithInternalWork
	{
		get
		{
			return this.Contracts.IsBusy;
		}
	}

	/// <summary>
	/// True only when nothing waits for collection: the leftovers are empty and no slot has ended.
	/// For example, empty leftovers with slot 1 ended gives false.
	/// </summary>
	private bool AllRewardItemsCollected
	{
		get
		{
			// Always looks the list up in the player's own city state, even while visiting, using
			// the same second argument as RefreshContractList.
			ContractList materialShopContracts = GameState.Instance.CityState.GetMaterialShopContracts(this.State.ObjectId, 2);
			bool result;
			if (!materialShopContracts.Leftovers.IsEmpty())
			{
				result = false;
			}
			else
			{
				for (int i = 0; i < materialShopContracts.Capacity; i++)
				{
					ContractState contractState = materialShopContracts.ContractAt(i);
					if (contractState != null && contractState.IsEnded)
					{
						return false;
					}
				}
				result = true;
			}
			return result;
		}
	}

	protected override void InitObject(LevelObjectState objState)
	{
		base.InitObject(objState);
		this.AddSubs();
	}

	private void AddSubs()
	{
		// Clearing first keeps repeated calls from adding the same entries twice.
		this.subs.Clear();
		// The feature-lock listener is needed only while material shops are still locked.
		if (!GameState.Instance.PlayerState.IsUnlocked(Feature.MaterialShops))
		{
			this.subs.Add(EventSubscription.Create(GameEvent.FeatureLockChanged, new Action<EventData>(this.FeatureLockChanged), null));
		}
		this.subs.Add(EventSubscription.Create(GameEvent.ContractFinished, new Action<EventData>(this.ContractFinished), null));
		this.subs.Add(EventSubscription.Create(GameEvent.GameStarted, new Action<EventData>(this.GameStarted), null));
		EventManager.Instance.Subscribe(this);
	}

	private void GameStarted(EventData obj)
	{
		this.RefreshContractList();
	}

	private void ContractFinished(EventData data)
	{
		// Contract-finished events for other buildings are ignored.
		long objectId = data.Get<long>("objectId");
		if (objectId == this.State.ObjectId)
		{
			this.PlayContractFinishedSoundIfAppropriate(data);
			this.RefreshContractList();
		}
	}

	private void RemoveAllSubs()
	{
		EventManager.Instance.Unsubscribe(this);
	}

	public List<EventSubscription> GetSubscriptions()
	{
		return this.subs;
	}

	/// <summary>
	/// Opens the contracts menu only when nothing is left to collect; otherwise a tap does nothing,
	/// and rewards are collected through the billboard.
	/// </summary>
	protected override void HandleTap()
	{
		if (GameState.Instance.PlayerState.IsUnlocked(Feature.MaterialShops) && this.AllRewardItemsCollected)
		{
			MenuManager.Instance.ShowMenu(WarehouseContractsMenu.Create(this), MenuManager.MenuDisplayMode.Single);
		}
	}

	/// <summary>
	/// Unlike HandleTap, a virtual tap does not check for uncollected rewards.
	/// </summary>
	protected override void HandleVirtualTap()
	{
		if (GameState.Instance.PlayerState.IsUnlocked(Feature.MaterialShops))
		{
			MenuManager.Instance.ShowMenu(WarehouseContractsMenu.Create(this), MenuManager.MenuDisplayMode.Single);
		}
	}

	public void RefreshContractList()
	{
		// Binds the list once. While visiting it reads the visited city's state, so the list shown
		// belongs to the building's owner.
		if (this.Contracts == null && this.state.ObjectId > 0L)
		{
			this.Contracts = (GameController.Instance.VisitManager.IsVisiting ? GameController.Instance.VisitManager.VisitGameState.CityState.GetMaterialShopContracts(this.state.ObjectId, 2) : GameState.Instance.CityState.GetMaterialShopContracts(this.state.ObjectId, 2));
			this.Contracts.ContractListChanged += this.RefreshContractList;
		}
		if (this.Contracts != null)
		{
			if (this.Contracts.IsBusy)
			{
				if (this.Audio != null)
				{
					this.Audio.enabled = true;
					// Picks the slot with the latest EndTime. A null current pick is replaced by
					// any slot, so slots [null, A end 50, B end 80] give A, then B.
					ContractState contractState = null;
					for (int i = 0; i < this.Contracts.Capacity; i++)
					{
						ContractState contractState2 = this.Contracts.ContractAt(i);
						if (contractState == null || (contractState2 != null && contractState2.EndTime > contractState.EndTime))
						{
							contractState = contractState2;
						}
					}
					if (contractState != null)
					{
						// The contract is started again only when the loaded clip differs, so
						// repeated refreshes do not restart the looping sound.
						if (this.Audio.Source.clip == null || this.Audio.Source.clip.name != contractState.Profile.SoundFile)
						{
							this.Audio.PlayContract(contractState.Profile.SoundFile, true);
						}
					}
				}
				// Animation index 1 marks working, 0 marks idle.
				this.MeshInfo.SetContractAnimationIndex(1);
			}
			else
			{
				// Audio is stopped and disabled only if a clip was ever loaded.
				if (this.Audio != null && this.Audio.Source.clip != null)
				{
					this.Audio.StopPlaying();
					this.Audio.enabled = false;
				}
				if (!this.Contracts.IsBusy)
				{
					this.MeshInfo.SetContractAnimationIndex(0);
				}
			}
			this.RefreshBillboard();
		}
	}

	public override void RefreshState()
	{
		base.RefreshState();
		this.RefreshContractList();
	}

	/// <summary>
	/// The finished sound is a one-shot effect and is skipped while visiting another city.
	/// </summary>
	private void PlayContractFinishedSoundIfAppropriate(EventData data)
	{
		if (data.Get<long>("objectId", 0L) == this.State.ObjectId)
		{
			bool isVisiting = GameController.Instance.VisitManager.IsVisiting;
			if (!isVisiting)
			{
				SoundManager.Instance.PlaySoundEffect("mycity_contract_finishedcontract", false, 0f, false);
			}
		}
	}

	/// <summary>
	/// When material shops are unlocked this reads Contracts.Capacity, so it expects Contracts to
	/// be bound.
	/// </summary>
	public void RefreshBillboard()
	{
		GameState instance = GameState.Instance;
		if (instance != null && instance.PlayerState.IsUnlocked(Feature.MaterialShops))
		{
			RewardBillboard billboard = this.GetBillboard<RewardBillboard>();
			ContractList contracts = this.Contracts;
			// Sum of the rewards of all ended slots and the leftovers.
			ResourceDictionary resourceDictionary = ResourceDictionary.Create(0, 0, 0, 0, 0, 0, null, null);
			for (int i = 0; i < contracts.Capacity; i++)
			{
				ContractState contractState = contracts.ContractAt(i);
				if (contractState != null && contractState.IsEnded)
				{
					// Rewards are generated from the player's current level, tourist unlock and
					// the slot's buffs, so the amount shown follows the current player state.
					ResourceDictionary resources = contractState.Profile.Reward.Generate(instance.PlayerState.Level, instance.PlayerState.IsUnlocked(Feature.Tourists), contractState.Buffs);
					resourceDictionary.Add(resources);
				}
			}
			resourceDictionary.Add(contracts.Leftovers);
			// An empty total closes the reward billboard. Otherwise the existing billboard is
			// updated, or a new one is created with OnCollectClicked as its collect action.
			if (resourceDictionary.IsEmpty())
			{
				if (billboard != null)
				{
					billboard.Close();
				}
			}
			else
			{
				if (billboard != null)
				{
					billboard.RefreshWithResourceDictionary(resourceDictionary);
				}
				else
				{
					billboard = RewardBillboard.Create(this, resourceDictionary, new Action(this.OnCollectClicked));
					MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard, 0f);
				}
			}
			// The idle billboard exists only while the shop is not busy. It is closed or created
			// so that it matches IsBusy.
			IdleBillboard billboard2 = this.GetBillboard<IdleBillboard>();
			if (billboard2 != null && this.IsBusy)
			{
				billboard2.Close();
			}
			else
			{
				if (billboard2 == null && !this.IsBusy)
				{
					MenuManager.Instance.BillboardManager.AddBillboardMenu(IdleBillboard.Create(this), 0f);
				}
			}
		}
	}

	/// <summary>
	/// Passed as the reward billboard's collect action, so the billboard is read without a null
	/// check.
	/// </summary>
	private void OnCollectClicked()
	{
		RewardBillboard billboard = this.GetBillboard<RewardBillboard>();
		// Icon positions are read before collecting, so the fly-out animation starts from the
		// layout that was displayed.
		Dictionary<GameResource, Vector2> viewportPositions = billboard.ResourceLayout.GetViewportPositions();
		if (this.Contracts != null)
		{
			ResourceDictionary totalReward = ResourceDictionary.Create(0, 0, 0, 0, 0, 0, null, null);
			for (int i = 0; i < this.Contracts.Capacity; i++)
			{
				ContractState contractState = this.Contracts.ContractAt(i);
				if (contractState != null && contractState.IsEnded)
				{
					// Collection stops at the first slot that fails, for example on a tourist or
					// storage limit. Leftovers are still attempted afterwards.
					bool collectFailed = !StateManager.Instance.CollectContractSlot(this.State, i, delegate(ResourceDictionary reward)
					{
						totalReward.Add(reward);
					}, new Action(this.OnCollectTouristFailure), new Action(this.OnCollectStorageFailure));
					if (collectFailed)
					{
						break;
					}
				}
			}
			StateManager.Instance.CollectContractLeftovers(this.State, delegate(ResourceDictionary reward)
			{
				totalReward.Add(reward);
			}, new Action(this.OnCollectTouristFailure), new Action(this.OnCollectStorageFailure));
			// The animation plays only if something was actually collected.
			if (!totalReward.IsEmpty())
			{
				AnimationData.Create(totalReward, viewportPositions).Play();
			}
		}
	}

	/// <summary>
	/// Failure feedback is anchored above the billboard, offset by the billboard's own height.
	/// </summary>
	private void OnCollectTouristFailure()
	{
		HudMainMenu hudMainMenu = MenuManager.Instance.HudMenu as HudMainMenu;
		RewardBillboard billboard = this.GetBillboard<RewardBillboard>();
		if (hudMainMenu != null && billboard != null)
		{
			hudMainMenu.AnimateInsufficientTouristLimit(billboard.transform, Vector3.up * billboard.RectTransform.rect.height);
		}
	}

	private void OnCollectStorageFailure()
	{
		HudMainMenu hudMainMenu = MenuManager.Instance.HudMenu as HudMainMenu;
		RewardBillboard billboard = this.GetBillboard<RewardBillboard>();
		if (hudMainMenu != null && billboard != null)
		{
			hudMainMenu.AnimateInsufficientStorage(billboard.transform, Vector3.up * billboard.RectTransform.rect.height);
		}
	}

	public override void ConstructionHasEnded()
	{
		base.ConstructionHasEnded();
		this.ShowUpgradingAnimation(this.State.Construction.EndedAnimation);
	}

	/// <summary>
	/// Other feature unlocks are ignored.
	/// </summary>
	private void FeatureLockChanged(EventData eventData)
	{
		if (eventData.Get<Feature>("feature") == Feature.MaterialShops)
		{
			this.RefreshState();
		}
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		// Detaching the handler keeps the shared list from calling back into a destroyed
		// controller.
		if (this.Contracts != null)
		{
			this.Contracts.ContractListChanged -= this.RefreshContractList;
		}
		this.RemoveAllSubs();
	}
}
