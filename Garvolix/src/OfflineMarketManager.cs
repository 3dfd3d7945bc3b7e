/*
 * Serves the market screens from the player's own city. The read methods return the CityState
 * collections themselves, not copies, and every change is passed to StateManager. The lazily
 * created instance holds no market data of its own.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The player's own market, kept in CityState and changed through the StateManager's market
/// methods.
/// </summary>
public class OfflineMarketManager : IMarketManager
{
	private static OfflineMarketManager instance;

	public static OfflineMarketManager Instance {
		get {
			if (instance == null) {
				instance = new OfflineMarketManager();
			}
			return instance;
		}
	}

	/// <summary>
	/// Read on every call instead of cached, so it follows whichever game state GameState.Instance
	/// currently holds.
	/// </summary>
	private CityState CityState {
		get { return GameState.Instance.CityState; }
	}

	#region IMarketManager
	public List<IMarketOffer> GetOffers() {
		return CityState.MarketOffers;
	}

	public Dictionary<int, IMarketOffer> GetMyOffers() {
		return CityState.MarketSales;
	}

	public bool HasSoldOffers() {
		// For an offer on sale, IsBought also turns true once its selling time is over.
		foreach (IMarketOffer offer in CityState.MarketSales.Values) {
			if (offer.IsBought) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// New buy offers are generated once MarketWaitingTime has passed since the last refresh.
	/// </summary>
	public void Refresh() {
		// Example: with the last refresh at 5000 and a waiting time of 3600, calls before 8600
		// keep the current offers.
		if (NanoTime.CurrentTime >= CityState.MarketLastRefreshed + Parameters.Instance.MarketWaitingTime()) {
			StateManager.Instance.GenerateNewOffers();
		}
	}

	public void BuyOffer(IMarketOffer offer, Action onSuccess, Action onFailure) {
		StateManager.Instance.BuyMarketOffer(offer, onSuccess, onFailure);
	}

	public void CollectOffer(IMarketOffer offer) {
		StateManager.Instance.CollectMarketOffer(offer);
	}

	public void QuickSellOffer(IMarketOffer offer, Action onSuccess, Action onFailure) {
		StateManager.Instance.QuickSellMarketOffer(offer, onSuccess, onFailure);
	}

	public void SetForSale(ResourceDictionary resource, ResourceDictionary price, float modifier, int slot) {
		StateManager.Instance.SetMarketOfferForSale(resource, price, modifier, slot);
	}

	public void PurchaseBuySlot(Action onSuccess) {
		StateManager.Instance.PurchaseMarketBuySlot(onSuccess);
	}

	public void PurchaseSellSlot(Action onSuccess) {
		StateManager.Instance.PurchaseMarketSellSlot(onSuccess);
	}
	#endregion
}
