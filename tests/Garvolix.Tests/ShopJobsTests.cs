/*
 * Tests the shop, video and start-up popups by driving menus the way a player would, then checking
 * gems, cash, purchases and which menu is on top. Each test boots a city through GameBoot, presses
 * a HUD or popup handler, runs a few frames with GameHost.RunFrames so the menus can react, and
 * calls GameHost.Stop at the end. ShopJobs holds the shared steps: Open taps a HUD button with one
 * touch down, Cell finds a shop cell by its GameObject name, and Veteran edits the save file so
 * the next boot starts as an older, higher-level player.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

static class ShopJobs
{
	/// <summary>Opens a menu from the HUD with one finger on the screen, as a tap does.</summary>
	public static T Open<T>(GameController game, Action<HudMainMenu> button) where T : BaseMenu
	{
		// Menus left over from the boot are closed first, so the menu found on top afterwards can
		// only be the one this button opened.
		ProgressJobs.CloseMenus();
		Input.SetTouches(new Touch());
		button((HudMainMenu)game.MenuManager.HudMenu);
		// Two frames give the menu manager time to push the new menu; Assert.IsType then fails the
		// test if the top menu has another type, and returns it cast otherwise.
		GameHost.RunFrames(2);
		return Assert.IsType<T>(game.MenuManager.TopMenu);
	}

	public static T Cell<T>(BaseMenu menu, string name) where T : Component
	{
		// Passing true also searches inactive children, so hidden cells can be found too; First
		// throws if no cell has that name.
		return menu.GetComponentsInChildren<T>(true).First(c => c.name == name);
	}

	/// <summary>A player who started two days ago and has reached the level, starting the game again.</summary>
	public static GameController Veteran(int level)
	{
		// The first boot only writes a save and a data folder; the path is read before Stop so
		// that the second boot can use the same folder.
		GameBoot.NewCity();
		string data = Application.persistentDataPath;
		GameHost.Stop();
		string save = SaveGameController.GetSaveGameFullPath(SaveGameController.SaveGameFilename);
		// The number after "level" is replaced with the requested level, with any whitespace after
		// the colon dropped.
		string json = Regex.Replace(File.ReadAllText(save), "\"level\":\\s*\\d+", "\"level\":" + level);
		// The recorded start time is moved back 2 × 86400 seconds, two days: a stored 500000
		// becomes 500000 − 172800 = 327200.
		json = Regex.Replace(json, "\"firstGameStartTime\":\\s*(\\d+)", m => "\"firstGameStartTime\":" + (long.Parse(m.Groups[1].Value) - 2 * 86400));
		File.WriteAllText(save, json);
		// Booting again from the edited data folder loads the changed save as the returning
		// player.
		return GameBoot.NewCity(data);
	}
}

public class ShopJobsInAppTests
{
	[Fact]
	public void BuysCashWithGemsFromTheCashTab()
	{
		GameController game = GameBoot.NewCity();
		// With the menu open from the cash button, the cell named 916001 is expected to trade 10
		// gems for 1000 cash and to close the store once the purchase has run its 60 frames.
		InAppMenu menu = ShopJobs.Open<InAppMenu>(game, hud => hud.OnCashButtonClicked());
		int gems = game.GameState.PlayerState.Gems, cash = game.GameState.PlayerState.Cash;
		ShopJobs.Cell<InAppMenuInAppCell>(menu, "916001").ButtonClicked_Buy();
		GameHost.RunFrames(60);
		Assert.Equal(gems - 10, game.GameState.PlayerState.Gems);
		Assert.Equal(cash + 1000, game.GameState.PlayerState.Cash);
		Assert.Null(game.MenuManager.TopMenu);
		// Clears the touch that Open set, so later tests don't start with a finger on the screen.
		Input.SetTouches();
		GameHost.Stop();
	}

	[Fact]
	public void CashIsRefusedWhenGemsAreShortAndTheGemsTabOpens()
	{
		GameController game = GameBoot.NewCity();
		// Create(0, n) takes no cash and n gems, leaving exactly 9: with 50 gems, 41 are taken.
		// That is one short of the 10 that the cell in the first test costs.
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(0, game.GameState.PlayerState.Gems - 9));
		InAppMenu menu = ShopJobs.Open<InAppMenu>(game, hud => hud.OnCashButtonClicked());
		int cash = game.GameState.PlayerState.Cash;
		InAppMenuInAppCell cell = ShopJobs.Cell<InAppMenuInAppCell>(menu, "916001");
		cell.ButtonClicked_Buy();
		GameHost.RunFrames(2);
		Assert.Equal(9, game.GameState.PlayerState.Gems);
		Assert.Equal(cash, game.GameState.PlayerState.Cash);
		// A refused cash buy is expected to hide the cash cell and show the gems cell 64006 in the
		// same menu, leaving the player's gems and cash as they were.
		Assert.False(cell.gameObject.activeSelf);
		Assert.True(ShopJobs.Cell<InAppMenuInAppCell>(menu, "64006").gameObject.activeSelf);
		Input.SetTouches();
		GameHost.Stop();
	}

	[Fact]
	public void AGemsPurchaseGivesNothingWithoutPaymentAndVerification()
	{
		GameController game = GameBoot.NewCity();
		InAppMenu menu = ShopJobs.Open<InAppMenu>(game, hud => hud.OnGemsButtonClicked());
		int gems = game.GameState.PlayerState.Gems;
		InAppMenuInAppCell cell = ShopJobs.Cell<InAppMenuInAppCell>(menu, "64006");
		cell.ButtonClicked_Buy();
		// The button is disabled at once while the purchase waits for the store; after 10 frames
		// with no payment it must be usable again, with no gems given and no purchase recorded.
		Assert.False(cell.Button.interactable);
		GameHost.RunFrames(10);
		Assert.Equal(gems, game.GameState.PlayerState.Gems);
		Assert.Empty(game.GameState.UserState.Purchases);
		Assert.True(cell.Button.interactable);
		Assert.Same(menu, game.MenuManager.TopMenu);
		Input.SetTouches();
		GameHost.Stop();
	}

	[Fact]
	public void CollectsTheDailyInAppRewardOncePerPeriod()
	{
		GameController game = GameBoot.NewCity();
		InAppMenu menu = ShopJobs.Open<InAppMenu>(game, hud => hud.OnGemsButtonClicked());
		int gems = game.GameState.PlayerState.Gems;
		// The reward is available on a fresh city; collecting it adds 1 gem and makes it
		// unavailable at the same time stamp.
		Assert.True(game.GameState.UserState.IsDailyInAppRewardActive(NanoTime.CurrentTime));
		menu.CollectDailyInAppReward();
		Assert.Equal(gems + 1, game.GameState.PlayerState.Gems);
		Assert.False(game.GameState.UserState.IsDailyInAppRewardActive(NanoTime.CurrentTime));
		Input.SetTouches();
		GameHost.Stop();
	}

	[Fact]
	public void TheSpecialOfferNeedsAStartedFlowOfferAndGivesNothingUnpaid()
	{
		GameController game = GameBoot.NewCity();
		ProgressJobs.CloseMenus();
		((HudMainMenu)game.MenuManager.HudMenu).OnSpecialOfferButtonClicked();
		GameHost.RunFrames(2);
		// With no flow offer started the special-offer button opens nothing.
		Assert.Null(game.MenuManager.TopMenu);

		// Starts a flow offer with the profile 916101 and a list holding 10001; only after this
		// does the same button open the popup.
		game.StateManager.StartNewFlowOffer(FlowOfferType.Flow, 916101, NanoTime.CurrentTime, new System.Collections.Generic.List<int> { 10001 });
		SpecialOfferPopup offer = ShopJobs.Open<SpecialOfferPopup>(game, hud => hud.OnSpecialOfferButtonClicked());
		int gems = game.GameState.PlayerState.Gems, cash = game.GameState.PlayerState.Cash;
		string refused = null;
		// The InAppFail event carries the refused product id; the test checks it is the offer's
		// own product, and that the popup stays open with nothing given.
		EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.InAppFail, d => refused = d.Get<string>("productId")));
		offer.BuyButtonClicked();
		GameHost.RunFrames(10);
		Assert.Equal(game.GameState.UserState.GetFlowOffer(FlowOfferType.Flow).Profile.InAppProfile.ProductId, refused);
		Assert.Equal(gems, game.GameState.PlayerState.Gems);
		Assert.Equal(cash, game.GameState.PlayerState.Cash);
		Assert.Empty(game.GameState.UserState.Purchases);
		Assert.Same(offer, game.MenuManager.TopMenu);
		Input.SetTouches();
		GameHost.Stop();
	}
}

public class ShopJobsVideoTests
{
	[Fact]
	public void TheAdBillboardAndZeppelinOpenTheCommercialMenuWhichHasNoVideo()
	{
		// Ads are tested on a level-9 player two days into the game, as ShopJobs.Veteran sets up.
		GameController game = ShopJobs.Veteran(9);
		foreach (LevelObjectController ad in new LevelObjectController[] { UnityEngine.Object.FindObjectOfType<AdBillboardController>(), UnityEngine.Object.FindObjectOfType<ZeppelinController>() }) {
			ProgressJobs.CloseMenus();
			// The billboard and the zeppelin are each tapped in turn; each must open the
			// commercial menu.
			ad.OnTap();
			GameHost.RunFrames(2);
			CommercialMenu menu = Assert.IsType<CommercialMenu>(game.MenuManager.TopMenu);
			int gems = game.GameState.PlayerState.Gems;
			menu.OnWatchButtonClicked();
			GameHost.RunFrames(2);
			// With no video to play, Watch shows a floating message in the menu, keeps the menu on
			// top and gives no gems.
			Assert.NotEmpty(menu.GetComponentsInChildren<FloatingTextBillboard>());
			Assert.Same(menu, game.MenuManager.TopMenu);
			Assert.Equal(gems, game.GameState.PlayerState.Gems);
		}
		GameHost.Stop();
	}

	[Fact]
	public void ANewPlayerGetsNoAdMenuAndTheStoreVideoCellSaysNoAds()
	{
		GameController game = GameBoot.NewCity();
		ProgressJobs.CloseMenus();
		UnityEngine.Object.FindObjectOfType<AdBillboardController>().OnTap();
		UnityEngine.Object.FindObjectOfType<ZeppelinController>().OnTap();
		GameHost.RunFrames(2);
		// On a new player neither tap opens a menu.
		Assert.Null(game.MenuManager.TopMenu);

		InAppMenu store = ShopJobs.Open<InAppMenu>(game, hud => hud.OnGemsButtonClicked());
		// Single also asserts that the store holds exactly one video cell.
		InAppMenuVideoCell video = store.GetComponentsInChildren<InAppMenuVideoCell>().Single();
		video.ButtonClicked_Buy();
		GameHost.RunFrames(2);
		Assert.NotEmpty(video.GetComponentsInChildren<FloatingTextBillboard>());
		Assert.Same(store, game.MenuManager.TopMenu);
		Input.SetTouches();
		GameHost.Stop();
	}

	[Fact]
	public void TheRewardPopupsGiveAGrantedVideoReward()
	{
		GameController game = GameBoot.NewCity();
		ProgressJobs.CloseMenus();
		int gems = game.GameState.PlayerState.Gems;
		game.MenuManager.ShowMenu(VideoRewardsPopup.Create("video-1", FyberRewardType.BillboardReward), MenuManager.MenuDisplayMode.Instant);
		GameHost.RunFrames(2);
		// Both popups are shown directly and claimed; the video popup is expected to give 2 gems
		// and RewardsPopup the 5 passed to Create, 7 in all.
		Assert.IsType<VideoRewardsPopup>(game.MenuManager.TopMenu).OnClaimClicked();
		game.MenuManager.ShowMenu(RewardsPopup.Create("video-2", 5), MenuManager.MenuDisplayMode.Instant);
		GameHost.RunFrames(2);
		Assert.IsType<RewardsPopup>(game.MenuManager.TopMenu).OnClaimClicked();
		Assert.Equal(gems + 2 + 5, game.GameState.PlayerState.Gems);
		GameHost.Stop();
	}
}

public class ShopJobsStartPopupTests
{
	[Fact]
	public void TheGdprNoticeIsShownInTheEuUntilAgreedTo()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// A German culture puts the player in the EU for this test; the old culture is restored in
		// finally so tests run later on this thread are not affected.
		CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
		try {
			GameController game = GameBoot.Start();
			string data = Application.persistentDataPath;
			LegalNoticePopup notice = game.MenuManager.GetMenu<LegalNoticePopup>();
			Assert.False(game.GameState.UserState.GdprConsentGiven);
			notice.OnAgreeClicked();
			Assert.True(game.GameState.UserState.GdprConsentGiven);
			GameHost.Stop();

			// A second boot from the same data folder must no longer show the notice once consent
			// was given.
			game = GameBoot.NewCity(data);
			Assert.Empty(game.MenuManager.MenuLayer.GetComponentsInChildren<LegalNoticePopup>(true));
			GameHost.Stop();
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void OutsideTheEuTheStartNoticeIsShownUntilAgreedTo()
	{
		GameController game = GameBoot.Start();
		game.MenuManager.GetMenu<LegalNoticePopup>().OnAgreeClicked();
		// Outside the EU agreeing sets the preference that marks the start warning as shown.
		Assert.True(NanoPrefs.GetBool(PreferenceParameters.GameStartWarningMessageShown));
		GameHost.Stop();
	}

	[Fact]
	public void RateAndLikeUsPopupsOpenAtTheirLevelsOnce()
	{
		GameController game = GameBoot.NewCity();
		Assert.Empty(game.MenuManager.MenuLayer.GetComponentsInChildren<RatePopup>(true));
		Assert.False(NanoPrefs.GetBool(PreferenceParameters.LikeUsPopupShown));
		GameHost.Stop();

		// A level-6 player returning after two days triggers the like-us popup on boot, and the
		// rate popup is expected among the menus it opens.
		game = ShopJobs.Veteran(6);
		string data = Application.persistentDataPath;
		Assert.True(NanoPrefs.GetBool(PreferenceParameters.LikeUsPopupShown));
		bool rated = false, liked = false;
		// Menus are dismissed one at a time until none is on top: rate is postponed, like-us is
		// accepted and any other menu is exited, each followed by two frames.
		while (game.MenuManager.TopMenu != null) {
			BaseMenu top = game.MenuManager.TopMenu;
			if (top is RatePopup rate) { rate.Button_RateLater(); rated = true; }
			else if (top is LikeUsPopup like) { like.ButtonPressed_Like(); liked = true; }
			else top.ExitMenu();
			GameHost.RunFrames(2);
		}
		Assert.True(rated && liked);
		// The level at which the rate popup was shown is saved, and the next boot from the same
		// data does not show it again.
		Assert.Equal(6, NanoPrefs.GetInt(PreferenceParameters.RateLastLevelShown, 0));
		GameHost.Stop();

		game = GameBoot.NewCity(data);
		Assert.Empty(game.MenuManager.MenuLayer.GetComponentsInChildren<RatePopup>(true));
		GameHost.Stop();
	}
}
