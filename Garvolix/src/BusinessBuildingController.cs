/*
 * Drives a business building's contracts: it binds to the building's ContractList and shows
 * whether contracts are running through audio, the mesh animation index and billboards. Once the
 * Contracts feature is unlocked, a tap opens the contracts menu. InitObject builds event
 * subscriptions that are handed over through GetSubscriptions, and finished contracts, the end of
 * the intro animation and remote speed-ups all lead into RefreshContractList or RefreshBillboard.
 * While visiting, the contract list comes from the visited city's state, and otherwise from the
 * player's own city. Its ContractListChanged hook is removed in OnDestroy.
 */
using System;
using System.Collections.Generic;

public class BusinessBuildingController : BuildingController, IEventListener
{
    /// <summary>
    /// Rebuilt on each AddSubs call and returned by GetSubscriptions when the controller registers
    /// itself as an IEventListener.
    /// </summary>
    private readonly List<EventSubscription> subs = new List<EventSubscription>();

    /// <summary>
    /// Stays null until RefreshContractList binds it. RefreshBillboard reads Contracts.Leftovers
    /// without a null check, so the list must be bound before the billboards refresh.
    /// </summary>
    public ContractList Contracts;

    /// <summary>
    /// Casts the base state field; assignments go through the base State setter.
    /// </summary>
    public new BusinessBuildingState State
    {
        get
        {
            return (BusinessBuildingState)state;
        }
        set
        {
            base.State = value;
        }
    }

    protected override bool ShouldOpenAfterConstruction
    {
        get
        {
            // Opens after construction only if the business has not been opened before.
            return !State.IsOpened;
        }
    }

    public override bool IsBusy
    {
        get
        {
            // The building counts as busy if the base controller is busy or any contract is
            // running.
            return base.IsBusy || IsBusyWithInternalWork;
        }
    }

    public override bool IsBusyWithInternalWork
    {
        get
        {
            return Contracts.IsBusy;
        }
    }

    /// <summary>
    /// True only when nothing is waiting to be collected: no leftover resources and no slot holding
    /// an ended contract. It always reads the player's own city contracts, not the Contracts field.
    /// </summary>
    public bool AllRewardItemsCollected
    {
        get
        {
            ContractList businessContracts = GameState.Instance.CityState.GetBusinessContracts(State.ObjectId);
            if (!businessContracts.Leftovers.IsEmpty())
            {
                return false;
            }
            // Null slots are skipped, and the first ended contract makes the result false.
            for (int i = 0; i < businessContracts.Capacity; i++)
            {
                ContractState contractState = businessContracts.ContractAt(i);
                if (contractState != null && contractState.IsEnded)
                {
                    return false;
                }
            }
            return true;
        }
    }

    protected override void InitObject(LevelObjectState objState)
    {
        base.InitObject(objState);
        AddSubs();
    }

    private void AddSubs()
    {
        // Clearing first keeps repeated InitObject calls from adding duplicate entries.
        subs.Clear();
        // FeatureLockChanged is subscribed only while Contracts is still locked, so the building
        // can refresh at the moment it unlocks.
        if (!GameState.Instance.PlayerState.IsUnlocked(Feature.Contracts))
        {
            subs.Add(EventSubscription.Create(GameEvent.FeatureLockChanged, FeatureLockChanged));
        }
        subs.Add(EventSubscription.Create(GameEvent.ContractFinished, ContractFinished));
        subs.Add(EventSubscription.Create(GameEvent.IntroAnimationFinished, IntroAnimationFinished));
        // A speed-up sent from a visit may use up the last one, which closes every speed-up pin.
        subs.Add(EventSubscription.Create(GameEvent.ContractSpeedupRemoteSent, data => RefreshBillboard()));
        EventManager.Instance.Subscribe(this);
    }

    private void IntroAnimationFinished(EventData obj)
    {
        // The contract list is bound and refreshed before buffs are applied retroactively.
        RefreshContractList();
        RetroactivelyApplyBuffs();
    }

    private void RetroactivelyApplyBuffs()
    {
        // Buffs are applied to the player's own state only, never while visiting another city.
        if (!GameController.Instance.VisitManager.IsVisiting)
        {
            StateManager.Instance.RetroactivelyApplyBusinessBuffs(State);
        }
    }

    private void ContractFinished(EventData data)
    {
        // ContractFinished is raised for every building, so only an event carrying this building's
        // objectId is handled.
        if (data.Get<long>("objectId") == State.ObjectId)
        {
            // This check repeats the objectId test and also stays silent while visiting.
            PlayContractFinishedSoundIfAppropriate(data);
            RefreshContractList();
        }
    }

    private void RemoveAllSubs()
    {
        // Removes every subscription registered through this listener at once.
        EventManager.Instance.Unsubscribe(this);
    }

    public List<EventSubscription> GetSubscriptions()
    {
        return subs;
    }

    protected override void HandleTap()
    {
        // A normal tap opens the menu only after all rewards are collected. The tutorial and
        // virtual taps below skip that check.
        if (GameState.Instance.PlayerState.IsUnlocked(Feature.Contracts) && AllRewardItemsCollected)
        {
            MenuManager.Instance.ShowMenu(BusinessContractsMenu.Create(this), MenuManager.MenuDisplayMode.Single);
        }
    }

    protected override void HandleTutorialTap()
    {
        if (GameState.Instance.PlayerState.IsUnlocked(Feature.Contracts))
        {
            MenuManager.Instance.ShowMenu(BusinessContractsMenu.Create(this), MenuManager.MenuDisplayMode.Single);
        }
    }

    protected override void HandleVirtualTap()
    {
        if (GameState.Instance.PlayerState.IsUnlocked(Feature.Contracts))
        {
            MenuManager.Instance.ShowMenu(BusinessContractsMenu.Create(this), MenuManager.MenuDisplayMode.Single);
        }
    }

    /// <summary>
    /// Binds Contracts on the first call that has a positive ObjectId and hooks itself to
    /// ContractListChanged, so later list changes re-run it. While contracts are busy it enables
    /// audio, plays the sound of the contract that ends last and sets animation index 1. When
    /// nothing is busy it stops audio and sets index 0. Every call that gets past the binding ends
    /// with RefreshBillboard.
    /// </summary>
    public void RefreshContractList()
    {
        // An ObjectId of 0 or below leaves Contracts unbound, and the method returns at the next
        // check.
        if (Contracts == null && state.ObjectId > 0)
        {
            Contracts = (GameController.Instance.VisitManager.IsVisiting ? GameController.Instance.VisitManager.VisitGameState.CityState.GetBusinessContracts(state.ObjectId) : GameState.Instance.CityState.GetBusinessContracts(state.ObjectId));
            Contracts.ContractListChanged += RefreshContractList;
        }
        if (Contracts == null)
        {
            return;
        }
        if (Contracts.IsBusy)
        {
            if (Audio != null)
            {
                Audio.enabled = true;
                ContractState contractState = null;
                // Keeps the non-null slot with the greatest EndTime. For example, end times 50,
                // null and 80 select 80. On a tie the earlier slot is kept.
                for (int i = 0; i < Contracts.Capacity; i++)
                {
                    ContractState contractState2 = Contracts.ContractAt(i);
                    if (contractState == null || (contractState2 != null && contractState2.EndTime > contractState.EndTime))
                    {
                        contractState = contractState2;
                    }
                }
                // Playback restarts only when no clip is loaded or the loaded clip's name differs
                // from the chosen profile's SoundFile. This way repeated refreshes do not restart
                // the same sound.
                if (contractState != null && (!(Audio.Source.clip != null) || !(Audio.Source.clip.name == contractState.Profile.SoundFile)))
                {
                    Audio.PlayContract(contractState.Profile.SoundFile);
                }
            }
            MeshInfo.SetContractAnimationIndex(1);
        }
        else
        {
            // Audio is stopped and disabled only if a clip was loaded.
            if (Audio != null && Audio.Source.clip != null)
            {
                Audio.StopPlaying();
                Audio.enabled = false;
            }
            if (!Contracts.IsBusy)
            {
                MeshInfo.SetContractAnimationIndex(0);
            }
        }
        // The billboards are refreshed after the audio and animation so that they reflect the
        // current busy state.
        RefreshBillboard();
    }

    public override void RefreshState()
    {
        base.RefreshState();
        RefreshContractList();
    }

    /// <summary>
    /// Reads objectId with a default of 0, and plays nothing while visiting.
    /// </summary>
    protected void PlayContractFinishedSoundIfAppropriate(EventData data)
    {
        if (data.Get("objectId", 0L) == State.ObjectId && !GameController.Instance.VisitManager.IsVisiting)
        {
            SoundManager.Instance.PlaySoundEffect("mycity_contract_finishedcontract");
        }
    }

    /// <summary>
    /// The remote speed-up billboard shows only while visiting, when the player still has outgoing
    /// speed-ups, the visited player still has incoming ones, and this building has running
    /// contracts.
    /// </summary>
    protected void RefreshVisitBillboard()
    {
        RemoteSpeedupBillboard billboard = GetBillboard<RemoteSpeedupBillboard>();
        bool showSpeedup = GameController.Instance.VisitManager.IsVisiting && GameState.Instance.PlayerVisitState.RemainingOutgoingSpeedups > 0 && GameController.Instance.VisitManager.VisitGameState.PlayerVisitState.RemainingIncomingSpeedups > 0 && Contracts != null && Contracts.IsBusy;
        // A billboard that is already closing counts as absent, so a new one is added instead.
        if ((billboard == null || billboard.IsClosing) && showSpeedup)
        {
            MenuManager.Instance.BillboardManager.AddBillboardMenu(RemoteSpeedupBillboard.Create(this));
        }
        else if (billboard != null && !showSpeedup)
        {
            billboard.Close();
        }
    }

    /// <summary>
    /// Keeps three billboards in step. The reward billboard follows Contracts.Leftovers and the
    /// idle billboard shows only when the building is not busy; both are handled only once
    /// Contracts is unlocked. The visit speed-up billboard is refreshed in every case.
    /// </summary>
    public void RefreshBillboard()
    {
        GameState instance = GameState.Instance;
        if (instance != null && instance.PlayerState.IsUnlocked(Feature.Contracts))
        {
            RewardBillboard billboard = GetBillboard<RewardBillboard>();
            ResourceDictionary leftovers = Contracts.Leftovers;
            // Empty leftovers close the reward billboard. Non-empty leftovers update the existing
            // billboard in place, or create one with OnCollectClicked as its action.
            if (leftovers.IsEmpty())
            {
                if (billboard != null)
                {
                    billboard.Close();
                }
            }
            else if (billboard != null)
            {
                billboard.RefreshWithResourceDictionary(leftovers);
            }
            else
            {
                billboard = RewardBillboard.Create(this, leftovers, OnCollectClicked);
                MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard);
            }
            IdleBillboard billboard2 = GetBillboard<IdleBillboard>();
            if (billboard2 != null && IsBusy)
            {
                billboard2.Close();
            }
            else if (billboard2 == null && !IsBusy)
            {
                MenuManager.Instance.BillboardManager.AddBillboardMenu(IdleBillboard.Create(this));
            }
        }
        RefreshVisitBillboard();
    }

    private void OnCollectClicked()
    {
        if (Contracts != null)
        {
            // StateManager performs the collection and calls back with either success or one of
            // two failure kinds.
            StateManager.Instance.CollectContractLeftovers(State, OnCollectSuccess, OnCollectTouristFailure, OnCollectStorageFailure);
        }
    }

    private void OnCollectSuccess(ResourceDictionary reward)
    {
        // Reward icons start from the reward billboard's resource positions. The refresh that
        // follows closes the billboard once the leftovers are empty.
        AnimationData.Create(reward, GetBillboard<RewardBillboard>().ResourceLayout.GetViewportPositions()).Play();
        RefreshBillboard();
    }

    private void OnCollectTouristFailure()
    {
        HudMainMenu hudMainMenu = MenuManager.Instance.HudMenu as HudMainMenu;
        RewardBillboard billboard = GetBillboard<RewardBillboard>();
        if (hudMainMenu != null && billboard != null)
        {
            // Shows the tourist-limit warning just above the billboard, raised by the billboard's
            // height.
            hudMainMenu.AnimateInsufficientTouristLimit(billboard.transform, UnityEngine.Vector3.up * billboard.RectTransform.rect.height);
        }
    }

    private void OnCollectStorageFailure()
    {
        HudMainMenu hudMainMenu = MenuManager.Instance.HudMenu as HudMainMenu;
        RewardBillboard billboard = GetBillboard<RewardBillboard>();
        if (hudMainMenu != null && billboard != null)
        {
            // Shows the storage warning just above the billboard, raised by the billboard's
            // height.
            hudMainMenu.AnimateInsufficientStorage(billboard.transform, UnityEngine.Vector3.up * billboard.RectTransform.rect.height);
        }
    }

    public override void ConstructionHasEnded()
    {
        base.ConstructionHasEnded();
        ShowUpgradingAnimation(State.Construction.EndedAnimation);
    }

    protected override bool CanFinishConstruction()
    {
        // Construction cannot finish until BusinessOpen is unlocked, on top of the base
        // conditions.
        return base.CanFinishConstruction() && GameState.Instance.PlayerState.IsUnlocked(Feature.BusinessOpen);
    }

    private void FeatureLockChanged(EventData eventData)
    {
        // Only the Contracts feature triggers a full RefreshState, which also rebinds and
        // refreshes the contract list.
        if (eventData.Get<Feature>("feature") == Feature.Contracts)
        {
            RefreshState();
        }
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        if (Contracts != null)
        {
            // Unhooked here so the list no longer calls back into this controller after it is
            // destroyed.
            Contracts.ContractListChanged -= RefreshContractList;
        }
        RemoveAllSubs();
    }
}
