using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using UnityEngine;

namespace ELVIVEX
{
    public abstract class GameBridge : IEventListener
    {
        static NanoLog logger = NanoLog.CreateLogger("GameBridge", new Color(0.37f, 0.2f, 1f));
        #region Static

        public static string ELVIVEXPath = Application.persistentDataPath + "/ELVIVEX/";
        public ISaveGameLoader SaveGameLoader { get; private set; }

        public static int BuildType
        {
            get
            {
                return (int)Garvolix.Build.GetBuildType();
            }
        }

        public static string GameVersion
        {
            get
            {
                return Application.version;
            }
        }

        public static string GameIdentifier
        {
            get
            {
                return "mc";
            }
        }

        public static string FacebookId
        {
            get
            {
                return null;
            }
        }

        public static string GoogleplayId
        {
            get
            {
                string googleUserId = Social.localUser.id;
                if (googleUserId == "0" || googleUserId == "1000")
                {
                    return null;
                }
                else
                {
                    return googleUserId;
                }
            }
        }

        public static string GamecenterId
        {
            get
            {
                return null;
            }
        }

        public static string FreshAdvertisingId
        {
            get
            {
                return Garvolix.Identifier.AdvertisingID;
            }
        }

        public static string FreshUDID
        {
            get
            {
                return Garvolix.Identifier.UDID;
            }
        }

        public static string FreshCountryCode
        {
            get
            {
                return Garvolix.DeviceLocale.CountryCode;
            }
        }

        public static string FreshLanguageCode
        {
            get
            {
                return Garvolix.DeviceLocale.LanguageCode;
            }
        }

        public static string FreshPushNotificationsToken
        {
            get
            {
                try
                {
#if UNITY_ANDROID
                    AndroidJavaClass cls = new AndroidJavaClass("org.garvolix.notifications.PushNotificator");
                    string pt = cls.CallStatic<string>("getPushToken");
                    return pt;
#else
                    return null;
#endif
                }
                catch(Exception e)
                {
                    logger.E("<b>FAILED OBTAINING ANDROID PUSH TOKEN</b>\n{0}", e.Message);
                    return null;
                }
            }
        }

        public static int FreshTimeZoneOffset()
        {
            return ELVIVEXUtility.GetTimeZoneOffsetInHours();
        }

        public static string OperatingSystem
        {
            get
            {
                return SystemInfo.operatingSystem;
            }
        }

        public static string DeviceModel
        {
            get
            {
                return SystemInfo.deviceModel;
            }
        }

        public static bool ShouldIgnoreProfiles
        {
            get
            {
                return !GameController.Instance.Config.ServerProfilesEnabled;
            }
        }

        public static bool Genuine
        {
            get
            {
                if (Application.genuineCheckAvailable)
                {
                    return Application.genuine;
                }
                return true;
            }
        }
        #endregion



        protected int rejectedCount = 0;

        #region Password-protected variables

        public static string UDID
        {
            set { NanoPrefs.SetString(PreferenceParameters.ELVIVEX_UDID, value); }
            get
            {
                string udid = NanoPrefs.GetString(PreferenceParameters.ELVIVEX_UDID, null);
                if (string.IsNullOrEmpty(udid))
                {
                    udid = FreshUDID;
                    UDID = udid;
                }
                return udid;
            }
        }

        public static string AdvertisingId
        {
            set { NanoPrefs.SetString(PreferenceParameters.ELVIVEX_AdID, value); }
            get { return NanoPrefs.GetString(PreferenceParameters.ELVIVEX_AdID, null); }
        }

        public static string CountryCode
        {
            set { NanoPrefs.SetString(PreferenceParameters.ELVIVEX_CountryCode, value); }
            get { return NanoPrefs.GetString(PreferenceParameters.ELVIVEX_CountryCode, null); }
        }

        public static string LanguageCode
        {
            set { NanoPrefs.SetString(PreferenceParameters.ELVIVEX_LanguageCode, value); }
            get { return NanoPrefs.GetString(PreferenceParameters.ELVIVEX_LanguageCode, null); }
        }

        public static string PushNotificationToken
        {
            set { NanoPrefs.SetString(PreferenceParameters.ELVIVEX_PushNotificationToken, value); }
            get { return NanoPrefs.GetString(PreferenceParameters.ELVIVEX_PushNotificationToken, null); }
        }

        public static int TimeZoneOffset
        {
            set { NanoPrefs.SetInt(PreferenceParameters.ELVIVEX_TimeZoneOffset, value); }
            get { return NanoPrefs.GetInt(PreferenceParameters.ELVIVEX_TimeZoneOffset, 0); }
        }

        public static PlatformType GetPlatform()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return PlatformType.Android;
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return PlatformType.IOS;
            }
            else
            {
                return PlatformType.IOS;
            }
        }

        #endregion

        #region Events

        public event Action FirstCommunicationDone;

        public event Action ConnectionClosed;

        /// <summary>
        /// Event called if the game bridge connects normally to the server.
        /// </summary>
        public event Action ConnectionSuccess;

        /// <summary>
        /// Event called if the game bridge has problems connecting to the server.
        /// </summary>
        public event Action ConnectionProblem;

        /// <summary>
        /// Event called if the game bridge failed way to much to connect.
        /// </summary>
        public event Action ConnectionFailed;

        /// <summary>
        /// Event called when the game version is not compatible with the master.
        /// </summary>
        public event Action MustUpdate;

        /// <summary>
        /// Event called when the master determined there's an other device using the account.
        /// </summary>
        public event Action OtherDeviceActive;

        public event Action TooManyRejected;

        #endregion

        public static bool IsReachable
        {
            get
            {
                return Application.internetReachability != NetworkReachability.NotReachable;
            }
        }

        public Dictionary<string, string> GetHashes()
        {
            Dictionary<string, string> hashes = new Dictionary<string, string>();

            foreach (IGameData gameData in this.GameDataList)
            {
                foreach (KeyValuePair<string, string> entry in gameData.Hashes("elvivex"))
                {
                    hashes.Add(entry.Key, entry.Value);
                }
            }

            return hashes;
        }

        public static bool ShouldSendEvents
        {
            get { return !GameController.Instance.BackgroundELVIVEXTaskActive; }
        }

        protected bool IsTooManyRejected()
        {
            int rejectedRequestCount = Parameters.Instance.GetRejectedRequestsLimit();
            if(rejectedRequestCount > 0)
            {
                return rejectedCount >= rejectedRequestCount;
            }
            return false;
        }

        public bool IsWaitingForResponse(string reqId)
        {
            return activeResponseHandlers.ContainsKey(reqId);
        }

        public bool IsWaitingForResponseType(ResponseType type)
        {
            return passiveResponseHandlers.ContainsKey(type);
        }

        protected Dictionary<string, Action<WorkerResponse>> activeResponseHandlers = new Dictionary<string, Action<WorkerResponse>>();
        protected Dictionary<ResponseType, Action<WorkerResponse>> passiveResponseHandlers = new Dictionary<ResponseType, Action<WorkerResponse>>();

        public List<IGameData> GameDataList = new List<IGameData>();

        public abstract void Start(bool soft = false);
        public abstract void Stop();

#region Static methods

        public static GameBridge Instance
        {
            get
            {
                return GameController.Instance.ELVIVEXGameBridge;
            }
        }

        public static GameBridge Create(
            List<IGameData> gameDataList,
            ISaveGameLoader saveGameLoader,
            bool serverEnabled
        )
        {
            GameBridge result;
            if (serverEnabled)
            {
                result = new OnlineGameBridge();
                logger.I("[{0}] <b>Game online.</b>", result.GetType().Name);
            }
            else
            {
                result = new OfflineGameBridge();
                logger.I("[{0}] <b>Game offline.</b>", result.GetType().Name);
            }

			result.GameDataList = gameDataList;
			result.SaveGameLoader = saveGameLoader;

			return result;
		}
#endregion

		public void Clean()
		{
			EventManager.Instance.Unsubscribe(this);
		}

		public virtual void Update() {}

		public void CancelRequest(string requestIdentifier)
        {
            activeResponseHandlers.Remove(requestIdentifier);
        }

        /// <summary>
        /// This should, as stated in the name, process all incoming messages. This method should actually trigger the things like connecting and sending.
        /// </summary>
        public virtual void ProcessIncomingMessages() {}

        #region Authentication, identification
		#region Variables
		/// <summary>
		/// The username as returned by the master.
		/// </summary>
		/// <value>The username.</value>
		public string Username { get; set; }

		/// <summary>
		/// The latest version of the game, as returned by the master.
		/// </summary>
		/// <value>The latest version.</value>
		public string LatestVersion { get; set; }

		/// <summary>
		/// Whether the current device has been blacklisted, as informed by the master.
		/// </summary>
		/// <value><c>true</c> if blacklisted; otherwise, <c>false</c>.</value>
		public bool Blacklisted { get; set; }

        /// <summary>
        /// Signalizes that at least one connection has been made and server time received.
        /// </summary>
        public bool ServerTimeReceived { get; set; }
        #endregion
        #endregion

        public virtual void ResponseReceived(WorkerResponse response)
        {
            if (activeResponseHandlers.ContainsKey(response.Identifier))
            {
                activeResponseHandlers[response.Identifier](response);
                activeResponseHandlers.Remove(response.Identifier);
            }
            else if (passiveResponseHandlers.ContainsKey(response.ResponseType))
            {
                passiveResponseHandlers[response.ResponseType](response);
            }
            else
            {
                EventData e = EventData.Create(GameEvent.ELVIVEXResponse);
                e.Add("response", response);
                EventManager.Instance.CallEvent(e);
            }
        }

        public virtual void FirstCommunicationFinished()
        {
            if (FirstCommunicationDone != null && ShouldSendEvents)
                FirstCommunicationDone();
        }

        public virtual void ConnectionClose() {
            if(ConnectionClosed != null)
            {
                ConnectionClosed();
            }
        }

		public virtual void ConnectionLost()
		{
			if (ConnectionFailed != null && ShouldSendEvents)
				ConnectionFailed();
		}

		public virtual void ConnectionProblems()
		{
			if (ConnectionProblem != null && ShouldSendEvents)
				ConnectionProblem();
		}

		public virtual void ConnectionEstablished()
		{
			if (ConnectionSuccess != null && ShouldSendEvents)
				ConnectionSuccess();
		}

		public virtual void GameMustUpdate()
		{
			if (MustUpdate != null && ShouldSendEvents)
				MustUpdate();
		}

        public virtual void OtherDevice()
        {
            if (OtherDeviceActive != null && ShouldSendEvents)
                OtherDeviceActive();
        }

        public virtual void RequestRejected()
        {
            ++rejectedCount;

            if (this.IsTooManyRejected() && TooManyRejected != null && ShouldSendEvents)
            {
                TooManyRejected();
            }
        }

        public virtual String GetVisitSaveGame(String username, Action<WorkerResponse> Callback) { return String.Empty; }

        public virtual String GetGlobalLeaderboard(LeaderboardType type, Action<WorkerResponse> Callback) { return String.Empty; }

        public virtual String GetLocalLeaderboard(LeaderboardType type, Action<WorkerResponse> Callback) { return String.Empty; }

        public virtual String GetLeaderboardRank(LeaderboardType type, Action<WorkerResponse> Callback) { return String.Empty; }

        public virtual void SendFriendRequest(String username) {}

        public virtual void RemoveFriend(String username) {}

        public virtual String GetFriends(Action<WorkerResponse> Callback, bool isLocal) { return String.Empty; }

        public virtual void SendCityLike(String username) {}


        public virtual void GetSaveGame(String uuid, Action<WorkerResponse> Callback) {}

        public virtual void GetServerTime(Action<WorkerResponse> Callback) {}

        public virtual List<EventSubscription> GetSubscriptions()
        {
            return new List<EventSubscription> { };
        }
    }
}
