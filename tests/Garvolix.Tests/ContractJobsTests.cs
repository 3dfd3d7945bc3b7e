/*
 * Drives contract, buff and HR-boost flows the way a player does. Each test boots a fresh city
 * through GameBoot, opens a building's menu by taps, and acts through the menu's own handlers or
 * private fields reached by reflection. Time is moved with ChangeTime followed by RunFrames, and
 * the test then checks cash, gems, collectibles and contract lists. The helpers chain: OpenBakery
 * boots and opens the bakery's menu, BuildInNewCity closes that menu and calls Build, and
 * DoubleTap reaches a menu's private cell list. Each test calls GameHost.Stop as its last step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Contracts of the bakery (11001) and of built factories, warehouses and bistros (9130xx); buffs and HR boosts.</summary>
public class ContractJobsTests
{
	/// <summary>
	/// Reads an instance field by name, public or not, from an object. OnlineJobsTests uses it too.
	/// </summary>
	internal static T Field<T>(object o, string name)
	{
		// Walks from the runtime type up through each base type, because a private field declared
		// on a base class is not returned when asking the derived type. The loop ends after
		// System.Object, whose BaseType is null.
		for (System.Type t = o.GetType(); t != null; t = t.BaseType) {
			FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			// The most derived declaration wins, so a same-named field on a base type is never
			// reached. The cast throws when the field's value is not a T.
			if (f != null) return (T)f.GetValue(o);
		}
		// No level declares the name: returns null for reference types, so a mistyped name
		// surfaces later as a NullReferenceException.
		return default(T);
	}

	/// <summary>Boots, closes the popups the start queues, and taps the bakery, as the player opens its contracts.</summary>
	internal static BusinessContractsMenu OpenBakery(out GameController game, out BusinessBuildingController bakery)
	{
		game = GameBoot.NewCity();
		ProgressJobs.CloseMenus();
		// Single throws unless exactly one bakery with profile 11001 exists in the level.
		bakery = game.LevelController.GetComponentsInChildren<BusinessBuildingController>().Single(b => b.Profile.ProfileId == 11001);
		bakery.OnTap();
		// Gives the menu frames to open before TopMenu is checked. IsType fails the test if
		// another menu is on top and otherwise returns it cast.
		GameHost.RunFrames(40);
		return Assert.IsType<BusinessContractsMenu>(game.MenuManager.TopMenu);
	}

	/// <summary>Builds a business from the Production menu next to the road, lets its construction end and taps it to open.</summary>
	internal static T Build<T>(GameController game, int profileId, int x) where T : BuildingController
	{
		// The row is fixed at 17 and only the column varies.
		T building = BuildingJobs.Place<T>(game, ConstructionMenuCategory.Production, profileId, x, 17);
		// Moves the clock 11 forward so the new building's construction is over by the time the
		// frames run.
		game.StateManager.ChangeTime(11);
		GameHost.RunFrames(30);
		// The first tap collects the construction, the second opens the building's menu.
		building.OnTap();
		GameHost.RunFrames(2);
		building.OnTap();
		GameHost.RunFrames(40);
		return building;
	}

	/// <summary>Boots, closes the start's popups and the bakery's menu, then builds the business beside the road and opens its menu.</summary>
	internal static T BuildInNewCity<T>(out GameController game, int profileId) where T : BuildingController
	{
		// The bakery's menu is closed first so the built business's menu becomes the top menu. The
		// frames let the close finish.
		OpenBakery(out game, out _).ExitMenu();
		GameHost.RunFrames(2);
		return Build<T>(game, profileId, 16);
	}

	/// <summary>Two quick taps on the cell of the contract, as the player double-taps it.</summary>
	internal static void DoubleTap(object menu, int cell)
	{
		// The list is read as a non-generic IList, so any menu whose private cells list holds
		// ContractCell items works. An index past the list throws.
		ContractCell target = (ContractCell)Field<System.Collections.IList>(menu, "cells")[cell];
		// Both down/up pairs are sent before any frame runs, so no frame passes between the two
		// taps.
		for (int i = 0; i < 2; i++) {
			PointerEventData e = new PointerEventData(EventSystem.current);
			target.OnPointerDown(e);
			target.OnPointerUp(e);
		}
		GameHost.RunFrames(2);
	}

	[Fact]
	public void StartsABusinessContract()
	{
		BusinessContractsMenu menu = OpenBakery(out GameController game, out BusinessBuildingController bakery);
		int cash = game.GameState.PlayerState.Cash;
		DoubleTap(menu, 0);
		// Starting the first bakery contract takes 10 cash at once.
		Assert.Equal(cash - 10, game.GameState.PlayerState.Cash);
		Assert.Equal(30001, bakery.Contracts.Active.Profile.ProfileId);
		GameHost.Stop();
	}

	[Fact]
	public void UnlocksAContractSlotForGems()
	{
		BusinessContractsMenu menu = OpenBakery(out GameController game, out BusinessBuildingController bakery);
		int gems = game.GameState.PlayerState.Gems;
		Field<SequentialContractSlotLayout>(menu, "layout").OnUnlockSlotClicked();
		// The bakery starts with two slots, so one unlock gives three, for 5 gems.
		Assert.Equal(3, bakery.Contracts.Capacity);
		Assert.Equal(gems - 5, game.GameState.PlayerState.Gems);
		GameHost.Stop();
	}

	[Fact]
	public void SpeedsUpTheActiveContractAndCollectsIt()
	{
		BusinessContractsMenu menu = OpenBakery(out GameController game, out BusinessBuildingController bakery);
		DoubleTap(menu, 0);
		int gems = game.GameState.PlayerState.Gems, cash = game.GameState.PlayerState.Cash;
		// The speed-up pays gems and ends and collects the contract in one step. That is why
		// Active is already null and the reward (50 cash, one collectible) is paid without a
		// collect tap.
		Field<SequentialContractSlotLayout>(menu, "layout").OnSpeedUpClicked();
		GameHost.RunFrames(2);
		Assert.True(game.GameState.PlayerState.Gems < gems);
		Assert.Null(bakery.Contracts.Active);
		Assert.Equal(cash + 50, game.GameState.PlayerState.Cash);
		Assert.Equal(1, game.GameState.CityState.Collectibles[50001]);
		GameHost.Stop();
	}

	[Fact]
	public void EndsAContractOnTimeAndCollectsTheLeftovers()
	{
		BusinessContractsMenu menu = OpenBakery(out GameController game, out BusinessBuildingController bakery);
		DoubleTap(menu, 0);
		menu.ExitMenu();
		// Moves the clock 61 forward, one past the bread contract's 60, so the contract has ended.
		game.StateManager.ChangeTime(61);
		GameHost.RunFrames(3, 61f);
		Assert.Null(bakery.Contracts.Active);
		// The ended contract's reward stays on the building as leftovers until collected; it is
		// not yet added to the player's cash.
		Assert.Equal(50, bakery.Contracts.Leftovers.Cash);
		int cash = game.GameState.PlayerState.Cash;
		bakery.GetBillboard<RewardBillboard>().OnCollectClicked();
		Assert.Equal(cash + 50, game.GameState.PlayerState.Cash);
		Assert.True(bakery.Contracts.Leftovers.IsEmpty());
		GameHost.Stop();
	}

	[Fact]
	public void ContractBillboardCollectsTheEndedContract()
	{
		BusinessContractsMenu menu = OpenBakery(out GameController game, out BusinessBuildingController bakery);
		DoubleTap(menu, 0);
		menu.ExitMenu();
		// Nothing creates this billboard; it is added as the buildings add theirs.
		ContractBillboard billboard = ContractBillboard.Create(bakery);
		game.MenuManager.BillboardManager.AddBillboardMenu(billboard);
		game.StateManager.ChangeTime(61);
		GameHost.RunFrames(3, 61f);
		int cash = game.GameState.PlayerState.Cash;
		billboard.OnCollectClicked();
		Assert.Equal(cash + 50, game.GameState.PlayerState.Cash);
		Assert.True(bakery.Contracts.Leftovers.IsEmpty());
		GameHost.Stop();
	}

	[Fact]
	public void FactoryContractsAreAllSpedUpFromThePopup()
	{
		// Builds the factory (profile 913010) and opens its menu.
		FactoryBuildingController factory = BuildInNewCity<FactoryBuildingController>(out GameController game, 913010);
		FactoryContractsMenu menu = Assert.IsType<FactoryContractsMenu>(game.MenuManager.TopMenu);
		int cash = game.GameState.PlayerState.Cash;
		DoubleTap(menu, 0);
		DoubleTap(menu, 0);
		// Two starts took 40 cash in all, 20 each, and both contracts run at once.
		Assert.Equal(cash - 40, game.GameState.PlayerState.Cash);
		Assert.Equal(2, factory.Contracts.Count);

		menu.OnUpgradeButtonClicked();
		GameHost.RunFrames(2);
		// Confirming the upgrade while contracts run leads to the speed-up popup checked next.
		Assert.IsType<BusinessUpgradePopup>(game.MenuManager.TopMenu).OnUpgradeClicked();
		GameHost.RunFrames(2);
		int gems = game.GameState.PlayerState.Gems;
		Assert.IsType<SpeedupContractsPopup>(game.MenuManager.TopMenu).OnBuyClicked();
		GameHost.RunFrames(2);
		Assert.True(game.GameState.PlayerState.Gems < gems);
		Assert.False(factory.Contracts.IsBusy);
		// After the paid speed-up neither contract is running, and four collectibles have been
		// collected in all.
		Assert.Equal(4, game.GameState.CityState.Collectibles[50001]);
		GameHost.Stop();
	}

	[Fact]
	public void WarehouseContractIsStartedAndItsSlotCollected()
	{
		MaterialShopBuildingController warehouse = BuildInNewCity<MaterialShopBuildingController>(out GameController game, 913011);
		WarehouseContractsMenu menu = Assert.IsType<WarehouseContractsMenu>(game.MenuManager.TopMenu);
		int cash = game.GameState.PlayerState.Cash;
		DoubleTap(menu, 0);
		Assert.Equal(cash - 30, game.GameState.PlayerState.Cash);
		// Warehouse contracts are held by slot index; ContractAt returns null once the slot is
		// collected.
		ContractState contract = warehouse.Contracts.ContractAt(0);
		Assert.Equal(913021, contract.Profile.ProfileId);

		game.StateManager.ChangeTime(61);
		GameHost.RunFrames(3, 61f);
		// The warehouse menu uses a simultaneous layout whose private slots list is reached
		// through two Field reads.
		List<BusinessContractSlot> slots = Field<List<BusinessContractSlot>>(Field<SimultaneousContractSlotLayout>(menu, "layout"), "slots");
		slots[0].OnCollectClicked();
		Assert.Equal(1, game.GameState.CityState.Collectibles[50002]);
		Assert.Null(warehouse.Contracts.ContractAt(0));
		GameHost.Stop();
	}

	[Fact]
	public void BusinessBuffStartsWhenBuiltExpiresAndIsRenewedFromTheManagerTab()
	{
		BusinessBuildingController bistro = BuildInNewCity<BusinessBuildingController>(out GameController game, 913012);
		// The manager buff is already running on a freshly built bistro.
		BusinessBuff buff = bistro.State.ManagerBusinessBuff;
		Assert.False(buff.IsEnded);

		List<BusinessBuff> expired = new List<BusinessBuff>();
		// The handler reads the buff from the event data's "buffs" entry. GameBoot.NewProcess
		// empties the event hub at each boot, so this subscription ends with the test's process.
		EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.BuffExpired, d => expired.Add(d.Get<BusinessBuff>("buffs"))));
		// 3601 is one past 3600, moving the clock beyond the buff's span.
		game.StateManager.ChangeTime(3601);
		GameHost.RunFrames(3, 3601f);
		Assert.Contains(buff, expired);

		BusinessContractsMenu menu = Assert.IsType<BusinessContractsMenu>(game.MenuManager.TopMenu);
		menu.OnManagerButtonClicked();
		int cash = game.GameState.PlayerState.Cash;
		// Renewing the ended buff takes 100 cash and restarts it.
		Field<ManagerTab>(menu, "_managerComponent").OnRenewClicked();
		Assert.Equal(cash - 100, game.GameState.PlayerState.Cash);
		Assert.False(buff.IsEnded);
		GameHost.Stop();
	}

	[Fact]
	public void BuysAnHRBoost()
	{
		GameController game = GameBoot.NewCity();
		// Nothing in the code creates this menu; a guide's OpenMenu does it so.
		HRBoostMenu menu = HRBoostMenu.Create();
		game.MenuManager.ShowMenu(menu, MenuManager.MenuDisplayMode.Instant);
		GameHost.RunFrames(3);
		int gems = game.GameState.PlayerState.Gems;
		// The first cell's boost costs 10 gems and records the boost under 913400.
		Field<List<HRBoostMenuCell>>(menu, "cells")[0].OnBuyClicked();
		Assert.Equal(gems - 10, game.GameState.PlayerState.Gems);
		Assert.NotNull(game.GameState.PlayerState.GetHRBoost(913400));
		GameHost.Stop();
	}

	[Fact]
	public void ContractRulesRefuseAndTimeAsTheCodeSays()
	{
		BusinessContractsMenu menu = OpenBakery(out GameController game, out BusinessBuildingController bakery);
		// The bakery's manager buff halves the 60 s of the bread contract.
		DoubleTap(menu, 0);
		Assert.Equal(30, bakery.Contracts.Active.ScaledDuration);
		// The range allows for the frames that ran after the contract started.
		Assert.InRange(bakery.Contracts.Active.EndTime - NanoTime.CurrentTime, 29, 30);
		// Two slots: a third contract is refused with no cost.
		DoubleTap(menu, 0);
		// Cash is read after the second contract has started, so any later change would come from
		// the refused third or from the unlocks.
		int cash = game.GameState.PlayerState.Cash;
		DoubleTap(menu, 1);
		Assert.Equal(2, bakery.Contracts.Count);
		Assert.Equal(cash, game.GameState.PlayerState.Cash);
		// Slots unlock up to six, then the unlock is refused.
		SequentialContractSlotLayout layout = Field<SequentialContractSlotLayout>(menu, "layout");
		int gems = game.GameState.PlayerState.Gems;
		// Capacity goes from 2 to 6 in four unlocks, so the last two clicks are refused. The four
		// unlocks together cost 15 gems and 1500 cash.
		for (int i = 0; i < 6; i++) layout.OnUnlockSlotClicked();
		Assert.Equal(6, bakery.Contracts.Capacity);
		Assert.Equal(gems - 15, game.GameState.PlayerState.Gems);
		Assert.Equal(cash - 1500, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}

	[Fact]
	public void AContractIsRefusedWhenCashIsShort()
	{
		BusinessContractsMenu menu = OpenBakery(out GameController game, out BusinessBuildingController bakery);
		// Takes all the cash but 5, below the 10 a bread contract costs.
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(game.GameState.PlayerState.Cash - 5));
		DoubleTap(menu, 0);
		Assert.Null(bakery.Contracts.Active);
		// The refusal takes nothing, so the 5 remain.
		Assert.Equal(5, game.GameState.PlayerState.Cash);
		GameHost.Stop();
	}

	[Fact]
	public void AnEndedBuffIsNotRenewedWhenCashIsShort()
	{
		OpenBakery(out GameController game, out _).ExitMenu();
		GameHost.RunFrames(2);
		// Same steps as BuildInNewCity, but the game is kept so the buff can be read from the
		// built bistro.
		BusinessBuff buff = Build<BusinessBuildingController>(game, 913012, 16).State.ManagerBusinessBuff;
		game.StateManager.ChangeTime(3601);
		GameHost.RunFrames(3, 3601f);
		BusinessContractsMenu menu = Assert.IsType<BusinessContractsMenu>(game.MenuManager.TopMenu);
		menu.OnManagerButtonClicked();
		// Leaves 60 cash, below the 100 a renewal costs.
		game.StateManager.TransactionManager.Take(ResourceDictionary.Create(game.GameState.PlayerState.Cash - 60));
		Field<ManagerTab>(menu, "_managerComponent").OnRenewClicked();
		Assert.Equal(60, game.GameState.PlayerState.Cash);
		Assert.True(buff.IsEnded);
		GameHost.Stop();
	}
}
