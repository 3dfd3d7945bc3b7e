/*
 * Implements Unity's social platform interface locally for debugging, with a fake local user whose
 * authentication completes after a five-second DOTween delay. Activate installs the lazily created
 * singleton as Social.Active, so later Social calls reach it. Authenticate on the user fills in a
 * name from the game bridge, a fresh random id and an empty friend list; ShowAchievementsUI waits
 * five seconds, then signs the user out and reports false. The remaining members, apart from
 * IsAuthenticated, are empty or return null or false, so their callbacks are never called.
 */
using System;

using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.Events;
using DG.Tweening;

namespace Garvolix {
  public class DebugSocialPlatform : ISocialPlatform {
    private static DebugSocialPlatform sInstance;
    private static NanoLog logger = NanoLog.CreateLogger("DebugSocial", Color.magenta, true);

    public static DebugSocialPlatform Instance {
      get {
        if(sInstance == null) {
          // The local user is attached once at creation, so the same DebugLocalUser object serves
          // for the singleton's whole life.
          sInstance = new DebugSocialPlatform();
          var user = new DebugLocalUser();
          sInstance.localUser = user;
        }

        return sInstance;
      }
    }

    public static DebugSocialPlatform Activate() {
      logger.I("Activating DebugSocialPlatform.");
      // Assigning Social.Active routes Unity's static Social API calls to this object.
      Social.Active = Instance;
      logger.I("DebugSocialPlatform activate: " + Social.Active);
      return Instance;
    }

    // ISocialPlatform Implementation
    public ILocalUser localUser { get; private set; }
    public bool IsAuthenticated() { return localUser.authenticated; }
    public void ShowAchievementsUI(Action<bool> callback) {
      logger.I("ShowAchievementUI");
      DOTween.Sequence()
        .AppendInterval(5f)
        .OnComplete(() => {
          ((DebugLocalUser)localUser).Unauthenticate();
          callback(localUser.authenticated);
        });
    }

    public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback) {}
    public void ReportProgress (string achievementID, double progress, Action<bool> callback) {}
    public void LoadAchievementDescriptions (Action<IAchievementDescription[]> callback) {}
    public void LoadAchievements (Action<IAchievement[]> callback) {}
    public IAchievement CreateAchievement() { return null; }
    public void ReportScore (long score, string board, Action<bool> callback) {}
    public void LoadScores (string leaderboardID, Action<IScore[]> callback) {}
    public ILeaderboard CreateLeaderboard() { return null; }

    public void ShowAchievementsUI () {}
    public void ShowLeaderboardUI () {}
    public void Authenticate (ILocalUser user, Action<bool> callback) {}
    public void Authenticate (ILocalUser user, Action<bool, string> callback) {}
    public void LoadFriends (ILocalUser user, Action<bool> callback) {}
    public void LoadScores (ILeaderboard board, Action<bool> callback) {}
    public bool GetLoading (ILeaderboard board) { return false; }
  }

  public class DebugLocalUser : ILocalUser {
    public string userName { get; private set; }
    public string id { get; private set; }
    public bool isFriend { get; private set; }
    public UnityEngine.SocialPlatforms.UserState state { get; private set; }
    public Texture2D image { get; private set; }
    public void Authenticate(Action<bool> callback) {
      userName = ELVIVEX.GameBridge.Instance.Username;
      id = Guid.NewGuid().ToString();
      friends = new IUserProfile[0];
      state = UnityEngine.SocialPlatforms.UserState.Playing;
      underage = false;
      // authenticated is set at once, so IsAuthenticated is already true during the five-second
      // wait before the callback runs.
      authenticated = true;
      DOTween.Sequence()
        .AppendInterval(5f)
        .OnComplete(() => {
          // The callback is optional; the user is still signed in when it is null.
          if(callback != null) {
            callback(authenticated);
          }
        });
    }

    public void Authenticate(Action<bool, string> callback) {
      userName = ELVIVEX.GameBridge.Instance.Username;
      id = Guid.NewGuid().ToString();
      friends = new IUserProfile[0];
      state = UnityEngine.SocialPlatforms.UserState.Playing;
      underage = false;
      authenticated = true;
      DOTween.Sequence()
        .AppendInterval(5f)
        .OnComplete(() => {
          if(callback != null) {
            // Passes the freshly generated id as the string argument.
            callback(authenticated, id);
          }
        });
    }

    public void Unauthenticate() {
      // Only clears the flag; name, id and friends keep their last values.
      authenticated = false;
    }

    public void LoadFriends(Action<bool> callback) {}
    public IUserProfile[] friends { get; private set; }
    public bool authenticated { get; private set; }
    public bool underage { get; private set; }
  }
}
