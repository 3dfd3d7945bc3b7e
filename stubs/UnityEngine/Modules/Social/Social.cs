// Stands in for Unity's UnityEngine.Social and its default platform (UnityEngine.SocialPlatforms.Local): no game service is reachable here, so the local user never signs in and every request reports failure.
using System;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
	public static class Social
	{
		static ISocialPlatform s_Active;

		/// <summary>The platform Social calls go to; the local, never signed-in one unless the game sets another.</summary>
		public static ISocialPlatform Active {
			get {
				if (s_Active == null) s_Active = new Local();
				return s_Active;
			}
			set { s_Active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	/// <summary>The platform used when no other is set: sign-in fails and nothing is loaded or reported.</summary>
	public class Local : ISocialPlatform
	{
		readonly LocalUser m_LocalUser = new LocalUser();

		public ILocalUser localUser { get { return m_LocalUser; } }

		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) { if (callback != null) callback(new IUserProfile[0]); }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { if (callback != null) callback(new IAchievementDescription[0]); }
		public void LoadAchievements(Action<IAchievement[]> callback) { if (callback != null) callback(new IAchievement[0]); }
		public IAchievement CreateAchievement() { return new Achievement(); }
		public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
		public void LoadScores(string leaderboardID, Action<IScore[]> callback) { if (callback != null) callback(new IScore[0]); }
		public ILeaderboard CreateLeaderboard() { return new Leaderboard(); }
		public void ShowAchievementsUI() { }
		public void ShowLeaderboardUI() { }
		/// <summary>
		/// In this stub sign-in always reports false and the local user stays signed out. Unity's
		/// Local platform instead marks the user as signed in and reports true.
		/// </summary>
		public void Authenticate(ILocalUser user, Action<bool> callback) { if (callback != null) callback(false); }
		public void Authenticate(ILocalUser user, Action<bool, string> callback) { if (callback != null) callback(false, "No social platform is available."); }
		public void LoadFriends(ILocalUser user, Action<bool> callback) { if (callback != null) callback(false); }
		public void LoadScores(ILeaderboard board, Action<bool> callback) { if (callback != null) callback(false); }
		public bool GetLoading(ILeaderboard board) { return false; }
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	public class UserProfile : IUserProfile
	{
		public string userName { get; protected set; } = "Uninitialized";
		public string id { get; protected set; } = "0";
		public bool isFriend { get; protected set; }
		public UserState state { get; protected set; } = UserState.Offline;
		public Texture2D image { get; protected set; }
	}

	/// <summary>A local user that stays signed out.</summary>
	public class LocalUser : UserProfile, ILocalUser
	{
		public void Authenticate(Action<bool> callback) { Social.Active.Authenticate(this, callback); }
		public void Authenticate(Action<bool, string> callback) { Social.Active.Authenticate(this, callback); }
		public void LoadFriends(Action<bool> callback) { Social.Active.LoadFriends(this, callback); }
		public IUserProfile[] friends { get { return new IUserProfile[0]; } }
		/// <summary>
		/// This is fixed at false in this stub. In Unity it reads true once the local platform has
		/// signed the user in.
		/// </summary>
		public bool authenticated { get { return false; } }
		public bool underage { get { return false; } }
	}

	public class Achievement : IAchievement
	{
		public void ReportProgress(Action<bool> callback) { Social.ReportProgress(id, percentCompleted, callback); }
		public string id { get; set; }
		public double percentCompleted { get; set; }
		public bool completed { get { return percentCompleted >= 100.0; } }
		public bool hidden { get { return false; } }
		public DateTime lastReportedDate { get { return DateTime.MinValue; } }
	}

	public class Leaderboard : ILeaderboard
	{
		public void SetUserFilter(string[] userIDs) { }
		public void LoadScores(Action<bool> callback) { Social.Active.LoadScores(this, callback); }
		public bool loading { get { return false; } }
		public string id { get; set; }
		public UserScope userScope { get; set; }
		public Range range { get; set; } = new Range(1, 10);
		public TimeScope timeScope { get; set; } = TimeScope.AllTime;
		public IScore localUserScore { get { return null; } }
		public uint maxRange { get { return 0; } }
		public IScore[] scores { get { return new IScore[0]; } }
		public string title { get { return string.Empty; } }
	}
}
