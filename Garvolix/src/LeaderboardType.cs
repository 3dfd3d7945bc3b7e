/// <summary>
/// What a leaderboard ranks players by; sent to the server by name.
/// </summary>
public enum LeaderboardType
{
	Residents,
	TotalWorth,
	CityLikes,
	Tourists,
	LastActive
}
