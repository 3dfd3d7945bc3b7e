using System.Linq;
using Xunit;

/// <summary>The market run from a tap on the market building through its menu's tabs.</summary>
public class MarketMenuJobsTests
{
	static void Tap(GameController game)
	{
		game.LevelController.GetComponentsInChildren<MarketBuildingController>().Single().OnTap();
		GameHost.RunFrames(30);
	}

	/// <summary>The first pooled offer cell of a tab (MarketMenu.prefab nests each tab's cells under a holder).</summary>
	static CollectibleMenuOfferCell Cell(MarketMenu menu, string holder)
	{
		return menu.transform.Find(holder).GetChild(0).GetComponent<CollectibleMenuOfferCell>();
	}

	[Fact]
	public void TheMarketMenuBuysASlotAndAnOfferThenPutsItOnSale()
	{
		GameController game = BuildingJobs.Boot();
		game.StateManager.SetFeatureLockState(Feature.Market, true);
		PlayerState player = game.GameState.PlayerState;
		CityState city = game.GameState.CityState;
		Tap(game);
		MarketMenu menu = Assert.IsType<MarketMenu>(game.MenuManager.TopMenu);

		// The refresh is sped up for gems; no slot is free: the first buy slot costs gems, then its offer is bought.
		CollectibleMenuBuyTab buy = menu.GetComponentInChildren<CollectibleMenuBuyTab>(true);
		IMarketOffer first = OfflineMarketManager.Instance.GetOffers()[0];
		int gems = player.Gems;
		buy.Button_SpeedUp();
		Assert.DoesNotContain(first, OfflineMarketManager.Instance.GetOffers());
		Assert.Equal(gems - Parameters.Instance.GetMarketRefreshSpeedupGemsCost(), player.Gems);
		gems = player.Gems;
		buy.Button_BuySlot();
		GameHost.RunFrames(30);
		Assert.Equal(1, city.MarketBuySlotCount);
		Assert.Equal(gems - Parameters.Instance.GetGemCostForMarketBuySlot(0), player.Gems);
		CollectibleMenuOfferCell offerCell = Cell(menu, "buyCells");
		IMarketOffer offer = offerCell.Offer;
		int cash = player.Cash;
		buy.Button_BuyOffer(offerCell);
		GameHost.RunFrames(30);
		Assert.True(offer.IsBought);
		Assert.Equal(cash - offer.Cost.Cash, player.Cash);
		int items = offer.Resource.NumberOfCollectibles();
		Assert.Equal(items, city.NumberOfCollectibles());

		// The sell tab's first slot is bought, its cell opens the sale form, the stored item is picked and put on sale.
		menu.Button_SellClicked();
		GameHost.RunFrames(30);
		menu.GetComponentInChildren<CollectibleMenuSellTab>(true).Button_BuySlot();
		GameHost.RunFrames(30);
		menu.Button_SetForSale(Cell(menu, "sellCells"));
		GameHost.RunFrames(60);
		CollectibleMenuSetForSaleTab sale = menu.GetComponentInChildren<CollectibleMenuSetForSaleTab>(true);
		sale.Button_SelectCollectible(sale.GetComponentsInChildren<ResourceLayoutCell>().First(c => c.Resource.ID > 0));
		sale.Button_PutOnSale();
		GameHost.RunFrames(60);
		IMarketOffer mine = Assert.Single(OfflineMarketManager.Instance.GetMyOffers()).Value;
		Assert.Equal(city.NumberOfCollectibles(), items - 1);
		Assert.Equal(1, mine.Resource.NumberOfCollectibles());
		CollectibleMenuSellTab sell = menu.GetComponentInChildren<CollectibleMenuSellTab>();
		Assert.True(sell.gameObject.activeInHierarchy);

		// The sale is quick-sold for gems, then its price is collected and the slot freed.
		CollectibleMenuOfferCell saleCell = Cell(menu, "sellCells");
		gems = player.Gems;
		cash = player.Cash;
		sell.Button_QuickSell(saleCell);
		GameHost.RunFrames(30);
		Assert.Equal(gems - Parameters.Instance.MarketQuickSellCost(1), player.Gems);
		sell.Button_CollectBought(saleCell);
		Assert.Equal(cash + mine.Cost.Cash, player.Cash);
		Assert.Empty(OfflineMarketManager.Instance.GetMyOffers());
		GameHost.Stop();
	}

	[Fact]
	public void BeforeItsLevelTheMarketTapOpensNoMenu()
	{
		GameController game = BuildingJobs.Boot();
		Assert.False(game.GameState.PlayerState.IsUnlocked(Feature.Market));
		Tap(game);
		Assert.Null(game.MenuManager.TopMenu);
		Assert.Null(MarketMenu.CreateWithBuyTab());
		GameHost.Stop();
	}
}
