// Stand-in for Google Play Games for Unity (GooglePlayGames.PlayGamesPlatform): a social platform
// on which the player is never signed in. Achievements cannot be fetched or unlocked, and the
// achievements UI answers NotAuthorized.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform instance;
		readonly PlayGamesLocalUser user = new PlayGamesLocalUser();

		PlayGamesPlatform()
		{
		}

		public static PlayGamesPlatform Instance {
			get {
				if (instance == null) instance = new PlayGamesPlatform();
				return instance;
			}
		}

		/// <summary>Makes Play Games the platform behind Social.</summary>
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser {
			get { return user; }
		}

		public bool IsAuthenticated()
		{
			return user.authenticated;
		}

		/// <summary>The achievement as known to the Play Games servers: null when not signed in.</summary>
		public Achievement GetAchievement(string achievementId)
		{
			return null;
		}

		public void UnlockAchievement(string achievementID, Action<bool> callback)
		{
			if (callback != null) callback(false);
		}

		public void ShowAchievementsUI(Action<UIStatus> callback)
		{
			if (callback != null) callback(UIStatus.NotAuthorized);
		}

		#region ISocialPlatform

		public void Authenticate(ILocalUser unused, Action<bool> callback)
		{
			// Sign-in is never tried in this stub: the callback gets false at once, where Play
			// Games would try to sign the player in and report how it went.
			user.Authenticate(callback);
		}

		public void Authenticate(ILocalUser unused, Action<bool, string> callback)
		{
			user.Authenticate(callback);
		}

		public void LoadUsers(string[] userIds, Action<IUserProfile[]> callback)
		{
			if (callback != null) callback(new IUserProfile[0]);
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null) callback(false);
		}

		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
			if (callback != null) callback(new IAchievementDescription[0]);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			if (callback != null) callback(new IAchievement[0]);
		}

		public IAchievement CreateAchievement()
		{
			// Null in this stub, unlike Play Games, which hands back a new achievement object to
			// fill in and report.
			return null;
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (callback != null) callback(false);
		}

		public void LoadScores(string leaderboardId, Action<IScore[]> callback)
		{
			if (callback != null) callback(new IScore[0]);
		}

		public ILeaderboard CreateLeaderboard()
		{
			// Null here too, where Play Games returns a new leaderboard object.
			return null;
		}

		public void ShowAchievementsUI()
		{
			ShowAchievementsUI(null);
		}

		public void ShowLeaderboardUI()
		{
		}

		public void LoadFriends(ILocalUser unused, Action<bool> callback)
		{
			if (callback != null) callback(false);
		}

		public void LoadScores(ILeaderboard board, Action<bool> callback)
		{
			if (callback != null) callback(false);
		}

		public bool GetLoading(ILeaderboard board)
		{
			return false;
		}

		#endregion
	}

	/// <summary>The local player of the stand-in: sign-in always fails.</summary>
	public class PlayGamesLocalUser : ILocalUser
	{
		public string userName { get { return string.Empty; } }
		public string id { get { return string.Empty; } }
		public bool isFriend { get { return false; } }
		public UserState state { get { return UserState.Offline; } }
		public Texture2D image { get { return null; } }
		public IUserProfile[] friends { get { return new IUserProfile[0]; } }
		public bool authenticated { get { return false; } }
		public bool underage { get { return false; } }

		public void Authenticate(Action<bool> callback)
		{
			if (callback != null) callback(false);
		}

		public void Authenticate(Action<bool, string> callback)
		{
			if (callback != null) callback(false, "Not signed in: Google Play Games is not available here.");
		}

		public void LoadFriends(Action<bool> callback)
		{
			if (callback != null) callback(false);
		}
	}
}
