/*
 * Wraps the Facebook SDK for initialization, login, fetching the user's profile and friends, app
 * invites and logout, and caches the signed-in user's name, email, id and friends in static
 * properties. Init calls FB.Init, whose callback OnInitComplete activates the app. FacebookConnect
 * either fetches user info at once or logs in with friend and profile read permissions, and the
 * login callback then fetches it. UserInfoReceived parses the Graph result, fills the cached
 * properties and raises a FacebookConnected event, while InviteDone raises FacebookInvite with the
 * invited ids. FacebookUser holds one friend's id, name and picture URL, and can download that
 * picture into a texture and sprite.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;
using System.Linq;

public static class FacebookManager
{
  // initialization

  public static void Init()
  {
    // FB.Init works asynchronously and reports back through OnInitComplete; when the SDK is
    // already initialized, the completion path still runs so the app is activated.
    if (!FB.IsInitialized)
    {
      FB.Init(OnInitComplete, null, null);
    }
    else
    {
      Debug.LogWarning("Facebook init - already initialized!");
      OnInitComplete();
    }
  }

  public static void ActivateApp()
  {
    if (FB.IsInitialized)
    {
      FB.ActivateApp();
    }
    else
    {
      Debug.LogWarning("Facebook activate failed, not initialized!");
    }
  }

  // User Data

  public static string Name { get; private set; }
  public static string Email { get; private set; }
  public static string FacebookId { get; private set; }
  public static Dictionary<string, FacebookUser> Friends { get; private set; }

  // methods

  public static bool IsLoggedIn { get { return FB.IsLoggedIn; } }

  public static void FacebookConnect()
  {
    if (FB.IsLoggedIn)
    {
      GetUserInfo();
    }
    else
    {
      var perms = new List<string>() { "user_friends", "public_profile" };
      LoginWithReadPermissions(perms, OnLoginComplete);
    }
  }

  public static void AppInvite()
  {
    if (FB.IsLoggedIn)
    {
      // The filter "app_non_users" limits the request dialog to friends who do not use the app
      // yet.
      string message = "Come play My City!";

      var filter = new List<object>();
      filter.Add("app_non_users");
      FB.AppRequest(message,
          null,
          filter,
          null,
          null,
          string.Empty,
          "Invite Friends",
          InviteDone
      );
    }
  }

  public static void Logout()
  {
    // reset
    Name = null;
    Email = null;
    FacebookId = null;
    Friends = null;
    if (FB.IsLoggedIn) FB.LogOut();
  }

  // callbacks

  static void OnInitComplete()
  {
    if (FB.IsInitialized)
    {
      Debug.Log("Facebook initialized.");
      ActivateApp();
    }
    else
    {
      Debug.LogWarning("Facebook init failed.");
    }
  }

  static void OnLoginComplete(ILoginResult result = null)
  {
    if (FB.IsLoggedIn)
    {
      Debug.Log("Facebook login success.");
      PrintSessionDetails();
      GetUserInfo();
    }
    else
    {
      // On failure it logs the raw result and the Android key hash, once whole and once split into
      // comma-separated characters.
      Debug.Log("Facebook login failed: " + result.RawResult);
      Debug.LogFormat("KeyHash: '{0}' => [{1}]", FB.Android.KeyHash, string.Join(",", FB.Android.KeyHash.ToCharArray().Select(x => x.ToString()).ToArray()));
    }
  }

  static void UserInfoReceived(IGraphResult graphResult)
  {
    Debug.Log("User info received:\n" + graphResult.RawResult);
    if (string.IsNullOrEmpty(graphResult.Error))
    {
      var dict = graphResult.ResultDictionary;
      // The id comes from the access token because the Graph query asks only for name and friends;
      // "name" is read without a key check, while email is optional and left null when absent.
      FacebookId = AccessToken.CurrentAccessToken.UserId;
      Name = dict["name"].ToString();
      Email = dict.ContainsKey("email") ? dict["email"].ToString() : null;

      // Without a "friends" key, ids stays empty, so the event still carries an empty list, but
      // Friends keeps its earlier value, which may be null.
      var ids = new List<string>();
      if (dict.ContainsKey("friends"))
      {
        var friends = (Dictionary<string, object>)dict["friends"];
        var friendsList = new List<object>();
        if (friends.ContainsKey("data"))
        {
          friendsList = (List<object>)friends["data"];
        }
        // Friends is rebuilt on every response, and Dictionary.Add throws if a friend id appears
        // twice.
        Friends = new Dictionary<string, FacebookUser>();
        foreach (var friendEntry in friendsList)
        {
          var friend = (Dictionary<string, object>)friendEntry;
          string id = friend["id"].ToString();
          string name = friend["name"].ToString();
          // The picture URL is nested as friend.picture.data.url, the shape produced by the
          // picture.height(150) field expansion.
          var picture = (Dictionary<string, object>)((Dictionary<string, object>)friend["picture"])["data"];
          string url = picture["url"].ToString();
          Friends.Add(id, new FacebookUser(id, name, url));
          ids.Add(id);
        }
      }
      var data = EventData.Create(GameEvent.FacebookConnected);
      data.Add("facebookId", FacebookId);
      data.Add("facebookName", Name);
      data.Add("facebookEmail", Email);
      data.Add("friendFacebookIds", ids);
      EventManager.Instance.CallEvent(data);
    }
    else
    {
      Debug.LogError("Error occured while fetching user info! - " + graphResult.Error);
    }
  }

  static void InviteDone(IAppRequestResult result)
  {
    Debug.Log("Facebook invite done: " + result.RawResult);
    // A cancelled dialog or one with no recipients raises no event.
    if (!result.Cancelled && result.To != null)
    {
      List<string> friendsInvited = result.To.ToList<string>();
      var data = EventData.Create(GameEvent.FacebookInvite);
      data.Add("friendFacebookIds", friendsInvited);
      EventManager.Instance.CallEvent(data);
    }
  }

  // helper methods

  static void LoginWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> Callback)
  {
    // A login prompt appears when there is no session or a permission is missing; otherwise the
    // callback gets a null result, which OnLoginComplete reads only on failure.
    if (!FB.IsLoggedIn || !HasPermissions(permissions))
    {
      FB.LogInWithReadPermissions(permissions, Callback);
    }
    else
    {
      // already logged in
      Debug.Log("Facebook already logged in!");
      Callback.Invoke(null);
    }
  }

  static bool HasPermissions(IEnumerable<string> permissions)
  {
    // This is only reached while logged in; if the token is null, no check fails, so the result is
    // true.
    var accessToken = AccessToken.CurrentAccessToken;
    bool success = true;
    foreach (var perm in permissions)
    {
      if (accessToken != null && !accessToken.Permissions.Contains(perm))
      {
        success = false;
        break;
      }
    }
    return success;
  }

  static void PrintSessionDetails()
  {
    var accessToken = AccessToken.CurrentAccessToken;

    Debug.Log("Facebook access token: " + accessToken.UserId);
    foreach (string perm in accessToken.Permissions)
    {
      Debug.Log(perm);
    }
  }

  // facebook requests
  static void GetUserInfo()
  {
    if (FB.IsLoggedIn)
    {
      // https://developers.facebook.com/docs/games/graphapi/requestformat#field-expansions
      string urlQuery = "/me?fields=name,friends.fields(id,name,picture.height(150))";
      FB.API(urlQuery, HttpMethod.GET, UserInfoReceived);
    }
  }
}

public class FacebookUser
{
  public FacebookUser(string id, string name, string pictureUrl)
  {
    Id = id;
    Name = name;
    PictureUrl = pictureUrl;
  }

  public string Id { get; private set; }
  public string Name { get; private set; }
  public string PictureUrl { get; private set; }
  public Texture2D PictureTex { get; private set; }
  public Sprite PictureSpr { get; private set; }

  System.Collections.IEnumerator GetUrlImage(string url)
  {
    // This has to run as a coroutine; PictureTex and PictureSpr stay null until the download
    // finishes, and the sprite then covers the whole texture with its pivot at the center.
    WWW www = new WWW(url);
    yield return www;
    PictureTex = www.texture;
    PictureSpr = Sprite.Create(
      PictureTex,
      new Rect(0.0f, 0.0f, PictureTex.width, PictureTex.height),
      new Vector2(0.5f, 0.5f)
    );
  }
}
