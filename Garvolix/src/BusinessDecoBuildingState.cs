/*
 * Tracks a periodic reward for a business decoration. The reward is collectable while the object
 * is powered once the profile's period has passed since the last collection, and
 * MarkRewardCollected restarts the timer and raises RewardCollected.
 */
using UnityEngine;

public class BusinessDecoBuildingState : BuildingState
{
	public delegate void RewardCollectedHandler();
	
	private long lastTimeRewardCollected;
	
	public BusinessDecoBuildingState() : base()
	{
	}

	public BusinessDecoBuildingState(int profileId) : base(profileId)
	{
	}

	public long LastTimeRewardCollected
	{
		get { return lastTimeRewardCollected; }
	}

	public long NextRewardTime
	{
		get { return lastTimeRewardCollected + Profile.PeriodicPeriod; }
	}

	public bool IsRewardPossible
	{
		get { return Profile.PeriodicReward != null; }
	}

	public bool IsRewardCollectable
	{
		// The period must be strictly exceeded: with the last collection at 1000 and a period of
		// 3600, the reward becomes collectable once the current time passes 4600.
		get { return IsPowered && IsRewardPossible && lastTimeRewardCollected + Profile.PeriodicPeriod < NanoTime.CurrentTime; }
	}

	public event RewardCollectedHandler RewardCollected;
	
	public void MarkRewardCollected(long time)
	{
		lastTimeRewardCollected = time;
		if (RewardCollected != null)
		{
			RewardCollected();
		}
	}

	public override bool Decode(IDecoder coder)
	{
		coder.Get("lastTimeRewardCollected", out lastTimeRewardCollected, 0L);

		return base.Decode(coder);
	}

	public override void Encode(IEncoder coder)
	{
		coder.Add("lastTimeRewardCollected", lastTimeRewardCollected);
		base.Encode(coder);
	}
}
