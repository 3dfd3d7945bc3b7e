/// <summary>
/// Announces a leaderboard rank change, holding the new rank, the old rank and the points gained;
/// it auto-hides with a hide time of 6 and has no encoding of its own.
/// </summary>
public class RankChangeTweet : BaseTweet
{
	public int CurrentRank;
	public int OldRank;
	public int PointsGained;
	public LeaderboardType LeaderboardType;


	public RankChangeTweet(LeaderboardType type, int rank, int oldRank, int pointsDiff) : base()
    {
        CurrentRank = rank;
        OldRank = oldRank;
        PointsGained = pointsDiff;
		this.LeaderboardType = type;
		AutoHide = true;
		HideTime = 6f;
		Type = TweetType.RankChange;
	}
}
