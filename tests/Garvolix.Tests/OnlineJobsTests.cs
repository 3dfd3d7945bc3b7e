/*
 * Runs the game online against a local WebSocket server started by GameServer.Start over a
 * PlayerStore folder. OnlineGame seeds the store, picks a free loopback port, starts the server
 * and boots cities pointed at it. OnlineJobsTests then drives visits, likes, market purchases,
 * remote speed-ups and reconnects through the menus. Each test wraps an OnlineGame in using, so
 * Dispose stops the game host and the server even when an assertion fails. Checks read either the
 * running game's state or the server's players.json through Stored, and waits go through Until,
 * which pumps frames so the game's network work can proceed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using WebSocketSharp.Server;
using Xunit;

/// <summary>
/// The game started online against the game server's stand-in (stubs/GameServer) on a free loopback port, its
/// store seeded with a player "alice" whose city (a new city, with its market) has an offer on sale.
/// </summary>
public sealed class OnlineGame : IDisposable
{
	/// <summary>
	/// A unique folder per instance, so stores from different tests never mix.
	/// </summary>
	public readonly string ServerData = Path.Combine(Path.GetTempPath(), "garvolix-server-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// The last game booted; each Boot replaces it.
	/// </summary>
	public GameController Game;
	WebSocketServer server;
	int port;

	public OnlineGame()
	{
		PlayerStore store = new PlayerStore(ServerData);
		// The store key is a device id: a later Boot("alice-device") logs in as this seeded
		// player.
		StoredPlayer alice = store.Players["alice-device"] = new StoredPlayer { Username = "alice", Save = PlayerStore.DefaultSave() };
		alice.City["cityName"] = "Alice Town";
		alice.City["residentsCache"] = 50;
		alice.City["numOfLikes"] = 7;
		// One unbought sale costing 100 cash, which the market purchase test buys.
		alice.City["marketSales"] = JObject.Parse("{ \"0\": { \"uniqueId\": \"sale-1\", \"resource\": { \"collectibles\": { \"110001\": 1 } }, "
			+ "\"cost\": { \"cash\": 100 }, \"modifier\": 1.0, \"isBought\": false, \"startTime\": 0, \"sellTime\": 0 } }");
		// Written to disk before the server starts, so the server loads the seeded player.
		store.Write();
		// Port 0 lets the system choose a free port. The listener is stopped at once to release
		// the port for the server.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		server = GameServer.Start(ServerData, port);
		// The request caches' folder is fixed at the process's first start: requests an earlier test left unanswered go to no new server.
		if (Directory.Exists(ELVIVEX.GameBridge.ELVIVEXPath)) Directory.Delete(ELVIVEX.GameBridge.ELVIVEXPath, true);
	}

	/// <summary>Boots a city online in its own data folder (its device id preset when given) and waits for the game to start.</summary>
	public GameController Boot(string udid = null, string dataFolder = null)
	{
		string dataPath = dataFolder ?? GameBoot.NewDataFolder();
		if (udid != null) {
			// NewProcess, called next, clears the device id cached for the run, so this boot reads
			// the preset id afresh.
			Application.persistentDataPath = dataPath;
			PlayerPrefs.SetString("ELVIVEX_UDID", udid);
		}
		GameBoot.NewProcess();
		Game = GameHost.Boot(dataPath);
		// Set right after Boot returns and before the wait for GameLoaded. The URL carries the
		// chosen port and the /v4 path.
		Game.Config.ServerEnabled = true;
		Game.Config.ServerUrl = "ws://127.0.0.1:" + port + "/v4";
		Assert.True(Until(() => Game.GameLoaded));
		// Removes the start's popups so later calls reach the intended menus.
		Game.MenuManager.ClearMenus();
		return Game;
	}

	/// <summary>Runs frames in real time until the condition holds, for at most 15 seconds.</summary>
	public static bool Until(Func<bool> done)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(15);
		// The condition is checked before each frame, so one that already holds returns true with
		// no frame run.
		while (!done()) {
			// Returns false rather than throwing, so the caller's Assert.True reports its own
			// message.
			if (DateTime.UtcNow > end) return false;
			GameHost.RunFrames(1);
		}
		return true;
	}

	/// <summary>Stops the server and starts it again on its port and folder.</summary>
	public void RestartServer()
	{
		// Same port and folder, so the game's configured URL stays valid and the stored players
		// survive the restart.
		server.Stop();
		server = GameServer.Start(ServerData, port);
	}

	/// <summary>A stored player's save as the server keeps it.</summary>
	public JObject Stored(string username)
	{
		// Read afresh on each call, so it sees the server's latest writes. First throws if no
		// stored player has that username.
		JObject players = JObject.Parse(File.ReadAllText(Path.Combine(ServerData, "players.json")));
		return (JObject)players.Properties().Select(p => p.Value).First(p => (string)p["Username"] == username)["Save"]["gameState"];
	}

	public void Dispose()
	{
		// The game host is stopped before the server.
		GameHost.Stop();
		server.Stop();
	}
}

public class OnlineJobsTests
{
	/// <summary>Opens the community menu (its friends tab first) and a player's row in it.</summary>
	static SocialMenuCell InCommunity(GameController game, string username = "alice")
	{
		// Unlocks the social feature so the community button opens the menu.
		game.StateManager.SetFeatureLockState(Feature.Social, true);
		((HudMainMenu)game.MenuManager.HudMenu).OnCommunityButtonClicked();
		SocialMenuCell alice = null;
		// The row is captured inside the condition and waits until the server's friend list has
		// filled the menu.
		Assert.True(OnlineGame.Until(() => (alice = game.MenuManager.GetMenu<SocialMenu>()?.GetComponentsInChildren<SocialMenuCell>().FirstOrDefault(c => c.Username == username)) != null), username + "'s row");
		return alice;
	}

	/// <summary>Visits a player from the row in the community menu.</summary>
	static void Visit(GameController game, string username = "alice")
	{
		// Single throws unless the row holds exactly one button, counting inactive ones.
		InCommunity(game, username).GetComponentsInChildren<Button>(true).Single().onClick.Invoke();
		// Both conditions matter: visiting starts before the loading menu goes away.
		Assert.True(OnlineGame.Until(() => game.VisitManager.IsVisiting && game.MenuManager.GetMenu<VisitLoadingMenu>() == null));
	}

	/// <summary>
	/// Player2 starts Cakes in its bakery offline, its save seeding the server's player2, and logs in online once; the
	/// next player taps the speed-up pin over its bakery in that many visits, then visits it again.
	/// </summary>
	static BusinessBuildingController SpeedUpCakesOfPlayer2(OnlineGame online, out string friendData, int visits)
	{
		// This first boot is offline. It double-taps the bakery's second cell to start Cakes.
		ContractJobsTests.DoubleTap(ContractJobsTests.OpenBakery(out _, out _), 1);
		GameHost.Stop();
		// Still the folder of that offline boot, reused below as the friend's data folder.
		friendData = Application.persistentDataPath;
		// The offline save becomes the server's player2 file.
		File.Copy(Path.Combine(friendData, "SaveGame.sav"), Path.Combine(online.ServerData, "player2.sav"));
		// One online boot in the same folder logs the friend in, then it is stopped.
		online.Boot(dataFolder: friendData);
		GameHost.Stop();
		// The visitor boots in a new folder of its own.
		GameController game = online.Boot();
		// Each round taps the pin once and returns home; three rounds use up every outgoing
		// speed-up.
		for (int i = 0; i < visits; i++) {
			Visit(game, "player2");
			game.LevelController.GetComponentsInChildren<BusinessBuildingController>().Single().GetBillboard<RemoteSpeedupBillboard>().OnClick();
			((HudVisitMenu)game.MenuManager.HudMenu).OnBackClicked();
			GameHost.RunFrames(3);
			ProgressJobs.CloseMenus();
		}
		Visit(game, "player2");
		return game.LevelController.GetComponentsInChildren<BusinessBuildingController>().Single();
	}

	[Fact]
	public void AVisitorSpeedsUpAFriendsContractForItsRewardAndTheFriendFindsItEnded()
	{
		using (OnlineGame online = new OnlineGame()) {
			BusinessBuildingController bakery = SpeedUpCakesOfPlayer2(online, out string friendData, 0);
			GameState visitor = GameState.Instance;
			HudVisitMenu hud = (HudVisitMenu)MenuManager.Instance.HudMenu;
			// With no rounds run, the speed-up counter is still shown before the tap.
			Assert.True(ContractJobsTests.Field<GameObject>(hud, "speedupNode").activeSelf);
			int cash = visitor.PlayerState.Cash;
			bakery.GetBillboard<RemoteSpeedupBillboard>().OnClick();

			// One tap leaves "2"; the next test's three taps leave 0.
			Assert.Equal("2", ContractJobsTests.Field<Text>(hud, "speedupAmounts").text);
			// The visitor earns 500 cash, and the visited contract ends at once.
			Assert.Equal(cash + 500, visitor.PlayerState.Cash);
			Assert.False(bakery.Contracts.IsBusy);
			GameHost.Stop();

			GameController friend = online.Boot(dataFolder: friendData);
			ContractList cakes = friend.GameState.CityState.GetContracts(10002);
			// Waits until the pushed speed-up reaches the friend's city, which then holds 200 in
			// leftovers.
			Assert.True(OnlineGame.Until(() => !cakes.IsBusy));
			Assert.Equal(200, cakes.Leftovers.Cash);
		}
	}

	[Fact]
	public void SpeedUpsUsedUpShowNoPinAndPushesForAContractGoneChangeNothing()
	{
		using (OnlineGame online = new OnlineGame()) {
			BusinessBuildingController bakery = SpeedUpCakesOfPlayer2(online, out string friendData, 3);
			// After three taps no speed-up remains, so no pin is created over the still busy
			// bakery.
			Assert.Equal(0, GameState.Instance.PlayerVisitState.RemainingOutgoingSpeedups);
			Assert.True(bakery.Contracts.IsBusy);
			Assert.Null(bakery.GetBillboard<RemoteSpeedupBillboard>());
			GameHost.Stop();

			// The three pushes name the one Cakes: the first ends it, the others find it gone.
			GameController friend = online.Boot(dataFolder: friendData);
			Assert.True(OnlineGame.Until(() => !friend.GameState.CityState.GetContracts(10002).IsBusy));
			// Extra frames let the two later pushes arrive and change nothing.
			GameHost.RunFrames(30);
			Assert.Equal(200, friend.GameState.CityState.GetContracts(10002).Leftovers.Cash);
			Assert.Equal(9, friend.GameState.PlayerVisitState.RemainingIncomingSpeedups);
		}
	}

	[Fact]
	public void TheDefaultFriendsVisitShowsThePinOverItsRunningContractAndTheOwnPortsPinAfterIt()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			// Unlocks the feature behind the port's order pin, checked once the player is home.
			game.StateManager.SetFeatureLockState(Feature.CruiserRequests, true);
			Visit(game, "jack");
			GameHost.RunFrames(3);

			Assert.True(game.VisitManager.IsDefaultFriend);
			BusinessBuildingController bakery = game.LevelController.GetComponentsInChildren<BusinessBuildingController>().Single();
			Assert.True(bakery.Contracts.IsBusy);
			Assert.True(bakery.GetBillboard<RemoteSpeedupBillboard>().gameObject.activeSelf);
			// While visiting, the port shows no order pin.
			Assert.Null(game.LevelController.Grid.GetFirstLevelObjectWithType<CityPortBuildingController>().GetBillboard<PortOrderNewBillboard>());
			((HudVisitMenu)game.MenuManager.HudMenu).OnBackClicked();
			GameHost.RunFrames(3);
			// After returning home the port is looked up again, because the home level is a
			// different object.
			CityPortBuildingController port = game.LevelController.Grid.GetFirstLevelObjectWithType<CityPortBuildingController>();
			Assert.True(port.GetBillboard<PortOrderNewBillboard>().gameObject.activeSelf);
		}
	}

	[Fact]
	public void TheLikesLeaderboardRanksTheStoredPlayers()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			InCommunity(game);
			game.MenuManager.GetMenu<SocialMenu>().OnTabButtonClicked(SocialMenu.SocialMenuCategory.Likes);
			string[] row = null;
			// Waits until the seeded player's row shows the 7 likes seeded in the store.
			Assert.True(OnlineGame.Until(() => (row = game.MenuManager.GetMenu<SocialMenu>().GetComponentsInChildren<SocialMenuCell>()
				.Where(c => c.Username == "alice").SelectMany(c => c.GetComponentsInChildren<Text>(true)).Select(t => t.text).ToArray()).Contains("7")));

			Assert.Contains("Alice Town", row);
			Assert.Contains("1.", row);
		}
	}

	[Fact]
	public void ANewPlayerSeesAStoredPlayerAmongFriendsAndVisitsHerCity()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			// The new install logs in under the username player2.
			Assert.Equal("player2", game.ELVIVEXGameBridge.Username);
			Visit(game);

			Assert.Equal("Alice Town", game.VisitManager.VisitGameState.CityState.CityName);
			Assert.Equal("alice", game.VisitManager.VisitUsername);
			Assert.IsType<HudVisitMenu>(game.MenuManager.HudMenu);
		}
	}

	[Fact]
	public void TheVisitChestGivesItsRewardOnceADay()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			Visit(game);
			// Found even if inactive, so its visibility can be checked.
			TreasureChestController chest = game.GetComponentInChildren<TreasureChestController>(true);
			Assert.True(chest.gameObject.activeSelf);
			chest.OnVisitTap();
			VisitChestPopup popup = null;
			Assert.True(OnlineGame.Until(() => (popup = game.MenuManager.GetMenu<VisitChestPopup>()) != null));
			GameHost.RunFrames(3);
			int cash = game.GameState.PlayerState.Cash;
			popup.Collect();
			GameHost.RunFrames(3);

			Assert.Equal(cash + 500, game.GameState.PlayerState.Cash);
			// Collecting clears the day's gift and hides the chest.
			Assert.False(game.GameState.PlayerVisitState.IsVisitGiftCollectable);
			Assert.False(chest.gameObject.activeSelf);
		}
	}

	[Fact]
	public void AVisitorsLikeAndPurchaseReachTheSellerAtHerNextStart()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			game.StateManager.SetFeatureLockState(Feature.Market, true);
			Visit(game);
			((HudVisitMenu)game.MenuManager.HudMenu).OnLikeClicked();
			// With the market unlocked, the visit HUD shows its market node.
			Assert.True(ContractJobsTests.Field<GameObject>(game.MenuManager.HudMenu, "marketNode").activeSelf);
			game.LevelController.GetComponentsInChildren<MarketBuildingController>().Single().OnVisitTap();
			CollectibleMenuOfferCell offer = null;
			// Waits until the first buy cell holds the seeded sale.
			Assert.True(OnlineGame.Until(() => (offer = (game.MenuManager.TopMenu as MarketMenu)?.transform.Find("buyCells").GetChild(0).GetComponent<CollectibleMenuOfferCell>())?.Offer != null));
			int cash = game.GameState.PlayerState.Cash;
			game.MenuManager.TopMenu.GetComponentInChildren<CollectibleMenuBuyTab>(true).Button_BuyOffer(offer);
			Assert.Equal(cash - 100, game.GameState.PlayerState.Cash);
			// Waits until the server's store marks the sale as bought.
			Assert.True(OnlineGame.Until(() => (bool)online.Stored("alice")["cityState"]["marketSales"]["0"]["isBought"]), "the sale bought on the server");
			GameHost.Stop();

			// Boots with the seeded player's device id, so the game starts as that player.
			GameController alice = online.Boot("alice-device");
			Assert.Equal("alice", alice.ELVIVEXGameBridge.Username);
			// The visitor's like raised the seeded 7 to 8.
			Assert.Equal(8, alice.GameState.CityState.NumOfLikes);
			Assert.True(alice.GameState.CityState.MarketSales[0].IsBought);
		}
	}

	[Fact]
	public void ALikeUnacknowledgedAtQuitIsSentAgainAtTheNextStartAndCountedOnce()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			// Kept because the next boot must reuse this folder to find the unacknowledged like.
			string dataPath = Application.persistentDataPath;
			Visit(game);
			((HudVisitMenu)game.MenuManager.HudMenu).OnLikeClicked();
			// The quit sends the last batch and closes without waiting for its acknowledgement.
			GameHost.Stop();

			online.Boot(dataFolder: dataPath);
			// Seeded 7 plus one like gives 8; the like was resent and counted once, not twice.
			Assert.Equal(8, (int)online.Stored("alice")["cityState"]["numOfLikes"]);
		}
	}

	[Fact]
	public void AVisitToAPlayerTheServerDoesntKnowOpensTheDefaultFriend()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			// Asks for a username the store does not hold.
			game.VisitManager.RequestVisit("nobody");
			Assert.True(OnlineGame.Until(() => game.VisitManager.IsVisiting));

			Assert.Equal("nobody", game.VisitManager.VisitUsername);
			// The default friend's city is opened under the requested name.
			Assert.Equal("New City", game.VisitManager.VisitGameState.CityState.CityName);
		}
	}

	[Fact]
	public void AfterTheServerRestartsTheGameReconnectsAndItsEventsGoOn()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			online.RestartServer();
			// The rename reaches the server only if the game has reconnected after the restart.
			game.StateManager.ChangeCityName("Restartville", null, null);

			Assert.True(OnlineGame.Until(() => (string)online.Stored("player2")["cityState"]["cityName"] == "Restartville"));
		}
	}
}
