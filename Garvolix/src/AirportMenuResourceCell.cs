/*
 * Shows one required collectible in the airport order grid. Init sets the icon, the remaining
 * count, the checkmark and an instant-buy button from the filled and required amounts. Taps go out
 * through two static events shared by every cell. Duplicate clones a template cell beside it, and
 * SetSelected toggles the highlight.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using NanoUtils;

public class AirportMenuResourceCell : MonoBehaviour {
    public delegate void CollectibleSelected(int collectible);
    public static event CollectibleSelected OnCollectibleSelected;

    public delegate void CollectibleInstant(int collectible);
    public static event CollectibleInstant OnCollectibleInstant;

    [SerializeField] private Image icon, checkmark, bajadera;
    [SerializeField] private Text amount;
    [SerializeField] private FindCollectibleButton button;
    [SerializeField] private RectTransform destination;
    [SerializeField] private Button instantButton;
    [SerializeField] private Text instantText;

    public Vector3 EndPosition {
        get { return destination.position; }
    }

    private bool isSelected;
    public int Collectible;
    ResourceInfoTooltip tooltip;

    public AirportMenuResourceCell Duplicate() {
        // The clone goes under the same parent, keeps its local layout (worldPositionStays false)
        // and is activated, so the template itself can stay hidden.
        AirportMenuResourceCell duplicate = Instantiate(this);
        duplicate.transform.SetParent(transform.parent, false);
        duplicate.gameObject.SetActive(true);
        return duplicate;
    }

    public void Init(int collectibleId, int filled, int required) {
        Collectible = collectibleId;

        // Filled once the delivered count meets or exceeds the requirement.
        bool isFilled = filled >= required;

        icon.sprite = IconUtility.Collectible(collectibleId);
        icon.color = Utility.SetA(Color.white, isFilled ? 0.5f : 1);

        checkmark.gameObject.SetActive(isFilled);
        button.enabled = !isFilled;

        bajadera.gameObject.SetActive(isSelected && !isFilled);

        // Shows what is still missing, never a negative number: required 10 and filled 4 gives 6.
        // The label hides at zero.
        amount.text = NanoText.ToThousandsString(Mathf.Max(required - filled, 0));
        amount.gameObject.SetActive(required - filled > 0);
        button.CollectibleID = collectibleId;

        instantButton.gameObject.SetActive(false);
        if (!isFilled)
        {
            // Prices a single unit. The instant button shows only when the player cannot take that
            // unit from stock, and its label is the unit's gem value.
            ResourceDictionary costResources = ResourceDictionary.Create(0, 0, 0, 0, 0, 0);
            costResources.AddCollectibleAmount(collectibleId, 1);
            instantButton.gameObject.SetActive(!TransactionManager.Instance.CanTake(costResources));
            instantText.text = NanoText.ToThousandsString(TransactionManager.Instance.GetGemsValueOfResources(costResources));
        }
        else
        {
            instantButton.gameObject.SetActive(false);
        }
    }

    #region Event Handlers

    public void OnCellTapped() {
        if (OnCollectibleSelected != null)
            OnCollectibleSelected(Collectible);
    }

    public void OnCellInstant() {
        if (OnCollectibleInstant != null)
            OnCollectibleInstant(Collectible);
    }

    public void SetSelected(bool selected) {
        isSelected = selected;
        // The highlight follows the flag alone here; Init also hides it for filled cells.
        bajadera.gameObject.SetActive(isSelected);
    }

    #endregion
}
