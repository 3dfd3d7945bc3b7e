/*
 * Holds a business building's contracts behind one abstract API addressed by slot numbers, with
 * two layouts. SequentialContractList runs one active contract with a FIFO queue behind it. Slot 0
 * is the active contract and slot n is queue entry n-1, and PostEndContract promotes the queue
 * head after EndContract. SimultaneousContractList keeps parallel slots; phases let EndContract
 * and CollectContract arrive in either order before a slot is freed. Both share a capacity
 * (default 2) and a Leftovers pool of reward not yet handed out, raise ContractListChanged after
 * most edits, and save through IEncoder/IDecoder.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public abstract class ContractList : IMultiSerializable, IEncodable, IDecodable
{
	/// <summary>
	/// Capacity of a material shop's (warehouse) contract list, as MaterialShopBuildingController
	/// asks for it.
	/// </summary>
	public static class ContractType
	{
		public const int WAREHOUSE = 2;
	}

	public delegate void ContractListChangedHandler();

	public delegate void ContractListCapacityIncreasedHandler();

	public event ContractListChangedHandler ContractListChanged;
	public event ContractListCapacityIncreasedHandler ContractListCapacityIncreased;

	/// <summary>
	/// Default 2, the same fallback Decode uses when the saved value is missing.
	/// </summary>
	protected int capacity = 2;

	public ResourceDictionary Leftovers = ResourceDictionary.Create();

	public abstract ContractState Active { get; }	// null if no active contracts (for single list style)
	public abstract List<QueuedContractState> Queued { get; } // empty if no queued contracts
	public abstract int Count { get; }
	public abstract bool IsBusy { get; }

	public abstract bool Contains(ContractState contract);
	public abstract int SlotForContract(ContractState state);
	public abstract ContractState ContractAt(int slot);
	public abstract ContractState GetContract(int contractId);
	public abstract string AddContract(int contractId, long startTime, List<BusinessBuff> buffs = null, int slot = 0);
	/// Called to initiate a collection of rewards.  If it can't be collected, the
	/// method should return false.  If it can be collected, it will add any leftovers
	/// to the leftover list, then return true.
	public abstract bool CollectContract(GameState gs, int slot, out ResourceDictionary reward);
	/// Called to end a contract.  In the single list style, this will add its reward to the
	/// leftover list immediately if it was not sped up.  In
	/// the simultaneous list style, the contract will go into an end state until collected.
	public abstract void EndContract(GameState gs, int slot);
	public abstract void PostEndContract(GameState gs, int slot);
	/// Remove the contract at the slot.  This is often done when the contract has already ended
	/// and needed to be collected and removed later.
	/// This is not sending out events relating to the contract ending.
	public abstract ContractState RemoveAt(int slot);

	public abstract int GetTotalSpeedupGemCost(List<BusinessBuff> buffs, int free);
	public abstract long GetClosestEndTime();
	public abstract long GetLongestEndTime();
	public abstract long GetTotalEndTime(List<BusinessBuff> buffs = null);
	public abstract int FirstUnusedSlot();
	public abstract ContractState GetLatestActiveContract();
	public abstract List<ContractState> GetActiveContracts();
	public abstract ContractState GetFirstOngoingContract();

	protected void ListChanged()
	{
		if (ContractListChanged != null)
		{
			ContractListChanged();
		}
	}

	private void CapacityIncreased()
	{
		if (ContractListCapacityIncreased != null)
		{
			ContractListCapacityIncreased();
		}
	}

	public int Capacity
	{
		get { return capacity; }
		// Raises ContractListCapacityIncreased on every assignment, including equal or smaller
		// values.
		set
		{
			capacity = value;
			CapacityIncreased();
		}
	}

	public int MaxCapacity
	{
		// A fixed 6; the Capacity setter does not clamp to it.
		get { return 6; }
	}

	public bool IsAvailable
	{
		// Example: a sequential list with an active contract and one queued contract has Count 2,
		// so with capacity 2 it is not available.
		get { return Count < Capacity; }
	}

	public virtual bool Decode(IDecoder coder)
	{
		coder.Get("capacity", out capacity, 2);
		coder.Get("leftovers", ref Leftovers);
		return true;
	}

	public virtual void Encode(IEncoder coder)
	{
		coder.Add("capacity", capacity);
		coder.Add("leftovers", Leftovers);
	}
}

public sealed class SequentialContractList : ContractList
{
	/// <summary>
	/// Null when nothing is running; only this contract advances in time.
	/// </summary>
	private ActiveContractState active;
	private List<QueuedContractState> queued = new List<QueuedContractState>();
	/// <summary>
	/// Profile ids of contracts waiting for a free place; the HR they cost decides which of them
	/// can start (BusinessContractSlotLayout).
	/// </summary>
	public List<int> Inactive = new List<int>();

	public override int Count
	{
		get { return (active == null ? 0 : 1) + queued.Count; }
	}

	public override bool IsBusy
	{
		get
		{
			return active != null || queued.Count > 0;
		}
	}

	public override ContractState Active
	{
		get { return active; }
	}

	public override List<QueuedContractState> Queued
	{
		get { return queued; }
	}

	public override bool Contains(ContractState contract)
	{
		if (contract == null) return false;
		if (active == contract) return true;
		for (int i = 0; i < queued.Count; ++i)
		{
			if (queued[i] == contract)
			{
				return true;
			}
		}
		return false;
	}

	public override int SlotForContract(ContractState state)
	{
		// A null argument matches slot 0 when nothing is active.
		if (active == state) return 0;
		for (int i = 0; i < queued.Count; ++i)
		{
			if (queued[i] == state)
			{
				return i + 1;
			}
		}
		return -1;
	}

	public override ContractState ContractAt(int slot)
	{
		if (slot == 0) return active;
		if (slot >= 1 && slot - 1 < queued.Count) return queued[slot - 1];
		return null;
	}

	public override ContractState GetContract(int contractId)
	{
		if (active != null && active.Profile.ProfileId == contractId)
		{
			return active;
		}
		foreach (QueuedContractState state in queued)
		{
			if (state.Profile.ProfileId == contractId)
			{
				return state;
			}
		}
		return null;
	}

	/// <summary>
	/// The slot argument is ignored. A queued contract gets no start time or buffs here; it
	/// receives both when PostEndContract promotes it.
	/// </summary>
	public override string AddContract(int contractId, long startTime, List<BusinessBuff> buffs = null, int slot = 0)
	{
		if (active == null)
		{
			active = new ActiveContractState(contractId, buffs, startTime);
			ListChanged();
			return active.UniqueId;
		}
		else
		{
			QueuedContractState queuedState = new QueuedContractState(contractId);
			queued.Add(queuedState);
			ListChanged();
			return queuedState.UniqueId;
		}
	}

	// Note: rewards are decreased by capacity and returned as reward. Leftovers are added the Leftovers!
	public override bool CollectContract(GameState gs, int slot, out ResourceDictionary reward)
	{
		reward = null;
		if (active == null || !active.IsSpedUp)
		{
			return false;
		}
		reward = active.Profile.Reward.Generate(gs.PlayerState.Level, gs.PlayerState.IsUnlocked(Feature.Tourists), active.Buffs);
		Leftovers.Add(reward);
		reward.CutDownToStorageLimit(gs.CityState.StorageLevel.Limit - gs.CityState.NumberOfCollectibles());
		if (reward.Tourists > 0 && gs.CityState.IsOverTouristLimit())
		{
			reward.Tourists = 0;
		}
		if (!reward.IsEmpty())
		{
			Leftovers.Subtract(reward);
			ListChanged();
			return true;
		}
		return false;
	}

	public override void EndContract(GameState gs, int slot)
	{
		if (active == null)
		{
			return;
		}
		// A contract that ran to term banks its whole reward in Leftovers. Sped-up ones pay out
		// through CollectContract. The active contract is not cleared here.
		if (!active.IsSpedUp)
		{
			Leftovers.Add(active.Profile.Reward.Generate(gs.PlayerState.Level, gs.PlayerState.IsUnlocked(Feature.Tourists), active.Buffs));
		}
		ListChanged();
	}

	/// <summary>
	/// Must follow EndContract while the ended contract is still active. Its id finds the building,
	/// and its EndTime becomes the next start, so queued contracts run back to back. Buffs come
	/// from the building at promotion time. If the building is not a BusinessBuildingState, nothing
	/// is promoted and the ended contract stays active.
	/// </summary>
	public override void PostEndContract(GameState gs, int slot)
	{
		if (queued.Count > 0)
		{
			QueuedContractState state = queued[0];
			BuildingState building = gs.LevelState.GetLevelObject(gs.CityState.GetObjectIdForContract(active)) as BusinessBuildingState;
			if (building != null)
			{
				long time = active.EndTime;
				List<BusinessBuff> buffs = building.GetActiveBuffs();
				active = new ActiveContractState(state, buffs, time);
				queued.RemoveAt(0);
				// The StateManager is attached only when gs is the main game state.
				EventData eventData = EventData.Create(GameEvent.ContractStarted, gs == StateManager.Instance.GameState ? StateManager.Instance : null)
					.Add("objectId", building.ObjectId)
					.Add("profileId", active.ProfileId)
					.Add("uniqueId", active.UniqueId)
					.Add("slot", slot)
					.Add("time", time)
					.Add("buffs", buffs);
				EventManager.Instance.CallEvent(eventData);
			}
		}
		else
		{
			active = null;
		}
		ListChanged();
	}

	// This is not an event-producing removal, but a data removal method.
	public override ContractState RemoveAt(int slot)
	{
		ContractState rv = null;
		// Clearing slot 0 does not promote the queue head.
		if (slot == 0)
		{
			rv = active;
			active = null;
			ListChanged();
		}
		else if (slot >= 1 && slot - 1 < queued.Count)
		{
			rv = queued[slot - 1];
			queued.RemoveAt(slot - 1);
		}
		return rv;
	}

	/// <summary>
	/// free counts contracts that cost nothing, starting with the active one. The active contract
	/// is charged its remaining time only when free is 0. Queue entry i is charged its full
	/// (buffed) duration when free &lt;= i+1. Example: with free = 2 the active contract and queue
	/// entry 0 are free and entry 1 is charged.
	/// </summary>
	public override int GetTotalSpeedupGemCost(List<BusinessBuff> buffs, int free)
	{
		int totalCost = 0;
		if (active != null && free == 0)
		{
			totalCost += Parameters.Instance.GetSpeedupGemsCostForDuration(active.EndTime - NanoTime.CurrentTime);
		}
		if (queued.Count > 0)
		{
			for (int i = 0; i < queued.Count; ++i)
			{
				if (free <= i + 1)
				{
					int duration = queued[i].Profile.Duration;
					if (buffs != null)
					{
						duration = (int)ContractState.ApplyBuffDuration(duration, buffs, false);
					}
					totalCost += Parameters.Instance.GetSpeedupGemsCostForDuration(duration);
				}
			}
		}
		return totalCost;
	}

	public override long GetClosestEndTime()
	{
		return active != null ? active.EndTime : 0;
	}

	public override long GetLongestEndTime()
	{
		return GetClosestEndTime(); // only one active transaction at a time, so they're the same.
	}

	/// <summary>
	/// Example: active contract ends at 1000 and two queued contracts last 300 each, giving 1600.
	/// Returns 0 when nothing is active.
	/// </summary>
	public override long GetTotalEndTime(List<BusinessBuff> buffs = null)
	{
		if (Active != null)
		{
			long endTime = Active.EndTime;
			if (queued != null && queued.Count > 0)
			{
				foreach (var q in queued)
				{
					endTime +=  (buffs == null) ? q.Profile.Duration : ContractState.ApplyBuffDuration(q.Profile.Duration, buffs, false);
				}
			}
			return endTime;
		}
		return 0;
	}

	/// <summary>
	/// 0 when nothing is active. Otherwise it returns the index of a null queue entry, or the next
	/// queue position while the queue is below capacity, or -1.
	/// </summary>
	public override int FirstUnusedSlot()
	{
		if (active == null)
		{
			return 0;
		}
		for (int i = 0; i < queued.Count; ++i)
		{
			if (queued[i] == null)
			{
				return i;
			}
		}
		return queued.Count < capacity ? queued.Count : -1;
	}

	public override ContractState GetLatestActiveContract()
	{
		return active;
	}

	public override List<ContractState> GetActiveContracts()
	{
		List<ContractState> rv = new List<ContractState>();
		if (active != null)
		{
			rv.Add(active);
		}
		return rv;
	}

	public override ContractState GetFirstOngoingContract()
	{
		return active;
	}

	public override bool Decode(IDecoder coder)
	{
		// The active contract is decoded by ref. Queued and inactive lists are replaced only when
		// present. The base then reads capacity and leftovers.
		coder.Get("active", ref active);
		List<QueuedContractState> queuedList;
		if (coder.Get("queued", out queuedList))
		{
			queued = queuedList;
		}
		List<int> inactiveList;
		if (coder.Get("inactive", out inactiveList))
		{
			Inactive = inactiveList;
		}
		return base.Decode(coder);
	}

	public override void Encode(IEncoder coder)
	{
		coder.Add("active", active);
		coder.Add("queued", queued);
		coder.Add("inactive", Inactive);
		base.Encode(coder);
	}
}

public sealed class SimultaneousContractList : ContractList
{
	/// <summary>
	/// Null entries are empty slots. The list grows on demand up to Capacity and is never
	/// shortened.
	/// </summary>
	private readonly List<ActiveContractState> slots = new List<ActiveContractState>();

	public override bool IsBusy
	{
		get
		{
			for (int i = 0; i < slots.Count; ++i)
			{
				// Ended contracts waiting for collection do not count as busy.
				if (slots[i] != null && !slots[i].IsEnded)
				{
					return true;
				}
			}
			return false;
		}
	}

	public override int Count
	{
		// Counts occupied slots, ended ones included.
		get { return slots.FindAll(slot => slot != null).Count; }
	}

	public override ContractState Active
	{
		// Slot 0 only, which may be null or ended.
		get { return slots.Count > 0 ? slots[0] : null; }
	}

	public override List<QueuedContractState> Queued
	{
		// A new empty list on each call, so additions to it are lost.
		get { return new List<QueuedContractState>(); }
	}

	public override bool Contains(ContractState contract)
	{
		if (contract == null) return false;
		for (int i = 0; i < slots.Count; ++i)
		{
			if (slots[i] == contract)
			{
				return true;
			}
		}
		return false;
	}

	public override int SlotForContract(ContractState state)
	{
		for (int i = 0; i < slots.Count; ++i)
		{
			if (slots[i] == state)
			{
				return i;
			}
		}
		return -1;
	}

	public override ContractState ContractAt(int slot)
	{
		if (slot >= 0 && slot < slots.Count)
		{
			return slots[slot];
		}
		return null;
	}

	public override ContractState GetContract(int contractId)
	{
		foreach (var contract in slots)
		{
			if (contract != null && contract.Profile.ProfileId == contractId)
			{
				return contract;
			}
		}
		return null;
	}

	public override string AddContract(int contractId, long startTime, List<BusinessBuff> buffs = null, int slot = 0)
	{
		if (slot < 0)
		{
			return null;
		}
		// An existing slot is overwritten, replacing any contract there. A slot past the list but
		// below Capacity pads the list with nulls up to Capacity. Example: empty list, capacity 3,
		// slot 1 gives [null, c, null]. A slot at or past Capacity stores nothing.
		ActiveContractState contract = new ActiveContractState(contractId, buffs, startTime);
		if (slot < slots.Count)
		{
			slots[slot] = contract;
			ListChanged();
		}
		else if (slot < Capacity)
		{
			for (int i = slots.Count; i < Capacity; ++i)
			{
				slots.Add(i == slot ? contract : null);
			}
			ListChanged();
		}
		return contract.UniqueId;
	}

// Note: rewards are limited by the abilities of the storage.
	public override bool CollectContract(GameState gs, int slot, out ResourceDictionary reward)
	{
		ActiveContractState contract = ContractAt(slot) as ActiveContractState;
		reward = null;
		if (contract == null)
		{
			return false;
		}
		var computedReward = contract.Profile.Reward.Generate(gs.PlayerState.Level, gs.PlayerState.IsUnlocked(Feature.Tourists), contract.Buffs);
		if (gs.CityState.IsOverStorageLimitIfAdded(computedReward))
		{
			return false;
		}
		if (computedReward.Tourists > 0 && gs.CityState.IsOverTouristLimit())
		{
			Leftovers.Add(GameResource.Tourists, computedReward.Tourists);
			computedReward.Tourists = 0;
		}
		if (contract.Phase == ActiveContractState.ContractPhase.AwaitingCollection)
		{
			RemoveAt(slot);
		}
		else
		{
			contract.Phase = ActiveContractState.ContractPhase.AwaitingRemoval;
		}

		reward = computedReward;
		ListChanged();
		return true;
	}

	public override void EndContract(GameState gs, int slot)
	{
		// Mirrors CollectContract: the slot is freed by whichever of the two calls comes second.
		ActiveContractState contract = ContractAt(slot) as ActiveContractState;
		if (contract == null)
		{
			return;
		}
		if (contract.Phase == ActiveContractState.ContractPhase.AwaitingRemoval)
		{
			RemoveAt(slot);
			ListChanged();
		}
		else
		{
			contract.Phase = ActiveContractState.ContractPhase.AwaitingCollection;
		}
	}

	public override void PostEndContract(GameState gs, int slot)
	{// do nothing. Other stuff happens when the contract is tapped to collect it.
	}

	// This is not an event producing removal method, but a data processing one.
	public override ContractState RemoveAt(int slot)
	{
		ContractState rv = ContractAt(slot);
		if (rv != null)
		{
			slots[slot] = null;
			ListChanged();
		}
		return rv;
	}

	/// <summary>
	/// The first free running contracts in slot order cost nothing. The rest are charged by
	/// remaining time; the buffs argument is not used. Example: free = 1 with running contracts in
	/// slots 0 and 2 charges only slot 2.
	/// </summary>
	public override int GetTotalSpeedupGemCost(List<BusinessBuff> buffs, int free)
	{
		int gemCost = 0;
		if (slots.Count > 0)
		{
			int speedups = 0;
			for (int i = 0; i < slots.Count; ++i)
			{
				if (slots[i] != null && !slots[i].IsEnded)
				{
					if (speedups >= free)
					{
						gemCost += Parameters.Instance.GetSpeedupGemsCostForDuration((int) (slots[i].EndTime - NanoTime.CurrentTime));
					}
					++speedups;
				}
			}
		}

		return gemCost;
	}

	public override long GetClosestEndTime()
	{
		// Stays Int64.MaxValue when nothing is running, unlike the sequential list's 0.
		long bestTime = Int64.MaxValue;
		foreach (ActiveContractState state in slots)
		{
			if (state != null && !state.IsEnded && state.EndTime < bestTime)
			{
				bestTime = state.EndTime;
			}
		}
		return bestTime;
	}

	public override long GetLongestEndTime()
	{
		long endTime = 0;
		IEnumerable<ActiveContractState> active = slots.Where(s => (s != null && !s.IsEnded));
		var states = active as ActiveContractState[] ?? active.ToArray();
		if (states.Any())
		{
			endTime = states.Max(s => s.EndTime);
		}

		return endTime;
	}

	public override long GetTotalEndTime(List<BusinessBuff> buffs = null)
	{
		return GetLongestEndTime();	// only used for instant contracts, so this is the only time to use.
	}

	public override int FirstUnusedSlot()
	{
		for (int i = 0; i < slots.Count; ++i)
		{
			if (slots[i] == null)
			{
				return i;
			}
		}
		return slots.Count < capacity ? slots.Count : -1;
	}

	public override ContractState GetLatestActiveContract()
	{
		ActiveContractState bestContract = null;
		foreach (ActiveContractState state in slots)
		{
			if (state == null || state.IsEnded)
			{
				continue; // collected contracts and unutilized slots do not count as active.
			}

			// Keeps the running contract with the latest end time; on a tie the lower slot wins.
			if (bestContract == null || state.EndTime > bestContract.EndTime)
			{
				bestContract = state;
			}
		}
		return bestContract;
	}

	public override List<ContractState> GetActiveContracts()
	{
		List<ContractState> rv = new List<ContractState>();
		foreach (var s in slots)
		{
			// Includes ended contracts still held in a slot.
			if (s != null)
			{
				rv.Add(s);
			}
		}
		return rv;
	}

	public override ContractState GetFirstOngoingContract()
	{
		foreach (var state in slots)
		{
			if (state != null && !state.IsEnded)
			{
				return state;
			}
		}
		return null;
	}

	public override bool Decode(IDecoder coder)
	{
		IDecoder slots;
		if (coder.Get("contracts", out slots))
		{
			// Decoded contracts are appended without clearing the list. An entry that fails to
			// decode is skipped, which moves later contracts to lower slot numbers.
			for (int i = 0; i < slots.Count; ++i)
			{
				ActiveContractState contract = null;
				if (slots.Get(i, ref contract))
				{
					this.slots.Add(contract);
				}
			}
		}
		return base.Decode(coder);
	}

	public override void Encode(IEncoder coder)
	{
		// One array element per slot, in slot order, so positions map back to slot numbers on
		// load.
		IEncoder s = coder.CreateArray();
		for (int i = 0; i < slots.Count; ++i)
		{
			s.Add(slots[i]);
		}
		coder.Add("contracts", s);
		base.Encode(coder);
	}
}
