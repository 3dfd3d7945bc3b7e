// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB initialises at once but no one is
// ever logged in. A login answers a cancelled result; graph and app requests answer an error.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
		IEnumerable<string> To { get; }
	}

	public class AccessToken
	{
		/// <summary>The token of the logged-in user: null, since no one logs in here.</summary>
		public static AccessToken CurrentAccessToken { get; private set; }

		public string UserId { get; private set; }
		public IEnumerable<string> Permissions { get; private set; }
	}

	/// <summary>One answer of the stand-in: cancelled, or failed with an error.</summary>
	class Result : IGraphResult, ILoginResult, IAppRequestResult
	{
		public string Error { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; }
		public string RawResult { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get { return null; } }
		public string RequestID { get { return null; } }
		public IEnumerable<string> To { get { return null; } }

		internal static Result MakeCancelled()
		{
			return new Result { Cancelled = true, RawResult = "{\"cancelled\":true}", ResultDictionary = new Dictionary<string, object> { { "cancelled", true } } };
		}

		internal static Result MakeError(string error)
		{
			return new Result { Error = error, RawResult = "{\"error\":\"" + error + "\"}", ResultDictionary = new Dictionary<string, object> { { "error", error } } };
		}
	}

	public sealed class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn {
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null) onInitComplete();
		}

		public static void ActivateApp()
		{
		}

		/// <summary>No login dialog here: the answer is a cancelled login.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			if (callback != null) callback(Result.MakeCancelled());
		}

		public static void LogOut()
		{
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			if (callback != null) callback(Result.MakeError("Not logged in"));
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			if (callback != null) callback(Result.MakeError("Not logged in"));
		}

		public sealed class Android
		{
			/// <summary>The app's key hash, known only on an Android device: empty here.</summary>
			public static string KeyHash {
				get { return string.Empty; }
			}
		}
	}
}
