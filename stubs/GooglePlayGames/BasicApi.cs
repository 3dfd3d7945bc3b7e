// Stand-in for Google Play Games' GooglePlayGames.BasicApi: the Achievement record and the UIStatus
// codes. (GooglePlayGames.BasicApi.Quests is the game's own source.)
namespace GooglePlayGames.BasicApi
{
	public class Achievement
	{
		public string Name { get; set; }
		public bool IsUnlocked { get; set; }
	}

	public enum UIStatus
	{
		Valid = 1,
		InternalError = -2,
		NotAuthorized = -3,
		VersionUpdateRequired = -4,
		Timeout = -5,
		UserClosedUI = -6,
		UiBusy = -12,
		LeftRoom = -18
	}
}
