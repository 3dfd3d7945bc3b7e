/*
 * A tweet that asks something of the player, with positive and negative reply texts and an
 * optional deadline. It can be tied to a game event type and to a profile id taken from that
 * event's data. Encode and Decode write and read the same five keys and then defer to the base.
 * The event type travels as its enum name, and when parsing it back, GameEvent.None is the default
 * passed to the parser.
 */
using UnityEngine;

using NanoUtils;

public class DemandTweet : BaseTweet 
{
	public string PositiveResponse { get; private set; }

	public string NegativeResponse { get; private set; }

	public GameEvent ListenedEvent { get; private set; }

	public int EventParameter { get; private set; }

	public long EndTime { get; set; }

	public ResourceDictionary Reward { get; set; }

	public override string SoundEffect { get { return "mycity_tweet_demanding_tweet"; } }

	/// <summary>
	/// An EndTime of 0 means no deadline, so only a nonzero end time makes the tweet timed.
	/// </summary>
	public override bool IsTimed { get { return !(EndTime == 0L); } }

	public DemandTweet() { }

	public DemandTweet(int _characterId, string _message, EventData _listenedEventData = null, string _positiveResponse = "", string _negativeResponse = "", long endTime = 0L) : base(TweetType.Demand, _characterId, _message, false, 5f)
	{
		PositiveResponse = _positiveResponse;
		NegativeResponse = _negativeResponse;
		EndTime = endTime;

		if(_listenedEventData != null)
		{
			ListenedEvent = _listenedEventData.Type;

			// Only the "profileId" entry of the event data is kept. Without event data,
			// ListenedEvent keeps GameEvent's default value and EventParameter stays 0.
			EventParameter = _listenedEventData.Get<int>("profileId");
		}
	}

	public override void Encode(IEncoder coder)
	{
		base.Encode(coder);

		coder.Add("positiveResponse", PositiveResponse);
		coder.Add("negativeResponse", NegativeResponse);
		coder.Add("listenedEvent", ListenedEvent.ToString());
		coder.Add("listenedEventParam", EventParameter);
		coder.Add("endTime", EndTime);
	}

	public override bool Decode(IDecoder coder)
	{
		// Absent keys decode to an empty string, 0 or 0L, so a record without endTime yields an
		// untimed tweet.
		string stringSettings; coder.Get("positiveResponse", out stringSettings, string.Empty); PositiveResponse = stringSettings;
		coder.Get("negativeResponse", out stringSettings, string.Empty); NegativeResponse = stringSettings;
		coder.Get("listenedEvent", out stringSettings, string.Empty); ListenedEvent = Utility.EnumFromString<GameEvent>(stringSettings, GameEvent.None);
		int param; coder.Get("listenedEventParam", out param, 0); EventParameter = param;

		long time; coder.Get("endTime", out time, 0L); EndTime = time;

		return base.Decode(coder);
	}
};
