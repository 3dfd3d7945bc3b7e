/*
 * Lets the player choose how many units of one collectible to load. Init() caches the city state
 * once. Init(collectible, needed) fills the slot with a count capped by both the need and the
 * stock, and the plus and minus buttons step it within that cap. Button_PutInAirplane passes the
 * choice to any listener of the static OnPlaceCollectible event, and InitEmpty clears the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class AirportMenuAddingLayout : BaseUIElement {
    public delegate void PlaceCollectible(int collectible, int amount);
    public static event PlaceCollectible OnPlaceCollectible;

    [SerializeField] private Image icon;
    [SerializeField] private GameObject bajadera;
    [SerializeField] private Text amountLabel, storageLabel;
    [SerializeField] private Image increaseButton, decreaseButton;
    [SerializeField] private Button addButton;
    [SerializeField] private Material greyscaleMaterial;
    [SerializeField] private GameObject emptyNode;

    /// <summary>
    /// The icon's position in UI camera viewport coordinates, from 0 to 1 across the screen.
    /// </summary>
    public Vector2 StartPosition {
        get {
            return GameController.Instance.UICamera.WorldToViewportPoint(icon.transform.position);
        }
    }

    private int amount, storage, requirement;
    private CityState cityState;
    public int Collectible;

    /// <summary>
    /// Must run before Init(collectible, needed), which reads cityState.
    /// </summary>
    public void Init() {
        cityState = GameState.Instance.CityState;
        bajadera.gameObject.SetActive(false);
        InitEmpty();
    }

    public void Init(int collectible, int needed) {
        Collectible = collectible;
        storage = cityState.GetCollectibleAmount(collectible);
        // Needing 5 with 3 in stock starts the count at 3.
        amount = Mathf.Min(needed, storage);
        requirement = needed;

        bajadera.gameObject.SetActive(true);
        icon.gameObject.SetActive(true);
        icon.sprite = IconUtility.Collectible(collectible);
        emptyNode.SetActive(false);

        AdjustLabels();
    }

    public void InitEmpty() {
        icon.gameObject.SetActive(false);
        // Zero stock makes the cap zero, so AdjustLabels disables the increase, decrease and add
        // buttons.
        storage = 0;
        amount = 0;
        AdjustLabels();
        emptyNode.SetActive(true);
    }

    private void ChangeAmount(int number) {
        // The cap is min(requirement, storage). With a need of 5, stock of 3 and a count of 3,
        // pressing plus leaves the count at 3.
        amount = Mathf.Clamp(amount + number, 0, Mathf.Min(requirement, storage));
        AdjustLabels();
    }

    private void AdjustLabels() {
        amountLabel.text = "x " + NanoText.ToThousandsString(amount);
        storageLabel.text = NanoText.ToThousandsString(storage);

        // A button that cannot act loses its raycasts and turns grey. Add is off at zero, so an
        // empty amount is never placed.
        increaseButton.raycastTarget = amount < Mathf.Min(requirement, storage);
        decreaseButton.raycastTarget = amount > 0;

        increaseButton.material = increaseButton.raycastTarget ? null : greyscaleMaterial;
        decreaseButton.material = decreaseButton.raycastTarget ? null : greyscaleMaterial;

        addButton.image.raycastTarget = amount > 0;
        addButton.image.material = addButton.image.raycastTarget ? null : greyscaleMaterial;
    }

    #region Event Listeners

    public void Button_Increase() {
        ChangeAmount(1);
    }

    public void Button_Decrease() {
        ChangeAmount(-1);
    }

    public void Button_PutInAirplane() {
        if (OnPlaceCollectible != null)
            OnPlaceCollectible(Collectible, amount);
    }

    #endregion
}
