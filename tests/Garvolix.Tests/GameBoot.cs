using System;
using System.IO;
using Xunit;

// The engine and the game keep process-wide state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the game the way the host does, in a fresh data folder.</summary>
public static class GameBoot
{
	public static GameController NewCity(string dataPath = null)
	{
		dataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "garvolix-test-" + Guid.NewGuid().ToString("N"));
		// Each boot is a new start of the program: the game's event hub (a process-wide singleton) starts empty, so
		// the handlers of an earlier boot's scene objects, destroyed since, are not called.
		typeof(EventManager).GetField("em", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		// So do the static events of the ships and planes, which a menu left open by an earlier boot still hears.
		typeof(ShipController).GetField("ShipArrived", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		typeof(OrderPlaneController).GetField("PlaneArrived", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
		GameController game = GameHost.Boot(dataPath);
		GameHost.RunFrames(3);
		return game;
	}
}
