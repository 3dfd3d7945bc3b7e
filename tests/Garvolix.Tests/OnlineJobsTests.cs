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
	public readonly string ServerData = Path.Combine(Path.GetTempPath(), "garvolix-server-" + Guid.NewGuid().ToString("N"));
	public GameController Game;
	WebSocketServer server;
	int port;

	public OnlineGame()
	{
		PlayerStore store = new PlayerStore(ServerData);
		StoredPlayer alice = store.Players["alice-device"] = new StoredPlayer { Username = "alice", Save = PlayerStore.DefaultSave() };
		alice.City["cityName"] = "Alice Town";
		alice.City["residentsCache"] = 50;
		alice.City["numOfLikes"] = 7;
		alice.City["marketSales"] = JObject.Parse("{ \"0\": { \"uniqueId\": \"sale-1\", \"resource\": { \"collectibles\": { \"110001\": 1 } }, "
			+ "\"cost\": { \"cash\": 100 }, \"modifier\": 1.0, \"isBought\": false, \"startTime\": 0, \"sellTime\": 0 } }");
		store.Write();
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
			Application.persistentDataPath = dataPath;
			PlayerPrefs.SetString("ELVIVEX_UDID", udid);
		}
		GameBoot.NewProcess();
		Game = GameHost.Boot(dataPath);
		Game.Config.ServerEnabled = true;
		Game.Config.ServerUrl = "ws://127.0.0.1:" + port + "/v4";
		Assert.True(Until(() => Game.GameLoaded));
		Game.MenuManager.ClearMenus();
		return Game;
	}

	/// <summary>Runs frames in real time until the condition holds, for at most 15 seconds.</summary>
	public static bool Until(Func<bool> done)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(15);
		while (!done()) {
			if (DateTime.UtcNow > end) return false;
			GameHost.RunFrames(1);
		}
		return true;
	}

	/// <summary>Stops the server and starts it again on its port and folder.</summary>
	public void RestartServer()
	{
		server.Stop();
		server = GameServer.Start(ServerData, port);
	}

	/// <summary>A stored player's save as the server keeps it.</summary>
	public JObject Stored(string username)
	{
		JObject players = JObject.Parse(File.ReadAllText(Path.Combine(ServerData, "players.json")));
		return (JObject)players.Properties().Select(p => p.Value).First(p => (string)p["Username"] == username)["Save"]["gameState"];
	}

	public void Dispose()
	{
		GameHost.Stop();
		server.Stop();
	}
}

public class OnlineJobsTests
{
	/// <summary>Opens the community menu (its friends tab first) and alice's row in it.</summary>
	static SocialMenuCell AliceInCommunity(GameController game)
	{
		game.StateManager.SetFeatureLockState(Feature.Social, true);
		((HudMainMenu)game.MenuManager.HudMenu).OnCommunityButtonClicked();
		SocialMenuCell alice = null;
		Assert.True(OnlineGame.Until(() => (alice = game.MenuManager.GetMenu<SocialMenu>()?.GetComponentsInChildren<SocialMenuCell>().FirstOrDefault(c => c.Username == "alice")) != null), "alice's row");
		return alice;
	}

	/// <summary>Visits alice from her row in the community menu.</summary>
	static void VisitAlice(GameController game)
	{
		AliceInCommunity(game).GetComponentsInChildren<Button>(true).Single().onClick.Invoke();
		Assert.True(OnlineGame.Until(() => game.VisitManager.IsVisiting && game.MenuManager.GetMenu<VisitLoadingMenu>() == null));
	}

	[Fact]
	public void TheLikesLeaderboardRanksTheStoredPlayers()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			AliceInCommunity(game);
			game.MenuManager.GetMenu<SocialMenu>().OnTabButtonClicked(SocialMenu.SocialMenuCategory.Likes);
			string[] row = null;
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
			Assert.Equal("player2", game.ELVIVEXGameBridge.Username);
			VisitAlice(game);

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
			VisitAlice(game);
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
			VisitAlice(game);
			((HudVisitMenu)game.MenuManager.HudMenu).OnLikeClicked();
			game.LevelController.GetComponentsInChildren<MarketBuildingController>().Single().OnVisitTap();
			CollectibleMenuOfferCell offer = null;
			Assert.True(OnlineGame.Until(() => (offer = (game.MenuManager.TopMenu as MarketMenu)?.transform.Find("buyCells").GetChild(0).GetComponent<CollectibleMenuOfferCell>())?.Offer != null));
			int cash = game.GameState.PlayerState.Cash;
			game.MenuManager.TopMenu.GetComponentInChildren<CollectibleMenuBuyTab>(true).Button_BuyOffer(offer);
			Assert.Equal(cash - 100, game.GameState.PlayerState.Cash);
			Assert.True(OnlineGame.Until(() => (bool)online.Stored("alice")["cityState"]["marketSales"]["0"]["isBought"]), "the sale bought on the server");
			GameHost.Stop();

			GameController alice = online.Boot("alice-device");
			Assert.Equal("alice", alice.ELVIVEXGameBridge.Username);
			Assert.Equal(8, alice.GameState.CityState.NumOfLikes);
			Assert.True(alice.GameState.CityState.MarketSales[0].IsBought);
		}
	}

	[Fact]
	public void ALikeUnacknowledgedAtQuitIsSentAgainAtTheNextStartAndCountedOnce()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			string dataPath = Application.persistentDataPath;
			VisitAlice(game);
			((HudVisitMenu)game.MenuManager.HudMenu).OnLikeClicked();
			// The quit sends the last batch and closes without waiting for its acknowledgement.
			GameHost.Stop();

			online.Boot(dataFolder: dataPath);
			Assert.Equal(8, (int)online.Stored("alice")["cityState"]["numOfLikes"]);
		}
	}

	[Fact]
	public void AVisitToAPlayerTheServerDoesntKnowOpensTheDefaultFriend()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			game.VisitManager.RequestVisit("nobody");
			Assert.True(OnlineGame.Until(() => game.VisitManager.IsVisiting));

			Assert.Equal("nobody", game.VisitManager.VisitUsername);
			Assert.Equal("New City", game.VisitManager.VisitGameState.CityState.CityName);
		}
	}

	[Fact]
	public void AfterTheServerRestartsTheGameReconnectsAndItsEventsGoOn()
	{
		using (OnlineGame online = new OnlineGame()) {
			GameController game = online.Boot();
			online.RestartServer();
			game.StateManager.ChangeCityName("Restartville", null, null);

			Assert.True(OnlineGame.Until(() => (string)online.Stored("player2")["cityState"]["cityName"] == "Restartville"));
		}
	}
}
