using System;
using System.IO;
using Xunit;

// The engine and the game keep process-wide state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the game the way the host does, in a fresh data folder.</summary>
public static class GameBoot
{
	/// <summary>A new data folder, as a new install has.</summary>
	public static string NewDataFolder()
	{
		return Path.Combine(Path.GetTempPath(), "garvolix-test-" + Guid.NewGuid().ToString("N"));
	}

	/// <summary>
	/// Each boot is a new start of the program: the game's event hub (a process-wide singleton) starts empty, so
	/// the handlers of an earlier boot's scene objects, destroyed since, are not called. So do the static events of
	/// the ships, planes and quests, which a menu left open by an earlier boot still hears, and the device id read once a run.
	/// </summary>
	public static void NewProcess()
	{
		typeof(Garvolix.Identifier).GetField("udid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, string.Empty);
		typeof(EventManager).GetField("em", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		typeof(ShipController).GetField("ShipArrived", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		typeof(OrderPlaneController).GetField("PlaneArrived", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		typeof(QuestManager).GetField("OnQuestsUpdated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>The start as the host runs it, before the player taps anything.</summary>
	public static GameController Start(string dataPath = null)
	{
		NewProcess();
		GameController game = GameHost.Boot(dataPath ?? NewDataFolder());
		GameHost.RunFrames(3);
		return game;
	}

	public static GameController NewCity(string dataPath = null)
	{
		GameController game = Start(dataPath);
		// A new player agrees to the start's legal notice and plays the level one tutorial.
		LegalNoticePopup notice = game.MenuManager.GetMenu<LegalNoticePopup>();
		if (notice != null) { notice.OnAgreeClicked(); GameHost.RunFrames(2); }
		if (game.GameState.TutorialState.CurrentTutorial == "Tutorial_Level1") PlayTutorial(game);
		return game;
	}

	/// <summary>Taps through the tutorial's dialogue, then taps the bakery its arrow points at and closes the bakery's menu.</summary>
	public static void PlayTutorial(GameController game)
	{
		TapThroughDialogue(game);
		TapTile(game, 24, 20);
		GameHost.RunFrames(20);
		game.MenuManager.GetMenu<BusinessContractsMenu>().ExitMenu();
		GameHost.RunFrames(2);
	}

	/// <summary>The player's taps on the dialogue on screen, until it ends.</summary>
	public static void TapThroughDialogue(GameController game)
	{
		for (int i = 0; i < 5 && game.MenuManager.CharacterLayer.DialogueInProgress; i++) { game.MenuManager.CharacterLayer.OnPointerDown(null); GameHost.RunFrames(2); }
	}

	/// <summary>The player's tap on a tile of the level, one finger on the screen there, through the level's tap handler.</summary>
	public static void TapTile(GameController game, float x, float y)
	{
		UnityEngine.EventSystems.PointerEventData tap = BuildingJobs.At(game, x, y);
		UnityEngine.Input.SetTouches(new UnityEngine.Touch { position = tap.position });
		game.LevelTouchController.TapHandler.OnTap(tap);
		UnityEngine.Input.SetTouches();
	}
}
