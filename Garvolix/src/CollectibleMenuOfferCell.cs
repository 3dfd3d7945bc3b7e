/*
 * Displays one market slot in one of four faces by toggling child objects: empty, full offer,
 * buy-new-slot with a gem price, or a sale face. It can also show a feature icon and shelf
 * decorations. The buy and sell tabs both fill cells through its Init methods. Flip animates a
 * card turn between the offer face and the sale face, swapping them at the midpoint of the turn.
 * Several references are null-checked and may be left unassigned.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class CollectibleMenuOfferCell : BaseUIElement
{
	[SerializeField] private GameObject meIrl;
	[Header("***SALE***")]
	[SerializeField] private Transform yetAnotherHolder;
	[SerializeField] private GameObject capitalismForm;
	[SerializeField] private Text instantPrice;
	[SerializeField] private Transform sellButtonHolder;
	[Header("Empty")]
	[SerializeField] private GameObject emptyCell;
	[Header("Full")]
	[SerializeField] private GameObject fullCell;
	[SerializeField] private Image collectible;
	[SerializeField] private Text cashCost;
	[SerializeField] private Text amount;
	[SerializeField] private GameObject soldOut;
	[SerializeField] private Button buyButton;
	[SerializeField] private Button collectButton;
	[Header("New")]
	[SerializeField] private GameObject newCell;
	[SerializeField] private Text gemsCost;
	[Header("Icons")]
	[SerializeField] private GameObject residentialIcon;
	[SerializeField] private GameObject businessIcon;
	[SerializeField] private GameObject trainIcon;
	[SerializeField] private GameObject portIcon;
	[SerializeField] private GameObject resortIcon;
	[SerializeField] private GameObject airportIcon;
	[Header("Those sweet sweet shelves")]
	[SerializeField] private GameObject topShelf;
	[SerializeField] private GameObject bottomShelf;

	/// <summary>
	/// Set by InitFullWithMarketOffer; the tabs' buttons read it to know which offer a cell stands
	/// for.
	/// </summary>
	[HideInInspector] public IMarketOffer Offer;

	public Vector3 IconPosition
	{
		get
		{
			return collectible.transform.position;
		}
	}

	public void InitFullWithMarketOffer(IMarketOffer _offer)
	{
		Offer = _offer;
		if (emptyCell != null)
		{
			emptyCell.SetActive(false);
		}
		
		newCell.SetActive(false);
		fullCell.SetActive(true);
		var firstCollectible = Offer.Resource.GetFirstCollectible();
		collectible.sprite = IconUtility.Collectible(firstCollectible);
		amount.text = "x" + Offer.Resource.Collectibles[firstCollectible].ToThousandsString();
		cashCost.text = Offer.Cost.Cash.ToThousandsString();
		soldOut.SetActive(Offer.IsBought);

		// Bought offers are dimmed to 70% grey, and their buy button is disabled.
		collectible.color = Offer.IsBought ? new Color(0.7f, 0.7f, 0.7f) : Color.white;
		fullCell.GetComponent<Image>().color = Offer.IsBought ? new Color(0.7f, 0.7f, 0.7f) : Color.white;
		
		if (buyButton != null)
		{
			buyButton.interactable = !Offer.IsBought;
		}
		if (instantPrice != null)
		{
			// The sale face shows the quick-sell price for the offer's amount.
			instantPrice.text = Parameters.Instance.MarketQuickSellCost(Offer.Resource.Collectibles[firstCollectible]).ToThousandsString();
		}
		
		if (capitalismForm != null)
		{
			capitalismForm.SetActive(false);
		}
	}

	public void SetPosition(int pos)
	{
		if (topShelf != null)
		{
			topShelf.SetActive(pos == 0);
		}

		if (bottomShelf != null)
		{
			// The top shelf appears only on the first cell and the bottom shelf on positions 3, 6,
			// 9 and so on; -1 shows neither.
			bottomShelf.SetActive(pos != 0 && pos % 3 == 0);
		}
	}

	public void SetActive(bool active)
	{
		// Toggles the content child rather than the cell's own GameObject, so the cell can stay in
		// place while its content is hidden.
		meIrl.SetActive(active);
	}
	
	public void InitEmpty()
	{
		if (emptyCell != null)
		{
			emptyCell.SetActive(true);
		}
			
		newCell.SetActive(false);
		fullCell.SetActive(false);
		
		if (capitalismForm != null)
		{
			capitalismForm.SetActive(false);
		}
	}
	
	public void InitNew(int newSlotCost)
	{
		if (emptyCell != null)
		{
			emptyCell.SetActive(false);
		}
		
		newCell.SetActive(true);
		fullCell.SetActive(false);
		
		if (capitalismForm != null)
		{
			capitalismForm.SetActive(false);
		}

		if (gemsCost != null)
		{
			gemsCost.text = newSlotCost.ToThousandsString();
		}
	}

	public void InitIcons(Feature feature)
	{
		residentialIcon.SetActive(feature == Feature.ResidentialUpgrade);
		businessIcon.SetActive(feature == Feature.BusinessUpgrade);
		trainIcon.SetActive(feature == Feature.TrainRequests);
		portIcon.SetActive(feature == Feature.CruiserRequests);
		resortIcon.SetActive(feature == Feature.Tourists);
		airportIcon.SetActive(feature == Feature.AirportRequests);
	}

	public void Button_Flip()
	{
		Flip();
	}
	
	public void Flip()
	{
		// Killing tweens tagged with capitalismForm stops a flip that is already running, and the
		// scale reset below starts the new flip from full size.
		DOTween.Kill(capitalismForm);

		var sequence = DOTween.Sequence();
		yetAnotherHolder.localScale = Vector3.one;
		
		sequence.SetId(capitalismForm);

		sequence.Append(yetAnotherHolder.DOScaleX(0f, 0.25f).SetEase(Ease.InBack));
		sequence.Join(sellButtonHolder.DOScale(0f, 0.15f));
		// The faces are swapped while the card is squashed to zero width, so the switch is not
		// seen.
		sequence.AppendCallback(DoTheFlippyFloppy);
		sequence.Append(yetAnotherHolder.DOScaleX(1f, 0.25f).SetEase(Ease.OutBack));
		sequence.Join(sellButtonHolder.DOScale(1f, 0.15f).SetDelay(0.1f));
	}

	private void DoTheFlippyFloppy()
	{
		fullCell.gameObject.SetActive(!fullCell.gameObject.activeSelf);
		capitalismForm.SetActive(!capitalismForm.activeSelf);

		// A bought offer is redrawn as full, which also hides the sale face, so a sold card always
		// ends on its sold-out face.
		if (Offer.IsBought)
		{
			InitFullWithMarketOffer(Offer);
		}
	}
}
