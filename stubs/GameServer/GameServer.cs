// A plain stand-in for the game's server, which is not rebuilt: a websocket server on websocket-sharp's server classes
// (ws://127.0.0.1:PORT/v4) that reads and writes the game's own ELVIVEX messages, so that the game's online code runs.
// It runs the handshake (session init with the server time, session start, first communication answered with the
// player's login, save and end, pings), acknowledges each request once (a repeat as a duplicate), and keeps the players
// it has seen in players.json in its data folder: username, the save it serves (a new player's is a save named for it
// in the folder, e.g. an offline SaveGame.sav copied as player1.sav, else the game's default save), last-seen time,
// friends and pending pushes. Of the game's events it applies to the stored saves only those
// that the social jobs read: the city name, the avatar look, a like, market sales set, collected, quick-sold and bought,
// and a reset. It replays no other event (they are acknowledged only), so a served save keeps the buildings,
// residents, worth and tourists it had. It answers leaderboards, friends and visits from the stored players, and pushes
// a sale bought (and a remote speed-up) to its owner, at once when online, else after the owner's next login. Every
// player's friends list the default friend, jack: a city flagged isDefaultFriend, served from jack.sav in the folder,
// else the default save, and kept in no file; a speed-up sent to it is acknowledged and goes nowhere.
// Left out: server profiles, TLS, sign-in and social-login friends, push tokens, ad rewards, blacklisting, must-update,
// other-device and rejected requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ELVIVEX;
using MsgPack.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;

public static class GameServer
{
	/// <summary>
	/// dotnet run --project stubs/GameServer -- [data folder] [port]: serves until stopped (default ./serverdata, 8080).
	/// </summary>
	public static int Main(string[] args)
	{
		string data = Path.GetFullPath(args.Length > 0 ? args[0] : "serverdata");
		// The game's message classes read the device's prefs when built; the server's are kept in its folder.
		UnityEngine.Application.persistentDataPath = data;
		WebSocketServer server = Start(data, args.Length > 1 ? int.Parse(args[1]) : 8080);
		Console.WriteLine("Game server stand-in on ws://127.0.0.1:" + server.Port + "/v4, players in " + data);
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	public static WebSocketServer Start(string dataFolder, int port)
	{
		PlayerStore store = new PlayerStore(dataFolder);
		WebSocketServer server = new WebSocketServer(IPAddress.Loopback, port);
		server.AddWebSocketService<GameSession>("/v4", session => session.Store = store);
		server.Start();
		return server;
	}
}

/// <summary>
/// A player as the server keeps it.
/// </summary>
public class StoredPlayer
{
	public string Username;
	public JObject Save;
	public long LastSeen;
	public List<string> Friends = new List<string>();
	public List<StoredPush> Pushes = new List<StoredPush>();

	[JsonIgnore]
	public JObject City { get { return (JObject)Save["gameState"]["cityState"]; } }

	[JsonIgnore]
	public JObject PlayerState { get { return (JObject)Save["gameState"]["playerState"]; } }

	/// <summary>
	/// The market sale of that id, or null.
	/// </summary>
	public JProperty Sale(object id)
	{
		JObject sales = City["marketSales"] as JObject;
		return sales == null ? null : sales.Properties().FirstOrDefault(sale => (string)sale.Value["uniqueId"] == (string)id);
	}

	/// <summary>
	/// The player as the social lists show it.
	/// </summary>
	public JObject Social()
	{
		JObject social = new JObject { ["username"] = Username, ["cityName"] = City["cityName"], ["residents"] = City["residentsCache"] ?? 0, ["worth"] = PlayerState["totalPlayerWorth"] ?? 0 };
		if (PlayerState["avatarLook"] != null)
		{
			social["look"] = PlayerState["avatarLook"];
		}
		return social;
	}
}

/// <summary>
/// A message the server sends unasked.
/// </summary>
public class StoredPush
{
	public ResponseType Type;
	public Dictionary<string, object> Data;
}

/// <summary>
/// The players by device id, kept in players.json; the sessions online by device id.
/// </summary>
public class PlayerStore
{
	private readonly string path;
	public Dictionary<string, StoredPlayer> Players = new Dictionary<string, StoredPlayer>();
	/// <summary>
	/// The virtual friend every player has; not one of the players.
	/// </summary>
	public StoredPlayer DefaultFriend;
	public Dictionary<string, GameSession> Online = new Dictionary<string, GameSession>();
	/// <summary>
	/// The request ids acknowledged since the start.
	/// </summary>
	public HashSet<string> Seen = new HashSet<string>();

	public PlayerStore(string dataFolder)
	{
		Directory.CreateDirectory(dataFolder);
		path = Path.Combine(dataFolder, "players.json");
		if (File.Exists(path))
		{
			Players = JsonConvert.DeserializeObject<Dictionary<string, StoredPlayer>>(File.ReadAllText(path));
		}
		DefaultFriend = new StoredPlayer { Username = "jack", Save = Seed("jack") };
		DefaultFriend.Save["gameState"]["userState"]["isDefaultFriend"] = true;
	}

	public void Write()
	{
		// Written beside it, then moved over it whole, so no reader finds it half-written.
		File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(Players, Formatting.Indented));
		File.Move(path + ".tmp", path, true);
	}

	/// <summary>
	/// The player of a device, made on its first login with the save named for it in the folder (e.g. an offline
	/// SaveGame.sav copied as player1.sav), else the default save.
	/// </summary>
	public StoredPlayer Login(string udid)
	{
		StoredPlayer player;
		if (!Players.TryGetValue(udid, out player))
		{
			string username = "player" + (Players.Count + 1);
			player = Players[udid] = new StoredPlayer { Username = username, Save = Seed(username) };
		}
		return player;
	}

	/// <summary>
	/// The save named for a player in the folder, else the default save.
	/// </summary>
	private JObject Seed(string username)
	{
		string seed = Path.Combine(Path.GetDirectoryName(path), username + ".sav");
		return File.Exists(seed) ? JObject.Parse(File.ReadAllText(seed)) : DefaultSave();
	}

	/// <summary>
	/// The device id the player is kept under.
	/// </summary>
	public string UdidOf(StoredPlayer player)
	{
		return Players.First(pair => pair.Value == player).Key;
	}

	public StoredPlayer Find(object username)
	{
		return Players.Values.Append(DefaultFriend).FirstOrDefault(player => player.Username == (string)username);
	}

	public static JObject DefaultSave()
	{
		return JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config", "DefaultSave.json")));
	}

	/// <summary>
	/// Sends a push to the player now when online, else keeps it for the next login; one to the default friend goes nowhere.
	/// </summary>
	public void PushTo(StoredPlayer player, ResponseType type, Dictionary<string, object> data)
	{
		if (player == null || player == DefaultFriend)
		{
			return;
		}
		StoredPush push = new StoredPush { Type = type, Data = data };
		GameSession session;
		if (Online.TryGetValue(UdidOf(player), out session) && session.Active)
		{
			session.Send(push);
		}
		else
		{
			player.Pushes.Add(push);
		}
	}
}

/// <summary>
/// One socket of a game. Every frame names its device in its header, so a socket that reconnects needs no binding.
/// </summary>
public class GameSession : WebSocketBehavior
{
	private static readonly MessagePackSerializer<ControlMessage> controls = MsgPackContext.Context.GetSerializer<ControlMessage>();
	private static readonly MessagePackSerializer<GameMessage> games = MsgPackContext.Context.GetSerializer<GameMessage>();
	private static readonly MessagePackSerializer<WorkerResponse> workers = MsgPackContext.Context.GetSerializer<WorkerResponse>();
	private static readonly MessagePackSerializer<WebserverResponse> webservers = MsgPackContext.Context.GetSerializer<WebserverResponse>();

	/// <summary>
	/// The answer to each update of the device's details, and the keys it reads and writes.
	/// </summary>
	private static readonly Dictionary<RequestType, (ResponseType type, string from, string to)> updates = new Dictionary<RequestType, (ResponseType, string, string)>
	{
		{ RequestType.UpdateCountryCode, (ResponseType.CountryCodeUpdated, "newCountryCode", "countryCode") },
		{ RequestType.UpdateLanguageCode, (ResponseType.LanguageCodeUpdated, "newLanguageCode", "languageCode") },
		{ RequestType.UpdateTimeZoneOffset, (ResponseType.TimeZoneOffsetUpdated, "newTimeZoneOffset", "timeZoneOffset") },
		{ RequestType.UpdateAdID, (ResponseType.AdIdUpdated, "newAdvertisingId", "advertisingId") },
		{ RequestType.UpdateUDID, (ResponseType.UDIDUpdated, "newUdid", "udid") },
	};

	public PlayerStore Store;
	/// <summary>
	/// True once the player's first communication is answered: pushes go out from then on.
	/// </summary>
	public bool Active;
	/// <summary>
	/// The session init this socket was answered for, until its session starts.
	/// </summary>
	private string sessionInitId;
	private string udid;

	private static double Now
	{
		get { return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds; }
	}

	protected override void OnError(WebSocketSharp.ErrorEventArgs e)
	{
		Console.WriteLine("Game server stand-in: " + e.Message + " " + e.Exception);
	}

	protected override void OnMessage(MessageEventArgs e)
	{
		ControlMessage control = controls.UnpackSingleObject(e.RawData);
		lock (Store)
		{
			udid = control.Header.Udid ?? string.Empty;
			Store.Online[udid] = this;
			if (control.Header.MessageType == MessageType.Control)
			{
				Control(control.Header.Type);
				return;
			}
			foreach (Request request in games.UnpackSingleObject(e.RawData).Requests)
			{
				Handle(request);
			}
			Store.Write();
		}
	}

	protected override void OnClose(CloseEventArgs e)
	{
		lock (Store)
		{
			GameSession session;
			if (udid != null && Store.Online.TryGetValue(udid, out session) && session == this)
			{
				Store.Online.Remove(udid);
				StoredPlayer player;
				if (Store.Players.TryGetValue(udid, out player))
				{
					player.LastSeen = (long)Now;
					Store.Write();
				}
			}
		}
	}

	private void Control(RequestType type)
	{
		if (type == RequestType.WSPing)
		{
			Reply(ResponseType.WSPong, null);
		}
		else if (type == RequestType.WSQueues && sessionInitId != null)
		{
			// Only the socket that began the session starts it; a reconnected socket just goes on.
			Reply(ResponseType.SessionStart, sessionInitId, StatusType.OK, Data("connection", Guid.NewGuid().ToString("N")));
			sessionInitId = null;
		}
		else if (type == RequestType.WSQueues)
		{
			Active = true;
		}
	}

	private void Handle(Request request)
	{
		string id = request.Identifier;
		switch (request.RequestType)
		{
		case RequestType.SessionInit:
			sessionInitId = id;
			WebserverResponse init = new WebserverResponse { Header = new WebserverResponseHeader(ResponseType.SessionInit), Data = Data("serverTime", Now) };
			init.Identifiers.Add(id);
			Send(webservers.PackSingleObject(init));
			return;

		case RequestType.FirstCommunication:
			StoredPlayer player = Store.Login(udid);
			Reply(ResponseType.UserLogin, id, StatusType.OK, Data("username", player.Username));
			Reply(ResponseType.SaveGame, id, StatusType.OK, Data("savegame", Gzip(player.Save)));
			Reply(ResponseType.FirstCommunicationEnd, id);
			Active = true;
			foreach (StoredPush push in player.Pushes)
			{
				Send(push);
			}
			player.Pushes.Clear();
			return;

		case RequestType.SessionEnd:
			return;
		}

		if (!Store.Seen.Add(id))
		{
			Reply(ResponseType.EventsAdded, id, StatusType.Duplicate);
			return;
		}
		Answer(request, Store.Login(udid));
	}

	/// <summary>
	/// Applies an event the social jobs read, or answers a query; anything else is acknowledged only.
	/// </summary>
	private void Answer(Request request, StoredPlayer player)
	{
		string id = request.Identifier;
		Dictionary<string, object> data = request.Data;
		object value;
		data.TryGetValue(request.RequestType == RequestType.RemoteContractSpeedupSent ? "name" : "username", out value);
		StoredPlayer other = value == null ? null : Store.Find(value);
		JProperty sale;
		switch (request.RequestType)
		{
		case RequestType.CityNameChanged:
			player.City["cityName"] = (string)data["name"];
			break;

		case RequestType.AvatarLookChanged:
			player.PlayerState["avatarLook"] = JToken.Parse((string)data["lookJson"]);
			break;

		case RequestType.CityLike:
			if (other != null)
			{
				other.City["numOfLikes"] = (int)(other.City["numOfLikes"] ?? 0) + 1;
			}
			break;

		case RequestType.MarketOfferSetForSale:
			JObject sales = player.City["marketSales"] as JObject ?? (JObject)(player.City["marketSales"] = new JObject());
			sales[data["slot"].ToString()] = new JObject
			{
				["uniqueId"] = (string)data["id"],
				["resource"] = new JObject { ["collectibles"] = new JObject { [data["collectibleId"].ToString()] = JToken.FromObject(data["amount"]) } },
				["cost"] = new JObject { ["cash"] = JToken.FromObject(data["cash"]) },
				["modifier"] = JToken.FromObject(data["modifier"]),
				["isBought"] = false,
				["startTime"] = JToken.FromObject(data["time"]),
				["sellTime"] = JToken.FromObject(data["duration"]),
			};
			break;

		case RequestType.MarketOfferCollected:
		case RequestType.MarketOfferQuickSell:
			sale = player.Sale(data["id"]);
			if (sale != null)
			{
				sale.Remove();
			}
			break;

		case RequestType.MarketOfferBoughtOnline:
			sale = other == null ? null : other.Sale(data["id"]);
			if (sale != null && !(bool)sale.Value["isBought"])
			{
				sale.Value["isBought"] = true;
				Store.PushTo(other, ResponseType.MarketOfferBoughtOnlineReceived, Data("offerId", data["id"]));
			}
			break;

		case RequestType.RemoteContractSpeedupSent:
			Store.PushTo(other, ResponseType.RemoteContractSpeedupReceived, new Dictionary<string, object> { { "objectId", data["objectId"] }, { "time", data["time"] }, { "uniqueId", data["uniqueId"] } });
			break;

		case RequestType.ResetSave:
			player.Save = PlayerStore.DefaultSave();
			break;

		case RequestType.RequestFriend:
			if (other != null && !player.Friends.Contains(other.Username))
			{
				player.Friends.Add(other.Username);
			}
			break;

		case RequestType.RemoveFriend:
			player.Friends.Remove((string)value);
			break;

		case RequestType.SocialGetLeaderboard:
			JArray board = new JArray(Ranked((string)data["type"]).Select((pair, rank) => new JObject { ["rank"] = rank, ["points"] = pair.points, ["player"] = pair.player.Social() }));
			Reply(ResponseType.EventsAdded, id, StatusType.OK, Data("leaderboard", board.ToString(Formatting.None)));
			return;

		case RequestType.SocialGetRank:
			var ranked = Ranked((string)data["type"]);
			int index = ranked.FindIndex(pair => pair.player == player);
			Reply(ResponseType.EventsAdded, id, StatusType.OK, new Dictionary<string, object> { { "rank", index }, { "points", ranked[index].points } });
			return;

		case RequestType.GetFriends:
			IEnumerable<StoredPlayer> friends = (data.ContainsKey("isLocal") ? Store.Players.Values.Where(p => p != player) : player.Friends.Select(Store.Find).Where(p => p != null)).Append(Store.DefaultFriend).Distinct();
			Reply(ResponseType.EventsAdded, id, StatusType.OK, Data("friendships", new JArray(friends.Select(p => p.Social())).ToString(Formatting.None)));
			return;

		case RequestType.GetVisitSaveGame:
			Reply(ResponseType.VisitSaveGame, id, other == null ? StatusType.Failed : StatusType.OK, other == null ? null : Data("savegame", Gzip(other.Save)));
			return;

		case RequestType.GetSaveGame:
			Reply(ResponseType.SaveGame, id, StatusType.OK, new Dictionary<string, object> { { "uuid", data["uuid"] }, { "savegame", Gzip(player.Save) } });
			return;

		case RequestType.GetServerTime:
			Reply(ResponseType.EventsAdded, id, StatusType.OK, Data("serverTime", Now));
			return;
		}

		(ResponseType type, string from, string to) update;
		if (updates.TryGetValue(request.RequestType, out update))
		{
			if (request.RequestType == RequestType.UpdateUDID)
			{
				// The player moves to the device's new id; the game reconnects under it.
				Store.Players.Remove(udid);
				Store.Players[(string)data["newUdid"]] = player;
			}
			Reply(update.type, id, StatusType.OK, Data(update.to, data[update.from]));
			return;
		}
		Reply(ResponseType.EventsAdded, id);
	}

	/// <summary>
	/// The players by the points of a leaderboard type, most first.
	/// </summary>
	private List<(StoredPlayer player, long points)> Ranked(string type)
	{
		return Store.Players.Values.Select(player => (player, Points(player, type))).OrderByDescending(pair => pair.Item2).ToList();
	}

	private long Points(StoredPlayer player, string type)
	{
		switch (type)
		{
		case "Residents": return (long)(player.City["residentsCache"] ?? 0);
		case "TotalWorth": return (long)(player.PlayerState["totalPlayerWorth"] ?? 0);
		case "CityLikes": return (long)(player.City["numOfLikes"] ?? 0);
		case "Tourists": return (long)(player.City["recordTourists"] ?? 0);
		default: return Store.Online.ContainsKey(Store.UdidOf(player)) ? (long)Now : player.LastSeen;
		}
	}

	private static Dictionary<string, object> Data(string key, object value)
	{
		return new Dictionary<string, object> { { key, value } };
	}

	private static byte[] Gzip(JObject save)
	{
		byte[] text = Encoding.UTF8.GetBytes(save.ToString(Formatting.None));
		using (MemoryStream output = new MemoryStream())
		{
			using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
			{
				gzip.Write(text, 0, text.Length);
			}
			return output.ToArray();
		}
	}

	/// <summary>
	/// A reply to a request (or a push): a worker response of its own frame.
	/// </summary>
	private void Reply(ResponseType type, string id, StatusType status = StatusType.OK, Dictionary<string, object> data = null)
	{
		WorkerResponse response = new WorkerResponse(type, id, status);
		if (data != null)
		{
			response.Data = data;
		}
		Send(workers.PackSingleObject(response));
	}

	public void Send(StoredPush push)
	{
		Reply(push.Type, Guid.NewGuid().ToString("N"), StatusType.OK, push.Data);
	}
}
