using System.Collections.Generic;

using NanoUtils;

/// <summary>
/// One level of an achievement: Amount occurrences of Event (with the given event parameters)
/// complete it and give Reward.
/// </summary>
public class AchievementStep : IDecodable
{
	/// <summary>
	/// Event counted by the step.
	/// </summary>
	public GameEvent Event;
	/// <summary>
	/// Event parameters an occurrence must carry to count, e.g. "objectType" or "profileId".
	/// </summary>
	public Dictionary<string, int> Parameters;
	/// <summary>
	/// How many occurrences complete the step.
	/// </summary>
	public int Amount;
	/// <summary>
	/// Reward of the step, scaled by the player's level when collected.
	/// </summary>
	public DirectRewardGenerator Reward;
	public string Description;
	/// <summary>
	/// Id of the matching Google Play Games achievement; empty when there is none.
	/// </summary>
	public string GooglePlayGamesAchievementId;

	public AchievementStep() { }

	/// <summary>
	/// An unknown event name becomes GameEvent.None; missing parameters give an empty map.
	/// </summary>
	public bool Decode(IDecoder coder)
	{
		string eventName;
		bool success = coder.Get("event", out eventName, string.Empty);
		Event = Utility.EnumFromString<GameEvent>(eventName, GameEvent.None);

		Dictionary<string, int> parameters;
		if (coder.Get("parameters", out parameters) && parameters != null) {
			Parameters = parameters;
		} else {
			Parameters = new Dictionary<string, int>();
		}

		success &= coder.Get("amount", out Amount, 1);

		ResourceInfo reward = null;
		coder.Get("reward", ref reward);
		Reward = new DirectRewardGenerator(reward);

		coder.Get("description", out Description, string.Empty);
		coder.Get("googlePlayGamesAchievementId", out GooglePlayGamesAchievementId, string.Empty);

		return success;
	}
}
