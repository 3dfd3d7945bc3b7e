/*
 * Checks saving, loading and resetting a city, the cheat and dev-tool panel, traffic and the
 * day-night cycle, and the text shown for durations. Section encodes a whole GameState to JSON and
 * returns the text of one top-level field, so two states can be compared part by part, for
 * instance before saving and after loading. Cheats and Label build the cheat panel and the text
 * label whose value its handlers read, and the other test classes reuse them. Each test boots its
 * own city and ends with GameHost.Stop; where a test restarts, the data folder is read before the
 * stop and passed to the next boot.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Save, load and reset.</summary>
public class SaveJobsSaveTests
{
	static string Section(GameState state, string key)
	{
		IEncoder encoder = new JSONEncoder(JSONObject.nullJO);
		encoder.Add("gameState", (IEncodable)state);
		// The state is wrapped under "gameState" because the encoder takes named fields; that
		// wrapper is then stepped through to reach the wanted key.
		return JSONObject.Create(encoder.GetString(false)).GetField("gameState").GetField(key).ToString();
	}

	[Fact]
	public void TheCheatSavesAndTheNextStartLoadsTheSameCity()
	{
		GameController game = GameBoot.NewCity();
		string dataPath = Application.persistentDataPath;
		CheatControls cheats = SaveJobsCheatTests.Cheats();
		cheats.OnGetCashClicked(SaveJobsCheatTests.Label("1234"));
		cheats.OnSaveGameClicked();
		string player = Section(game.GameState, "playerState"), level = Section(game.GameState, "levelState");
		// The new city starts with 5000 cash, so the 1234 cash cheat saves 6234. Spaces are
		// removed so the match does not depend on the file's formatting.
		Assert.Contains("\"cash\":6234", File.ReadAllText(SaveGameController.GetSaveGameFullPath(SaveGameController.SaveGameFilename)).Replace(" ", ""));
		GameHost.Stop();

		game = GameBoot.NewCity(dataPath);
		Assert.Equal(player, Section(game.GameState, "playerState"));
		Assert.Equal(level, Section(game.GameState, "levelState"));
		GameHost.Stop();
	}

	[Fact]
	public void PausingSavesTheCity()
	{
		GameController game = GameBoot.NewCity();
		string save = SaveGameController.GetSaveGameFullPath(SaveGameController.SaveGameFilename);
		game.StateManager.GiveResources(ResourceDictionary.Create(0, 3));
		// No save file exists before the pause, so the file checked below is written by the pause
		// itself.
		Assert.False(File.Exists(save));
		FrameDriver.SendApplicationPause(true);
		// The new city's 50 gems plus the 3 given make 53.
		Assert.Contains("\"gems\":53", File.ReadAllText(save).Replace(" ", ""));
		GameHost.Stop();
	}

	[Fact]
	public void DeletingTheSaveReloadsANewCity()
	{
		GameController game = GameBoot.NewCity();
		game.StateManager.GiveResources(ResourceDictionary.Create(1000, 0));
		NanoPrefs.SetString(PreferenceParameters.DebugUsername, "mayor");
		SaveJobsCheatTests.Cheats().OnDeleteSaveClicked();
		GameHost.RunFrames(3);

		Assert.True(game.GameLoaded);
		// The reloaded city is a new one: the 1000 cash given earlier is gone, the debug username
		// is cleared, the city hall is rebuilt and the level-1 tutorial is current.
		Assert.Equal(5000, game.GameState.PlayerState.Cash);
		Assert.Equal("", NanoPrefs.GetString(PreferenceParameters.DebugUsername, ""));
		Assert.Contains(game.LevelController.GetComponentsInChildren<LevelObjectController>(), o => o is CityHallBuildingController);
		Assert.Equal("Tutorial_Level1", game.GameState.TutorialState.CurrentTutorial);

		game.StateManager.GiveResources(ResourceDictionary.Create(1000, 0));
		// Deleting from the build info panel resets the city the same way.
		SaveJobsCheatTests.Cheats().buildInfo.DeleteSaveGame();
		GameHost.RunFrames(3);
		Assert.Equal(5000, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}

	/// <summary>The save coder keeps every value and each level object's class.</summary>
	[Fact]
	public void EncodingAndDecodingKeepsTheStateAndTheLevelObjectClasses()
	{
		GameController game = GameBoot.NewCity();
		IEncoder encoder = new JSONEncoder(JSONObject.nullJO);
		encoder.Add("gameState", (IEncodable)game.GameState);
		string saved = encoder.GetString(false);

		GameState loaded = null;
		Assert.True(new JSONDecoder(saved).Get("gameState", ref loaded));
		foreach (string key in new[] { "playerState", "levelState", "cityState", "userState", "tutorialState" }) {
			Assert.Equal(Section(game.GameState, key), Section(loaded, key));
		}
		// Decoding rebuilds each level object as its own state class and not as a shared base
		// type.
		Assert.IsType<ResidentialBuildingState>(loaded.LevelState.GetLevelObject(10001));
		Assert.IsType<BusinessBuildingState>(loaded.LevelState.GetLevelObject(10002));
		Assert.IsType<RoadState>(loaded.LevelState.GetLevelObject(10003));
		GameHost.Stop();
	}
}

/// <summary>Cheats and dev tools.</summary>
public class SaveJobsCheatTests
{
	internal static CheatControls Cheats()
	{
		return CheatControls.Create(new GameObject("Cheat Holder").transform).GetComponent<CheatControls>();
	}

	internal static Text Label(string text)
	{
		Text label = new GameObject("Label").AddComponent<Text>();
		label.text = text;
		return label;
	}

	[Fact]
	public void CheatsGiveCashGemsLevelsAndCollectibles()
	{
		GameController game = GameBoot.NewCity();
		CheatControls cheats = Cheats();
		PlayerState player = game.GameState.PlayerState;
		cheats.OnGetCashClicked(Label("500"));
		cheats.OnGetGemsClicked(Label("7"));
		cheats.OnGetLevelClicked(Label("2"));
		// The collectible's ID comes from the sprite's name: "50001-item" gives 3 of collectible
		// 50001.
		cheats.collectibleImage.sprite = Sprite.Create(null, new Rect(), Vector2.zero);
		cheats.collectibleImage.sprite.name = "50001-item";
		cheats.OnGetCollectiblesClicked(Label("3"));

		Assert.Equal(5500, player.Cash);
		Assert.Equal(57, player.Gems);
		// The level cheat adds levels, so "2" takes the player from level 1 to 3.
		Assert.Equal(3, player.Level);
		Assert.Equal(3, game.GameState.CityState.Collectibles[50001]);

		cheats.OnGetCashClicked(Label("-5"));
		cheats.OnGetGemsClicked(Label("many"));
		// A negative amount and text that is not a number change nothing.
		Assert.Equal(5500, player.Cash);
		Assert.Equal(57, player.Gems);
		GameHost.Stop();
	}

	[Fact]
	public void CheatsChangeTimeEmptyStorageAndUnlockFeatures()
	{
		GameController game = GameBoot.NewCity();
		CheatControls cheats = Cheats();
		long before = NanoTime.CurrentTime;
		cheats.OnGetTimeClicked(Label("3600"));
		// The range allows up to two seconds of real time to pass during the call.
		Assert.InRange(NanoTime.CurrentTime - before, 3600, 3602);
		Assert.Equal(3600, game.GameState.UserState.TimeOffset);

		game.StateManager.GiveResources(ResourceDictionary.Create(0, 0, 0, 0, 0, 0, new System.Collections.Generic.Dictionary<int, int> { { 50002, 4 } }));
		cheats.OnEmptyStorageClicked();
		// Emptying storage leaves no collectible with a count above zero.
		Assert.Equal(0, game.GameState.CityState.Collectibles.Values.Sum());

		cheats.OnUnlockClicked();
		Assert.True(game.GameState.PlayerState.IsUnlocked(Feature.Market));
		GameHost.Stop();
	}

	[Fact]
	public void CheatsClearTheLevelAndUnlockEveryExtension()
	{
		GameController game = GameBoot.NewCity();
		CheatControls cheats = Cheats();
		cheats.OnRemoveAllButtonClicked();
		GameHost.RunFrames(1);
		// Only the entrance road at (0, 10) stays, cut off from its neighbours.
		RoadState entrance = game.GameState.LevelState.GetAllLevelObjectsWithType<RoadState>().Single();
		// Only the entrance road is left, at (0, 10) with no neighbours; the houses and their cars
		// are gone.
		Assert.Equal(new Vector2(0, 10), entrance.PositionOnGrid);
		Assert.Equal(0, entrance.Neighbours);
		Assert.Empty(game.GameState.LevelState.GetAllLevelObjectsWithType<ResidentialBuildingState>());
		Assert.Empty(game.LevelController.GetComponentsInChildren<VehicleController>());

		cheats.OnClearExtensionsClicked();
		Assert.Equal(GameProfile.Instance.GetAllProfiles<ExtensionProfile>().Count, game.GameState.LevelState.UnlockedExtensions.Count);
		// Unlocking every extension this way costs no cash.
		Assert.Equal(5000, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}

	[Fact]
	public void TheDevToolsShowTheLogTheBuildAndTheData()
	{
		GameController game = GameBoot.NewCity();
		CheatControls cheats = Cheats();
		DevConsole.Instance.LogList.Clear();
		Debug.Log("SaveJobs mark");
		GameHost.RunFrames(1);
		// The cheat panel's parent starts hidden and has to be shown before its tabs are used.
		Assert.False(cheats.transform.parent.gameObject.activeSelf);
		cheats.transform.parent.gameObject.SetActive(true);
		cheats.OnBuildInfoTabClicked();
		GameHost.RunFrames(1);
		Assert.Contains(DevConsole.Instance.LogList, l => l.Text == "SaveJobs mark");
		Assert.Contains("ServerEnabled:False", cheats.buildInfo.infoLabel.text);
		cheats.parser.ParseParameters();
		// The parameter list's first text includes the levelXpForLevel parameter.
		Assert.Contains("levelXpForLevel", cheats.parser.GetComponentsInChildren<Text>(true).First().text);
		GameHost.Stop();
	}
}

/// <summary>Traffic and day-night.</summary>
public class SaveJobsWorldTests
{
	[Fact]
	public void AVehicleDrivesFromItsHomeAlongTheRoad()
	{
		// At the start, before the player's first taps, the car is still parked at home.
		GameController game = GameBoot.Start();
		VehicleController car = game.LevelController.GetComponentsInChildren<VehicleController>().Single();
		Vector3 parked = car.transform.position;
		Assert.IsType<ResidentialBuildingController>(game.LevelController.Grid.GetLevelObjectOnPosition(parked));

		// Frames last 0.1 s, and the loop tries at most 300 of them for the car to reach a road
		// tile.
		for (int i = 0; i < 300 && !(game.LevelController.Grid.GetLevelObjectOnPosition(car.transform.position) is RoadController); i++) {
			GameHost.RunFrames(1, 0.1f);
		}
		Assert.Equal(VehicleController.VehicleState.Driving, car.CurrentState);
		Assert.IsType<RoadController>(game.LevelController.Grid.GetLevelObjectOnPosition(car.transform.position));
		GameHost.Stop();
	}

	[Fact]
	public void HousesBuiltInPlayGetTheirCarsWithoutARestart()
	{
		GameController game = BuildingJobs.Boot();
		// Places four houses, at x = 18, 20, 22 and 24 on row 17. Each build is sped up and then
		// tapped to finish.
		for (int x = 18; x <= 24; x += 2) {
			BuildingController house = BuildingJobs.Place<ResidentialBuildingController>(game, ConstructionMenuCategory.Residential, 10001, x, 17);
			house.GetBillboard<UnderConstructionBillboard>().OnSpeedupButtonClicked();
			GameHost.RunFrames(30);
			house.OnTap();
			GameHost.RunFrames(2);
			// The city status popup that the new residents bring is closed as the player closes it.
			if (game.MenuManager.TopMenu != null) game.MenuManager.TopMenu.ExitMenu();
			GameHost.RunFrames(30);
		}
		Assert.True(game.LevelController.GetComponentsInChildren<VehicleController>().Length > 1);
		GameHost.Stop();
	}

	[Fact]
	public void EditingTheCityParksTheTrafficUntilItEnds()
	{
		GameController game = GameBoot.NewCity();
		game.LevelController.EnterEditingMode(null);
		GameHost.RunFrames(1);
		// While editing, every car is removed; leaving editing brings back the city's one car.
		Assert.Empty(game.LevelController.GetComponentsInChildren<VehicleController>());
		game.LevelController.ExitEditingMode();
		GameHost.RunFrames(1);
		Assert.Single(game.LevelController.GetComponentsInChildren<VehicleController>());
		GameHost.Stop();
	}

	[Fact]
	public void TheLevelMusicTakesOverFromTheSplashMusic()
	{
		// A new player starts at noon: the time of day is kept as an offset from the server clock's place in its 1200 s cycle.
		Application.persistentDataPath = GameBoot.NewDataFolder();
		// The offset is chosen so that the cycle's fraction plus the offset comes to 0.375. For
		// example, 600 s into the 1200 s cycle the fraction is 0.5 and the offset is -0.125.
		NanoPrefs.SetFloat(PreferenceParameters.PersistentDaytimeOffset, 0.375f - (float)(ELVIVEX.Time.CurrentTimeServer / 1200 % 1));
		GameController game = GameBoot.Start(Application.persistentDataPath);
		// The day's music waits for the legal notice, so the splash music plays on under it.
		GameHost.RunFrames(30, 0.1f);
		AudioSource music = SoundManager.Instance.transform.Find("BGM_Player").GetComponent<AudioSource>();
		Assert.Equal(Sound.SplashMusic, music.clip.name);
		game.MenuManager.GetMenu<LegalNoticePopup>().OnAgreeClicked();
		GameBoot.PlayTutorial(game);
		GameHost.RunFrames(90, 0.1f);
		// After the tutorial, the day's theme for low levels replaces the splash music; switching
		// to night plays the night theme.
		Assert.Equal(Sound.DaytimeTheme_LowLevel, music.clip.name);
		SaveJobsCheatTests.Cheats().OnDayNightButtonClicked();
		GameHost.RunFrames(90, 0.1f);
		Assert.Equal(Sound.NighttimeTheme, music.clip.name);
		GameHost.Stop();
	}

	[Fact]
	public void TheDayMovesOnOverFrames()
	{
		GameController game = GameBoot.NewCity();
		DayNightController dayNight = DayNightController.Instance;
		dayNight.MakeNoon();
		float noon = dayNight.currentTime;
		GameHost.RunFrames(60, 1f);
		// 60 frames of 1 s advance the cycle by 60/1200 = 0.05.
		Assert.Equal(noon + 60f / 1200f, dayNight.currentTime, 3);
		Assert.True(dayNight.IsDay);

		SaveJobsCheatTests.Cheats().OnDayNightButtonClicked();
		GameHost.RunFrames(1);
		Assert.False(dayNight.IsDay);

		// The time of day is kept over a restart.
		float night = dayNight.currentTime;
		string dataPath = Application.persistentDataPath;
		GameHost.Stop();
		GameBoot.NewCity(dataPath);
		Assert.Equal(night, DayNightController.Instance.currentTime, 2);

		// Closed late in a cycle and started again two minutes later, the day has gone on past the cycle's end.
		double now = ELVIVEX.Time.CurrentTimeServer;
		// Sets the server clock to the start of its current 1200 s cycle.
		ELVIVEX.Time.CurrentTimeServer = System.Math.Floor(now / 1200) * 1200;
		DayNightController.Instance.currentTime = 0.95f;
		GameHost.Stop();
		// 120 s later the day has moved on by 0.1, so 0.95 + 0.1 = 1.05 wraps to 0.05.
		ELVIVEX.Time.CurrentTimeServer = System.Math.Floor(now / 1200) * 1200 + 120;
		GameBoot.NewCity(dataPath);
		float later = DayNightController.Instance.currentTime;
		// The real clock is restored before the assert, so it is back even if the assert fails.
		ELVIVEX.Time.CurrentTimeServer = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
		Assert.Equal(0.05f, later, 2);
		GameHost.Stop();
	}
}

/// <summary>Duration text and experience to level-up.</summary>
public class SaveJobsRuleTests
{
	[Fact]
	public void DurationsReadAsTimersAndWords()
	{
		// 3723 s is 1 h 2 min 3 s. Hours do not roll over into days (129600 s shows as 36 hours),
		// the true flag gives minutes and seconds only, and negative input reads as zero.
		Assert.Equal("01:02:03", NanoTime.TimeToString(3723));
		Assert.Equal("36:00:00", NanoTime.TimeToString(129600));
		Assert.Equal("02:03", NanoTime.TimeToString(123, true));
		Assert.Equal("00:00:00", NanoTime.TimeToString(-5));
		// 93784 s is 1 d 2 h 3 min 4 s; seconds are shown only when the flag is true, or when the
		// time is under a minute.
		Assert.Equal("1d 2h 3m", NanoTime.TimeToVerboseString(93784));
		Assert.Equal("1d 2h 3m 4s", NanoTime.TimeToVerboseString(93784, true));
		Assert.Equal("45s", NanoTime.TimeToVerboseString(45));
		Assert.Equal("0s", NanoTime.TimeToVerboseString(0));
		// The shortened form keeps the two largest units and drops a zero one: 86700 s is 1 d 0 h
		// 5 min and reads "1d".
		Assert.Equal("1d 2h", NanoTime.TimeToShortenedVerboseString(93784));
		Assert.Equal("1d", NanoTime.TimeToShortenedVerboseString(86700));
	}
}
