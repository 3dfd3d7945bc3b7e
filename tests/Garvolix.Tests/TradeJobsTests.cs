/*
 * Tests the trade features of a new city: the storage menu, the market's storage limit, the port,
 * the airport and the train station. Each test boots through GameBoot.NewCity, drives menus
 * through their button methods, and advances time with GameHost.RunFrames before asserting on the
 * game state. Each ends with GameHost.Stop. Show and ShuffleAndSpeedUp hold the steps that several
 * tests share.
 */
using System.Collections.Generic;
using Xunit;

public class TradeJobsTests
{
	/// <summary>Closes the popups the start shows, then opens the menu as its button does.</summary>
	internal static T Show<T>(T menu) where T : BaseMenu
	{
		ProgressJobs.CloseMenus();
		MenuManager.Instance.ShowMenu(menu);
		// Three frames let the menu finish opening before a test calls its buttons or reads
		// TopMenu.
		GameHost.RunFrames(3);
		return menu;
	}

	static ResourceDictionary Bricks(int amount)
	{
		// A one-entry collectible dictionary under the id 50001, holding the given amount.
		return ResourceDictionary.Create(collectibles: new Dictionary<int, int> { { 50001, amount } });
	}

	/// <summary>Shuffles the first order with the menu's button, confirms the popup it opens, then speeds the shuffle up with gems.</summary>
	static void ShuffleAndSpeedUp<T>(GameController game, List<T> orders, System.Func<T, bool> isShuffling, System.Action shuffle, System.Action speedup)
	{
		// The first order is kept so the test can check that the shuffle removed it. Because
		// orders is read again afterwards, callers pass the state's own list.
		T order = orders[0];
		shuffle();
		GameHost.RunFrames(3);
		// Assert.IsType throws if any other menu is on top, so a missing confirmation fails here
		// instead of at a later check.
		Assert.IsType<ShuffleConfirmationPopup>(MenuManager.Instance.TopMenu).Button_Skip();
		GameHost.RunFrames(3);
		Assert.DoesNotContain(order, orders);
		// The order that takes the first place after the shuffle is itself still shuffling, which
		// is what the speedup then ends.
		Assert.True(isShuffling(orders[0]));

		// Gems are read just before the speedup, so any drop comes from it. Only a drop is
		// checked, not its size.
		int gems = game.GameState.PlayerState.Gems;
		speedup();
		Assert.False(isShuffling(orders[0]));
		Assert.True(game.GameState.PlayerState.Gems < gems);
	}

	[Fact]
	public void TheStorageMenuGoesToTheMarketWithAWalkthrough()
	{
		GameController game = GameBoot.NewCity();
		((HudMainMenu)game.MenuManager.HudMenu).OnStorageButtonClicked();
		GameHost.RunFrames(3);
		// Going to the market closes every menu, and the market building gets a GuideBillboard for
		// the walkthrough.
		Assert.IsType<StorageMenu>(game.MenuManager.TopMenu).Button_GoToMarket();
		GameHost.RunFrames(3);
		Assert.Null(game.MenuManager.TopMenu);
		Assert.NotNull(game.LevelController.Grid.GetFirstLevelObjectWithType<MarketBuildingController>().GetBillboard<GuideBillboard>());
		GameHost.Stop();
	}

	[Fact]
	public void StorageUpgradeBuysTheMissingBrickWithGems()
	{
		GameController game = GameBoot.NewCity();
		PlayerState player = game.GameState.PlayerState;
		// Both balances are read before the upgrade, so the final checks cover the whole path: 500
		// cash for the upgrade and 5 gems for the missing brick.
		int cash = player.Cash, gems = player.Gems;
		StorageMenu menu = Show(StorageMenu.Create());
		menu.Button_UpgradeStorageClicked();
		menu.GetComponentInChildren<CollectibleMenuUpgradeTab>(true).Button_Upgrade();
		GameHost.RunFrames(3);
		// The first upgrade attempt leaves the profile id at 62000 and opens a
		// MissingResourcesPopup instead.
		Assert.Equal(62000, game.GameState.CityState.StorageLevel.ProfileId);

		Assert.IsType<MissingResourcesPopup>(game.MenuManager.TopMenu).OnBuyClicked();
		GameHost.RunFrames(3);
		Assert.Equal(62001, game.GameState.CityState.StorageLevel.ProfileId);
		Assert.Equal(cash - 500, player.Cash);
		Assert.Equal(gems - 5, player.Gems);
		GameHost.Stop();
	}

	[Fact]
	public void ShortOfGemsTheStorageUpgradeOpensTheShop()
	{
		GameController game = GameBoot.NewCity();
		// This takes all but 2 gems, too few for the brick. OnBuyClicked then opens the InAppMenu,
		// and the gems and storage level stay unchanged.
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(0, game.GameState.PlayerState.Gems - 2));
		StorageMenu menu = Show(StorageMenu.Create());
		menu.GetComponentInChildren<CollectibleMenuUpgradeTab>(true).Button_Upgrade();
		GameHost.RunFrames(3);
		Assert.IsType<MissingResourcesPopup>(game.MenuManager.TopMenu).OnBuyClicked();
		GameHost.RunFrames(3);

		Assert.IsType<InAppMenu>(game.MenuManager.TopMenu);
		Assert.Equal(2, game.GameState.PlayerState.Gems);
		Assert.Equal(62000, game.GameState.CityState.StorageLevel.ProfileId);
		GameHost.Stop();
	}

	[Fact]
	public void MarketRefusesAnOfferThatOverfillsTheStorage()
	{
		GameController game = GameBoot.NewCity();
		IMarketManager market = OfflineMarketManager.Instance;
		market.Refresh();
		// Bricks equal to the storage limit fill the storage, so any bought offer would overfill
		// it.
		game.StateManager.TransactionManager.Give(Bricks(game.GameState.CityState.StorageLevel.Limit));
		int cash = game.GameState.PlayerState.Cash;
		bool failed = false;
		// The third argument is the failure callback and no success callback is passed. The offer
		// stays unbought and no cash is taken.
		market.BuyOffer(market.GetOffers()[0], null, () => failed = true);

		Assert.True(failed);
		Assert.False(market.GetOffers()[0].IsBought);
		Assert.Equal(cash, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}

	[Fact]
	public void PortMenuShipsAnOrderAndTheReturnIsCollected()
	{
		GameController game = GameBoot.NewCity();
		// This unlocks the port's orders, which this test and the next two depend on.
		game.StateManager.SetFeatureLockState(Feature.CruiserRequests, true);
		PortState port = game.GameState.TasksState.Port;
		game.StateManager.TransactionManager.Give(Bricks(2));
		Show(PortMenu.Create()).Button_Collect();
		GameHost.RunFrames(3);
		Assert.NotNull(port.ShippedOrder);
		// The count drops from 2 to 0, which shows that shipping the order spent the bricks given
		// above.
		Assert.Equal(0, game.GameState.CityState.NumberOfCollectible(50001));
		// Refreshes while the ship sails in keep a single cost pin over the other ship.
		PortMenu menu = Show(PortMenu.Create());
		ShuffleAndSpeedUp(game, port.Orders, o => o.IsShuffling, menu.Button_Shuffle, menu.Button_Speedup);
		// Only one CostBillboard may exist under the MenuManager after the refreshes.
		Assert.Single(game.MenuManager.GetComponentsInChildren<CostBillboard>());
		int cash = game.GameState.PlayerState.Cash;
		// The reward comes with the next ship, which is still sailing in.
		Show(PortMenu.Create()).Button_CollectReward();
		GameHost.RunFrames(3);
		Assert.Equal(cash, game.GameState.PlayerState.Cash);
		// 600 frames let the next ship come in, after which the reward can be collected.
		GameHost.RunFrames(30 * 20);
		Show(PortMenu.Create()).Button_CollectReward();
		GameHost.RunFrames(3);
		Assert.Null(port.ShippedOrder);
		Assert.Equal(cash + 400, game.GameState.PlayerState.Cash);
		// Once the reward is collected, the shipped order is cleared and the port again holds two
		// orders.
		Assert.Equal(2, port.Orders.Count);
		GameHost.Stop();
	}

	[Fact]
	public void PortRefusesAnOrderWithoutItsCollectiblesOrWhileAShipmentWaits()
	{
		GameController game = GameBoot.NewCity();
		game.StateManager.SetFeatureLockState(Feature.CruiserRequests, true);
		PortState port = game.GameState.TasksState.Port;
		bool shipped = false;
		// No collectibles have been given yet, so the order cannot ship and the callback never
		// runs.
		game.StateManager.CompletePortOrder(port.Orders[0], () => shipped = true);
		Assert.False(shipped);
		Assert.Null(port.ShippedOrder);

		game.StateManager.TransactionManager.Give(Bricks(2));
		game.StateManager.TransactionManager.Give(port.Orders[1].Cost);
		game.StateManager.CompletePortOrder(port.Orders[0], null);
		// The second order's cost is in hand, but the first order's shipment is still waiting, so
		// this one is refused too.
		game.StateManager.CompletePortOrder(port.Orders[1], () => shipped = true);
		Assert.False(shipped);
		Assert.Same(port.Orders[0], port.ShippedOrder);
		GameHost.Stop();
	}

	[Fact]
	public void PortMenuShufflesAnOrderAndSpeedsTheShuffleUp()
	{
		GameController game = GameBoot.NewCity();
		game.StateManager.SetFeatureLockState(Feature.CruiserRequests, true);
		PortState port = game.GameState.TasksState.Port;
		PortMenu menu = Show(PortMenu.Create());
		ShuffleAndSpeedUp(game, port.Orders, o => o.IsShuffling, menu.Button_Shuffle, menu.Button_Speedup);
		GameHost.Stop();
	}

	[Fact]
	public void AirportOpensFromItsBillboardAndFliesAnOrder()
	{
		GameController game = GameBoot.NewCity();
		AirportState airport = game.GameState.TasksState.Airport;
		AirportConstructionBillboard billboard = AirportConstructionBillboard.Create(game.LevelController.Grid.GetFirstLevelObjectWithType<AirportBuildingController>());
		// This tap comes before AirportRequests is unlocked, so the airport stays closed.
		billboard.OnTap();
		Assert.False(airport.AirportOpened);

		game.StateManager.SetFeatureLockState(Feature.AirportRequests, true);
		billboard.OnTap();
		Assert.True(airport.AirportOpened);
		// Opening the airport fills its order list with two orders.
		Assert.Equal(2, airport.Orders.Count);

		AirportOrderData order = airport.Orders[0];
		game.StateManager.TransactionManager.Give(order.Cost);
		Show(AirportMenu.Create()).Button_TakeOff();
		GameHost.RunFrames(3);
		Assert.Same(order, airport.ShippedOrder);
		// Cash is read after take-off, so the first collect, made before the plane lands, must
		// leave it unchanged.
		int cash = game.GameState.PlayerState.Cash;
		// The reward comes with the next plane, which is still landing.
		Show(AirportMenu.Create()).Button_CollectReward();
		GameHost.RunFrames(3);
		Assert.Equal(cash, game.GameState.PlayerState.Cash);
		GameHost.RunFrames(30 * 20);
		Show(AirportMenu.Create()).Button_CollectReward();
		GameHost.RunFrames(3);
		Assert.Null(airport.ShippedOrder);
		Assert.Equal(cash + order.Reward.Cash, game.GameState.PlayerState.Cash);
		// The collected order leaves the airport's list.
		Assert.DoesNotContain(order, airport.Orders);
		GameHost.Stop();
	}

	[Fact]
	public void AirportMenuShufflesAnOrderAndSpeedsTheShuffleUp()
	{
		GameController game = GameBoot.NewCity();
		game.StateManager.SetFeatureLockState(Feature.AirportRequests, true);
		AirportState airport = game.GameState.TasksState.Airport;
		AirportConstructionBillboard.Create(game.LevelController.Grid.GetFirstLevelObjectWithType<AirportBuildingController>()).OnTap();
		AirportMenu menu = Show(AirportMenu.Create());
		ShuffleAndSpeedUp(game, airport.Orders, o => o.IsShuffling, menu.Button_Shuffle, menu.Button_SpeedupShuffle);
		GameHost.Stop();
	}

	[Fact]
	public void TrainStationPacksSpeedsUpAndCollects()
	{
		GameController game = GameBoot.NewCity();
		game.StateManager.SetFeatureLockState(Feature.TrainRequests, true);
		// No code of the game opens the station yet: its state is set as opened.
		game.GameState.TasksState.TrainStation.OpenStation();
		TrainStationMenu menu = Show(TrainStationMenu.Create());
		TrainStationTrainCell cell = menu.GetComponentInChildren<TrainStationTrainCell>(true);
		TrainStationCarCell car = cell.GetComponentInChildren<TrainStationCarCell>(true);
		TrainState train = cell.State;
		// The first step asks for one brick, which the single brick given next covers.
		Assert.Equal(1, train.Steps[0].Request.Collectibles[50001]);

		game.StateManager.TransactionManager.Give(Bricks(1));
		cell.Button_Pack(car);
		GameHost.RunFrames(30);
		Assert.True(train.IsWaiting);

		int gems = game.GameState.PlayerState.Gems, cash = game.GameState.PlayerState.Cash;
		cell.Button_Speedup();
		// 150 frames give the speedup time to finish the wait.
		GameHost.RunFrames(30 * 5);
		Assert.False(train.IsWaiting);
		Assert.True(game.GameState.PlayerState.Gems < gems);
		// The station, built before the unlock, shows the train back.
		Assert.True(UnityEngine.Object.FindObjectOfType<TrainController>().Animator.GetBool(TrainController.AnimatorInStation));
		// The manager's Update runs once by hand before the car's reward is collected.
		TrainManager.Instance.Update();
		cell.Button_Collect(car);
		GameHost.RunFrames(3);
		// Collecting the car's reward adds 150 cash to the total read before the speedup.
		Assert.Equal(cash + 150, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}
}
