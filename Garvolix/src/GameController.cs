using System.Collections.Generic;
using ELVIVEX;
using GooglePlayGames;
using UnityEngine;

/// <summary>
/// The scene's root: loads the configuration and the game data, loads the save through the game
/// bridge, creates the managers and the level, and starts the game. The scene objects it works
/// with (cameras, the UI canvas with its touch controller, the sound manager) are set on it by the
/// scene before it wakes.
/// </summary>
public class GameController : MonoBehaviour, ISaveGameLoader {
	public static GameController Instance { get; private set; }

	#region Scene objects
	public Camera UICamera;
	public MenuManager MenuManager;
	public LevelTouchController LevelTouchController;
	public SoundManager SoundManager;
	#endregion

	#region Data and services
	public NanoConfiguration Config { get; private set; }
	public Parameters Parameters { get; private set; }
	public GameProfile GameProfile { get; private set; }
	public GameStrings Strings { get; private set; }
	public GuideManager GuideManager { get; private set; }
	public DialogueManager DialogueManager { get; private set; }
	public NanoScheduler Scheduler { get; private set; }
	public LoadingScreenView LoadingScreen { get; private set; }
	public AssetBundleController AssetBundleController { get; private set; }
	public GameBridge ELVIVEXGameBridge { get; private set; }
	public VisitManager VisitManager { get; private set; }
	public AppOnBoardController AppOnBoardController { get; private set; }
	public FyberController FyberController { get { return FyberController.Instance; } }
	public bool BackgroundELVIVEXTaskActive { get; private set; }
	public int TrafficLayerID { get { return LayerMask.NameToLayer("Traffic"); } }
	#endregion

	#region Game state and managers
	public GameState GameState { get; private set; }
	public StateManager StateManager { get; private set; }
	public bool GameLoaded { get; private set; }
	public LevelController LevelController { get; private set; }
	public TrafficManager TrafficManager { get; private set; }
	public CityManager CityManager { get; private set; }
	public AchievementManager AchievementManager { get; private set; }
	public TweetManager TweetManager { get; private set; }
	public QuestManager QuestManager { get; private set; }
	public DailyRewardManager DailyRewardManager { get; private set; }
	public CityStatusManager CityStatusManager { get; private set; }
	public BusinessBuffManager BusinessBuffManager { get; private set; }
	public ContractManager ContractManager { get; private set; }
	public AirportManager AirportManager { get; private set; }
	public PortManager PortManager { get; private set; }
	public TrainManager TrainManager { get; private set; }
	public RatePopupManager RatePopupManager { get; private set; }
	public InAppPurchaseManager InAppPurchaseManager { get; private set; }
	public CityEventManager CityEventManager { get; private set; }
	public PlayerManager PlayerManager { get; private set; }
	public MoodletManager MoodletManager { get; private set; }
	#endregion

	private AssetBundleDownloads downloads;
	private LoadingController loadingController;
	private TimeEventsManager timeEventsManager;

	private static NanoLog logger = NanoLog.CreateLogger("GameController", Color.green);

	/// <summary>
	/// The configuration, the scheduler and the data come first: everything after them reads them
	/// through GameController.Instance.
	/// </summary>
	void Awake() {
		Instance = this;

		MetaConfiguration meta = Resources.Load<MetaConfiguration>(MetaConfiguration.RESOURCES_PATH);
		Config = meta.GetConfiguration(Debug.isDebugBuild ? MetaConfiguration.DEBUG_ID : MetaConfiguration.RELEASE_ID)
			?? meta.GetConfiguration(MetaConfiguration.RELEASE_ID);

		Scheduler = NanoScheduler.Create(transform);
		LoadingScreen = LoadingScreenView.Create(transform);
		LoadingScreen.InitialSetup();

		PlayGamesPlatform.Activate();
		BugfenderController.Load();
		FacebookManager.Init();
	}

	void Start() {
		Boot();
	}

	/// <summary>
	/// Loads the data, creates the bridge and starts it; the bridge hands the save to LoadSaveGame.
	/// </summary>
	private void Boot() {
		GameLoaded = false;

		Parameters = new Parameters();
		Parameters.Load();
		GameProfile = new GameProfile();
		GameProfile.Load();
		Strings = new GameStrings();
		Strings.Load();
		GuideManager = new GuideManager();
		GuideManager.Load();
		downloads = new AssetBundleDownloads();
		downloads.Load();

		DialogueManager = new DialogueManager();
		VisitManager = new VisitManager();
		AppOnBoardController = new AppOnBoardController();
		AppOnBoardController.Start();
		if (AssetBundleController == null) {
			AssetBundleController = gameObject.AddComponent<AssetBundleController>();
		}
		AssetBundleController.Init(downloads);

		List<IGameData> gameData = new List<IGameData> { GameProfile, Parameters, Strings, GuideManager, downloads };
		ELVIVEXGameBridge = GameBridge.Create(gameData, this, Config.ServerEnabled);

		if (loadingController == null) {
			loadingController = gameObject.AddComponent<LoadingController>();
			loadingController.Init();
		}
		ELVIVEXGameBridge.Start();
	}

	/// <summary>
	/// Decodes the save, creates the StateManager on it and opens the city, after the asset
	/// bundles when they are downloaded.
	/// </summary>
	public void LoadSaveGame(string saveGame) {
		GameState gameState = null;
		IDecoder decoder = new JSONDecoder(saveGame);
		if (!decoder.Get("gameState", ref gameState)) {
			logger.E("Save game could not be loaded.");
			LoadingScreen.ShowRetryButton();
			return;
		}
		logger.I("Save game loaded: level {0}.", gameState.PlayerState.Level);

		GameState = gameState;
		StateManager = new StateManager(gameState);
		// The bridge reports the own city's changes (its subscriptions name this StateManager); Clean ends it.
		EventManager.Instance.Subscribe(ELVIVEXGameBridge);

		if (Config.AssetBundleDownloading) {
			AssetBundleController.OnAllAssetBundlesLoaded += OnAssetBundlesLoaded;
			AssetBundleController.BeginDownloading(gameState.PlayerState.Level);
		} else {
			OnAssetBundlesLoaded();
		}
	}

	private void OnAssetBundlesLoaded() {
		AssetBundleController.OnAllAssetBundlesLoaded -= OnAssetBundlesLoaded;

		LoadPlayerData(GameState);
		SoomlaController.StartSoomla(GameBridge.UDID, GameState.UserState.GdprConsentGiven);
		LoadingScreen.HideScreenNextFrame();
		StartGame();
	}

	/// <summary>
	/// Builds the level and the HUD for a state: the own city with its managers, or a visited city.
	/// The level is made once and kept, with its static city, for every city loaded after.
	/// </summary>
	public void LoadPlayerData(GameState gs) {
		bool isVisit = VisitManager.IsVisiting;

		if (LevelController == null) {
			LevelController = LevelController.Create(transform);
		}
		TrafficManager = new TrafficManager(LevelController);
		if (!isVisit) {
			// The managers exist before the HUD, which subscribes to them; they start after it.
			StateManager.Init();
			PlayerManager = new PlayerManager(StateManager);
			MoodletManager = new MoodletManager(StateManager);
			CityManager = new CityManager(StateManager);
			AchievementManager = new AchievementManager(StateManager);
			TweetManager = new TweetManager(StateManager);
			QuestManager = new QuestManager(StateManager, LevelController);
			DailyRewardManager = new DailyRewardManager(StateManager);
			BusinessBuffManager = new BusinessBuffManager(StateManager);
			ContractManager = new ContractManager(StateManager, gs);
			AirportManager = new AirportManager(gs);
			PortManager = new PortManager(gs);
			TrainManager = new TrainManager(gs);
			RatePopupManager = new RatePopupManager(StateManager);
			InAppPurchaseManager = new InAppPurchaseManager(StateManager);
			CityStatusManager = new CityStatusManager(StateManager);
		}
		LevelTouchController.Init();
		MenuManager.Init(UICamera);
		MenuManager.Initialize(gs, isVisit);
		LevelController.Initialize(gs);

		if (isVisit) {
			return;
		}

		PlayerManager.Init();
		MoodletManager.Init();
		CityManager.Init();
		AchievementManager.Init();
		TweetManager.Init();
		BusinessBuffManager.Init();
		ContractManager.Init();
		AirportManager.Init();
		PortManager.Init();
		TrainManager.Init();
		InAppPurchaseManager.Init();
		CityEventManager = CityEventManager.Create(transform, StateManager, LevelController);
		CityEventManager.Init();

		GuideManager.Init(StateManager);
		timeEventsManager = new TimeEventsManager();
		timeEventsManager.Init();
		AssetBundleController.SubscribeToEvents();
		GameStartManager.Init();
		// Called after all components are initialized and started.
		CityStatusManager.Init();
	}

	/// <summary>
	/// Tears down what LoadPlayerData built, before another city is loaded.
	/// </summary>
	public void ResetPlayerData() {
		// The own city's managers are cleaned when it is left; a visited city has none. They stay set, because
		// the level objects destroyed at the end of this frame still read them (StaticTouristResortController).
		if (!VisitManager.IsVisiting) {
			PlayerManager.Clean();
			MoodletManager.Clean();
			PortManager.Clean();
			CityManager.Clean();
			AchievementManager.Clean();
			TweetManager.Clean();
			QuestManager.Clean();
			DailyRewardManager.Clean();
			BusinessBuffManager.Clean();
			ContractManager.Clean();
			AirportManager.Clean();
			RatePopupManager.Clean();
			InAppPurchaseManager.Clean();
			CityStatusManager.Clean();
			GuideManager.Clean();
			timeEventsManager.Clean();
			Destroy(CityEventManager.gameObject);
		}
		MenuManager.Reset();
		if (LevelController != null) {
			LevelController.Reset();
		}
	}

	/// <summary>
	/// Saving needs GameLoaded, so it is set before the intro finishes.
	/// </summary>
	private void StartGame() {
		StateManager.GameStart();
		StateManager.IntroAnimationViewed();
		SoundManager.GameStart();
		GameLoaded = true;
		// The loading screen's splash music hands over to the level's.
		SoundManager.RelinquishDirectControl();
		logger.I("Game started.");

		EventManager.Instance.CallEvent(EventData.Create(GameEvent.IntroAnimationFinished, StateManager).Add("isFirst", true));
	}

	/// <summary>
	/// Stops the bridge, tears the city down and boots again from the save. The game counts as not
	/// loaded from here, so the offline bridge doesn't save over a save just deleted.
	/// </summary>
	public void ReloadGame() {
		GameLoaded = false;
		if (ELVIVEXGameBridge != null) {
			ELVIVEXGameBridge.Stop();
			ELVIVEXGameBridge.Clean();
		}
		if (GameState != null) {
			ResetPlayerData();
		}
		AssetBundleController.UnloadAll(true);
		LoadingScreen.ShowScreen();
		LoadingScreen.InitialSetup();
		Boot();
	}

	/// <summary>
	/// The intro video: the loading screen waits for the player's tap on its start button.
	/// </summary>
	public void PlayIntroVideo() {
		LoadingScreen.ShowScreen();
		LoadingScreen.SetupForGameStart();
		LoadingScreen.ShowStartButton();
	}

	public void StartGameClicked() {
		LoadingScreen.FadeOutAndHide();
		if (!GameLoaded && StateManager != null) {
			StartGame();
		}
	}

	public void InitSocialPlatform(bool interactive) {
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.SocialAuthenticationStarted, this));
		Social.localUser.Authenticate(SocialPlatformAuthenticated);
	}

	public void SocialPlatformAuthenticated(bool success) {
		logger.I("Social platform authenticated: {0}", success);
		EventManager.Instance.CallEvent(EventData.Create(success ? GameEvent.SocialAuthenticationSuccess : GameEvent.SocialAuthenticationFailed, this)
			.Add("userId", Social.localUser.id));
	}

	public void OnGdprConsentGiven() {
		SoomlaController.SetUserGdprConsent(true);
	}

	void Update() {
		if (ELVIVEXGameBridge != null) {
			ELVIVEXGameBridge.ProcessIncomingMessages();
			ELVIVEXGameBridge.Update();
		}
	}

	/// <summary>
	/// The bridge saves when the game goes to the background or quits.
	/// </summary>
	void OnApplicationPause(bool paused) {
		if (paused && GameLoaded) {
			StateManager.GameEnd();
			ELVIVEXGameBridge.Stop();
		}
	}

	void OnApplicationQuit() {
		if (GameLoaded) {
			StateManager.GameEnd();
		}
		if (ELVIVEXGameBridge != null) {
			ELVIVEXGameBridge.Stop();
		}
	}
}
