// Stands in for Unity's UnityEngine.Application (paths settable by the host, log events, platform off mobile).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16,
		WebGLPlayer = 17
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;

		static string s_PersistentDataPath;

		/// <summary>Where the game keeps its files; the host sets it. Default: a folder under the temp directory.</summary>
		public static string persistentDataPath {
			get {
				if (s_PersistentDataPath == null) {
					s_PersistentDataPath = Path.Combine(Path.GetTempPath(), "Garvolix", "persistent");
					Directory.CreateDirectory(s_PersistentDataPath);
				}
				return s_PersistentDataPath;
			}
			// Read-only in Unity; here the host may set it, and setting a non-null path creates
			// the folder.
			set {
				s_PersistentDataPath = value;
				if (value != null) Directory.CreateDirectory(value);
			}
		}

		static string s_StreamingAssetsPath;

		public static string streamingAssetsPath {
			get { return s_StreamingAssetsPath ?? Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
			set { s_StreamingAssetsPath = value; }
		}

		public static string version { get { return "1.0.0"; } }
		public static string identifier { get { return "com.garvolix.city"; } }

		/// <summary>
		/// Always LinuxPlayer, whatever the host runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isPlaying { get { return true; } }
		public static bool genuine { get { return true; } }
		public static bool genuineCheckAvailable { get { return false; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		/// <summary>
		/// Only stored; Unity caps the frame rate with it.
		/// </summary>
		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url)
		{
			// Only logs the URL; Unity opens it.
			Debug.Log("Application.OpenURL: " + url);
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback threaded = logMessageReceivedThreaded;
			if (threaded != null) threaded(condition, stackTrace, type);
			LogCallback main = logMessageReceived;
			if (main != null) main(condition, stackTrace, type);
		}
	}
}
