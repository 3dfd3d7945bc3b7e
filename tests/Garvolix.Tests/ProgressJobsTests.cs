/*
 * Drives a booted city through the player's progress systems (levels, quests, achievements, daily
 * rewards, the tutorial, city events, tweets and moodlets). It calls the same handlers that taps
 * and buttons call, then runs frames with GameHost.RunFrames so menus, popups and billboards can
 * react. The static ProgressJobs helpers, imported with using static, read the global MenuManager
 * and GameState instances. Top and CloseMenus exit menus until the wanted one is on top, LevelUp
 * and VisitCityHall play common player actions, and Restart moves the clock on and boots again
 * from the same data folder. Each test boots its own game and ends it with GameHost.Stop.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static ProgressJobs;

static class ProgressJobs
{
	// The player closes the menus above T.
	public static T Top<T>() where T : BaseMenu
	{
		// Each pass exits the top menu and gives it three frames to go, for at most ten passes, so
		// a menu that reopens itself cannot hang the test. The result is null when the loop ends
		// with no menu or with a menu that is not a T.
		for (int i = 0; i < 10 && MenuManager.Instance.TopMenu != null && !(MenuManager.Instance.TopMenu is T); i++) {
			MenuManager.Instance.TopMenu.ExitMenu();
			GameHost.RunFrames(3);
		}
		return MenuManager.Instance.TopMenu as T;
	}

	/// <summary>
	/// NoMenu is abstract and declares nothing, so unless the top menu is of a derived type the
	/// loop in Top stops only when no menu is left or after ten exits.
	/// </summary>
	public static void CloseMenus() { Top<NoMenu>(); }
	public abstract class NoMenu : BaseMenu { }
	/// <summary>
	/// Reads through GameState.Instance on every access, so after Restart it already points at the
	/// new game's player.
	/// </summary>
	public static PlayerState Player { get { return GameState.Instance.PlayerState; } }

	// A city hall tap, once its tax is taken, opens its menu.
	public static void VisitCityHall()
	{
		// Closing first makes the city hall menu the top one when it opens; closing afterwards
		// leaves the screen clear for the test's next step.
		CloseMenus();
		MenuManager.Instance.ShowMenu(CityHallMenu.Create());
		GameHost.RunFrames(3);
		CloseMenus();
	}

	public static void LevelUp(GameController game)
	{
		// Gives exactly the experience that the current level asks for, so the player rises one
		// level (from 1 to 2 in these tests) and the level-up popup opens.
		game.StateManager.TransactionManager.Give(ResourceDictionary.Create(experience: Parameters.Instance.GetExperienceForLevelSingle(Player.Level)));
		GameHost.RunFrames(3);
		// Tapping the popup collects the level's reward. The reward tests below show that a later
		// CollectLevelUpReward then finds nothing, and the 90 frames let the collection finish
		// before the caller goes on.
		Top<LevelUpPopup>().OnClick();
		GameHost.RunFrames(90);
	}

	public static GameController Restart(GameController game, int days)
	{
		// 86400 seconds make a day, and the daily reward tests depend on this shift carrying into
		// the next boot: 0 days offers no new reward, 1 day offers the next one, 3 days restart
		// the cycle.
		game.StateManager.ChangeTime(days * 86400);
		// The data folder is read before GameHost.Stop and handed to GameBoot.NewCity, so the next
		// game starts from the same saved files.
		string data = Application.persistentDataPath;
		GameHost.Stop();
		return GameBoot.NewCity(data);
	}
}

public class ProgressJobsLevelTests
{
	[Fact]
	public void ExperienceRaisesTheLevelAndThePopupCollectsIt()
	{
		GameController game = GameBoot.NewCity();
		// 150 experience is enough to reach level 2 from a new city, as the next assert checks.
		game.StateManager.TransactionManager.Give(ResourceDictionary.Create(experience: 150));
		GameHost.RunFrames(3);
		Assert.Equal(2, Player.Level);
		LevelUpPopup popup = Top<LevelUpPopup>();
		ResourceLayout layout = popup.GetComponentInChildren<ResourceLayout>();
		Assert.NotEmpty(layout.Cells);
		// The star animation's event reveals the reward.
		popup.DisplayReward();
		// Every reward cell must show its icon object, its icon and its text once the reward is
		// revealed.
		Assert.All(layout.Cells.Values, c => Assert.True(c.Icon.gameObject.activeSelf && c.Icon.enabled && c.Text.enabled));
		// Tapping collects level 2's reward: LastCollectedLevel moves to 2 and the Quests feature
		// unlocks.
		popup.OnClick();
		GameHost.RunFrames(3);
		Assert.Equal(2, Player.LastCollectedLevel);
		Assert.True(Player.IsUnlocked(Feature.Quests));
		GameHost.Stop();
	}

	[Fact]
	public void ALevelRewardIsCollectedOnceAndALockedBuildingShowsTheLockPopup()
	{
		GameController game = GameBoot.NewCity();
		CloseMenus();
		// At level 1 the airport is locked, so its tap opens the feature lock popup and not the
		// building.
		game.LevelController.Grid.GetFirstLevelObjectWithType<AirportBuildingController>().OnTap();
		GameHost.RunFrames(3);
		Assert.IsType<FeatureLockPopup>(game.MenuManager.TopMenu);
		ResourceDictionary reward;
		// Before any level-up there is no reward to collect, so reward stays null.
		game.StateManager.CollectLevelUpReward(out reward);
		Assert.Null(reward);
		LevelUp(game);
		int cash = Player.Cash;
		// LevelUp has already collected level 2's reward through the popup, so a second collect
		// yields null and leaves cash unchanged.
		game.StateManager.CollectLevelUpReward(out reward);
		Assert.Null(reward);
		Assert.Equal(cash, Player.Cash);
		// Level 2 does not unlock Tweets.
		Assert.False(Player.IsUnlocked(Feature.Tweets));
		GameHost.Stop();
	}
}

public class ProgressJobsQuestTests
{
	[Fact]
	public void AQuestUnlocksProgressesAndIsCollectedFromTheAdvisorMenu()
	{
		GameController game = GameBoot.NewCity();
		LevelUp(game);
		// Reaching level 2 makes quest 914100 active; the indexer would throw if it were missing.
		Quests.ActiveQuestData quest = game.GameState.TasksState.ActiveQuests[914100];
		HudMainMenu hud = (HudMainMenu)game.MenuManager.HudMenu;
		hud.QuestButton.ButtonClicked();
		// The quest's dialogue plays first; the player taps through it.
		Assert.True(game.MenuManager.CharacterLayer.DialogueInProgress);
		// Each tap advances the dialogue. At most six taps, ten frames apart, are tried until a
		// menu appears, so a dialogue that never ends fails the IsType assert below and does not
		// loop forever.
		for (int i = 0; i < 6 && game.MenuManager.TopMenu == null; i++) {
			game.MenuManager.CharacterLayer.OnPointerDown(null);
			GameHost.RunFrames(10);
		}
		Assert.IsType<AdvisorMenu>(game.MenuManager.TopMenu);
		// Opening the quest through its dialogue starts it.
		Assert.True(quest.IsInProgress);
		// One city hall visit completes the quest's step, so its reward becomes ready.
		VisitCityHall();
		Assert.True(quest.IsRewardReady);
		int cash = Player.Cash;
		// With the reward ready, the quest button collects it, adding 300 cash and moving 914100
		// into CompletedQuests.
		hud.QuestButton.ButtonClicked();
		GameHost.RunFrames(90);
		Assert.Contains(914100, game.GameState.TasksState.CompletedQuests);
		Assert.Equal(cash + 300, Player.Cash);
		CloseMenus();
		GameHost.Stop();
	}

	[Fact]
	public void TheAdvisorsWalkthroughPointsAtTheCityHallUntilItIsVisited()
	{
		GameController game = GameBoot.NewCity();
		LevelUp(game);
		Quests.ActiveQuestData quest = game.GameState.TasksState.ActiveQuests[914100];
		((HudMainMenu)game.MenuManager.HudMenu).QuestButton.ButtonClicked();
		for (int i = 0; i < 6 && game.MenuManager.TopMenu == null; i++) {
			game.MenuManager.CharacterLayer.OnPointerDown(null);
			GameHost.RunFrames(10);
		}
		// Walkthrough closes the advisor menu and puts a guide billboard on the city hall.
		game.MenuManager.TopMenu.GetComponentInChildren<AdvisorMenuFooter>().Walkthrough();
		GameHost.RunFrames(3);
		Assert.Null(game.MenuManager.TopMenu);
		CityHallBuildingController hall = game.LevelController.Grid.GetFirstLevelObjectWithType<CityHallBuildingController>();
		Assert.NotNull(hall.GetBillboard<GuideBillboard>());
		// The first tap takes the tax, the second opens the city hall.
		hall.OnTap();
		hall.OnTap();
		GameHost.RunFrames(3);
		Assert.True(quest.IsRewardReady);
		GameHost.Stop();
	}

	[Fact]
	public void AnUnmetPrerequisiteKeepsAQuestLockedAndATimedQuestExpiresAndRenews()
	{
		GameController game = GameBoot.NewCity();
		TasksState tasks = game.GameState.TasksState;
		// A new level-1 city has no active quests.
		Assert.Empty(tasks.ActiveQuests);
		LevelUp(game);
		// Quest 914101 stays locked while quest 914100 is not yet completed.
		Assert.False(tasks.ActiveQuests.ContainsKey(914101));
		// Viewing starts the quest, as the button does in the tests above.
		game.QuestManager.View(914100, null);
		VisitCityHall();
		ResourceDictionary reward;
		game.QuestManager.CollectReward(914100, out reward);
		// The second collect finds the reward already taken and yields null. Completing 914100 is
		// what makes 914101 active on the next line.
		game.QuestManager.CollectReward(914100, out reward);
		Assert.Null(reward);
		Quests.ActiveQuestData timed = tasks.ActiveQuests[914101];
		game.QuestManager.View(914101, null);
		// Its step asks for two visits.
		VisitCityHall();
		Assert.False(timed.IsRewardReady);
		// Two hours pass, but the quest only shows as expired after UpdateQuests checks the clock.
		game.StateManager.ChangeTime(7200);
		game.QuestManager.UpdateQuests();
		Assert.True(timed.IsExpired);
		int gems = Player.Gems;
		// Renewing costs 5 gems and puts the quest back in progress.
		game.QuestManager.RenewExpiredQuest(914101);
		Assert.True(timed.IsInProgress);
		Assert.Equal(gems - 5, Player.Gems);
		GameHost.Stop();
	}
}

public class ProgressJobsAchievementTests
{
	[Fact]
	public void AnEventCompletesAnAchievementStepCollectedFromTheMenu()
	{
		GameController game = GameBoot.NewCity();
		AchievementData data = game.GameState.TasksState.Achievements[914200];
		VisitCityHall();
		// The city hall visit alone completes the achievement's step, and it waits to be
		// collected.
		Assert.Equal(AchievementPhase.ReadyToCollect, data.AchievementPhase);
		int gems = Player.Gems;
		((HudMainMenu)game.MenuManager.HudMenu).OnAchievementsButtonClicked();
		GameHost.RunFrames(10);
		// Only the first active cell is used, since the menu may hold inactive cells.
		game.MenuManager.TopMenu.GetComponentsInChildren<AchievementsMenuCell>().First(c => c.gameObject.activeSelf).ButtonClicked_Collect();
		GameHost.RunFrames(3);
		// Collecting gives 2 gems and moves the achievement to level 1; collecting again yields
		// null and no more gems.
		Assert.Equal(gems + 2, Player.Gems);
		Assert.Equal(1, data.Level);
		ResourceDictionary again;
		game.AchievementManager.Collect(data, out again);
		Assert.Null(again);
		Assert.Equal(gems + 2, Player.Gems);
		GameHost.Stop();
	}
}

public class ProgressJobsDailyRewardTests
{
	static GameController StartAtLevelTwo()
	{
		GameController game = GameBoot.NewCity();
		LevelUp(game);
		// A restart with no time shift boots a level-2 game whose intro offers the daily reward.
		return Restart(game, 0);
	}

	[Fact]
	public void TheFirstIntroOfADayOffersTheRewardAndCollectsIt()
	{
		GameController game = StartAtLevelTwo();
		int cash = Player.Cash;
		// The first collection sets the counter to 1 and pays 100 cash.
		Top<DailyRewardMenu>().ButtonClicked_CollectReward();
		GameHost.RunFrames(3);
		Assert.Equal(1, Player.DailyRewardData.Counter);
		Assert.Equal(cash + 100, Player.Cash);
		GameHost.Stop();
	}

	[Fact]
	public void ARewardIsCollectedOnceADayAndAMissedDayRestartsTheCycle()
	{
		GameController game = StartAtLevelTwo();
		Top<DailyRewardMenu>().ButtonClicked_CollectReward();
		GameHost.RunFrames(3);
		game = Restart(game, 0);
		// On the same day no daily reward menu opens, so Top returns null.
		Assert.Null(Top<DailyRewardMenu>());
		game = Restart(game, 1);
		int gems = Player.Gems;
		Top<DailyRewardMenu>().ButtonClicked_CollectReward();
		// A visit one day later moves the counter to 2, which pays 2 gems.
		Assert.Equal(2, Player.DailyRewardData.Counter);
		Assert.Equal(gems + 2, Player.Gems);
		game = Restart(game, 3);
		Top<DailyRewardMenu>().ButtonClicked_CollectReward();
		// A gap of three days resets the counter, so the cycle starts again at 1.
		Assert.Equal(1, Player.DailyRewardData.Counter);
		GameHost.Stop();
	}
}

public class ProgressJobsTutorialTests
{
	[Fact]
	public void ANewGamePlaysTheLevelOneTutorialToItsEnd()
	{
		// The tutorial waits for the player: its dialogue, then a tap on the bakery.
		GameController game = GameBoot.Start();
		Assert.Equal("Tutorial_Level1", game.GameState.TutorialState.CurrentTutorial);
		Assert.True(game.MenuManager.CharacterLayer.DialogueInProgress);
		game.MenuManager.GetMenu<LegalNoticePopup>().OnAgreeClicked();
		GameBoot.PlayTutorial(game);
		Assert.True(game.GameState.TutorialState.IsFinished("Tutorial_Level1"));
		Assert.False(game.GameState.TutorialState.IsInTutorial);
		// Finishing the tutorial unlocks Population and PlayerMenu.
		Assert.True(Player.IsUnlocked(Feature.Population));
		Assert.True(Player.IsUnlocked(Feature.PlayerMenu));

		DialogueProfile dialogue = null;
		// Builds a one-line dialogue from JSON whose text has nested bold and italic tags.
		Assert.True(new JSONDecoder("{\"d\": {\"profileId\": 914051, \"dialogue\": [{\"character\": 914001, \"speak\": \"Taxes -> <b><i>up</i></b> today!\"}]}}").Get("d", ref dialogue));
		game.MenuManager.CharacterLayer.StartDialogue(dialogue, null);
		// The first tap shows the whole line; both tags close after their word.
		game.MenuManager.CharacterLayer.OnPointerDown(null);
		// The expected text moves the space before "up" inside the opening tags and turns the
		// space after the closing tags into a line break: "Taxes -> <b><i>up</i></b> today!" is
		// shown as "Taxes -><b><i> up</i></b>", newline, "today!".
		Assert.Contains(game.MenuManager.CharacterLayer.GetComponentsInChildren<UnityEngine.UI.Text>(true), t => t.text == "Taxes -><b><i> up</i></b>\ntoday!");
		GameHost.Stop();
	}

	[Fact]
	public void TapsAwayFromTheBakeryAreHeldUntilItsMenuEndsTheTutorial()
	{
		GameController game = GameBoot.Start();
		game.MenuManager.GetMenu<LegalNoticePopup>().OnAgreeClicked();
		GameBoot.TapThroughDialogue(game);
		// While the arrow waits, the city hall's taps (its tax, then its menu) and the HUD's buttons are held.
		GameBoot.TapTile(game, 20, 20);
		GameBoot.TapTile(game, 20, 20);
		GameHost.RunFrames(20);
		Assert.Null(game.MenuManager.TopMenu);
		// These buttons are captured once and checked again after the tutorial, so the same
		// instances must turn interactable.
		UnityEngine.UI.Button[] hud = game.MenuManager.HudMenu.GetComponentsInChildren<UnityEngine.UI.Button>();
		Assert.NotEmpty(hud);
		Assert.DoesNotContain(hud, b => b.IsInteractable());
		// The tap on the bakery's tile opens its contracts menu, which ends the tutorial and
		// unlocks PlayerMenu.
		GameBoot.TapTile(game, 24, 20);
		GameHost.RunFrames(30);
		Assert.IsType<BusinessContractsMenu>(game.MenuManager.TopMenu);
		Assert.True(game.GameState.TutorialState.IsFinished("Tutorial_Level1"));
		Assert.True(Player.IsUnlocked(Feature.PlayerMenu));
		Assert.All(hud, b => Assert.True(b.IsInteractable()));

		// After the tutorial, a mouse click on the bakery, with no finger on the screen, opens its menu again.
		CloseMenus();
		// BuildingJobs.At makes a pointer event for tile (24, 20), and the down-up pair plays a
		// click with no touch on the screen.
		UnityEngine.EventSystems.PointerEventData click = BuildingJobs.At(game, 24, 20);
		game.LevelTouchController.OnPointerDown(click);
		game.LevelTouchController.OnPointerUp(click);
		GameHost.RunFrames(20);
		Assert.IsType<BusinessContractsMenu>(game.MenuManager.TopMenu);
		GameHost.Stop();
	}

	[Fact]
	public void ASavedTutorialResumesAfterItsCheckpoint()
	{
		GameController game = GameBoot.NewCity();
		string data = Application.persistentDataPath;
		GameHost.Stop();
		string save = SaveGameController.GetSaveGameFullPath(SaveGameController.SaveGameFilename);
		// The pattern [^}]* stops at the first closing brace, so it replaces the whole
		// tutorialState object only while that object holds no nested object. The replacement
		// leaves the level-1 tutorial saved at checkpoint 1.
		string json = Regex.Replace(File.ReadAllText(save), "\"tutorialState\":\\s*\\{[^}]*\\}", "\"tutorialState\":{\"currentTutorial\":\"Tutorial_Level1\",\"checkpoint\":1}");
		// $1 keeps the matched feature name, so both unlock flags are written back as false.
		File.WriteAllText(save, Regex.Replace(json, "\"(Population|PlayerMenu)\":\\s*true", "\"$1\":false"));
		game = GameBoot.NewCity(data);
		// On loading, the tutorial resumes after checkpoint 1 and runs to its end. That run
		// unlocks PlayerMenu again but leaves Population locked.
		Assert.True(game.GameState.TutorialState.IsFinished("Tutorial_Level1"));
		Assert.False(Player.IsUnlocked(Feature.Population));
		Assert.True(Player.IsUnlocked(Feature.PlayerMenu));
		GameHost.Stop();
	}
}

public class ProgressJobsCityEventTests
{
	[Fact]
	public void AnUnlockedCityEventIsAnsweredAndCollectedInTheAdvisorMenu()
	{
		GameController game = GameBoot.NewCity();
		// Unlocking city events makes event 914400 active at once.
		game.StateManager.SetFeatureLockState(Feature.CityEvents, true);
		CityEventState events = game.GameState.CityState.CityEvents;
		Assert.True(events.IsEventActive(914400));
		CloseMenus();
		((HudMainMenu)game.MenuManager.HudMenu).QuestButton.ButtonClicked();
		GameHost.RunFrames(3);
		AdvisorMenu menu = (AdvisorMenu)game.MenuManager.TopMenu;
		// The player taps the Finance advisor's tab in the header.
		menu.GetComponentInChildren<AdvisorMenuHeader>().Button_CellSelected(menu.GetComponentsInChildren<AdvisorMenuHeaderCell>().Single(c => c.Category == QuestCategory.Finance));
		int cash = Player.Cash, gems = Player.Gems;
		// Answering with option A costs 200 cash and leaves the event waiting to be collected.
		menu.GetComponentInChildren<AdvisorMenuIssueHolder>(true).Button_SelectOptionA();
		Assert.Equal(cash - 200, Player.Cash);
		Assert.True(events.IsEventReadyToCollect(914400));
		// Collecting with the Great button gives 3 gems and moves the event to CompletedEvents.
		menu.GetComponentInChildren<AdvisorMenuIssueResultHolder>(true).Button_Great();
		Assert.Equal(gems + 3, Player.Gems);
		Assert.True(events.CompletedEvents.ContainsKey(914400));
		CloseMenus();
		GameHost.Stop();
	}

	[Fact]
	public void ATradeWithoutTheCashIsRefusedAndAnUnansweredEventTimesOut()
	{
		GameController game = GameBoot.NewCity();
		game.StateManager.SetFeatureLockState(Feature.CityEvents, true);
		CityEventState events = game.GameState.CityState.CityEvents;
		CityEventProfile park = GameProfile.Instance.GetProfile<CityEventProfile>(914400);
		// Takes all cash but 100, so the player holds exactly 100 cash.
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(Player.Cash - 100));
		// With 100 cash the answer is refused: the event stays active and no cash is taken.
		game.CityEventManager.CompleteEvent(park, 0);
		Assert.True(events.IsEventActive(914400));
		Assert.Equal(100, Player.Cash);
		// Moving the clock on by the full timeout lets UpdateEvents end the unanswered event.
		game.StateManager.ChangeTime((int)Parameters.Instance.CityEventTimeout());
		game.CityEventManager.UpdateEvents();
		Assert.False(events.IsEventActive(914400));
		GameHost.Stop();
	}
}

public class ProgressJobsTweetTests
{
	[Fact]
	public void ADemandTweetIsMetByAContractAndItsResponseCollected()
	{
		GameController game = GameBoot.NewCity();
		game.StateManager.SetFeatureLockState(Feature.Tweets, true);
		// 120 frames give the feed time to post a demand tweet. Single fails if there is none or
		// more than one.
		GameHost.RunFrames(120);
		DemandTweet demand = game.GameState.TasksState.ActiveTweets.OfType<DemandTweet>().Single();
		BuildingState bakery = game.GameState.LevelState.GetAllLevelObjectsWithType<BusinessBuildingState>()[0];
		// The demand tweet's EventParameter names the contract that meets it. Starting that
		// contract at the first bakery posts a response tweet.
		game.StateManager.StartContract(bakery, GameProfile.Instance.GetProfile<ContractProfile>(demand.EventParameter), 0, null, null);
		GameHost.RunFrames(3);
		Object.FindObjectsOfType<TweetCell>().First(c => c.Tweet is ResponseTweet).Collect();
		// Collecting the response tweet adds one of collectible 914500.
		Assert.Equal(1, game.GameState.CityState.GetCollectibleAmount(914500));
		// The collected response's cell closes and frees the feed's slot for the next tweet.
		GameHost.RunFrames(30);
		Assert.DoesNotContain(Object.FindObjectsOfType<TweetCell>(), c => c.Tweet is ResponseTweet);
		Assert.Empty(game.GameState.TasksState.ActiveTweets);
		GameHost.Stop();
	}
}

public class ProgressJobsMoodletTests
{
	[Fact]
	public void AHouseMoodletIsSatisfiedByItsContractAndRewardsOnItsBillboard()
	{
		GameController game = GameBoot.NewCity();
		game.StateManager.SetFeatureLockState(Feature.Moodlets, true);
		// The city has exactly one house, and unlocking moodlets gives it moodlet 914600.
		ResidentialBuildingState house = game.GameState.LevelState.GetAllLevelObjectsWithType<ResidentialBuildingState>().Single();
		Assert.Equal(914600, house.Moodlet.Profile.ProfileId);
		GameHost.RunFrames(3);
		Assert.NotNull(Object.FindObjectOfType<MoodletBillboard>());
		BuildingState bakery = game.GameState.LevelState.GetAllLevelObjectsWithType<BusinessBuildingState>()[0];
		game.StateManager.StartContract(bakery, GameProfile.Instance.GetProfile<ContractProfile>(30001), 0, null, null);
		// The contract is sped up so it completes within the next 60 frames, and its completion
		// satisfies the house's moodlet.
		game.StateManager.SpeedupContract(bakery, 0, null, null);
		GameHost.RunFrames(60);
		Assert.True(house.Moodlet.IsSatisfied);
		int gems = Player.Gems;
		// Collecting on the reward billboard gives 3 gems and removes the house's moodlet.
		Object.FindObjectOfType<MoodletRewardBillboard>().OnCollectClicked();
		Assert.Equal(gems + 3, Player.Gems);
		Assert.Null(house.Moodlet);
		GameHost.Stop();
	}

	[Fact]
	public void TheMoodletRewardShowsWhileTheHouseCanBeUpgraded()
	{
		GameController game = GameBoot.NewCity();
		game.StateManager.SetFeatureLockState(Feature.Moodlets, true);
		LevelUp(game);
		// The second argument sets the frame length; 20 one-second frames let the billboards
		// appear after the level-up.
		GameHost.RunFrames(20, 1f);
		ResidentialBuildingController house = game.LevelController.GetComponentsInChildren<ResidentialBuildingController>().Single();
		Assert.NotNull(house.GetBillboard<UpgradeableBillboard>());
		// While the house can be upgraded, its moodlet billboard is the one shown first.
		Assert.True(house.GetBillboard<MoodletBillboard>().IsPrioritized);
		BuildingState bakery = game.GameState.LevelState.GetAllLevelObjectsWithType<BusinessBuildingState>()[0];
		game.StateManager.StartContract(bakery, GameProfile.Instance.GetProfile<ContractProfile>(30001), 0, null, null);
		game.StateManager.SpeedupContract(bakery, 0, null, null);
		GameHost.RunFrames(60);

		// Once the moodlet is satisfied, its reward billboard takes priority over the upgrade
		// billboard.
		Assert.True(house.GetBillboard<MoodletRewardBillboard>().IsPrioritized);
		Assert.False(house.GetBillboard<UpgradeableBillboard>().IsPrioritized);
		GameHost.Stop();
	}
}
