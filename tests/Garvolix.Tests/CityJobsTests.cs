/*
 * Plays a new city through upgrades, tax collection, periodic rewards, the city status and
 * renaming, then checks cash, tourists, residents and names in the game state. Shared helpers boot
 * the city through BuildingJobs, place and collect a building, and level the player up to reach
 * the house's upgrade menu. Game time moves by StateManager.ChangeTime and frames by
 * GameHost.RunFrames. Several tests call GameBoot.NewCity directly, without the popup closing that
 * Boot does. Features are switched with SetFeatureLockState so that one call can be shown refused
 * and then accepted.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Upgrades, taxes, periodic rewards, city status and city name.</summary>
public class CityJobsTests
{
	static T Find<T>(GameController game) where T : Component
	{
		// Single throws unless the level holds exactly one T, so Find is used only for buildings
		// the new city has once.
		return game.LevelController.GetComponentsInChildren<T>().Single();
	}

	/// <summary>Builds from the construction menu in a new city, just below the powered road, and collects the finished construction.</summary>
	static T Build<T>(ConstructionMenuCategory category, int profileId, out GameController game) where T : BuildingController
	{
		game = BuildingJobs.Boot();
		// The row is worked out from 19 minus the building's size along y: a size of 3 places it
		// at row 16.
		int y = 19 - (int)GameProfile.Instance.GetProfile<BuildingProfile>(profileId).SizeOnGrid.y;
		T building = BuildingJobs.Place<T>(game, category, profileId, 20, y);
		// Game time jumps 61 and frames run, so the tap below can collect the finished
		// construction.
		game.StateManager.ChangeTime(61);
		GameHost.RunFrames(3);
		building.OnTap();
		GameHost.RunFrames(30);
		// This closes what the collection opened, so the tests then read their own menus from
		// TopMenu.
		ProgressJobs.CloseMenus();
		return building;
	}

	/// <summary>Houses become upgradeable at level 2: the player taps the house's upgradeable billboard.</summary>
	static ResidentialUpgradeMenu OpenHouseUpgrade(GameController game)
	{
		ProgressJobs.LevelUp(game);
		GameHost.RunFrames(20, 1f);
		ProgressJobs.CloseMenus();
		Find<ResidentialBuildingController>(game).GetBillboard<UpgradeableBillboard>().OnClick();
		GameHost.RunFrames(40);
		// The cast throws if anything but the upgrade menu is on top after the 40 frames.
		return (ResidentialUpgradeMenu)game.MenuManager.TopMenu;
	}

	[Fact]
	public void UpgradingTheHouseRaisesPopulationAndTheCityStatus()
	{
		GameController game = GameBoot.NewCity();
		ResidentialBuildingController house = Find<ResidentialBuildingController>(game);
		// The new city starts at status 63000; the upgrade takes it to 63001.
		Assert.Equal(63000, game.GameState.CityState.CityStatus.ProfileId);

		ResidentialUpgradeMenu menu = OpenHouseUpgrade(game);
		int cash = game.GameState.PlayerState.Cash;
		menu.OnUpgradeClicked();
		// The house upgrade costs 300 and starts a ShapeConstructionState.
		Assert.Equal(cash - 300, game.GameState.PlayerState.Cash);
		Assert.IsType<ShapeConstructionState>(house.State.Construction);

		game.StateManager.ChangeTime(61);
		GameHost.RunFrames(3);
		house.OnTap();
		GameHost.RunFrames(30);
		Assert.Equal(912001, house.State.ProfileId);
		// Residents go from 10 to 30, past the 20 that the status menu shows as 10/20, so the
		// status rises and its popup is on top.
		Assert.Equal(30, game.GameState.CityState.Residents);
		Assert.Equal(63001, game.GameState.CityState.CityStatus.ProfileId);
		Assert.IsType<CityStatusPopup>(game.MenuManager.TopMenu);
		GameHost.Stop();
	}

	[Fact]
	public void AnUpgradeIsRefusedWhenCashIsShort()
	{
		GameController game = GameBoot.NewCity();
		ResidentialUpgradeMenu menu = OpenHouseUpgrade(game);
		// This leaves 100 cash, under the 300 the upgrade costs; nothing is charged and no
		// construction starts.
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(game.GameState.PlayerState.Cash - 100));
		menu.OnUpgradeClicked();
		Assert.Null(Find<ResidentialBuildingController>(game).State.Construction);
		Assert.Equal(100, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}

	[Fact]
	public void TheBusinessUpgradePopupUpgradesTheBakeryOnceBusinessUpgradesUnlock()
	{
		GameController game = GameBoot.NewCity();
		BusinessBuildingController bakery = Find<BusinessBuildingController>(game);
		game.MenuManager.ShowMenu(BusinessContractsMenu.Create(bakery));
		GameHost.RunFrames(40);
		BusinessContractsMenu menu = (BusinessContractsMenu)game.MenuManager.TopMenu;
		foreach (bool unlocked in new[] { false, true }) {
			// Business upgrades unlock at level 2.
			game.StateManager.SetFeatureLockState(Feature.BusinessUpgrade, unlocked);
			menu.OnUpgradeButtonClicked();
			GameHost.RunFrames(3);
			((BusinessUpgradePopup)game.MenuManager.TopMenu).OnUpgradeClicked();
			GameHost.RunFrames(3);
			// The locked pass runs first and keeps 5000. Once unlocked, the upgrade takes 400,
			// giving 4600, and leaves an EmptyConstructionState.
			Assert.Equal(unlocked ? 4600 : 5000, game.GameState.PlayerState.Cash);
		}
		Assert.IsType<EmptyConstructionState>(bakery.State.Construction);
		GameHost.Stop();
	}

	[Fact]
	public void ALandmarksTouristsPayTaxCollectedByTheTaxesPopup()
	{
		LandmarkBuildingController landmark = Build<LandmarkBuildingController>(ConstructionMenuCategory.Decorations, 911104, out GameController game);
		landmark.GetBillboard<RewardBillboard>().OnCollectClicked();
		// Collecting landmark 911104's reward brings 10 tourists.
		Assert.Equal(10, game.GameState.CityState.Tourists);
		CollectTaxesPopup popup = CollectTaxesPopup.Create();
		game.MenuManager.ShowMenu(popup);
		GameHost.RunFrames(3);
		int cash = game.GameState.PlayerState.Cash;
		popup.Button_Collect();
		// A day's tax: 5 for 10 residents and 5 for 10 tourists.
		Assert.Equal(cash + 10, game.GameState.PlayerState.Cash);
		// After collecting, the tourist tax is no longer collectable.
		Assert.False(game.GameState.CityState.IsTouristTaxCollectable);
		GameHost.Stop();
	}

	[Fact]
	public void TappingTheSeaResortCollectsTheTouristTaxOnceResortsUnlock()
	{
		GameController game = GameBoot.NewCity();
		StaticTouristResortController resort = Find<StaticTouristResortController>(game);
		game.StateManager.TransactionManager.Give(ResourceDictionary.Create(tourists: 20));
		resort.OnTap();
		// While resorts are locked the tap collects nothing, so cash stays at the starting 5000.
		Assert.Equal(5000, game.GameState.PlayerState.Cash);

		// Resorts unlock at level 4; then a day's tax for 20 tourists is 10.
		game.StateManager.SetFeatureLockState(Feature.TouristResorts, true);
		resort.OnTap();
		Assert.Equal(5010, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}

	[Fact]
	public void TheCityButtonOpensTheStatusMenu()
	{
		GameController game = GameBoot.NewCity();
		((HudMainMenu)game.MenuManager.HudMenu).OnCityButtonClicked();
		GameHost.RunFrames(3);
		// The menu lists the next status's requirement: 10 of 20 residents.
		CityStatusMenu menu = Assert.IsType<CityStatusMenu>(game.MenuManager.TopMenu);
		// The true argument includes inactive Text components in the search.
		Assert.Contains(menu.GetComponentsInChildren<Text>(true), t => t.text == "10/20");
		GameHost.Stop();
	}

	[Fact]
	public void TappingTheCityHallCollectsTheTaxAsItAccrues()
	{
		GameController game = GameBoot.NewCity();
		CityHallBuildingController hall = Find<CityHallBuildingController>(game);
		hall.OnTap();
		// A full day's tax for 10 residents (500 per 1000); until more accrues a tap opens the menu.
		Assert.Equal(5005, game.GameState.PlayerState.Cash);
		hall.OnTap();
		GameHost.RunFrames(3);
		Assert.IsType<CityHallMenu>(game.MenuManager.TopMenu);

		// Half a day later half the tax has accrued.
		game.StateManager.ChangeTime(43200);
		hall.OnTap();
		// Half of 5 is 2.5, and cash rises by 2, from 5005 to 5007.
		Assert.Equal(5007, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}

	[Fact]
	public void TheCityNamePopupRenamesTheCity()
	{
		GameController game = GameBoot.NewCity();
		CityNamePopup popup = CityNamePopup.Create();
		game.MenuManager.ShowMenu(popup);
		GameHost.RunFrames(3);
		popup.GetComponentInChildren<InputField>().text = "  Springfield ";
		popup.ButtonPressed_ConfirmName();
		// Leading and trailing spaces are trimmed before the name is stored.
		Assert.Equal("Springfield", game.GameState.CityState.CityName);
		GameHost.Stop();
	}

	[Fact]
	public void TheCityHallRefusesNamesOutsideTheLimitsOrWithoutLatinLettersThenRenames()
	{
		GameController game = GameBoot.NewCity();
		game.MenuManager.ShowMenu(CityHallMenu.Create());
		GameHost.RunFrames(3);
		CityHallMenu menu = (CityHallMenu)game.MenuManager.TopMenu;
		InputField field = menu.GetComponentInChildren<InputField>();
		foreach (string name in new[] { "", "abc", "12345", "Città" }) {
			field.text = name;
			menu.OnNewNameEntered();
			// Each of the four names is refused, and the city keeps the name New City.
			Assert.Equal("New City", game.GameState.CityState.CityName);
		}
		// After a refusal the field shows the current name again.
		Assert.Equal("New City", field.text);
		// The field cuts what is typed at 15 characters; the state refuses a longer name too.
		string error = null;
		// ChangeCityName gets null as its second argument and reports its error through the third,
		// which is caught in error; the name has 20 characters.
		game.StateManager.ChangeCityName("A city name too long", null, message => error = message);
		Assert.Equal("Please use between 4 and 15 characters!", error);
		field.text = "Old Town 2";
		menu.OnNewNameEntered();
		// Old Town 2 has 10 characters, with a digit and a space, and is accepted.
		Assert.Equal("Old Town 2", game.GameState.CityState.CityName);
		GameHost.Stop();
	}

	[Fact]
	public void ABusinessDecorationPaysItsPeriodicRewardOncePerPeriod()
	{
		BusinessDecoBuildingController deco = Build<BusinessDecoBuildingController>(ConstructionMenuCategory.Production, 912010, out GameController game);
		int cash = game.GameState.PlayerState.Cash;
		deco.GetBillboard<RewardBillboard>().OnCollectClicked();
		// Decoration 912010 pays 50 cash a period, and its billboard is gone once collected.
		Assert.Equal(cash + 50, game.GameState.PlayerState.Cash);
		Assert.Null(deco.GetBillboard<RewardBillboard>());

		// The billboard comes back when the period has passed.
		game.StateManager.ChangeTime(3601);
		GameHost.RunFrames(2, 3602f);
		deco.GetBillboard<RewardBillboard>().OnCollectClicked();
		// The second collection pays another 50, reaching cash + 100.
		Assert.Equal(cash + 100, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}

	[Fact]
	public void ACelebrityBuildingBringsItsPeriodicTourists()
	{
		CelebrityBuildingController villa = Build<CelebrityBuildingController>(ConstructionMenuCategory.Residential, 912012, out GameController game);
		// Villa 912012 gets resident character 914700.
		Assert.Equal(914700, villa.State.ResidentCharacterId);
		// The tap that collected the construction opened the villa's popup; with the tourists waiting it stays open.
		Assert.NotNull(villa.GetBillboard<BuildingPopup>());
		villa.GetBillboard<RewardBillboard>().OnCollectClicked();
		// Its periodic reward brings 15 tourists.
		Assert.Equal(15, game.GameState.CityState.Tourists);
		GameHost.Stop();
	}

	[Fact]
	public void ALandmarksTouristsAreRefusedAtTheTouristLimit()
	{
		LandmarkBuildingController landmark = Build<LandmarkBuildingController>(ConstructionMenuCategory.Decorations, 912011, out GameController game);
		game.StateManager.TransactionManager.Give(ResourceDictionary.Create(tourists: 100));
		landmark.GetBillboard<RewardBillboard>().OnCollectClicked();
		// With 100 tourists given, the collect adds none and the billboard stays, so the reward is
		// still waiting.
		Assert.Equal(100, game.GameState.CityState.Tourists);
		Assert.NotNull(landmark.GetBillboard<RewardBillboard>());
		GameHost.Stop();
	}

	[Fact]
	public void TheTouristResortMenuUpgradesTheResortOnceTheTouristCapUnlocks()
	{
		TouristResortBuildingController resort = Build<TouristResortBuildingController>(ConstructionMenuCategory.City, 912030, out GameController game);
		// Before the tourist cap unlocks (level 4) the finished resort can't be collected. No level is asked of it, so
		// a tap tells the player to play more.
		Assert.NotNull(resort.State.Construction);
		resort.OnTap();
		// The message is the last floating text billboard under the menu manager; its private
		// label field is read through ContractJobsTests.Field.
		FloatingTextBillboard message = game.MenuManager.GetComponentsInChildren<FloatingTextBillboard>().Last();
		Assert.Equal("Play more to open this building!", ContractJobsTests.Field<Text>(message, "label").text);
		game.StateManager.SetFeatureLockState(Feature.TouristCap, true);
		// After TouristCap is unlocked, two taps with frames between them lead to the resort menu
		// on top.
		resort.OnTap();
		GameHost.RunFrames(30);
		int cash = game.GameState.PlayerState.Cash;
		resort.OnTap();
		GameHost.RunFrames(40);
		((TouristResortMenu)game.MenuManager.TopMenu).OnUpgradeClicked();
		// The resort upgrade costs 500.
		Assert.Equal(cash - 500, game.GameState.PlayerState.Cash);

		game.StateManager.ChangeTime(61);
		GameHost.RunFrames(3);
		resort.OnTap();
		// Collecting the finished upgrade sets the tourist limit to 150.
		Assert.Equal(150, game.GameState.CityState.TouristLimit);
		GameHost.Stop();
	}

	/// <summary>A venue built from the menu, after an airport order has flown when asked.</summary>
	static CelebrityVenueBuildingController Venue(bool orderFlown, out GameController game)
	{
		CelebrityVenueBuildingController venue = Build<CelebrityVenueBuildingController>(ConstructionMenuCategory.City, 912032, out game);
		if (orderFlown) {
			game.StateManager.SetFeatureLockState(Feature.AirportRequests, true);
			AirportConstructionBillboard.Create(game.LevelController.Grid.GetFirstLevelObjectWithType<AirportBuildingController>()).OnTap();
			// The first airport order's cost is given beforehand, so the take-off can be paid.
			game.StateManager.TransactionManager.Give(game.GameState.TasksState.Airport.Orders[0].Cost);
			AirportMenu menu = TradeJobsTests.Show(AirportMenu.Create());
			menu.Button_TakeOff();
			menu.ExitMenu();
			GameHost.RunFrames(2);
			Assert.Equal(1, game.GameState.TasksState.Airport.TotalOrdersCompleted);
		}
		return venue;
	}

	[Fact]
	public void AVenueBringsTouristsAndItsMenuUpgradesItAfterACompletedEvent()
	{
		CelebrityVenueBuildingController venue = Venue(true, out GameController game);
		venue.GetBillboard<RewardBillboard>().OnCollectClicked();
		// The venue's first reward brings 10 tourists.
		Assert.Equal(10, game.GameState.CityState.Tourists);

		venue.OnTap();
		GameHost.RunFrames(3);
		int cash = game.GameState.PlayerState.Cash;
		((VenueMenu)game.MenuManager.TopMenu).Button_UpgradeClicked();
		// The upgrade costs 500 and leaves an EmptyConstructionState.
		Assert.Equal(cash - 500, game.GameState.PlayerState.Cash);
		Assert.IsType<EmptyConstructionState>(venue.State.Construction);

		// At its final level the venue's tourists follow the completed events: 11 for one.
		game.StateManager.ChangeTime(86401);
		GameHost.RunFrames(3);
		venue.OnTap();
		GameHost.RunFrames(3, 1f);
		venue.GetBillboard<RewardBillboard>().OnCollectClicked();
		// 86401 is one second over a day; the next reward adds 11, from 10 to 21.
		Assert.Equal(21, game.GameState.CityState.Tourists);
		GameHost.Stop();
	}

	[Fact]
	public void AVenueUpgradeIsRefusedBeforeEnoughEvents()
	{
		CelebrityVenueBuildingController venue = Venue(false, out GameController game);
		int cash = game.GameState.PlayerState.Cash;
		venue.OnTap();
		GameHost.RunFrames(3);
		((VenueMenu)game.MenuManager.TopMenu).Button_UpgradeClicked();
		// Without the flown order the upgrade charges nothing and starts no construction.
		Assert.Equal(cash, game.GameState.PlayerState.Cash);
		Assert.Null(venue.State.Construction);
		GameHost.Stop();
	}
}
