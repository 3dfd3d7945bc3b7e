using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Upgrades, taxes, periodic rewards, city status and city name (jobs A3, A7, A25, A27).</summary>
public class CityJobsTests
{
	static T Find<T>(GameController game) where T : Component
	{
		return game.LevelController.GetComponentsInChildren<T>().Single();
	}

	/// <summary>Boots a city whose save is the default one with one more building.</summary>
	static GameController CityWith(string stateClass, int profileId, string tasksStateJson = "{}")
	{
		string building = $"\"20000\": {{ \"CLASS\": \"{stateClass}\", \"objectId\": 20000, \"profileId\": {profileId}, "
			+ $"\"passedUpgrades\": [{profileId}], \"positionOnGrid\": {{ \"x\": 30, \"y\": 20 }}, \"isPowered\": true }},";
		string dataPath = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "garvolix-test-" + Guid.NewGuid().ToString("N"))).FullName;
		string save = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Config", "DefaultSave.json"))
			.Replace("\"levelObjects\": {", "\"levelObjects\": {" + building).Replace("\"tasksState\": {}", "\"tasksState\": " + tasksStateJson);
		File.WriteAllText(Path.Combine(dataPath, SaveGameController.SaveGameFilename + ".sav"), save);
		return GameBoot.NewCity(dataPath);
	}

	static ResidentialUpgradeMenu OpenHouseUpgrade(GameController game)
	{
		ResidentialUpgradeMenu menu = ResidentialUpgradeMenu.Create(Find<ResidentialBuildingController>(game));
		game.MenuManager.ShowMenu(menu);
		GameHost.RunFrames(40);
		return menu;
	}

	[Fact]
	public void UpgradingTheHouseRaisesPopulationAndTheCityStatus()
	{
		GameController game = GameBoot.NewCity();
		ResidentialBuildingController house = Find<ResidentialBuildingController>(game);
		Assert.Equal(63000, game.GameState.CityState.CityStatus.ProfileId);

		OpenHouseUpgrade(game).OnUpgradeClicked();
		Assert.Equal(4700, game.GameState.PlayerState.Cash);
		Assert.IsType<ShapeConstructionState>(house.State.Construction);

		game.StateManager.ChangeTime(61);
		GameHost.RunFrames(3);
		house.OnTap();
		GameHost.RunFrames(30);
		Assert.Equal(912001, house.State.ProfileId);
		Assert.Equal(30, game.GameState.CityState.Residents);
		Assert.Equal(63001, game.GameState.CityState.CityStatus.ProfileId);
		Assert.IsType<CityStatusPopup>(game.MenuManager.TopMenu);
		GameHost.Stop();
	}

	[Fact]
	public void AnUpgradeIsRefusedWhenCashIsShort()
	{
		GameController game = GameBoot.NewCity();
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(4900));
		OpenHouseUpgrade(game).OnUpgradeClicked();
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
			Assert.Equal(unlocked ? 4600 : 5000, game.GameState.PlayerState.Cash);
		}
		Assert.IsType<EmptyConstructionState>(bakery.State.Construction);
		GameHost.Stop();
	}

	[Fact]
	public void ALandmarksTouristsPayTaxCollectedByTheTaxesPopup()
	{
		LandmarkBuildingController landmark = Landmark(out GameController game);
		landmark.GetBillboard<RewardBillboard>().OnCollectClicked();
		Assert.Equal(20, game.GameState.CityState.Tourists);
		CollectTaxesPopup popup = CollectTaxesPopup.Create();
		game.MenuManager.ShowMenu(popup);
		GameHost.RunFrames(3);
		popup.Button_Collect();
		// A day's tax: 5 for 10 residents and 10 for 20 tourists.
		Assert.Equal(5015, game.GameState.PlayerState.Cash);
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
			Assert.Equal("New City", game.GameState.CityState.CityName);
		}
		Assert.Equal("New City", field.text);
		// The field cuts what is typed at 15 characters; the state refuses a longer name too.
		string error = null;
		game.StateManager.ChangeCityName("A city name too long", null, message => error = message);
		Assert.Equal("Please use between 4 and 15 characters!", error);
		field.text = "Old Town 2";
		menu.OnNewNameEntered();
		Assert.Equal("Old Town 2", game.GameState.CityState.CityName);
		GameHost.Stop();
	}

	[Fact]
	public void ABusinessDecorationPaysItsPeriodicRewardOncePerPeriod()
	{
		GameController game = CityWith("BusinessDecoBuildingState", 912010);
		BusinessDecoBuildingController deco = Find<BusinessDecoBuildingController>(game);
		deco.GetBillboard<RewardBillboard>().OnCollectClicked();
		Assert.Equal(5050, game.GameState.PlayerState.Cash);
		Assert.Null(deco.GetBillboard<RewardBillboard>());

		// The billboard comes back when the period has passed.
		game.StateManager.ChangeTime(3601);
		GameHost.RunFrames(2, 3602f);
		deco.GetBillboard<RewardBillboard>().OnCollectClicked();
		Assert.Equal(5100, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}

	static LandmarkBuildingController Landmark(out GameController game)
	{
		game = CityWith("LandmarkBuildingState", 912011);
		return Find<LandmarkBuildingController>(game);
	}

	[Fact]
	public void ACelebrityBuildingBringsItsPeriodicTourists()
	{
		GameController game = CityWith("CelebrityBuildingState", 912012);
		Find<CelebrityBuildingController>(game).GetBillboard<RewardBillboard>().OnCollectClicked();
		Assert.Equal(15, game.GameState.CityState.Tourists);
		GameHost.Stop();
	}

	[Fact]
	public void ALandmarksTouristsAreRefusedAtTheTouristLimit()
	{
		LandmarkBuildingController landmark = Landmark(out GameController game);
		game.StateManager.TransactionManager.Give(ResourceDictionary.Create(tourists: 100));
		landmark.GetBillboard<RewardBillboard>().OnCollectClicked();
		Assert.Equal(100, game.GameState.CityState.Tourists);
		Assert.NotNull(landmark.GetBillboard<RewardBillboard>());
		GameHost.Stop();
	}

	[Fact]
	public void TheTouristResortMenuUpgradesTheResortOnceTheTouristCapUnlocks()
	{
		GameController game = CityWith("CityBuildingState", 912030);
		TouristResortBuildingController resort = Find<TouristResortBuildingController>(game);
		resort.OnTap();
		GameHost.RunFrames(40);
		((TouristResortMenu)game.MenuManager.TopMenu).OnUpgradeClicked();
		Assert.Equal(4500, game.GameState.PlayerState.Cash);

		// Before the tourist cap unlocks (level 4) the finished upgrade can't be collected.
		game.StateManager.ChangeTime(61);
		GameHost.RunFrames(3);
		resort.OnTap();
		Assert.Equal(100, game.GameState.CityState.TouristLimit);
		game.StateManager.SetFeatureLockState(Feature.TouristCap, true);
		resort.OnTap();
		Assert.Equal(150, game.GameState.CityState.TouristLimit);
		GameHost.Stop();
	}

	static CelebrityVenueBuildingController Venue(int eventsCompleted, out GameController game)
	{
		game = CityWith("CityBuildingState", 912032,
			"{ \"airport\": { \"orders\": [], \"totalOrdersCompleted\": " + eventsCompleted + " } }");
		return Find<CelebrityVenueBuildingController>(game);
	}

	[Fact]
	public void AVenueBringsTouristsAndItsMenuUpgradesItAfterACompletedEvent()
	{
		CelebrityVenueBuildingController venue = Venue(1, out GameController game);
		venue.GetBillboard<RewardBillboard>().OnCollectClicked();
		Assert.Equal(10, game.GameState.CityState.Tourists);

		venue.OnTap();
		GameHost.RunFrames(3);
		((VenueMenu)game.MenuManager.TopMenu).Button_UpgradeClicked();
		Assert.Equal(4500, game.GameState.PlayerState.Cash);
		Assert.IsType<EmptyConstructionState>(venue.State.Construction);
		GameHost.Stop();
	}

	[Fact]
	public void AVenueUpgradeIsRefusedBeforeEnoughEvents()
	{
		CelebrityVenueBuildingController venue = Venue(0, out GameController game);
		venue.OnTap();
		GameHost.RunFrames(3);
		((VenueMenu)game.MenuManager.TopMenu).Button_UpgradeClicked();
		Assert.Equal(5000, game.GameState.PlayerState.Cash);
		Assert.Null(venue.State.Construction);
		GameHost.Stop();
	}
}
