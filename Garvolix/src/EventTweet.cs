/*
 * Abstract base for tweets about a city event profile. Such tweets are kept in state, do not
 * auto-hide when built from a profile, and claim no reward unless a subclass overrides that. Only
 * the profile id is saved, and Decode resolves it back through the game profile.
 */
using UnityEngine;

public abstract class EventTweet : BaseTweet
{
	public CityEventProfile CityEvent { get; private set; }

	public override bool AddToState { get { return true; } }

	public override bool HasReward { get { return false; } }

	public EventTweet() { }

	public EventTweet(CityEventProfile eventProfile)
	{
		CityEvent = eventProfile;
		AutoHide = false;
	}

	public override void Encode(IEncoder coder)
	{
		base.Encode(coder);

		coder.Add("cityEvent", CityEvent.ProfileId);
	}

	public override bool Decode(IDecoder coder)
	{
		int eventId; coder.Get("cityEvent", out eventId, 0); CityEvent = GameProfile.Instance.GetProfile<CityEventProfile>(eventId);

		return base.Decode(coder);
	}
};
