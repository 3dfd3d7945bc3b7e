/*
 * Holds one timed or permanent buff that points to a BusinessBuffProfile by id and tracks when it
 * ends. While it is active, it scales task durations or reward amounts by the profile's value.
 * Only the profile id and the end time are serialized.
 */
using System;

using UnityEngine;

public class BusinessBuff : IMultiSerializable
{
	private int profileId;
	private long endTime;
	/// <summary>
	/// Looked up from GameProfile on every access rather than cached.
	/// </summary>
	public BusinessBuffProfile Profile { get { return GameProfile.Instance.GetProfile<BusinessBuffProfile>(profileId); } }

	public BusinessBuffType Type { get { return Profile.Type; } }

	/// <summary>
	/// Permanent buffs never end; others end once the current time passes EndTime.
	/// </summary>
	public bool IsEnded { get { return !Profile.IsPermanent && EndTime < NanoTime.CurrentTime; } }

	public long EndTime
	{
		get
		{
			return endTime;
		}
	}

	public static BusinessBuff Create(int profileId)
	{
		return new BusinessBuff() { profileId = profileId };
	}

	public void StartBuff(long time)
	{	
		Reset(time);
		// StartBuff resets the end time before notifying StateManager, while RenewBuff only
		// notifies it.
		StateManager.Instance.StartBuff(this, time);
	}

	public void RenewBuff(long time)
	{
		StateManager.Instance.RenewBuff(this, time);
	}

	public void Reset(long time)
	{
		endTime = time + Profile.Duration;
	}

	public void ApplyDuration(ref long duration, bool ignoreIfExpired = true)
	{
		if (ignoreIfExpired && IsEnded)
			return;

		if (Type == BusinessBuffType.DurationMultiplier)
		{
			// Shortens the duration by the profile value taken as a fraction: a value of 0.25
			// turns a duration of 1000 into 750.
			duration = (long)((1f - Profile.Value) * duration);
		}
	}

	public void ApplyReward(ref ResourceDictionary reward, bool ignoreIfExpired = true)
	{
		if (ignoreIfExpired && IsEnded)
			return;

		if (!Profile.IsAffectingGameResource)
			return;

		// Changes go to a copy that then replaces the caller's reference, even when no resource
		// matches; a value of 1.5 on a Cash reward of 100 gives 150.
		var rewardRef = reward.Copy ();

		if (GameResource.Cash.Equals(Profile.AffectedResource))
		{
			ApplyToGameResource(ref rewardRef.Cash);
		}

		else if (GameResource.Gems.Equals(Profile.AffectedResource))
		{
			ApplyToGameResource(ref rewardRef.Gems);
		}

		else if (GameResource.Tourists.Equals(Profile.AffectedResource))
		{
			ApplyToGameResource(ref rewardRef.Tourists);
		}

		else if (GameResource.Experience.Equals(Profile.AffectedResource))
		{
			ApplyToGameResource(ref rewardRef.Experience);
		}

		else if (GameResource.Gold.Equals(Profile.AffectedResource))
		{
			ApplyToGameResource(ref rewardRef.Gold);
		}

		else if (GameResource.Stars.Equals(Profile.AffectedResource))
		{
			ApplyToGameResource(ref rewardRef.Stars);
		}

		reward = rewardRef;
	}

	private void ApplyToGameResource(ref int gameResourceValue)
	{
		gameResourceValue = Mathf.RoundToInt(Profile.Value * gameResourceValue);
	}

	public bool Decode(IDecoder coder)
	{
		coder.Get("profileId", out profileId, 0);
		coder.Get("endTime", out endTime, 0L);
		return true;
	}

	public void Encode(IEncoder coder)
	{
		coder.Add("profileId", Profile.ProfileId);
		coder.Add("endTime", endTime);
	}
}
