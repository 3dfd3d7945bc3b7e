/*
 * Tests the avatar clothes shop, visits to a friend's city, the social menu and the settings menu
 * through their button handlers. Each test boots a city, opens its menu through a helper that
 * clears other menus and unlocks the feature where needed, runs a few frames, and checks player
 * state or the menu on top. SocialJobsTap runs an action inside a frame's Update, which the visit
 * tests use to request a visit at the point in a frame where a tap would arrive. The visit tests
 * compare the player's own game state with the visited one, whose GameState replaces the player's
 * in LevelController while the visit lasts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class SocialJobsAvatarTests
{
	static AvatarMenu OpenAvatarMenu(GameController game)
	{
		game.MenuManager.ClearMenus();
		// The avatar feature is unlocked here, since a new city refuses the avatar button, as the
		// last test shows.
		game.StateManager.SetFeatureLockState(Feature.AvatarMenu, true);
		((HudMainMenu)game.MenuManager.HudMenu).OnAvatarButtonClicked();
		GameHost.RunFrames(3);
		AvatarMenu menu = game.MenuManager.GetMenu<AvatarMenu>();
		// Every test starts on the clothes tab; Single in the tests then asserts each tab shows
		// exactly one cell.
		menu.OnClothesTabClicked();
		return menu;
	}

	[Fact]
	public void AvatarMenuBuysTheWornOutfitAndSavesTheLook()
	{
		GameController game = GameBoot.NewCity();
		AvatarMenu menu = OpenAvatarMenu(game);
		// Choosing the clothes cell puts on the jacket; the hat from the accessories tab is chosen
		// next.
		menu.GetComponentsInChildren<AvatarOutfitCellController>().Single().OnCellClicked();
		// And a hat from the accessories.
		menu.OnAccessoriesTabClicked();
		GameHost.RunFrames(1);
		menu.GetComponentsInChildren<AvatarOutfitCellController>().Single().OnCellClicked();
		int cash = game.GameState.PlayerState.Cash;
		menu.OnOkButtonClicked();
		GameHost.RunFrames(3);

		// OK pays for both chosen items together, 2300 cash in all, records the jacket as bought,
		// saves both pieces into the look and closes the menu.
		Assert.Equal(cash - 2300, game.GameState.PlayerState.Cash);
		Assert.True(game.GameState.PlayerState.IsClothesBought(917001));
		Assert.Equal(917001, game.GameState.PlayerState.AvatarLook.Clothes["jacket"]);
		Assert.Equal(917003, game.GameState.PlayerState.AvatarLook.Clothes["hat"]);
		Assert.Null(game.MenuManager.GetMenu<AvatarMenu>());
		GameHost.Stop();
	}

	[Fact]
	public void ClothesAreRefusedWhenCashIsShort()
	{
		GameController game = GameBoot.NewCity();
		AvatarMenu menu = OpenAvatarMenu(game);
		menu.OnAccessoriesTabClicked();
		GameHost.RunFrames(1);
		// Create(n) takes n cash, leaving exactly 100, too little for the hat, so the buy button
		// opens MissingResourcesPopup instead.
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(game.GameState.PlayerState.Cash - 100));
		menu.GetComponentsInChildren<AvatarOutfitCellController>().Single().OnBuyButtonClicked();
		GameHost.RunFrames(2);

		Assert.Equal(100, game.GameState.PlayerState.Cash);
		Assert.False(game.GameState.PlayerState.IsClothesBought(917003));
		Assert.IsType<MissingResourcesPopup>(game.MenuManager.TopMenu);
		GameHost.Stop();
	}

	[Fact]
	public void ACancelledUnpaidChoiceLeavesTheSavedLook()
	{
		GameController game = GameBoot.NewCity();
		var saved = game.GameState.PlayerState.AvatarLook.Clothes.ToList();
		// All cash is taken, so OK cannot pay for the chosen hat.
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(game.GameState.PlayerState.Cash));
		AvatarMenu menu = OpenAvatarMenu(game);
		menu.OnAccessoriesTabClicked();
		GameHost.RunFrames(1);
		menu.GetComponentsInChildren<AvatarOutfitCellController>().Single().OnCellClicked();
		menu.OnOkButtonClicked();
		GameHost.RunFrames(2);
		// Leaving the missing-resources popup returns to the avatar menu still open, and Cancel
		// there must restore the look saved before the menu opened.
		Assert.IsType<MissingResourcesPopup>(game.MenuManager.TopMenu).OnExitClicked();
		GameHost.RunFrames(3);
		Assert.Same(menu, game.MenuManager.TopMenu);
		menu.OnCancelButtonClicked();
		GameHost.RunFrames(3);

		// The clothes are compared as ordered lists of key and value pairs, so the order of
		// entries must match too.
		Assert.Equal(saved, game.GameState.PlayerState.AvatarLook.Clothes.ToList());
		Assert.False(game.GameState.PlayerState.IsClothesBought(917003));
		GameHost.Stop();
	}

	[Fact]
	public void TheAvatarButtonRefusesBeforeTheFeatureUnlocks()
	{
		GameController game = GameBoot.NewCity();
		game.MenuManager.ClearMenus();
		((HudMainMenu)game.MenuManager.HudMenu).OnAvatarButtonClicked();
		GameHost.RunFrames(3);

		// Without SetFeatureLockState the button opens no avatar menu.
		Assert.Null(game.MenuManager.GetMenu<AvatarMenu>());
		GameHost.Stop();
	}
}

public class SocialJobsVisitTests
{
	static string Encode(GameState state)
	{
		// The whole state is encoded as JSON under one "gameState" key, so two encodings compare
		// equal only if every encoded value matches.
		IEncoder encoder = new JSONEncoder(JSONObject.nullJO);
		encoder.Add("gameState", (IEncodable)state);
		return encoder.GetString(false);
	}

	static void VisitJack(GameController game)
	{
		game.MenuManager.ClearMenus();
		// The visit is requested from within a frame through SocialJobsTap, and five frames then
		// let the friend's city load.
		SocialJobsTap.InFrame(() => game.VisitManager.RequestVisit("Jack"));
		GameHost.RunFrames(5);
	}

	[Fact]
	public void VisitingTheDefaultFriendLikesTheCityAndComesBackHomeWhereTheQuestButtonOpensTheAdvisor()
	{
		GameController game = GameBoot.NewCity();
		// The player is levelled up once before the visit.
		ProgressJobs.LevelUp(game);
		VisitJack(game);

		Assert.True(game.VisitManager.IsVisiting);
		// While visiting, the level shows the friend's state and the HUD changes to the visit HUD.
		Assert.Same(game.VisitManager.VisitGameState, game.LevelController.GameState);
		HudVisitMenu hud = Assert.IsType<HudVisitMenu>(game.MenuManager.HudMenu);
		int likes = game.VisitManager.VisitGameState.CityState.NumOfLikes;
		hud.OnLikeClicked();
		Assert.True(game.GameState.CityState.LikesSent.ContainsKey("Jack"));
		// A like is recorded on both sides: the friend is added to the player's LikesSent, and the
		// friend's like count rises by one.
		Assert.Equal(likes + 1, game.VisitManager.VisitGameState.CityState.NumOfLikes);
		hud.OnBackClicked();
		GameHost.RunFrames(5);

		Assert.False(game.VisitManager.IsVisiting);
		Assert.IsType<HudMainMenu>(game.MenuManager.HudMenu);
		Assert.Same(game.GameState, game.LevelController.GameState);
		// Coming back restores the player's state and main HUD, and the social menu is left on
		// top.
		Assert.IsType<SocialMenu>(game.MenuManager.TopMenu);
		ProgressJobs.CloseMenus();
		((HudMainMenu)game.MenuManager.HudMenu).QuestButton.ButtonClicked();
		// The quest button starts a dialogue; once it is tapped through and ten frames run, the
		// advisor menu is on top.
		GameBoot.TapThroughDialogue(game);
		GameHost.RunFrames(10);
		Assert.IsType<AdvisorMenu>(game.MenuManager.TopMenu);
		GameHost.Stop();
	}

	[Fact]
	public void AVisitLeavesThePlayersOwnStateUnchanged()
	{
		GameController game = GameBoot.NewCity();
		string own = Encode(game.GameState);
		VisitJack(game);
		// Resources given through the visit's own state manager must not reach the player's state,
		// which must encode the same as before the visit.
		game.VisitManager.VisitStateManager.TransactionManager.Give(ResourceDictionary.Create(1000, 5));
		((HudVisitMenu)game.MenuManager.HudMenu).OnBackClicked();
		GameHost.RunFrames(5);

		Assert.Equal(own, Encode(game.GameState));
		GameHost.Stop();
	}

	[Fact]
	public void OnAVisitTheSpeedupAndMarketButtonsSayWhyNothingOpens()
	{
		GameController game = GameBoot.NewCity();
		VisitJack(game);
		HudVisitMenu hud = (HudVisitMenu)game.MenuManager.HudMenu;
		// New empty objects are passed as the buttons' transforms; the handlers place a text below
		// each, which the asserts then read.
		Transform speedup = new GameObject("Speedup").transform, market = new GameObject("Market").transform;
		hud.OnSpeedUpClicked(speedup);
		hud.OnMarketClicked(market);

		Assert.NotEmpty(market.GetComponentInChildren<UnityEngine.UI.Text>().text);
		Assert.NotEmpty(speedup.GetComponentInChildren<UnityEngine.UI.Text>().text);
		GameHost.Stop();
	}
}

public class SocialJobsSocialMenuTests
{
	/// <summary>With social unlocked, taps the HUD button that opens the social menu.</summary>
	static SocialMenu Open(GameController game, System.Action<HudMainMenu> tap)
	{
		game.MenuManager.ClearMenus();
		game.StateManager.SetFeatureLockState(Feature.Social, true);
		tap((HudMainMenu)game.MenuManager.HudMenu);
		GameHost.RunFrames(3);
		return Assert.IsType<SocialMenu>(game.MenuManager.TopMenu);
	}

	[Fact]
	public void TheCommunityButtonOpensSocialWhereTheFacebookRewardCantBeClaimedOffline()
	{
		GameController game = GameBoot.NewCity();
		SocialMenu menu = Open(game, hud => hud.OnCommunityButtonClicked());
		int gems = game.GameState.PlayerState.Gems;
		// Offline, claiming the connect reward gives no gems, leaves the reward uncollected and
		// closes the social menu.
		menu.OnClaimClicked();
		GameHost.RunFrames(3);

		Assert.Equal(gems, game.GameState.PlayerState.Gems);
		Assert.False(game.GameState.PlayerState.CollectedFacebookConnectReward);
		Assert.Null(game.MenuManager.GetMenu<SocialMenu>());
		GameHost.Stop();
	}

	[Fact]
	public void TheResidentsButtonOpensSocialOnTheResidentsBoard()
	{
		SocialMenu menu = Open(GameBoot.NewCity(), hud => hud.OnResidentsButtonClicked());
		// The sidebar's selected cell shows which board the residents button opened.
		Assert.Equal(SocialMenu.SocialMenuCategory.Residents, menu.GetComponentInChildren<SocialMenuSidebar>().SelectedCell.Category);
		GameHost.Stop();
	}
}

public class SocialJobsSettingsTests
{
	/// <summary>Opens the settings from the HUD button and runs the frames of its open animation.</summary>
	static SettingsMenu OpenSettings(GameController game)
	{
		game.MenuManager.ClearMenus();
		((HudMainMenu)game.MenuManager.HudMenu).OnSettingsButtonClicked();
		// The menu is on top as soon as the handler returns; the frames after that only run its
		// open animation.
		SettingsMenu menu = Assert.IsType<SettingsMenu>(game.MenuManager.TopMenu);
		GameHost.RunFrames(3);
		return menu;
	}

	[Fact]
	public void SettingsTogglesAreKeptAndAppliedToSound()
	{
		GameController game = GameBoot.NewCity();
		string dataPath = Application.persistentDataPath;
		SettingsMenu menu = OpenSettings(game);
		// Turning off music and sound also switches off the sound manager's background music and
		// effects at once.
		menu.OnMusicToggled(false);
		menu.OnSoundToggled(false);
		menu.OnNotificationsToggled(false);

		Assert.False(SoundManager.Instance.BGM_ON);
		Assert.False(SoundManager.Instance.SFX_ON);
		GameHost.Stop();

		// A second boot from the same data folder must find all three settings still off and music
		// not playing.
		game = GameBoot.NewCity(dataPath);
		Assert.False(NanoSettings.Music);
		Assert.False(NanoSettings.Sound);
		Assert.False(NanoSettings.Notifications);
		Assert.False(SoundManager.Instance.BGM_ON);

		// As on iOS or in the editor, Unity's own platform is the active one.
		Social.Active = new UnityEngine.SocialPlatforms.Local();
		menu = OpenSettings(game);
		Assert.Contains(menu.GetComponentsInChildren<UnityEngine.UI.Text>(true), t => t.text == "Log in to Google Play");
		GameHost.Stop();
	}

	[Fact]
	public void TheSettingsMenuHearsTheGooglePlaySignInStartAndFail()
	{
		SettingsMenu menu = OpenSettings(GameBoot.NewCity());
		List<string> log = new List<string>();
		Application.LogCallback onLog = (message, trace, type) => log.Add(message);
		// Log messages are collected only while the handler runs; the callback is removed again
		// before the asserts.
		Application.logMessageReceived += onLog;
		// The button calls it as a persistent listener does; direct calls compile out off Android.
		typeof(SettingsMenu).GetMethod("OnGooglePlayClicked").Invoke(menu, null);
		Application.logMessageReceived -= onLog;
		// Both the start and the failure of the sign-in must be logged during the one call.
		Assert.Contains(log, m => m.Contains("SocialAuthenticationStarted"));
		Assert.Contains(log, m => m.Contains("SocialAuthenticationFailed"));
		GameHost.Stop();
	}
}

/// <summary>Runs a player's tap inside a frame, after the game's own updates, as the input system does.</summary>
public class SocialJobsTap : MonoBehaviour
{
	System.Action action;

	void Update()
	{
		// The action is cleared before it runs, so it is called once even if it runs more frames
		// itself.
		System.Action a = action;
		action = null;
		if (a != null) a();
	}

	public static void InFrame(System.Action action)
	{
		// The new component's Update fires in the next frame that RunFrames runs, which calls the
		// action there.
		new GameObject("SocialJobsTap").AddComponent<SocialJobsTap>().action = action;
		GameHost.RunFrames(1);
	}
}
