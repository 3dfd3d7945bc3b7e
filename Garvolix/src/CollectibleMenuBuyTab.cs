/*
 * Drives the market's buy list. It clones one template cell per possible offer, fills each cell
 * with an offer, and marks it with the game feature that currently needs that offer's collectible.
 * Button presses become manager calls with floating feedback. Whether the manager is an
 * OnlineMarketManager, checked once in OnInit, decides everything else: the visited market gets
 * one cell per offer and no timer, refresh button, speed-up or event subscription. The local
 * market shows a refresh countdown driven by a per-second coroutine and redraws when the market
 * refreshes. Every redraw runs as a coroutine that waits for the end of the frame and then reveals
 * cells.
 */
using System.Collections;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class CollectibleMenuBuyTab : CollectibleMenuTab, IEventListener
{
	[SerializeField] private CollectibleMenuOfferCell template;
	[SerializeField] private Text refreshTime;
	[SerializeField] private ScrollRect scrollView;
	[SerializeField] private GameObject marketRefreshNode;
	[SerializeField] private GameObject speedupNode;
	[SerializeField] private Text gemsAmountLabel;

	public delegate void OfferBought();

	/// <summary>
	/// Raised after a purchase succeeds, once its floating text and fly animation have started.
	/// </summary>
	public event OfferBought OnOfferBought;

	private Transform parent;
	/// <summary>
	/// True when the tab shows another player's market; it fixes the cell count and slot count, and
	/// decides whether the countdown and events are used.
	/// </summary>
	private bool isVisitVersion;
	/// <summary>
	/// Returned by GetSubscriptions; it stays empty in the visit version, which never subscribes.
	/// </summary>
	private List<EventSubscription> subs = new List<EventSubscription>();
	/// <summary>
	/// Kept so OnHide can stop the countdown; null while the tab is hidden.
	/// </summary>
	private Coroutine tickRoutine;

	protected override void OnInit()
	{
		isVisitVersion = manager is OnlineMarketManager;
		InitCells();
		if (!isVisitVersion)
		{
			subs = new List<EventSubscription>()
			{
				EventSubscription.Create(GameEvent.MarketRefreshed, MarketRefreshed),
			};

			// Seconds until the next market refresh: last refresh plus waiting time minus now,
			// e.g. 1000 + 3600 - 2000 = 2600 seconds left. Set here so the label is already right
			// before the first Tick runs.
			refreshTime.text = NanoTime.TimeToString((int) (state.CityState.MarketLastRefreshed + Parameters.Instance.MarketWaitingTime() - NanoTime.CurrentTime));
			int cost = Parameters.Instance.GetMarketRefreshSpeedupGemsCost();
			gemsAmountLabel.text = cost.ToString();
		}
		marketRefreshNode.SetActive(!isVisitVersion);
		speedupNode.SetActive(!isVisitVersion);
	}

	protected override void OnShow()
	{
		RefreshFull();
		if (!isVisitVersion)
		{
			tickRoutine = StartCoroutine(Tick());
			EventManager.Instance.Subscribe(this);
		}
	}

	protected override void OnHide()
	{
		if (!isVisitVersion)
		{
			if (tickRoutine != null)
			{
				StopCoroutine(tickRoutine);
				tickRoutine = null;
			}
			EventManager.Instance.Unsubscribe(this);
		}
	}

	private void InitCells()
	{
		parent = template.transform.parent;
		// The visit version sizes the pool to the offers it has now. The local market sizes it to
		// the maximum number of buy slots, so buying more slots never needs new cells.
		int amount = isVisitVersion ? manager.GetOffers().Count : Parameters.Instance.MarketMaxAmountOfBuyOffers();
		for (int i = 0; i < amount; ++i)
		{
			CollectibleMenuOfferCell newTemplate = Instantiate(template);
			newTemplate.transform.SetParent(parent, false);
			newTemplate.gameObject.SetActive(true);
		}
		// The template only serves as a pattern; destroying it after cloning leaves only usable
		// cells under parent.
		Destroy(template.gameObject);
		// Scrolling is only enabled when more than eight cells exist.
		scrollView.enabled = amount > 8;
	}

	private IEnumerator RefreshCells(bool refreshAll = true, bool refreshLast = false)
	{
		// Waiting for the end of the frame lets a Destroy issued earlier in the same frame, such
		// as the template's, complete, so childCount counts only the clones.
		yield return new WaitForEndOfFrame();

		// A full refresh first hides every cell so the loop below can reveal them one by one.
		if (refreshAll)
		{
			for (int i = 0; i < parent.childCount; ++i)
			{
				parent.GetChild(i).gameObject.SetActive(false);
			}
		}

		List<IMarketOffer> offers = manager.GetOffers();
		// On the local market only unlocked slots show offers, so GetOffers must hold at least
		// MarketBuySlotCount entries.
		int slotCount = isVisitVersion ? offers.Count : state.CityState.MarketBuySlotCount;

		Dictionary<IMarketOffer, Feature> icons = DetermineCellIcons(offers);

		// Walks slots 0 to slotCount inclusive. With slotCount 3, cells 0–2 get offers and cell 3
		// becomes the gem-priced new-slot cell; cells past it keep their state, which is hidden
		// after a full refresh. In the visit version the pool has exactly slotCount cells, so no
		// new-slot cell appears.
		for (int i = 0; i < parent.childCount && i <= slotCount; ++i)
		{
			var cell = parent.GetChild(i).GetComponent<CollectibleMenuOfferCell>();
			if (i < slotCount)
			{
				cell.InitFullWithMarketOffer(offers[i]);
				Feature feature;
				// Offers with no matching need are absent from the dictionary, so feature keeps
				// the enum's default value.
				icons.TryGetValue(offers[i], out feature);
				cell.InitIcons(feature);
			}
			else if (i == slotCount)
			{
				int cost = Parameters.Instance.GetGemCostForMarketBuySlot(i);
				cell.InitNew(cost);
			}
			// A full refresh staggers every cell by 0.02 s. refreshLast re-pops only the last
			// owned slot and the new-slot cell. A plain low-key refresh updates cells in place
			// without hiding anything.
			if (refreshAll)
			{
				yield return new WaitForSeconds(0.02f);
			}
			else if (refreshLast)
			{
				if (i == slotCount - 1 || i == slotCount)
				{
					cell.gameObject.SetActive(false);
					yield return new WaitForSeconds(0.02f);
				}
			}
			cell.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Gives each offer at most one feature icon. Categories are checked in a fixed priority order:
	/// residential upgrades, train requests, airport orders, business upgrades, cruiser orders,
	/// resort upgrades. A category matches when it needs more of the offer's first collectible than
	/// the city holds. A matched offer is removed from the working copy so later categories cannot
	/// relabel it, and the method returns early once every offer is labelled. Train and airport
	/// checks run only when those features are unlocked.
	/// </summary>
	private static Dictionary<IMarketOffer, Feature> DetermineCellIcons(List<IMarketOffer> offers)
	{
		// Working copy that shrinks as offers get labelled; the caller's list is left untouched.
		List<IMarketOffer> localOffers = new List<IMarketOffer>(offers);
		Dictionary<IMarketOffer, Feature> dictionary = new Dictionary<IMarketOffer, Feature>();
		
		LevelState levelState = GameState.Instance.LevelState;
		CityState cityState = GameState.Instance.CityState;

		//residential
		List<long> levelIds = levelState.ListOfUpgradeableBuildings;
		foreach (long id in levelIds)
		{
			ResidentialBuildingState residentialState = levelState.GetLevelObject(id) as ResidentialBuildingState;
			if (residentialState == null) continue;
			
			foreach (IMarketOffer offer in localOffers)
			{
				int offerCollectibleId = offer.Resource.GetFirstCollectible();
				foreach (ResourceDictionary levelCost in residentialState.GetAllUpgradeCosts())
				{
					// Matches when any upgrade level's cost lists the collectible and the city
					// holds less than that cost, e.g. a cost of 10 with 4 held marks the offer.
					if (levelCost.Collectibles.ContainsKey(offerCollectibleId) && cityState.GetCollectibleAmount(offerCollectibleId) < levelCost.GetCollectibleAmount(offerCollectibleId))
					{
						if (!dictionary.ContainsKey(offer))
						{
							dictionary.Add(offer, Feature.ResidentialUpgrade);
						}
						// One matching level is enough for this offer, so checking moves on to the
						// next offer.
						break;
					}
				}
			}
		}
		
		// Drops labelled offers from the working copy; the same step follows each later category.
		foreach (KeyValuePair<IMarketOffer, Feature> pair in dictionary)
		{
			if (localOffers.Contains(pair.Key))
			{
				localOffers.Remove(pair.Key);
			}	
		}
		
		if (localOffers.Count == 0)
		{
			return dictionary;
		}
		
		//train
		if (GameState.Instance.PlayerState.IsUnlocked(Feature.TrainRequests))
		{
			Dictionary<int, TrainState> trains = GameState.Instance.TasksState.TrainStation.Trains;
			foreach (KeyValuePair<int, TrainState> pair in trains)
			{
				if (pair.Value.IsActivated)
				{
					foreach (TrainStep step in pair.Value.Steps)
					{
						// Only steps that carry a request and are in progress count, and their
						// requirement is compared with the city's current stock.
						if (step.Request != null && step.IsInProgress)
						{
							foreach (IMarketOffer offer in localOffers)
							{
								int offerCollectibleId = offer.Resource.GetFirstCollectible();
								if (step.Collectible == offerCollectibleId && cityState.GetCollectibleAmount(offerCollectibleId) < step.Requirement)
								{
									if (!dictionary.ContainsKey(offer))
									{
										dictionary.Add(offer, Feature.TrainRequests);
									}
								}
							}
						}
					}
				}
			}

			//clear
			foreach (KeyValuePair<IMarketOffer, Feature> pair in dictionary)
			{
				if (localOffers.Contains(pair.Key))
				{
					localOffers.Remove(pair.Key);
				}	
			}
			
			if (localOffers.Count == 0)
			{
				return dictionary;
			}	
		}
		
		//airport
		if (GameState.Instance.PlayerState.IsUnlocked(Feature.AirportRequests))
		{
			foreach (AirportOrderData data in GameState.Instance.TasksState.Airport.Orders)
			{
				foreach (IMarketOffer offer in localOffers)
				{
					int offerCollectibleId = offer.Resource.GetFirstCollectible();
					// An order counts when it costs more of the collectible than the city holds.
					if (data.Cost.GetCollectibleAmount(offerCollectibleId) > cityState.GetCollectibleAmount(offerCollectibleId) && !dictionary.ContainsKey(offer))
					{
						dictionary.Add(offer, Feature.AirportRequests);
					}
				}
			}
			foreach (KeyValuePair<IMarketOffer, Feature> pair in dictionary)
			{
				if (localOffers.Contains(pair.Key))
				{
					localOffers.Remove(pair.Key);
				}	
			}
			if (localOffers.Count == 0)
			{
				return dictionary;
			}	
		}
		

		//business
		List<BusinessBuildingState> businessStateList = levelState.GetAllLevelAndStoredObjectsWithType<BusinessBuildingState>();
		foreach (BusinessBuildingState businessState in businessStateList)
		{
			// Buildings still under construction are skipped.
			if (businessState.Construction != null) continue;
		
			foreach (IMarketOffer offer in localOffers)
			{
				int offerCollectibleId = offer.Resource.GetFirstCollectible();
				for (int i = 0; i < businessState.GetCurrentUpgradeLevel().UpgradeIds.Count; i++)
				{
					UpgradeProfile upgradeProfile = GameProfile.Instance.GetProfile<UpgradeProfile>(businessState.GetCurrentUpgradeLevel().UpgradeIds[i]);
					// Upgrades whose requirement is not yet fulfilled are ignored along with their
					// costs.
					if (!upgradeProfile.Requirement.IsFulfilled()) continue;
				
					ResourceDictionary upgradeCosts = upgradeProfile.Cost.Generate();
					if (upgradeCosts.Collectibles.ContainsKey(offerCollectibleId) && cityState.GetCollectibleAmount(offerCollectibleId) < upgradeCosts.GetCollectibleAmount(offerCollectibleId))
					{
						if (!dictionary.ContainsKey(offer))
						{
							dictionary.Add(offer, Feature.BusinessUpgrade);
						}
						break;
					}
				}
			}
		}

		foreach (KeyValuePair<IMarketOffer, Feature> pair in dictionary)
		{
			if (localOffers.Contains(pair.Key))
			{
				localOffers.Remove(pair.Key);
			}	
		}
		
		if (localOffers.Count == 0)
		{
			return dictionary;
		}	
		
		//cruiser
		foreach (PortOrderData data in GameState.Instance.TasksState.Port.Orders)
		{
			foreach (IMarketOffer offer in localOffers)
			{
				int offerCollectibleId = offer.Resource.GetFirstCollectible();
				if (data.Cost.GetCollectibleAmount(offerCollectibleId) > cityState.GetCollectibleAmount(offerCollectibleId) && !dictionary.ContainsKey(offer))
				{
					dictionary.Add(offer, Feature.CruiserRequests);
				}
			}
		}
		
		foreach (KeyValuePair<IMarketOffer, Feature> pair in dictionary)
		{
			if (localOffers.Contains(pair.Key))
			{
				localOffers.Remove(pair.Key);
			}	
		}
		
		if (localOffers.Count == 0)
		{
			return dictionary;
		}
		
		//resort
		List<TouristResortBuildingController> resorts = LevelController.Instance.Grid.GetAllLevelObjectsWithType<TouristResortBuildingController>();
		foreach (TouristResortBuildingController resort in resorts)
		{
			if (resort.State.Construction != null) continue;

			foreach (IMarketOffer offer in localOffers)
			{
				int offerCollectibleId = offer.Resource.GetFirstCollectible();
				for (int i = 0; i < resort.State.GetCurrentUpgradeLevel().UpgradeIds.Count; i++)
				{
					UpgradeProfile upgradeProfile = GameProfile.Instance.GetProfile<UpgradeProfile>(resort.State.GetCurrentUpgradeLevel().UpgradeIds[i]);
					if (!upgradeProfile.Requirement.IsFulfilled()) continue;
				
					// Resort costs are generated from the resort's stored generated cost for that
					// upgrade, while business costs come from Cost.Generate() with no argument.
					ResourceDictionary upgradeCosts = upgradeProfile.Cost.Generate(resort.State.GetGeneratedUpgradeCost(upgradeProfile.ProfileId));
					if (upgradeCosts.Collectibles.ContainsKey(offerCollectibleId) && cityState.GetCollectibleAmount(offerCollectibleId) < upgradeCosts.GetCollectibleAmount(offerCollectibleId))
					{
						if (!dictionary.ContainsKey(offer))
						{
							dictionary.Add(offer, Feature.Tourists);
						}
						break;
					}
				}
			}
		}
		
		return dictionary;
	}

	private IEnumerator Tick()
	{
		while (true)
		{
			// Same countdown formula as in OnInit, rewritten on every tick; manager.Refresh is
			// also polled on each tick.
			refreshTime.text = NanoTime.TimeToString((int) (state.CityState.MarketLastRefreshed + Parameters.Instance.MarketWaitingTime() - NanoTime.CurrentTime));
			manager.Refresh();
			// Waits one second minus the last frame's duration, e.g. about 0.983 s at 60 fps.
			yield return new WaitForSeconds(1f - Time.deltaTime);
		}
	}

	/// <summary>
	/// Runs OnHide's cleanup, so a tab destroyed while shown stops its countdown and unsubscribes.
	/// </summary>
	private void OnDestroy()
	{
		OnHide();
	}

	public void Button_BuyOffer(CollectibleMenuOfferCell cell)
	{
		// Refuses the purchase up front when the bought amount would exceed storage, and shows the
		// storage warning instead of calling the manager.
		if (GameState.Instance.CityState.IsOverStorageLimitIfAdded(cell.Offer.Resource))
		{
			HudMainMenu hudMainMenu = MenuManager.Instance.HudMenu as HudMainMenu;
			if (hudMainMenu != null)
			{
				hudMainMenu.AnimateInsufficientStorage(cell.transform);
			}
			FloatingTextBillboard.CreateAsChild("Insufficient storage!", cell.transform);
			return;
		}

		manager.BuyOffer(cell.Offer,
		delegate
		{
			// A low-key refresh redraws in place, so the bought cell shows its sold-out state
			// without the whole list re-animating.
			RefreshLowKey();
			// The message shows the amount of the offer's first collectible.
			FloatingTextBillboard.CreateAsChild("You have bought " + cell.Offer.Resource.Collectibles[cell.Offer.Resource.GetFirstCollectible()] + " items", cell.transform);
			AnimationData.Create(GameController.Instance.UICamera.WorldToViewportPoint(cell.IconPosition.SetZ(0f)), cell.Offer.Resource.GetResourceMap()).Play();
			if (OnOfferBought != null)
			{
				OnOfferBought.Invoke();
			}
		}, 
		delegate
		{
			// Unity reports a destroyed object as null, so no message is shown if the cell was
			// destroyed before the manager answered.
			if (cell.transform != null)
			{
				FloatingTextBillboard.CreateAsChild("Insufficient funds!", cell.transform);
			}
		});
	}

	public void Button_BuySlot()
	{
		// After a slot purchase only the last filled slot and the new-slot cell re-animate.
		manager.PurchaseBuySlot(RefreshLastCells);
	}

	public void Button_SpeedUp()
	{
		StateManager.Instance.SpeedupMarketRefresh();
	}
	
	/// <summary>
	/// Handler for GameEvent.MarketRefreshed; after a market refresh the whole list re-animates.
	/// </summary>
	private void MarketRefreshed(EventData obj)
	{
		RefreshFull();
	}

	private void RefreshFull()
	{
		StartCoroutine(RefreshCells());
	}

	private void RefreshLowKey()
	{
		StartCoroutine(RefreshCells(refreshAll: false));
	}
	
	private void RefreshLastCells()
	{
		StartCoroutine(RefreshCells(refreshAll: false, refreshLast: true));
	}
	
	public List<EventSubscription> GetSubscriptions()
	{
		return subs;
	}
}
