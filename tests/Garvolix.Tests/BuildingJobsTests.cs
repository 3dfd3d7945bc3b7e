/*
 * Plays a freshly booted city through its build menus the way a player's taps would, then checks
 * cash, gems, experience, level state and the grid. BuildingJobs holds the player steps the tests
 * share: booting, opening a category's menu, placing, long-tapping, and drawing or erasing roads,
 * with pointer events aimed at tile centres. Each step is followed by GameHost.RunFrames before
 * the next one reads TopMenu or the grid, and each test ends with GameHost.Stop.
 * BuildingJobsRulesTests uses the same steps to show that refused placements and land purchases
 * leave state untouched.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public static class BuildingJobs
{
	public static GameController Boot()
	{
		GameController game = GameBoot.NewCity();
		// The start's popups are closed as the player closes them.
		ProgressJobs.CloseMenus();
		return game;
	}

	public static ConstructionMenu OpenBuildMenu(GameController game, ConstructionMenuCategory category)
	{
		// The cast assumes the HUD is the main HUD menu. The category's button comes from its
		// construction panel, and pressing it is what opens the menu.
		HudMainMenu hud = (HudMainMenu)game.MenuManager.HudMenu;
		hud.OnBuildButtonClicked(hud.ConstructionPanel.GetButton(category));
		GameHost.RunFrames(2);
		// as gives null when the top menu is of another type. The road category opens a
		// RoadRelocationMenu, so DrawRoad and EraseRoad ignore this result and cast TopMenu
		// themselves.
		return game.MenuManager.TopMenu as ConstructionMenu;
	}

	public static T Building<T>(GameController game, int profileId) where T : LevelObjectController
	{
		// Last throws when no T has this profile id; when there are several, the last one in child
		// order is returned.
		return game.LevelController.GetComponentsInChildren<T>().Last(b => b.Profile.ProfileId == profileId);
	}

	/// <summary>Long-taps the building, as the player opens its relocation menu.</summary>
	public static T LongTap<T>(GameController game, int profileId) where T : BuildingController
	{
		T building = Building<T>(game, profileId);
		building.OnLongTap();
		GameHost.RunFrames(2);
		return building;
	}

	/// <summary>Builds from the menu at a grid tile, accepts and closes the menu.</summary>
	public static T Place<T>(GameController game, ConstructionMenuCategory category, int profileId, int x, int y) where T : BuildingController
	{
		ConstructionMenu menu = OpenBuildMenu(game, category);
		menu.DropBuildingOnPosition(profileId, game.LevelController.Grid.GetPosition(new Vector2(x, y)));
		GameHost.RunFrames(2);
		menu.OnAcceptConstructionClicked();
		GameHost.RunFrames(2);
		menu.ExitMenu();
		GameHost.RunFrames(2);
		// The result is read back from the grid tile, so it is null when nothing was placed or
		// when the tile holds another type; the short-cash rules test relies on this.
		return game.LevelController.Grid.GetLevelObjectOnGridPosition(new Vector2(x, y)) as T;
	}

	/// <summary>Taps the road menu's start tile, drags to the end tile and accepts.</summary>
	public static void DrawRoad(GameController game, Vector2 from, Vector2 to)
	{
		OpenBuildMenu(game, ConstructionMenuCategory.Road);
		RoadConstructionManager manager = ((RoadRelocationMenu)game.MenuManager.TopMenu).Manager;
		// The sequence is a tap on the start tile, then press, drag and release from the start
		// tile to the end tile. Each event also moves Input.mousePosition through At.
		manager.OnTap(At(game, from.x, from.y));
		manager.OnPointerDown(At(game, from.x, from.y));
		manager.OnDrag(At(game, to.x, to.y));
		manager.OnPointerUp(At(game, to.x, to.y));
		GameHost.RunFrames(2);
		manager.AcceptAndExit();
		GameHost.RunFrames(2);
	}

	/// <summary>Switches the road menu to erasing, taps the tile and accepts.</summary>
	public static void EraseRoad(GameController game, float x, float y)
	{
		OpenBuildMenu(game, ConstructionMenuCategory.Road);
		RoadRelocationMenu menu = (RoadRelocationMenu)game.MenuManager.TopMenu;
		// Erase mode is switched on before the tap, so the tap removes the road on the tile
		// instead of starting one.
		menu.OnEraseModeSwitch();
		menu.Manager.OnTap(At(game, x, y));
		menu.Manager.AcceptAndExit();
		GameHost.RunFrames(2);
	}

	/// <summary>A pointer event at the screen point over the middle of a grid tile.</summary>
	public static PointerEventData At(GameController game, float x, float y)
	{
		// Adding 0.5 aims at the tile's middle: tile (14, 15) becomes grid point (14.5, 15.5),
		// which the main camera projects to a screen point.
		Vector3 screen = Camera.main.WorldToScreenPoint(game.LevelController.Grid.GetPosition(new Vector2(x + 0.5f, y + 0.5f)));
		// The mouse position is set as well, so code that reads Input.mousePosition rather than
		// the event sees the same point.
		Input.mousePosition = screen;
		return new PointerEventData(EventSystem.current) { position = screen };
	}
}

public class BuildingJobsTests
{
	[Fact]
	public void BuildsSpeedsUpAndCollectsABakery()
	{
		GameController game = BuildingJobs.Boot();
		PlayerState player = game.GameState.PlayerState;
		// These are snapshots taken before building, so the asserts check changes rather than
		// fixed totals.
		int cash = player.Cash, gems = player.Gems, xp = player.Experience;
		int count = game.GameState.LevelState.AmountOfBuildingsWithBaseProfileId(11001);

		BusinessBuildingController bakery = BuildingJobs.Place<BusinessBuildingController>(game, ConstructionMenuCategory.Production, 11001, 30, 30);
		// Building bakery profile 11001 costs 200 cash.
		Assert.Equal(cash - 200, player.Cash);
		Assert.Equal(count + 1, game.GameState.LevelState.AmountOfBuildingsWithBaseProfileId(11001));
		Assert.Equal(ConstructionState.ConstructionPhase.Started, bakery.State.Construction.Phase);

		// The under-construction billboard's speed-up pays in gems, and 30 frames pass before the
		// phase is read.
		bakery.GetBillboard<UnderConstructionBillboard>().OnSpeedupButtonClicked();
		GameHost.RunFrames(30);
		Assert.True(player.Gems < gems);
		Assert.Equal(ConstructionState.ConstructionPhase.Ended, bakery.State.Construction.Phase);
		bakery.OnTap();
		GameHost.RunFrames(2);
		// Collecting may either clear the construction state or mark it Collected; both pass, and
		// either way it gives 20 experience.
		Assert.True(bakery.State.Construction == null || bakery.State.Construction.Phase == ConstructionState.ConstructionPhase.Collected);
		Assert.Equal(xp + 20, player.Experience);
		GameHost.Stop();
	}

	[Fact]
	public void MovesAHouse()
	{
		GameController game = BuildingJobs.Boot();
		ResidentialBuildingController house = BuildingJobs.LongTap<ResidentialBuildingController>(game, 10001);
		Assert.IsType<BuildingRelocationMenu>(game.MenuManager.TopMenu);
		// The tap goes through the level's tap handler at tile (31, 31) while the relocation menu
		// is open. The move only lands after the edit billboard's accept.
		LevelTouchController.Instance.TapHandler.OnTap(BuildingJobs.At(game, 31, 31));
		GameHost.RunFrames(2);
		// Single throws unless exactly one EditBillboard is under the menu manager.
		game.MenuManager.GetComponentsInChildren<EditBillboard>().Single().OnAcceptClicked();
		GameHost.RunFrames(2);
		Assert.Equal(new Vector2(31, 31), house.State.PositionOnGrid);
		Assert.Equal(house.State.PositionOnGrid, game.GameState.LevelState.GetLevelObject(house.State.ObjectId).PositionOnGrid);
		Assert.Same(house, game.LevelController.Grid.GetLevelObjectOnGridPosition(house.State.PositionOnGrid));
		GameHost.Stop();
	}

	[Fact]
	public void StoresABakeryAndPlacesItBackFree()
	{
		GameController game = BuildingJobs.Boot();
		long objectId = BuildingJobs.LongTap<BusinessBuildingController>(game, 11001).State.ObjectId;
		((BuildingRelocationMenu)game.MenuManager.TopMenu).Confirm();
		GameHost.RunFrames(2);
		Assert.Null(game.GameState.LevelState.GetLevelObject(objectId));
		Assert.True(game.GameState.LevelState.ExistsInStorage(11001));

		int cash = game.GameState.PlayerState.Cash;
		BuildingJobs.Place<BusinessBuildingController>(game, ConstructionMenuCategory.Production, 11001, 30, 30);
		// Placing the stored bakery costs no cash, takes it out of storage and brings back the
		// same object id.
		Assert.Equal(cash, game.GameState.PlayerState.Cash);
		Assert.False(game.GameState.LevelState.ExistsInStorage(11001));
		Assert.NotNull(game.GameState.LevelState.GetLevelObject(objectId));
		GameHost.Stop();
	}

	[Fact]
	public void DemolishesAHouse()
	{
		GameController game = BuildingJobs.Boot();
		ResidentialBuildingController house = BuildingJobs.LongTap<ResidentialBuildingController>(game, 10001);
		((BuildingRelocationMenu)game.MenuManager.TopMenu).Confirm();
		GameHost.RunFrames(2);
		// The same confirm on the house removes it with no storage entry. Tile (16, 20) is the
		// house's tile, which the rules test below uses again.
		Assert.Null(game.GameState.LevelState.GetLevelObject(house.State.ObjectId));
		Assert.False(game.GameState.LevelState.ExistsInStorage(10001));
		Assert.Null(game.LevelController.Grid.GetLevelObjectOnGridPosition(new Vector2(16, 20)));
		GameHost.Stop();
	}

	[Fact]
	public void PowerFollowsTheRoadFromTheSource()
	{
		GameController game = BuildingJobs.Boot();
		ResidentialBuildingController house = BuildingJobs.Building<ResidentialBuildingController>(game, 10001);
		Assert.True(house.State.IsPowered);

		// Erasing the road at (14, 15) cuts the house's power. The new road from (14, 14) to (14,
		// 16) covers that tile again.
		BuildingJobs.EraseRoad(game, 14, 15);
		Assert.False(house.State.IsPowered);

		BuildingJobs.DrawRoad(game, new Vector2(14, 14), new Vector2(14, 16));
		Assert.True(house.State.IsPowered);
		GameHost.Stop();
	}

	[Fact]
	public void DrawsARoadAndErasesIt()
	{
		GameController game = BuildingJobs.Boot();
		int roads = game.GameState.LevelState.GetAllLevelObjectsWithType<RoadState>().Count;
		BuildingJobs.DrawRoad(game, new Vector2(27, 19), new Vector2(30, 19));
		// The drag over tiles 27 to 30 on row 19 adds three road states, and the end tile then
		// holds a RoadController.
		Assert.Equal(roads + 3, game.GameState.LevelState.GetAllLevelObjectsWithType<RoadState>().Count);
		Assert.IsType<RoadController>(game.LevelController.Grid.GetLevelObjectOnGridPosition(new Vector2(30, 19)));

		BuildingJobs.EraseRoad(game, 30, 19);
		// Erasing the end tile removes one road state and empties the tile.
		Assert.Equal(roads + 2, game.GameState.LevelState.GetAllLevelObjectsWithType<RoadState>().Count);
		Assert.Null(game.LevelController.Grid.GetLevelObjectOnGridPosition(new Vector2(30, 19)));
		GameHost.Stop();
	}

	[Fact]
	public void ExpandsTheLand()
	{
		GameController game = BuildingJobs.Boot();
		// Expansion is unlocked first; while it is locked the tap opens no menu, as
		// LandIsRefusedWhileLockedOrUnaffordable shows.
		game.StateManager.SetFeatureLockState(Feature.Expansion, true, true);
		int cash = game.GameState.PlayerState.Cash, gems = game.GameState.PlayerState.Gems;
		ExtensionController extension = BuildingJobs.Building<ExtensionController>(game, 911001);
		extension.OnTap();
		GameHost.RunFrames(2);
		ExtensionMenu menu = (ExtensionMenu)game.MenuManager.TopMenu;
		// The land asks for a brick too: the player buys the missing one with gems on its cell.
		menu.GetComponentsInChildren<ObjectMap>().Single().Get<UnityEngine.UI.Button>("Gems Button").onClick.Invoke();
		GameHost.RunFrames(2);
		// The brick costs 5 gems. Expanding then takes 500 cash and leaves none of collectible
		// 50001, and extension 911001 moves from the grid's extensions to the unlocked list.
		Assert.Equal(gems - 5, game.GameState.PlayerState.Gems);
		menu.OnExpandClicked();
		GameHost.RunFrames(2);
		Assert.Equal(cash - 500, game.GameState.PlayerState.Cash);
		Assert.Equal(0, game.GameState.CityState.GetCollectibleAmount(50001));
		Assert.Contains(game.GameState.LevelState.UnlockedExtensions, e => e.ProfileId == 911001);
		Assert.DoesNotContain(game.LevelController.Grid.Extensions, e => e.Profile.ProfileId == 911001);
		GameHost.Stop();
	}
}

public class BuildingJobsRulesTests
{
	[Fact]
	public void AnOccupiedSpotOrShortCashPlacesNothing()
	{
		GameController game = BuildingJobs.Boot();
		PlayerState player = game.GameState.PlayerState;
		int count = game.GameState.LevelState.AmountOfBuildingsWithBaseProfileId(11001);
		// On the house: the position is not legal and accepting does nothing.
		ConstructionMenu menu = BuildingJobs.OpenBuildMenu(game, ConstructionMenuCategory.Production);
		menu.DropBuildingOnPosition(11001, game.LevelController.Grid.GetPosition(new Vector2(16, 20)));
		GameHost.RunFrames(2);
		// Unlike Place, no frames run between accept and exit here.
		menu.OnAcceptConstructionClicked();
		menu.ExitMenu();
		GameHost.RunFrames(2);
		Assert.Equal(count, game.GameState.LevelState.AmountOfBuildingsWithBaseProfileId(11001));

		// Take leaves exactly 150: cash minus (cash − 150). That is below the bakery's 200.
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(player.Cash - 150));
		BuildingJobs.Place<BusinessBuildingController>(game, ConstructionMenuCategory.Production, 11001, 30, 30);
		// Nothing is charged and tile (30, 30) stays empty, so Place returned null.
		Assert.Equal(150, player.Cash);
		Assert.Equal(count, game.GameState.LevelState.AmountOfBuildingsWithBaseProfileId(11001));
		Assert.Null(game.LevelController.Grid.GetLevelObjectOnGridPosition(new Vector2(30, 30)));
		GameHost.Stop();
	}

	[Fact]
	public void LandIsRefusedWhileLockedOrUnaffordable()
	{
		GameController game = BuildingJobs.Boot();
		ExtensionController extension = BuildingJobs.Building<ExtensionController>(game, 911001);
		extension.OnTap();
		GameHost.RunFrames(2);
		// With Expansion still locked, the tap opens no menu.
		Assert.Null(game.MenuManager.TopMenu);

		game.StateManager.SetFeatureLockState(Feature.Expansion, true, true);
		// This leaves 100 cash, below the 500 an expansion takes in ExpandsTheLand.
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(game.GameState.PlayerState.Cash - 100));
		extension.OnTap();
		GameHost.RunFrames(2);
		((ExtensionMenu)game.MenuManager.TopMenu).OnExpandClicked();
		GameHost.RunFrames(2);
		// The refused expand charges nothing and unlocks no extension.
		Assert.Equal(100, game.GameState.PlayerState.Cash);
		Assert.Empty(game.GameState.LevelState.UnlockedExtensions);
		GameHost.Stop();
	}
}
