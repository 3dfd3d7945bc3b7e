/*
 * Ends each active contract at its end time by running one timer coroutine per contract. The timer
 * ends the contract's countdown, and collects it first if it was sped up. The constructor
 * subscribes to contract start and speed-up events, and Init then schedules timers for every
 * active contract in the city. activeContracts is the shared record of pending timers: Enqueue
 * adds to it, a timer removes its own entry when it fires, and Dequeue and Reset stop timers and
 * remove entries. Clean stops every timer and unsubscribes.
 */
using System.Collections;
using System.Collections.Generic;
using NanoUtils;

public class ContractManager : IEventListener
{
    private StateManager sm;
    private CityState         cityState;
    private List<EventSubscription> subscriptions = new List<EventSubscription>();
    /// <summary>
    /// Maps each contract to its running coroutine so Dequeue can stop it. A key is present only
    /// while that contract's timer has not fired or been stopped.
    /// </summary>
    private Dictionary<ContractState, IEnumerator> activeContracts = new Dictionary<ContractState, IEnumerator>();

    public static ContractManager Instance
    {
        get { return GameController.Instance.ContractManager; }
    }

    public ContractManager(StateManager sm, GameState gameState)
    {
        this.sm = sm;
        this.cityState = gameState.CityState;
        SubscribeToEvents();
    }

    public void Init()
    {
        RefreshContracts(this.sm.GameState);
    }

    public void Clean()
    {
        Reset();
        EventManager.Instance.Unsubscribe(this);
    }

    public List<EventSubscription> GetSubscriptions()
    {
        return subscriptions;
    }

    private void SubscribeToEvents()
    {
        // Local speed-ups and their Sudo variant share one handler. Remote speed-ups need their
        // own handler because they find the contract by unique id rather than by slot.
        subscriptions.Add(EventSubscription.Create(GameEvent.ContractStarted, OnContractStarted, -1, sm));
        subscriptions.Add(EventSubscription.Create(GameEvent.ContractSpeedup, OnContractSpedUp, -1, sm));
        subscriptions.Add(EventSubscription.Create(GameEvent.ContractSpeedupSudo, OnContractSpedUp, -1, sm));
        subscriptions.Add(EventSubscription.Create(GameEvent.ContractSpeedupRemoteReceived, OnContractSpedUpRemotely, -1, sm));

        EventManager.Instance.Subscribe(this);
    }

    private void OnContractStarted(EventData data)
    {
        ContractState state;
        // The building comes from objectId and the contract from the building's slot. If either is
        // missing, the start event is ignored.
        if (FetchContract(data.Get<long>("objectId"), data.Get<int>("slot"), out state))
            this.Enqueue(state);
    }

    private void OnContractSpedUp(EventData data)
    {
        ContractState state;
        // Requiring a pending timer keeps a contract from ending twice when its timer has already
        // fired and removed the entry.
        if (FetchContract(data.Get<long>("objectId"), data.Get<int>("slot"), out state) && activeContracts.ContainsKey(state))
        {
            EndContract(state);
            this.Dequeue(state);
        }
    }

    /// <summary>
    /// A friend sped up the contract of that unique id in this building: it ends now as a remote
    /// speed-up, collected as usual, and counts as a received speed-up. A contract that is gone or
    /// already ended is left alone.
    /// </summary>
    private void OnContractSpedUpRemotely(EventData data)
    {
        BuildingState building = sm.GameState.LevelState.GetLevelObject(data.Get<long>("objectId")) as BuildingState;
        string uniqueId = data.Get<string>("uniqueId");
        // Searches the building's active contracts by UniqueId rather than by slot. A missing
        // building or unmatched id gives null, and nothing happens.
        ContractState state = building == null ? null : cityState.GetContracts(building, 2).GetActiveContracts().Find(contract => contract.UniqueId == uniqueId);
        if (state != null && !state.IsEnded)
        {
            // The time arrives as a double and is truncated, so 90.7 becomes 90.
            long time = (long) data.Get<double>("time");
            state.SpeedUp(time, true);
            sm.GameState.PlayerVisitState.AddIncomingSpeedup(time);
            EndContract(state);
            this.Dequeue(state);
        }
    }

    private bool FetchContract(long objectId, int slot, out ContractState activeContract)
    {
        BuildingState building;
        return FetchContract(objectId, slot, out activeContract, out building);
    }

    private bool FetchContract(long objectId, int slot, out ContractState activeContract, out BuildingState building)
    {
        building = sm.GameState.LevelState.GetLevelObject(objectId) as BuildingState;
        if (building != null && cityState.GetContracts(building, 2).ContractAt(slot) != null)
        {
            activeContract = cityState.GetContracts(building, 2).ContractAt(slot);
            return true;
        }

        activeContract = null;
        return false;
    }

    private void Enqueue(ContractState contract)
    {
        // A contract that has already ended is handled at once instead of getting a timer that
        // would fire immediately.
        if (contract.IsEnded)
            EndContract(contract);
        else
            Enqueue(contract, EndContract);
    }

    private void EndContract(ContractState state)
    {
        // Finds the owning building from the contract. If that object is no longer a building, the
        // contract is left untouched.
        long objectId = sm.GameState.CityState.GetObjectIdForContract(state);

        BuildingState building = sm.GameState.LevelState.GetLevelObject(objectId) as BuildingState;
        if (building == null)
            return;

        int slot = cityState.GetContracts(building, 2).SlotForContract(state);

        // A sped-up contract is collected before its countdown is ended. An unsped one only has
        // its countdown ended.
        if (state.IsSpedUp)
        {
            sm.CollectContractSlot(building, slot, null, null, null);
        }

        sm.EndContractCountdown(building, slot);
    }

    private void RefreshContracts(GameState gs)
    {
        Reset();

        foreach (var pair in gs.CityState.AllContractLists)
        {
            foreach (var state in pair.Value.GetActiveContracts())
            {
                this.Enqueue(state);
            }
        }
    }

    private void Enqueue(ContractState contract, System.Action<ContractState> onFinish)
    {
        // A null contract, or one that is already scheduled, is ignored. This way RefreshContracts
        // and repeated start events never create a second timer for one contract.
        if (contract == null || activeContracts.ContainsKey(contract))
            return;

        var coroutine = TriggerLater(() =>
        {
            // The entry is removed before onFinish runs. A later speed-up event then fails the
            // ContainsKey check and does not end the contract again.
            activeContracts.Remove(contract);
            onFinish(contract);
            return;
        }, contract.EndTime);

        activeContracts.Add(contract, coroutine);
        NanoScheduler.Instance.StartCoroutine(coroutine);
    }

    private void Dequeue(ContractState contract)
    {
        if (activeContracts.ContainsKey(contract))
        {
            var info = activeContracts[contract];
            if (info != null)
                NanoScheduler.Instance.StopCoroutine(info);
        }

        activeContracts.Remove(contract);
    }

    public void Reset()
    {
        // Dequeue removes entries, and removing from a dictionary while enumerating it throws, so
        // this loops over a copy.
        Dictionary<ContractState, IEnumerator> backupDict = new Dictionary<ContractState, IEnumerator>(activeContracts);

        foreach (var pair in backupDict)
            Dequeue(pair.Key);
    }

    private static IEnumerator TriggerLater(System.Action action, double triggerTime)
    {
        // First waits in real time for the remaining seconds, for example 60 s when triggerTime is
        // 1000 and the clock reads 940. Then it checks every frame until NanoTime reaches
        // triggerTime, so the action never runs early.
        yield return new UnityEngine.WaitForSecondsRealtime((float)(triggerTime - NanoTime.CurrentTime));
        while (triggerTime > NanoTime.CurrentTime)
        {
            yield return null;
        }

        if (action != null)
            action();
    }

    /// <summary>
    /// Scans the scheduled contracts and returns the first whose Profile.ProfileId equals id. It
    /// returns null when none matches or nothing is scheduled.
    /// </summary>
    public ContractState GetContract(int id)
    {
        foreach (var pair in activeContracts)
        {
            if (pair.Key.Profile.ProfileId == id) return pair.Key;
        }

        return null;
    }
}
