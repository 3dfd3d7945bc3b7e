/// <summary>
/// Kinds of in-game tweets. Saved tweets store the kind as its int value ("type").
/// </summary>
public enum TweetType {
	Casual,
	Demand,
	Response,
	EventActive,
	EventResult,
	RankChange,
	TouristDrop,
	BuildReward,
}
