/*
 * Shows the player's own sell slots. A pool of cells is cloned up front. Each redraw fills every
 * unlocked slot with the player's offer for that slot index, or with an empty cell, and puts a
 * gem-priced new-slot cell right after them; a full redraw also hides the rest. The tab can only
 * be opened for the local market, listens to MarketBuildingController's static refresh event while
 * shown, and passes quick-sell, collect and slot-purchase buttons to the manager.
 */
using System.Collections;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class CollectibleMenuSellTab : CollectibleMenuTab
{
	[SerializeField] private CollectibleMenuOfferCell template;
	
	private Transform parent;

	public override bool IsOpenable
	{
		get
		{
			// Not available when visiting another player's market.
			return manager != null && !(manager is OnlineMarketManager);
		}
	}

	protected override void OnInit()
	{
		InitCells();
	}

	protected override void OnShow()
	{
		StartCoroutine(RefreshCells());
		// Static event; the handler is removed again in OnHide and OnDestroy so a hidden or
		// destroyed tab gets no callbacks.
		MarketBuildingController.OnMarketRefreshed += MarketRefreshed;
	}

	private void InitCells()
	{
		parent = template.transform.parent;
		for (int i = 0; i < Parameters.Instance.MarketMaxAmountOfSellOffers(); ++i)
		{
			CollectibleMenuOfferCell newTemplate = Instantiate(template);
			newTemplate.transform.SetParent(parent, false);
			newTemplate.SetActive(false);
			// Position -1 hides both shelves until a refresh assigns real positions.
			newTemplate.SetPosition(-1);
		}
		Destroy(template.gameObject);
	}

	private IEnumerator RefreshCells(bool refreshAll = true, bool refreshLast = false)
	{
		// Offers are keyed by slot index, so a missing key means that unlocked slot is empty.
		var offers = manager.GetMyOffers();
		int slotCount = state.CityState.MarketSellSlotCount;
		
		yield return new WaitForEndOfFrame();

		if (refreshAll)
		{
			for (int i = 0; i < parent.childCount; ++i)
			{
				CollectibleMenuOfferCell cell = parent.GetChild(i).GetComponent<CollectibleMenuOfferCell>();
				// Cells up to and including the new-slot cell stay in place with their content
				// hidden; all other cells are taken out of view.
				cell.gameObject.SetActive(i <= slotCount);
				cell.SetActive(false);
				cell.SetPosition(i);
			}
		}
		
		for (int i = 0; i < parent.childCount; ++i)
		{
			var cell = parent.GetChild(i).GetComponent<CollectibleMenuOfferCell>();
			if (i <= slotCount)
			{
				cell.gameObject.SetActive(true);
				if (i < slotCount)
				{
					if (offers.ContainsKey(i))
					{
						cell.InitFullWithMarketOffer(offers[i]);
					}
					else
					{
						cell.InitEmpty();
					}	
				}
				else if (i == slotCount)
				{
					int cost = Parameters.Instance.GetGemCostForMarketSellSlot(i);
					cell.InitNew(cost);
				}
				if (refreshAll)
				{
					yield return new WaitForSeconds(0.02f);
				}
				else if (refreshLast)
				{
					if (i == slotCount - 1 || i == slotCount)
					{
						cell.SetActive(false);
						yield return new WaitForSeconds(0.02f);
					}
				}
				cell.SetActive(true);
			}
		}
	}

	protected override void OnHide()
	{
		MarketBuildingController.OnMarketRefreshed -= MarketRefreshed;
	}

	private void OnDestroy()
	{
		MarketBuildingController.OnMarketRefreshed -= MarketRefreshed;
	}

	private void MarketRefreshed()
	{
		StartCoroutine(RefreshCells(refreshAll: false));
	}

	#region Buttons
	
	public void Button_BuySlot()
	{
		manager.PurchaseSellSlot(RefreshLastCells);
	}
	
	public void Button_QuickSell(CollectibleMenuOfferCell cell)
	{
		if (!cell.Offer.IsBought)
		{
			// Flip is passed as both the success and the failure callback, so the card turns back
			// to the offer face either way.
			manager.QuickSellOffer(cell.Offer, cell.Flip, cell.Flip);
		}
	}

	public void Button_CollectBought(CollectibleMenuOfferCell cell)
	{
		// Collecting pays out a sold offer with a cash fly animation; tapping an unsold offer
		// flips it to its sale face instead.
		if (cell.Offer.IsBought)
		{
			SoundManager.Instance.PlaySoundEffect("sold_collect_money");
			manager.CollectOffer(cell.Offer);
			AnimationData.Create(GameController.Instance.UICamera.WorldToViewportPoint(cell.IconPosition.SetZ(0f)),
				cell.Offer.Cost.GetResourceMap()).Play();
			RefreshLowKey();
		}
		else
		{
			cell.Flip();
		}
	}
	
	#endregion

	private void RefreshLowKey()
	{
		StartCoroutine(RefreshCells(refreshAll: false));
	}
	
	private void RefreshLastCells()
	{
		StartCoroutine(RefreshCells(refreshAll: false, refreshLast: true));
	}
}
