/*
 * Models a contract waiting to start. It never reports ended, has no buffs and lasts its unscaled
 * profile duration. TimeSpedUp serves as both its end time and its speed-up marker. The explicit
 * cast from an active contract keeps only the profile id and unique id.
 */
using System.Collections.Generic;

public sealed class QueuedContractState : ContractState
{
    public long TimeSpedUp;

    public QueuedContractState(int profileId): base(profileId) {}
    QueuedContractState(int profileId, string uId): base(profileId, uId){}

    public QueuedContractState()
    {
    }

    public override long ScaledDuration {
		get 
		{
            return Profile.Duration;
		}
	}

    public override bool IsEnded
    {
        get { return false; }
    }

    public override bool IsSpedUp {
		get 
		{
			// Counts as sped up only when TimeSpedUp is set and already in the past. A value of
			// zero means not sped up.
			return TimeSpedUp > 0 && TimeSpedUp < NanoTime.CurrentTime;
		}
	}

    public override long EndTime
    {
        get
        {
            return TimeSpedUp;
        }
    }

    public override List<BusinessBuff> Buffs
    {
        // Returns a new empty list on each call, so adding to it changes nothing.
        get { return new List<BusinessBuff>(); }
    }

	public override void SpeedUp(long time, bool remote = false) 
	{
		TimeSpedUp = time;
		HandleContractSpeedup ();
	}

    public override bool Decode(IDecoder coder)
    {
        coder.Get("timeSpedUp", out TimeSpedUp, 0L);
        return base.Decode(coder);
    }

    public override void Encode(IEncoder coder)
    {
        base.Encode(coder);
        coder.Add("timeSpedUp", TimeSpedUp);
    }

    public static explicit operator QueuedContractState(ActiveContractState active)
    {
        return new QueuedContractState(active.ProfileId, active.UniqueId);
    }

}
