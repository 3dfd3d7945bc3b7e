/*
 * Lets the player pick one stored collectible, choose a quantity and a price multiplier, and put
 * it on sale through the market manager. Showing the tab relists the owned collectibles and clears
 * the selection. Clicking a cell moves the bajadera marker onto that cell and calls Select, which
 * loads the base price and resets the amount and the modifier to 1. The plus and minus buttons go
 * through SetAmount and SetPrice, which rewrite the labels and grey out any button that has
 * reached its limit. Button_PutOnSale sends the offer to the slot stored by SelectOfferWithIndex,
 * animates a trail icon and raises OnSetForSaleSuccessful half a second later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
public class CollectibleMenuSetForSaleTab : CollectibleMenuTab
{
    public delegate void SetForSaleSuccessful();

    [Header("Base"), SerializeField]
    private ResourceLayout storageCellGenerator;

    [SerializeField]
    private Text amountLabel;

    [SerializeField]
    private Text priceLabel;

    [SerializeField]
    private Image selectedImage;

    [SerializeField]
    private Material greyscaleMaterial;

    [SerializeField]
    private GameObject theDisabler;

    [SerializeField]
    private MarketTrailedIcon trailPrefab;

    [SerializeField]
    private GameObject bajadera;

    [SerializeField]
    private Button setButton;

    [SerializeField]
    private GameObject shadow;

    [Header("Buttons"), SerializeField]
    private Button increaseCostButton;

    [SerializeField]
    private Button decreaseCostButton;

    [SerializeField]
    private Button increaseAmountButton;

    [SerializeField]
    private Button decreaseAmountButton;

    private int selectedId;

    /// <summary>
    /// Multiplier applied to basePrice; it is 1 on a fresh selection and moves by one step per
    /// price button click.
    /// </summary>
    private float priceModifier;

    private int amount;

    private int index;

    /// <summary>
    /// CashValueMarket of the selected collectible, or 0 when nothing is selected; CalculatePrice
    /// scales it.
    /// </summary>
    private int basePrice;

    /// <summary>
    /// End point of the trail animation, set by SelectOfferWithIndex; MarketMenu passes it in its
    /// own local space.
    /// </summary>
    private Vector3 destinationPosition;

    public event SetForSaleSuccessful OnSetForSaleSuccessful;

    protected override void OnShow()
    {
        this.selectedId = 0;
        base.StartCoroutine(RefreshCells(true));
        this.theDisabler.SetActive(false);
        // Button_PutOnSale scales selectedImage to zero and turns theDisabler on, so both are
        // restored here.
        this.selectedImage.transform.localScale = Vector3.one;
    }

    protected void SelectFirst()
    {
        ResourceLayoutCell resourceLayoutCell = null;
        // Takes whichever cell the Cells enumeration yields first and stops; with no cells nothing
        // is selected.
        foreach (KeyValuePair<GameResource, ResourceLayoutCell> cell in this.storageCellGenerator.Cells)
        {
            resourceLayoutCell = cell.Value;
            break;
        }
        if (resourceLayoutCell != null)
        {
            Button_SelectCollectible(resourceLayoutCell);
        }
    }

    protected override void OnHide()
    {
        // Moves the marker from a layout cell back to this tab, so it is not left parented under a
        // cell while the tab is hidden.
        ResetBajadera();
    }

    public void SelectOfferWithIndex(int _index, Vector3 _destinationPosition)
    {
        // Only stored here; Button_PutOnSale later passes index to manager.SetForSale and uses the
        // position as the trail's end point.
        this.index = _index;
        this.destinationPosition = _destinationPosition;
    }

    private IEnumerator RefreshCells(bool delayed = true)
    {
        // Clears the grid and the selection before the cells come back one by one.
        this.manager.Refresh();
        this.storageCellGenerator.Clear();
        Button_SelectCollectible(null);
        Dictionary<int, int> collections = GameState.Instance.CityState.Collectibles;
        GameProfile gp = GameProfile.Instance;
        List<int> sortedCollections = collections.Keys.ToList();
        // Orders by owned count descending, then by id ascending; for example, counts {5:3, 2:3,
        // 7:10} give the order 7, 2, 5.
        sortedCollections.Sort((int first, int second) => {
            int result = collections[second].CompareTo(collections[first]);
            return (result == 0) ? first.CompareTo(second) : result;
        });
        foreach (int item in sortedCollections)
        {
            if (delayed)
            {
                // Staggers cell creation by 0.03 s each, so a list of 20 takes about 0.6 s to
                // fill.
                yield return new WaitForSeconds(0.03f);
            }
            this.storageCellGenerator.AddCell(GameResource.Collectible(gp.GetProfile<CollectibleProfile>(item)), collections[item]);
        }
    }

    private void Select(int id, Sprite sprite)
    {
        this.selectedId = id;
        if (id > 0)
        {
            this.selectedImage.gameObject.SetActive(true);
            this.selectedImage.sprite = sprite;
            // DOKill with complete set first finishes any running punch, so quick repeated clicks
            // restart from the normal scale instead of stacking.
            ShortcutExtensions.DOKill(this.selectedImage.transform, true);
            ShortcutExtensions.DOPunchScale(this.selectedImage.transform, new Vector3(0.4f, 0.4f), 0.4f, 1, 1f);
            ShortcutExtensions.DOKill(this.shadow.transform, true);
            ShortcutExtensions.DOPunchScale(this.shadow.transform, new Vector3(0.4f, 0.4f), 0.4f, 1, 1f);
            this.basePrice = GameProfile.Instance.GetProfile<CollectibleProfile>(id).CashValueMarket;
            // SetAmount prices with the old modifier; SetPrice right after it rewrites the price
            // label with the reset modifier of 1.
            SetAmount(1);
            SetPrice(1f);
            this.setButton.interactable = true;
            this.shadow.SetActive(true);
        }
        else
        {
            this.selectedImage.gameObject.SetActive(false);
            // With basePrice 0 every CalculatePrice result is 0, so SetPrice disables both price
            // buttons.
            this.basePrice = 0;
            SetAmount(0);
            SetPrice(0f);
            this.setButton.interactable = false;
            this.shadow.SetActive(false);
        }
    }

    private void SetAmount(int _amount)
    {
        this.amount = _amount;
        this.amountLabel.text = "x" + NanoText.ToThousandsString(this.amount);
        int totalPrice = CalculatePrice(this.priceModifier) * this.amount;
        this.priceLabel.text = NanoText.ToThousandsString(totalPrice);
        // The upper bound is the smaller of the sell limit and the owned count; owning 4 with a
        // limit of 10 greys out the increase button at x4.
        int maxAmount = Mathf.Min(Parameters.Instance.MarketMaxSellAmount(), this.state.CityState.GetCollectibleAmount(this.selectedId));
        this.increaseAmountButton.interactable = (this.amount < maxAmount);
        this.increaseAmountButton.GetComponent<Image>().material = (this.increaseAmountButton.interactable ? null : this.greyscaleMaterial);
        // The buttons never take the amount below 1.
        this.decreaseAmountButton.interactable = (this.amount > 1);
        this.decreaseAmountButton.GetComponent<Image>().material = (this.decreaseAmountButton.interactable ? null : this.greyscaleMaterial);
    }

    private void SetPrice(float _modifier)
    {
        this.priceModifier = _modifier;
        int unitPrice = CalculatePrice(this.priceModifier);
        int totalPrice = unitPrice * this.amount;
        this.priceLabel.text = NanoText.ToThousandsString(totalPrice);
        // Limits are compared as rounded unit prices, not as modifiers, so a button greys out once
        // rounding reaches the price at the max or min percentage.
        this.increaseCostButton.interactable = (unitPrice < CalculatePrice(Parameters.Instance.MarketMaxSellPercentage()));
        this.increaseCostButton.GetComponent<Image>().material = (this.increaseCostButton.interactable ? null : this.greyscaleMaterial);
        this.decreaseCostButton.interactable = (unitPrice > CalculatePrice(Parameters.Instance.MarketMinSellPercentage()));
        this.decreaseCostButton.GetComponent<Image>().material = (this.decreaseCostButton.interactable ? null : this.greyscaleMaterial);
    }

    private int CalculatePrice(float modifier)
    {
        // Rounds to the nearest int; basePrice 250 with modifier 1.2 gives 300, and amount 3 then
        // totals 900.
        return Mathf.RoundToInt(this.basePrice * modifier);
    }

    public void Button_SelectCollectible(ResourceLayoutCell cell)
    {
        if (cell != null)
        {
            // Clicking the collectible that is already selected does nothing, so its amount, price
            // and animations are not reset.
            if (this.selectedId != cell.Resource.ID)
            {
                this.bajadera.transform.SetParent(cell.transform, false);
                this.bajadera.transform.localPosition = cell.Icon.transform.localPosition;
                // As first sibling the marker renders behind the cell's other children, so it sits
                // under the icon.
                this.bajadera.transform.SetAsFirstSibling();
                this.bajadera.SetActive(true);
                ShortcutExtensions.DOKill(cell.Icon.transform, true);
                ShortcutExtensions.DOPunchScale(cell.Icon.transform, new Vector3(0.4f, 0.4f), 0.4f, 1, 1f);
                Select(cell.Resource.ID, cell.Icon.sprite);
            }
        }
        else
        {
            // A null cell clears the selection.
            this.bajadera.SetActive(false);
            Select(0, null);
        }
    }

    public void Button_IncreaseAmount()
    {
        SetAmount(this.amount + 1);
    }

    public void Button_DecreaseAmount()
    {
        SetAmount(this.amount - 1);
    }

    public void Button_IncreasePrice()
    {
        SetPrice(this.priceModifier + Parameters.Instance.MarketSellPercentageStep());
    }

    public void Button_DecreasePrice()
    {
        SetPrice(this.priceModifier - Parameters.Instance.MarketSellPercentageStep());
    }

    public void Button_PutOnSale()
    {
        // This is the same total the price label shows.
        int unitPrice = CalculatePrice(this.priceModifier);
        int totalPrice = unitPrice * this.amount;
        SoundManager.Instance.PlaySoundEffect("put_item_on_sale");
        // Sends the collectible and amount as one dictionary and the total as a second resource
        // dictionary, together with the modifier and the offer slot index.
        this.manager.SetForSale(ResourceDictionary.CreateWithCollectibles(new Pair<int, int>(this.selectedId, this.amount)), ResourceDictionary.Create(totalPrice, 0, 0, 0, 0, 0, null, null), this.priceModifier, this.index);
        // theDisabler stays active until OnShow runs again.
        this.theDisabler.SetActive(true);
        this.selectedImage.transform.DOScale(Vector3.zero, 0.2f);
        MarketTrailedIcon trailedIcon = UnityEngine.Object.Instantiate(this.trailPrefab);
        trailedIcon.transform.SetParent(base.transform.parent.parent, false);
        // The trail starts at the selected image, converted to viewport coordinates by the UI
        // camera.
        trailedIcon.Init(GameResource.Collectible(GameProfile.Instance.GetProfile<CollectibleProfile>(this.selectedId)), GameController.Instance.UICamera.WorldToViewportPoint(this.selectedImage.transform.position), this.destinationPosition);
        trailedIcon.BeginAnimation();
        ResetBajadera();
        // Listeners run 0.5 s later, after the trail has started; MarketMenu uses this event to
        // switch to the sell tab.
        ExecuteAfterSeconds(delegate
        {
            if (this.OnSetForSaleSuccessful != null)
            {
                this.OnSetForSaleSuccessful();
            }
        }, 0.5f);
    }

    private void ResetBajadera()
    {
        this.bajadera.transform.SetParent(base.transform, false);
        this.bajadera.SetActive(false);
    }
}
