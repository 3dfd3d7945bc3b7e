/*
 * Boots a new city offline and checks the starting player level, storage level, HUD, three static
 * level objects and a city hall. The save path is read before GameHost.Stop, and the save file
 * must exist once the game has stopped.
 */
using System.IO;
using Xunit;

public class StartTests
{
	[Fact]
	public void BootsANewCityOfflineAndSavesOnQuit()
	{
		GameController game = GameBoot.NewCity();

		Assert.True(game.GameLoaded);
		Assert.IsType<ELVIVEX.OfflineGameBridge>(game.ELVIVEXGameBridge);
		Assert.Equal(1, game.GameState.PlayerState.Level);
		Assert.Equal(62000, game.GameState.CityState.StorageLevel.ProfileId);
		Assert.NotNull(game.MenuManager.HudMenu);
		foreach (int staticId in new[] { 15003, 15004, 15008 }) {
			Assert.Contains(game.LevelController.GetComponentsInChildren<LevelObjectController>(), o => o.Profile.ProfileId == staticId);
		}
		Assert.Contains(game.LevelController.GetComponentsInChildren<LevelObjectController>(), o => o is CityHallBuildingController);

		string save = SaveGameController.GetSaveGameFullPath(SaveGameController.SaveGameFilename);
		GameHost.Stop();
		Assert.True(File.Exists(save));
	}
}
