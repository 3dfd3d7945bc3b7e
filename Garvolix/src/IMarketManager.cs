using System;
using System.Collections.Generic;

/// <summary>
/// The market the market menu and building talk to: the local one (OfflineMarketManager) or a
/// visited city's (OnlineMarketManager).
/// </summary>
public interface IMarketManager
{
	/// <summary>
	/// The offers on the buy tab.
	/// </summary>
	List<IMarketOffer> GetOffers();

	/// <summary>
	/// The offers put on sale, keyed by sell slot.
	/// </summary>
	Dictionary<int, IMarketOffer> GetMyOffers();

	/// <summary>
	/// Whether an offer put on sale has been bought and waits to be collected.
	/// </summary>
	bool HasSoldOffers();

	/// <summary>
	/// Renews the buy offers once the waiting time is over.
	/// </summary>
	void Refresh();

	void BuyOffer(IMarketOffer offer, Action onSuccess, Action onFailure);

	void CollectOffer(IMarketOffer offer);

	void QuickSellOffer(IMarketOffer offer, Action onSuccess, Action onFailure);

	void SetForSale(ResourceDictionary resource, ResourceDictionary price, float modifier, int slot);

	void PurchaseBuySlot(Action onSuccess);

	void PurchaseSellSlot(Action onSuccess);
}
