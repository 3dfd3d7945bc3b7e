/*
 * Market building. At init it picks the online or offline market manager depending on whether the
 * player is visiting. It shows a market billboard while that manager reports sold offers,
 * re-checking every 30 seconds through a coroutine on the shared scheduler and whenever the market
 * menu closes. Each tick also raises a static event. Taps open the market menu or show a lock
 * message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MarketBuildingController : CityBuildingController
{

    public delegate void MarketRefreshed();
	public static event MarketRefreshed OnMarketRefreshed;

	IMarketManager manager;

	IEnumerator marketBillboardRefreshRoutine;

	MarketBillboard billboard;

	public static bool IsBuilt ()
	{
		// True as soon as any market on the grid has no pending construction.
		List<MarketBuildingController> markets = LevelController.Instance.Grid.GetAllLevelObjectsWithType<MarketBuildingController> ();
		foreach (MarketBuildingController market in markets) {
			if (market.State.Construction == null)
				return true;
		}
		return false;
	}

	protected override void InitObject (LevelObjectState objState)
	{
		base.InitObject (objState);

		// The manager is chosen once, at init, and kept for the object's lifetime.
		manager = GameController.Instance.VisitManager.IsVisiting
			? OnlineMarketManager.Instance as IMarketManager
			: OfflineMarketManager.Instance as IMarketManager;

		EventManager.Instance.Subscribe (
			EventSubscription.Create (
				GameEvent.MenuClosed, MenuClosed));

		RefreshMarketState (GameController.Instance.GameState);
	}

	void MenuClosed (EventData eventData)
	{
		var menuName = eventData.Get<string>("name", string.Empty);

		// The closed menu is matched by the full type name of MarketMenu.
		if (menuName == typeof(MarketMenu).ToString()) {
			RefreshBillboard();
		}
	}

	void RefreshBillboard () {
		if (manager.HasSoldOffers ()) {
			ShowBillboard ();
		} else {
			HideBillboard ();
		}
	}

	protected override void HandleTap ()
	{
		if (GameState.Instance.PlayerState.IsUnlocked(Feature.Market)) {
			// When offers have sold, the menu opens on the sell tab so they can be collected;
			// otherwise it opens on the buy tab.
			var menu = manager.HasSoldOffers() ? MarketMenu.CreateWithSellTab() : MarketMenu.CreateWithBuyTab();
			MenuManager.Instance.ShowMenu(menu, MenuManager.MenuDisplayMode.Single);
		} else {
			int lvl;
			if (Parameters.Instance.GetLevelForFeatureIfApplicable(Feature.Market, out lvl)) {
				FloatingTextBillboard.CreateAsBillboard("Reach level " + lvl + " to unlock!", gameObject, GetTopPosition());
			} else {
				FloatingTextBillboard.CreateAsBillboard("Play more to unlock!", gameObject, GetTopPosition());
			}
		}
	}

	public override void OnVisitTap ()
	{
		// Visitors can open the menu only while offers exist.
		if (manager.GetOffers().Count > 0) {
			HandleTap ();
		} else {
			FloatingTextBillboard.CreateAsBillboard("Nothing is on sale right now!", gameObject, GetTopPosition());
		}
	}

	void ShowBillboard () {
		if (billboard == null) {
			billboard = MarketBillboard.Create(this);
			MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard);
		}
	}

	void HideBillboard () {
		if (billboard != null) {
			billboard.Close();
			billboard = null;
		}
	}

	IEnumerator Tick () {
		// The first check runs immediately, then repeats every 30 seconds of scaled time until the
		// routine is stopped.
		while (true) {
			RefreshBillboard ();
			if (OnMarketRefreshed != null)
				OnMarketRefreshed();
			yield return new WaitForSeconds (30);
		}
	}

	public void RefreshMarketState (GameState gameState)
	{
		RefreshState ();

		// The previous routine is stopped first, so at most one Tick runs per market.
		if (marketBillboardRefreshRoutine != null) {
			NanoScheduler.Instance.StopCoroutine (marketBillboardRefreshRoutine);
			marketBillboardRefreshRoutine = null;
		}

		// Only the live GameState.Instance gets the periodic refresh; any other state is refreshed
		// once and left without a timer.
		if (gameState == GameState.Instance) {
			marketBillboardRefreshRoutine = Tick ();
			NanoScheduler.Instance.StartCoroutine (marketBillboardRefreshRoutine);
		}
	}

	public override void OnDestroy ()
	{
		EventManager.Instance.Unsubscribe (EventSubscription.Create (GameEvent.MenuClosed, MenuClosed));
		// The routine runs on the scheduler, not on this object, so it must be stopped here or it
		// would keep ticking after destruction.
		if (marketBillboardRefreshRoutine != null && NanoScheduler.Instance != null){
			NanoScheduler.Instance.StopCoroutine (marketBillboardRefreshRoutine);
		}
		base.OnDestroy ();
	}

}
