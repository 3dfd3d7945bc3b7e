using System;
using System.Collections.Generic;

/// <summary>
/// The market of a visited city: its offers on sale can be bought through the player's
/// StateManager (the purchase goes to the server as MarketOfferBoughtOnline); the visitor cannot
/// sell, collect or buy slots there.
/// </summary>
public class OnlineMarketManager : IMarketManager
{
	/// <summary>
	/// The market of the city visited last.
	/// </summary>
	public static OnlineMarketManager Instance { get; private set; }

	private StateManager stateManager;
	private GameState visitedState;

	public OnlineMarketManager(StateManager stateManager, GameState visitedState) {
		this.stateManager = stateManager;
		this.visitedState = visitedState;
		Instance = this;
	}

	#region IMarketManager
	/// <summary>
	/// The visited city's offers on sale that are not bought yet.
	/// </summary>
	public List<IMarketOffer> GetOffers() {
		List<IMarketOffer> offers = new List<IMarketOffer>();
		foreach (IMarketOffer offer in visitedState.CityState.MarketSales.Values) {
			if (!offer.IsBought) {
				offers.Add(offer);
			}
		}
		return offers;
	}

	public Dictionary<int, IMarketOffer> GetMyOffers() {
		return visitedState.CityState.MarketSales;
	}

	public bool HasSoldOffers() {
		return false;
	}

	/// <summary>
	/// A visited city's offers change only on its owner's device.
	/// </summary>
	public void Refresh() {
	}

	public void BuyOffer(IMarketOffer offer, Action onSuccess, Action onFailure) {
		stateManager.BuyOnlineMarketOffer(offer, GameController.Instance.VisitManager.VisitUsername, onSuccess, onFailure);
	}

	public void CollectOffer(IMarketOffer offer) {
	}

	public void QuickSellOffer(IMarketOffer offer, Action onSuccess, Action onFailure) {
		if (onFailure != null) {
			onFailure();
		}
	}

	public void SetForSale(ResourceDictionary resource, ResourceDictionary price, float modifier, int slot) {
	}

	public void PurchaseBuySlot(Action onSuccess) {
	}

	public void PurchaseSellSlot(Action onSuccess) {
	}
	#endregion
}
