/*
 * Models a contract that is running. Its end time is fixed when it is built: either the start time
 * plus the profile duration scaled by its buffs, or the end time of a source contract that was
 * already sped up. IsEnded compares that stored end time with the current time, and SpeedUp
 * overwrites it. Encode and Decode save the end time, the speed-up flag, the phase and the buffs.
 * The explicit cast from a queued contract starts it at the current time with no buffs.
 */
using System.Collections.Generic;
using NanoUtils;

public sealed class ActiveContractState : ContractState
{
    public enum ContractPhase {
        Ongoing,
        AwaitingRemoval,
        AwaitingCollection
    }

	long endTime;

	bool isSpedUp;

	List<BusinessBuff> buffs = new List<BusinessBuff>();

    public ContractPhase Phase;

    public ActiveContractState(ContractState contract, 
		List<BusinessBuff> buffs, 
		long startTime) : base(contract.ProfileId, contract.UniqueId)
	{
		isSpedUp = false;
		// AddRange copies the buff references into this instance's own list, so later changes to
		// the caller's list object do not change the scaled duration.
		this.buffs.Clear();
		if (buffs != null && buffs.Count > 0) 
		{
			this.buffs.AddRange (buffs);
		}

		if (contract.IsSpedUp) 
		{
			endTime = contract.EndTime;
			isSpedUp = true;
		}
		else 
		{
			// ScaledDuration reads this.buffs, so the buffs must be copied first. For example,
			// start 1000, profile duration 600 and no buffs give an end time of 1600.
			endTime = startTime + this.ScaledDuration;
		}
	}

	public ActiveContractState(int profileId, 
		List<BusinessBuff> buffs, 
		long startTime) : base(profileId)
	{
		isSpedUp = false;
		this.buffs.Clear();
		if (buffs != null && buffs.Count > 0) 
		{
			this.buffs.AddRange (buffs);
		}

		endTime = startTime + this.ScaledDuration;
	}

	public ActiveContractState() {}

	public override long ScaledDuration
	{
		get 
		{
			long result = this.Profile.Duration;
			foreach (BusinessBuff buff in this.buffs)
			{
				// Each buff adjusts the running value by reference, in list order. With an empty
				// list the plain profile duration is returned.
				buff.ApplyDuration (ref result, false);
			}
			return result;
		}
	}

	public override bool IsEnded 
	{
		get
		{
			return NanoTime.CurrentTime > this.EndTime;
		}
	}
	public override bool IsSpedUp 
	{
		get 
		{
			return isSpedUp;
		}
	}
    public override long EndTime
    {
        get
        {
            return endTime;
        }
    }
    public override List<BusinessBuff> Buffs
    {
        get { return buffs; }
    }

    public override void SpeedUp(long time, bool remote = false) 
	{
		// A remote speed-up moves the end time without setting the local IsSpedUp flag.
		isSpedUp = !remote;
		endTime = time;
		HandleContractSpeedup ();
	}

	public override void Encode(IEncoder coder)
	{
		base.Encode(coder);

		coder.Add("endTime", endTime);
		coder.Add("isSpedUp", isSpedUp);
        coder.Add("phase", Phase.ToString());
        coder.Add("buffs", buffs);
	}

	public override bool Decode(IDecoder coder)
	{
		coder.Get("endTime", out endTime, 0L);
		coder.Get("isSpedUp", out isSpedUp, false);
        string phase;
        if (coder.Get("phase", out phase, string.Empty))
        {
            // Phase changes only when Get reports success, and Ongoing is the fallback passed to
            // EnumFromString.
            Phase = Utility.EnumFromString<ContractPhase>(phase, ContractPhase.Ongoing);
        }
	    List<BusinessBuff> savedBuffs;
	    coder.Get("buffs", out savedBuffs);
	    if (savedBuffs != null)
	    {
	        // If there is no saved buff list, the current list is kept rather than replaced with
	        // null.
	        buffs = savedBuffs;
	    }
        return base.Decode(coder);
	}

	public static explicit operator ActiveContractState(QueuedContractState queued)
	{
		return new ActiveContractState (queued, null, NanoTime.CurrentTime);
	}

}
