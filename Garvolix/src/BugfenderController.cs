/*
 * Wraps a native Android logging class reached through AndroidJavaClass. Load records the calling
 * thread as the main thread, creates the single shared instance and initializes the native side.
 * After that, device info, issues and log lines are forwarded as static Java calls. Log lines from
 * any thread go through LogExt, which formats them and either sends them at once on the main
 * thread or queues them on UnityMainThreadDispatcher. AttachToUnityLogs feeds every Unity log
 * message into that same path.
 */
using UnityEngine;
using System;
using System.Threading;

public class BugfenderController
{
	private AndroidJavaClass bugfenderAndroid = null; //instance on android

	private NanoLog logger = NanoLog.CreateLogger("Bugfender", new Color(0.14f, 0.8f, 1f));

	private bool isInitialized;

	public const string APP_KEY = "YOUR_BUGFENDER_APP_KEY";

	private static BugfenderController instance;

	/// <summary>
	/// Set only by Load, and IsMainThread compares against it, so Load must run on the main thread
	/// for off-thread logging to be routed through the dispatcher.
	/// </summary>
	private static int mainThreadId;

	public static BugfenderController Instance
	{
		get { return instance; }
	}

	public static bool IsMainThread
	{
		get { return Thread.CurrentThread.ManagedThreadId == mainThreadId; }
	}

	private static void CheckInstance()
	{
		if (instance == null)
			instance = new BugfenderController();
	}

	public static BugfenderController Load()
	{
		mainThreadId = Thread.CurrentThread.ManagedThreadId;
		CheckInstance();

		Instance.Initialize();
		return Instance;
	}

	public void Initialize()
	{
		logger.I("*** INITIALIZING BUGFENDER***");
		logger.I("Using configured APP_KEY");

		// A second Initialize call skips the native init but still re-sends the device info and
		// marks the controller initialized.
		if (bugfenderAndroid == null)
		{
			using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
				bugfenderAndroid = new AndroidJavaClass("com.bugfender.sdk.Bugfender");


				if (bugfenderAndroid != null)
					bugfenderAndroid.CallStatic("init", currentActivity, APP_KEY, Debug.isDebugBuild);
				else
					logger.W("Bugfender failed to initialize.");
			}
		}

		SetDeviceInfoString("UDID", Garvolix.Identifier.UDID);
		SetDeviceInfoBool("dev", false);
		
		// LogExt drops every message until this is set.
		isInitialized = true;
	}

	public void AttachToUnityLogs()
	{
		// Removing first keeps repeated calls from subscribing the handler twice, which would
		// forward each message twice.
		Application.logMessageReceived -= ApplicationOnLogMessageReceived;
		Application.logMessageReceived += ApplicationOnLogMessageReceived;
	}

	public void DetachFromUnityLogs()
	{
		Application.logMessageReceived -= ApplicationOnLogMessageReceived;
	}

	private void ApplicationOnLogMessageReceived(string condition, string stackTrace, LogType type)
	{
		var bfType = BFLogType.Log;
		string debug = string.Empty;
		// Errors, asserts and exceptions map to the error level and warnings to the warning level,
		// both with the stack trace appended on a new line; plain logs and anything else stay at
		// the debug level with no trace.
		switch (type)
		{
			case LogType.Error:
			case LogType.Assert:
			case LogType.Exception:
				bfType = BFLogType.Error;
				debug = "\n" + stackTrace;
				break;
			case LogType.Warning:
				bfType = BFLogType.Warning;
				debug = "\n" + stackTrace;
				break;
		}

		LogExt(bfType, "Unity", condition + debug);
	}

	public string GetDeviceIdentifier()
	{
		string ret = "[Only available on iOS/Android]";
		ret = bugfenderAndroid.CallStatic<string>("getDeviceIdentifier"); 
		return ret;
	}

	public void SetDeviceInfoString(string key, string value)
	{
		if (bugfenderAndroid != null)
			bugfenderAndroid.CallStatic("setDeviceString", key, value);
	}

	public void SetDeviceInfoBool(string key, bool value)
	{
		if (bugfenderAndroid != null)
			bugfenderAndroid.CallStatic("setDeviceBoolean", key, value);
	}

	public void SetDeviceInfoDouble(string key, double value)
	{
		if (bugfenderAndroid != null)
			bugfenderAndroid.CallStatic("setDeviceFloat", key, value);
	}

	public void SetDeviceInfoInteger(string key, int value)
	{
		if (bugfenderAndroid != null)
			bugfenderAndroid.CallStatic("setDeviceInteger", key, value);
	}

	public void RemoveDeviceInfo(string key)
	{
		if (bugfenderAndroid != null)
			bugfenderAndroid.CallStatic("removeDeviceKey", key);
	}

	public void SetLogBufferSize(int sizeInKilobytes = 5 * 1024)
	{
		if (bugfenderAndroid != null)
			bugfenderAndroid.CallStatic("setMaximumLocalStorageSize", sizeInKilobytes);
	}

	public void SendIssue(string issueTitle, string text)
	{
		if (bugfenderAndroid != null)
			bugfenderAndroid.CallStatic("sendIssue", issueTitle, text);
	}

	public void LogExt(BFLogType type, string tag, string format, params object[] args)
	{
		if (!isInitialized)
			return;

		string logMessage = string.Empty;
		// A format with braces but no arguments is passed through unchanged, because string.Format
		// would read the braces as placeholders and could throw; Unity messages from the log
		// handler take this path whenever they contain braces.
		if (format.Contains("{") && format.Contains("}") && args.Length == 0)
		{
			logMessage = format;
		}
		else
		{
			logMessage = string.Format(format, args);
		}
			
			
		if (IsMainThread)
		{
			Log(type, tag, logMessage);
		}
		else if (UnityMainThreadDispatcher.Exists())
		{
			UnityMainThreadDispatcher.Instance().Enqueue(() =>
			{
				Log(type, tag, logMessage);
			});
		}
		else
		{
			Debug.LogWarning("** Cannot log to bugfender from non-main thread because UnityMainThreadDispatcher isn't loaded ***");
		}
	}

	private void Log(BFLogType type, string tag, string logMessage)
	{
		if (bugfenderAndroid != null)
		{
			// Levels map to the Java static methods d, w and e; any other level is dropped.
			if (type == BFLogType.Log)
				bugfenderAndroid.CallStatic("d", tag, logMessage);
			else if (type == BFLogType.Warning)
				bugfenderAndroid.CallStatic("w", tag, logMessage);
			else if (type == BFLogType.Error)
				bugfenderAndroid.CallStatic("e", tag, logMessage);
		}
	}
}
