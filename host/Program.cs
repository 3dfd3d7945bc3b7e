// The example host: does Unity's part for the game. It builds the game scene (the cameras, the UI
// canvas with its touch controller, the sound manager and the static city's buildings) around the
// game's GameController and runs the frame loop, printing the log. Nothing else.
using System;
using System.IO;
using UnityEngine;

public static class GameHost
{
	/// <summary>
	/// The static city of the game scene: profile id, controller, position, and the parts of its
	/// model that the controller looks for (a name, and the component it carries, from the prefab
	/// "Prefabs/name", or null). The port has its two ships and the airport its two planes.
	/// </summary>
	static readonly (int id, Type controller, Vector3 position, (string name, Type component)[] parts)[] StaticCity = {
		(15003, typeof(CityPortBuildingController), new Vector3(10f, 0f, 50f),
			new (string, Type)[] { ("Ship", typeof(ShipController)), ("Ship 2", typeof(ShipController)) }),
		(15004, typeof(AirportBuildingController), new Vector3(50f, 0f, 50f),
			new (string, Type)[] { ("addon2", null), ("construction", null), ("Plane", typeof(OrderPlaneController)), ("Plane 2", typeof(OrderPlaneController)) }),
		(15008, typeof(TrainStationBuildingController), new Vector3(30f, 0f, 70f),
			new (string, Type)[] { ("Train", typeof(TrainController)), ("ruined", null), ("gift", null) }),
		(912040, typeof(StaticTouristResortController), new Vector3(70f, 0f, 50f), new (string, Type)[0]),
	};

	/// <summary>The scene's other objects, each from its prefab.</summary>
	static readonly Type[] SceneObjects = {
		typeof(AvatarGenerator), typeof(BackButtonListener), typeof(FadeModeSystem),
		typeof(AdBillboardController), typeof(ZeppelinController), typeof(TweetLayout), typeof(TreasureChestController),
	};

	/// <summary>
	/// Points the engine at the data and the save folder, builds the scene and wakes the game.
	/// </summary>
	public static GameController Boot(string persistentDataPath)
	{
		FrameDriver.Reset();
		Directory.CreateDirectory(persistentDataPath);
		Application.persistentDataPath = persistentDataPath;
		SaveGameController.SaveGamePath = Application.persistentDataPath + "/";
		Resources.RootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		Camera main = new GameObject("Main Camera").AddComponent<Camera>();
		main.tag = "MainCamera";
		main.transform.SetParent(new GameObject("Camera Pivot").transform, false);
		main.gameObject.AddComponent<CameraController>().pivot = main.transform.parent;
		// The scene's level camera looks down on the ground from behind its pivot, tilted for its zoom.
		main.transform.parent.eulerAngles = new Vector3(45f, 0f, 0f);
		main.transform.localPosition = new Vector3(0f, 0f, -50f);
		main.gameObject.AddComponent<CamCinematicController>();
		Camera ui = new GameObject("UI Camera").AddComponent<Camera>();

		new GameObject("Nature");
		new GameObject("Ponds");
		new GameObject("Sun").AddComponent<Light>();

		foreach (var building in StaticCity) {
			GameObject node = new GameObject("Static " + building.id);
			node.SetActive(false);
			node.transform.position = building.position;
			foreach (var part in building.parts) {
				GameObject child = part.component == null ? new GameObject(part.name) : FromPrefab(part.name, part.component).gameObject;
				child.name = part.name;
				child.transform.SetParent(node.transform, false);
			}
			LevelBuildingGenerator generator = node.AddComponent<LevelBuildingGenerator>();
			generator.ProfileId = building.id;
			generator.ParentPrefab = ((Component)Resources.Load("Buildings/Static/" + building.id, building.controller)).gameObject;
			node.SetActive(true);
		}

		// The UI, the sound and the time of day come first, so their Starts run before the game's (its offline boot runs the intro at once).
		MenuManager menus = UnityEngine.Object.Instantiate(Resources.Load<MenuManager>("Prefabs/Main UI Canvas"));
		SoundManager sound = UnityEngine.Object.Instantiate(Resources.Load<SoundManager>("Prefabs/SoundManager"));
		FromPrefab(nameof(DayNightController), typeof(DayNightController));
		GameObject root = new GameObject("GameController");
		root.SetActive(false);
		GameController game = root.AddComponent<GameController>();
		game.UICamera = ui;
		game.MenuManager = menus;
		game.LevelTouchController = game.MenuManager.gameObject.GetComponent<LevelTouchController>();
		game.SoundManager = sound;
		root.SetActive(true);

		foreach (Type sceneObject in SceneObjects) {
			FromPrefab(sceneObject.Name, sceneObject);
		}
		return game;
	}

	/// <summary>A scene object of that component, from its prefab "Prefabs/name".</summary>
	static Component FromPrefab(string name, Type component)
	{
		return (Component)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/" + name, component));
	}

	/// <summary>Runs frames of the given length, at that pace in real time when online (the connection runs on the clock).</summary>
	public static void RunFrames(int count, float deltaTime = 1f / 30f)
	{
		for (int i = 0; i < count; i++) {
			FrameDriver.Step(deltaTime);
			if (GameController.Instance.Config.ServerEnabled) System.Threading.Thread.Sleep((int)(deltaTime * 1000));
		}
	}

	/// <summary>Quits as the engine does, so the game saves, and clears the scene.</summary>
	public static void Stop()
	{
		FrameDriver.SendApplicationQuit();
		FrameDriver.Reset();
	}
}

public static class Program
{
	/// <summary>
	/// dotnet run --project host [frames] [data folder] [server address]: boots the game, runs the frames (default 300),
	/// or until end of input when frames is "stdin", then quits. With a server address it plays online against it.
	/// </summary>
	public static int Main(string[] args)
	{
		string data = args.Length > 1 ? args[1] : Path.Combine(Directory.GetCurrentDirectory(), "hostdata");
		GameController game = GameHost.Boot(data);
		if (args.Length > 2) {
			game.Config.ServerEnabled = true;
			game.Config.ServerUrl = args[2];
		}
		if (args.Length > 0 && args[0] == "stdin") {
			while (Console.In.ReadLine() != null) {
				GameHost.RunFrames(30);
			}
		} else {
			GameHost.RunFrames(args.Length > 0 ? int.Parse(args[0]) : 300);
		}
		GameHost.Stop();
		Console.WriteLine(game.Config.ServerEnabled ? "Online: the server keeps the city" : "Saved to " + Path.Combine(data, SaveGameController.SaveGameFilename + ".sav"));
		return 0;
	}
}
