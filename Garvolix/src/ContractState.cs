/*
 * Base for one contract's saved identity: a profile id and a unique string id. The ContractProfile
 * is fetched from GameProfile on first access and cached. Subclasses supply timing, speed-up and
 * buff state. The static ApplyBuffDuration runs each BusinessBuff's adjustment over a duration in
 * list order. Only the two ids are encoded, and Decode returns the AND of both Get results.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public abstract class ContractState : IMultiSerializable, IEncodable, IDecodable
{
	/// <summary>
	/// Capacity of the list an active business contract lives in (two, the GetContracts default).
	/// </summary>
	public static class ContractType
	{
		public const int ACTIVE = 2;
	}

	public delegate void ContractSpedUpHandler();

	public event ContractSpedUpHandler ContractSpedUp;

	public string UniqueId { get; private set; }

	/// <summary>
	/// Used for decoding; UniqueId stays unset until Decode assigns it.
	/// </summary>
	protected ContractState() { }

	protected ContractState(int profileId)
	{
		ProfileId = profileId;
		// A fresh GUID for each newly created contract; saved contracts keep theirs through
		// Decode.
		UniqueId = Guid.NewGuid().ToString();
	}

	protected ContractState(int profileId, string uid)
	{
		ProfileId = profileId;
		UniqueId = uid;
	}

	public int ProfileId;

	private ContractProfile profile;

	public ContractProfile Profile
	{
		get
		{
			// Cached after the first lookup, so a later ProfileId change is not reflected.
			if (profile == null)
			{
				profile = GameProfile.Instance.GetProfile<ContractProfile>(ProfileId);
			}
			return profile;
		}
	}

	/// <summary>
	/// For subclasses to announce a speed-up to ContractSpedUp listeners.
	/// </summary>
	protected void HandleContractSpeedup()
	{
		if (ContractSpedUp != null)
		{
			ContractSpedUp();
		}
	}

	public abstract bool IsEnded { get; }
	public abstract bool IsSpedUp { get; }
	public abstract long EndTime { get; }
	public abstract long ScaledDuration { get; }
	public abstract List<BusinessBuff> Buffs { get; }

	public abstract void SpeedUp(long time, bool remote = false);

	public static long ApplyBuffDuration(long duration, List<BusinessBuff> buffs, bool ignoreIfExpired)
	{
		// Null buffs leave the duration unchanged; otherwise each buff edits it by ref in turn.
		if (buffs == null)
		{
			return duration;
		}
		foreach (BusinessBuff buff in buffs)
		{
			buff.ApplyDuration(ref duration, ignoreIfExpired);
		}
		return duration;
	}

	public virtual bool Decode(IDecoder coder)
	{
		bool result = true;
		result &= coder.Get("profileId", out ProfileId);
		string uid;
		result &= coder.Get("uniqueId", out uid, String.Empty);
		UniqueId = uid;
		return result;
	}

	public virtual void Encode(IEncoder coder)
	{
		coder.Add("profileId", ProfileId);
		coder.Add("uniqueId", UniqueId);
	}
}
