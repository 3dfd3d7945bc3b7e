/*
 * Market menu that holds the tabs and the sidebar and keeps the storage capacity label current.
 * Initialize picks the online manager when visiting and the offline one otherwise, and hands it to
 * every tab. It then subscribes to the buy and set-for-sale tab events, opens the starting tab and
 * syncs the sidebar. Tab switches go through SelectTab, which shows the matching tab, hides the
 * rest and refreshes the capacity label.
 */
using UnityEngine;
using UnityEngine.UI;
public class MarketMenu : BaseMenu, ILinkedMenu
{
	[SerializeField]
	private CollectibleMenuSidebar sidebar;

	[SerializeField]
	private Text storageCapacity;

	[SerializeField]
	private Color orangeColor;

	[Header("Tabs")]
	[SerializeField]
	private CollectibleMenuTab[] tabs;

	private GameState state;

	private IMarketManager manager;

	private CollectibleMenuTab openTab;

	private bool isVisit;

	private bool startInSell;

	protected override Feature FeatureTutorial
	{
		get
		{
			return Feature.Market;
		}
	}

	private static bool CanOpen()
	{
		return GameState.Instance.PlayerState.IsUnlocked(Feature.Market) && MarketBuildingController.IsBuilt();
	}

	/// <summary>
	/// A linked opening always starts on the buy tab.
	/// </summary>
	public ILinkedMenu CreateLinked()
	{
		return CreateWithBuyTab();
	}

	public static MarketMenu Create()
	{
		return CreateWithSellTab();
	}

	public static MarketMenu CreateWithBuyTab()
	{
		// Returns null when the market feature is locked or the market building is not built.
		if (!CanOpen())
		{
			return null;
		}
		MarketMenu marketMenu = BaseMenu.Load<MarketMenu>();
		marketMenu.startInSell = false;
		return marketMenu;
	}

	public static MarketMenu CreateWithSellTab()
	{
		if (!CanOpen())
		{
			return null;
		}
		MarketMenu marketMenu = BaseMenu.Load<MarketMenu>();
		marketMenu.startInSell = true;
		return marketMenu;
	}

	protected override void Initialize()
	{
		state = GameState.Instance;
		isVisit = GameController.Instance.VisitManager.IsVisiting;
		manager = (isVisit ? (IMarketManager)OnlineMarketManager.Instance : OfflineMarketManager.Instance);
		for (int i = 0; i < tabs.Length; i++)
		{
			tabs[i].Init(state, manager);
		}
		// GetTab returns null when tabs holds no tab of that type, and subscribing would then
		// throw, so both tab types must be present.
		GetTab<CollectibleMenuBuyTab>().OnOfferBought += RefreshStorageCapacity;
		GetTab<CollectibleMenuSetForSaleTab>().OnSetForSaleSuccessful += OfferSetForSale;
		sidebar.OnTabSelected += SelectTab;
		// A visit always starts on the buy tab, even when the sell tab was requested.
		if (startInSell && !isVisit)
		{
			SelectTab<CollectibleMenuSellTab>();
		}
		else
		{
			SelectTab<CollectibleMenuBuyTab>();
		}
		sidebar.InitializeWithTab(openTab);
		RefreshStorageCapacity();
		SoundManager.Instance.FadeOutBackgroundForMenus();
	}

	private void RefreshStorageCapacity()
	{
		int limit = GameState.Instance.CityState.StorageLevel.Limit;
		int count = GameState.Instance.CityState.NumberOfCollectibles();
		storageCapacity.text = NanoText.ToThousandsString(count) + "/" + NanoText.ToThousandsString(limit);
		// Under the limit, for example 120/150, the label is white with its outline on; at or over
		// it, for example 150/150, it turns orange with the outline off.
		storageCapacity.color = ((count < limit) ? Color.white : orangeColor);
		Outline outline = storageCapacity.GetComponent<Outline>();
		if (outline != null)
		{
			outline.enabled = (count < limit);
		}
	}

	public override void ExitMenu()
	{
		base.ExitMenu();
		SoundManager.Instance.FadeInBackgroundForMenus();
	}

	public void Button_ReturnToSellTab()
	{
		SelectTab<CollectibleMenuSellTab>();
	}

	public void Button_BuyClicked()
	{
		SelectTab<CollectibleMenuBuyTab>();
	}

	public void Button_SellClicked()
	{
		SelectTab<CollectibleMenuSellTab>();
	}

	public void Button_SetForSale(CollectibleMenuOfferCell cell)
	{
		// With no collectibles stored, floating text appears instead of the tab opening.
		if (state.CityState.Collectibles.Count == 0)
		{
			FloatingTextBillboard.CreateAsChild("Your storage is empty!", cell.transform);
		}
		else
		{
			// The cell's position among its siblings becomes the offer slot index, and its icon
			// position, converted into this menu's local space, becomes the trail target.
			int siblingIndex = cell.transform.GetSiblingIndex();
			SelectTab<CollectibleMenuSetForSaleTab>();
			GetTab<CollectibleMenuSetForSaleTab>().SelectOfferWithIndex(siblingIndex, base.transform.InverseTransformPoint(cell.IconPosition));
		}
		RefreshStorageCapacity();
	}

	private void OfferSetForSale()
	{
		SelectTab<CollectibleMenuSellTab>();
	}

	private void SelectTab(CollectibleMenuTab _tab)
	{
		// Reselecting the tab that is already open does nothing.
		if (openTab != _tab)
		{
			for (int i = 0; i < tabs.Length; i++)
			{
				if (tabs[i] == _tab)
				{
					tabs[i].Show();
					openTab = tabs[i];
				}
				else
				{
					tabs[i].Hide();
				}
			}
			RefreshStorageCapacity();
		}
	}

	private void SelectTab<T>() where T : CollectibleMenuTab
	{
		// Every tab of type T is shown; if more than one matches, openTab ends up as the last
		// match.
		if (openTab == null || !(openTab is T))
		{
			for (int i = 0; i < tabs.Length; i++)
			{
				if (tabs[i] is T)
				{
					tabs[i].Show();
					openTab = tabs[i];
				}
				else
				{
					tabs[i].Hide();
				}
			}
			RefreshStorageCapacity();
		}
	}

	private T GetTab<T>() where T : CollectibleMenuTab
	{
		for (int i = 0; i < tabs.Length; i++)
		{
			// Returns the first match.
			if (tabs[i] is T)
			{
				return tabs[i] as T;
			}
		}
		return null;
	}
}
