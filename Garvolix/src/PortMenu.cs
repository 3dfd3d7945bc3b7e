/*
 * Shows the port's list of orders and the details of one selected order. Initialize reads the port
 * state and port building, sets up one cell per order and picks an order to open, then starts a
 * coroutine that refreshes the button materials every 0.3 seconds. Selecting an order, from a
 * cell's callback or from code here, shows one of three panels: reward collection for the shipped
 * order, a countdown while the order shuffles, or cost and reward for a normal order. The button
 * handlers pass state changes to StateManager and then redraw the affected cell and the details.
 * ExitMenu unsubscribes from ShipArrived, stops both coroutines and fades the background music
 * back in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NanoUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PortMenu : BaseMenu, ILinkedMenu
{
    /// <summary>
    /// String key looked up each time the info tooltip button is pressed.
    /// </summary>
    const string INFO_TOOLTIP_TEXT_KEY = "Port.InfoTooltip.OrderDetails";

    [Header("Menu Elements")]
    [SerializeField]
    ResourceLayout rewards = null;
    [SerializeField]
    ResourceLayout cost = null;
    [SerializeField]
    Button completeButton = null;
    [SerializeField]
    Button shuffleButton = null;
    [SerializeField]
    Image destinationImage = null;
    [SerializeField]
    GameObject standardDetails = null;
    [SerializeField]
    GameObject shuffleDetails = null;
    [SerializeField]
    Text timerLabel = null;
    [SerializeField]
    Text speedupGemsLabel = null;
    [SerializeField]
    Animator bounceAnimator = null;
    [SerializeField]
    Image shineImage = null;

    [Header("Order Reward Elements")]
    [SerializeField]
    GameObject orderRewardsDetails = null;
    [SerializeField]
    ResourceLayout orderRewards = null;
    [SerializeField]
    Button collectOrderRewardsButton = null;
    [SerializeField]
    GameObject inProgressPrompt = null;
    [SerializeField]
    GameObject vipRewardGift = null;

    [Header("Info Tooltip")]
    [SerializeField]
    GameObject infoTooltip = null;
    [SerializeField]
    Animator infoTooltipAnimator = null;
    [SerializeField]
    Text infoTooltipText = null;
    [SerializeField]
    TextMeshProUGUI infoTooltipTextTMPro = null;

    [Header("Orders")]
    [SerializeField] 
    List<PortMenuCell> cells = null;

    /// <summary>
    /// Port state taken from GameState on Initialize; every order lookup in this menu goes through
    /// it.
    /// </summary>
    PortState port;
    /// <summary>
    /// Index into port.Orders of the order whose details are shown, or -1 before the first
    /// selection.
    /// </summary>
    int selectedOrderIndex;
    SpineCharacter captain;
    /// <summary>
    /// Countdown coroutine for a shuffling order, kept so it can be stopped when the panel changes
    /// or the menu closes.
    /// </summary>
    IEnumerator timeTicker;
    /// <summary>
    /// Polling coroutine started in Initialize that runs until ExitMenu stops it.
    /// </summary>
    IEnumerator dockChecker;
    CityPortBuildingController portBuilding;
    /// <summary>
    /// When set and a ship reward exists, OpenAppropriateOrder opens the shipped order first;
    /// nothing here clears it.
    /// </summary>
    bool shouldCollectRewardFirst;
    /// <summary>
    /// When set, OpenAppropriateOrder prefers the first order that pays gold; nothing here clears
    /// it.
    /// </summary>
    bool shouldOpenOnGold;

    /// <summary>
    /// Reads the order live from port state, so its value depends on selectedOrderIndex having been
    /// set by SelectOrder.
    /// </summary>
    PortOrderData selectedOrder
    {
        get { return port.Orders[selectedOrderIndex]; }
    }

    public static PortMenu Create()
    {
        return Load<PortMenu>();
    }

    public ILinkedMenu CreateLinked()
    {
        return Create();
    }

    protected override void OnFocus()
    {
        base.OnFocus();

        // The captain is shown on focus, which is why Initialize checks it for null before playing
        // the greeting.
        captain = ShowCharacter(CharacterConfiguration.Instance.CruiserCharacter);
    }

    protected override void Initialize()
    {
        if (captain != null)
        {
            captain.AnimationHello();
        }

        // Starting at -1 stops the same-index guard in SelectOrder from skipping the first
        // selection, including index 0.
        selectedOrderIndex = -1;

        port = GameState.Instance.TasksState.Port;
        portBuilding = LevelController.Instance.Grid.GetFirstLevelObjectWithType<CityPortBuildingController>();

        // LoadOrders selects an order before CheckDock starts, so the first poll already has a
        // valid selectedOrderIndex.
        LoadOrders();

        dockChecker = CheckDock();
        StartCoroutine(dockChecker);

        SoundManager.Instance.FadeOutBackgroundForMenus();

        // Removing the handler before adding it keeps a repeated Initialize from subscribing
        // Reload twice.
        ShipController.ShipArrived -= Reload;
        ShipController.ShipArrived += Reload;
    }

    void Reload()
    {

    }

    public void SetupToOpenGoldOrder()
    {
        shouldOpenOnGold = true;
    }

    public void OpenOrderWithRewardFirst()
    {
        shouldCollectRewardFirst = true;
    }

    /// <summary>
    /// Picks the first order to show, in this priority: shipped order, first gold order, first
    /// affordable order, then index 0.
    /// </summary>
    void OpenAppropriateOrder()
    {
        // && binds tighter than ||, so this reads (ShipRewardExists && shouldCollectRewardFirst)
        // || ShippedOrderIndex != -1, and any shipped order is opened whatever the flags are.
        if (portBuilding.ShipRewardExists && shouldCollectRewardFirst || port.ShippedOrderIndex != -1)
        {
            SelectOrder(port.ShippedOrderIndex);
            return;
        }

        if (shouldOpenOnGold)
        {
            // Falls back to index 0 when no order pays gold; with gold rewards 0, 50 and 20 the
            // loop stops at index 1.
            var gi = 0;
            for (int i = 0; i < port.Orders.Count; i++)
            {
                if (port.Orders[i].Reward.Gold > 0)
                {
                    gi = i;
                    break;
                }
            }

            SelectOrder(gi);
            return;
        }

        // First order whose cost TransactionManager can take; if none qualifies, the first order
        // is shown.
        var order = port.Orders.FirstOrDefault(o => TransactionManager.Instance.CanTake(o.Cost));
        SelectOrder(order == null ? 0 : port.GetOrderIndex(order));
    }

    void LoadOrders()
    {
        // Cells beyond the order count are hidden, and orders beyond the cell count get no cell.
        for (int i = 0; i < cells.Count; i++)
        {
            if (port.Orders.Count > i)
            {
                cells[i].gameObject.SetActive(true);
                // Binds the cell to its order index and to SelectOrder as its tap callback;
                // OnDeselected resets its animator state.
                cells[i].Init(i, SelectOrder);
                cells[i].OnDeselected();
            }
            else
            {
                cells[i].gameObject.SetActive(false);
            }
        }

        OpenAppropriateOrder();
    }

    void SelectOrder(int index)
    {
        // Ignore when trying to execute same action.
        if (selectedOrderIndex == index)
        {
            return;
        }

        // Deselect.
        var deselectedCell = cells.Find(ce => ce.Order != null && ce.OrderIndex == selectedOrderIndex);
        if (deselectedCell != null)
        {
            deselectedCell.OnDeselected();
        }

        // Select.
        selectedOrderIndex = index;
        var selectedCell = cells.Find(ce => ce.Order != null && ce.OrderIndex == selectedOrderIndex);
        if (selectedCell != null)
        {
            selectedCell.OnSelected();
        }

        RefreshDetails();
        SoundManager.Instance.PlaySoundEffect("mycity_general_click", false, 0);
        // Selecting a cell can mark its order as seen, so the building pin is updated after the
        // selection.
        portBuilding.UpdatePinVisibility();
    }

    /// <summary>
    /// Panel priority: the shipped order shows its reward, a shuffling order shows the countdown,
    /// and any other order shows cost and reward.
    /// </summary>
    void RefreshDetails()
    {
        if (port.ShippedOrder == selectedOrder)
        {
            RefreshRewardDetails();
            return;
        }

        if (selectedOrder.IsShuffling)
        {
            RefreshShufflingDetails();
            return;
        }

        RefreshStandardDetails();
    }

    void RefreshPins()
    {
        foreach (var cell in cells)
        {
            if (cell.Order != null)
            {
                cell.RefreshPin();
            }
        }
    }

    void RefreshStandardDetails()
    {
        infoTooltip.SetActive(false);
        standardDetails.SetActive(true);
        shuffleDetails.SetActive(false);
        orderRewardsDetails.SetActive(false);

        // Cost cells compare the player's current resources against the order's requirements.
        cost.InitWithRequirements(TransactionManager.Instance.CreatePlayerResourceDictionary(), selectedOrder.Cost);
        rewards.InitWithReward(selectedOrder.Reward);

        ResourceLayoutCell expCell;
        if(rewards.Cells.TryGetValue(GameResource.Experience, out expCell))
        {
            expCell.Icon.rectTransform.localScale *= 0.8f;
        }



        RefreshButtonAvailability();
        SetDestinationPhoto();

        // Stops a countdown left running by a previously selected shuffling order.
        if (timeTicker != null)
        {
            StopCoroutine(timeTicker);
        }

        // Each cost cell gets its gem purchase state set, though only BuyResourceLayoutCell
        // entries are changed.
        foreach (var c in cost.Cells)
        {
            RefreshCollectiblePurchaseButton(c.Value);
        }
    }

    void RefreshShufflingDetails()
    {
        infoTooltip.SetActive(false);
        standardDetails.SetActive(false);
        shuffleDetails.SetActive(true);
        orderRewardsDetails.SetActive(false);

        timeTicker = Tick();
        StartCoroutine(timeTicker);
    }

    void RefreshRewardDetails()
    {
        infoTooltip.SetActive(false);
        standardDetails.SetActive(false);
        shuffleDetails.SetActive(false);
        orderRewardsDetails.SetActive(true);

        inProgressPrompt.SetActive(false);
        orderRewards.gameObject.SetActive(true);
        orderRewards.InitWithReward(selectedOrder.Reward);

        RefreshButtonAvailability();
    }

    /// <summary>
    /// Updates the timer and the gem speed-up price every 0.5 real seconds while the order
    /// shuffles; the remaining time is truncated, so 90.7 seconds shows as 90. When shuffling ends
    /// it redraws the cell, and RefreshDetails then moves to the standard panel.
    /// </summary>
    IEnumerator Tick()
    {
        while (selectedOrder.IsShuffling)
        {
            var remainingTime = (int)(selectedOrder.ShuffleEndTime - NanoTime.CurrentTime);

            timerLabel.text = NanoTime.TimeToString(remainingTime);
            speedupGemsLabel.text = Parameters.Instance.GetSpeedupGemsCostForDuration(remainingTime).ToString();

            // Realtime waits keep the countdown running when Time.timeScale changes.
            yield return new WaitForSecondsRealtime(0.5f);
        }

        RefreshOrder(selectedOrder);
        RefreshDetails();
    }

    /// <summary>
    /// Polls because docking and ship rewards change outside this menu with no callback to it.
    /// </summary>
    IEnumerator CheckDock()
    {
        while (true)
        {
            RefreshButtonAvailability();

            yield return new WaitForSeconds(0.3f);
        }
    }

    /// <summary>
    /// Finds the cell showing this exact order object and redraws only that cell.
    /// </summary>
    void RefreshOrder(PortOrderData order)
    {
        foreach (var cell in cells)
        {
            if (cell.Order != null && cell.Order == order)
            {
                cell.Refresh();
                return;
            }
        }
    }

    void SetDestinationPhoto()
    {
        destinationImage.sprite = IconUtility.PortDestinationPhoto(selectedOrder.Destination);
    }

    void RefreshButtonAvailability()
    {
        // An order can be shipped only while the ship is docked and no earlier shipment is still
        // waiting to be collected.
        bool orderShipment_available = portBuilding.ShipInPort && selectedOrder != null && port.ShippedOrder == null;
        bool shuffle_available = selectedOrder != null && !selectedOrder.IsShuffling;
        completeButton.image.material = orderShipment_available ? Utility.UIShineMaskMaterial : Utility.GreyscaleUIMaterial;

        // While the order shuffles the bounce flag is left unchanged, so it keeps its last value.
        if (shuffle_available)
        {
            bounceAnimator.SetBool("Bounce", orderShipment_available);
        }

        shineImage.gameObject.SetActive(orderShipment_available);
        shuffleButton.image.material = shuffle_available ? null : Utility.GreyscaleUIMaterial;

        // The reward button shines only when the selected index is the shipped one and the
        // building reports a reward.
        var isShipped = port.ShippedOrderIndex == selectedOrderIndex;
        var shipReady = portBuilding.ShipRewardExists && isShipped;
        collectOrderRewardsButton.image.material = shipReady ? Utility.UIShineMaskMaterial : Utility.GreyscaleUIMaterial;
    }

    void RefreshCollectiblePurchaseButton(ResourceLayoutCell c)
    {
        // Only buyable collectible cells get the gem button; other resource cells are skipped.
        var ic = c as BuyResourceLayoutCell;
        if (ic != null)
        {
            var requiredAmount = selectedOrder.Cost.GetCollectibleAmount(ic.Resource.ID);
            var currentAmount = GameState.Instance.CityState.GetCollectibleAmount(ic.Resource.ID);
            // With 3 required and 2 owned, the gem button appears and shows that collectible
            // profile's GemsCost.
            var ic_open = currentAmount >= requiredAmount;
            ic.GemsButton.gameObject.SetActive(!ic_open);
            ic.Checkmark.SetActive(false);
            ic.SetSatisfied(ic_open);

            if (!ic_open)
            {
                var pr = GameProfile.Instance.GetProfile<CollectibleProfile>(ic.Resource.ID);
                ic.GemsAmount.text = NanoText.ToThousandsString(pr.GemsCost);
            }
        }
    }

    /// <summary>
    /// Ships the selected order. It shows a floating message and stops if the ship is not docked or
    /// an earlier shipment is uncollected. If the cost can't be covered, the missing-resources menu
    /// runs the completion after the player buys the rest.
    /// </summary>
    public void Button_Collect()
    {
        if (selectedOrder == null)
        {
            return;
        }

        if (!portBuilding.ShipInPort)
        {
            FloatingTextBillboard.CreateAsChild("The ship needs to be docked to ship orders!", completeButton.transform);
            return;
        }

        if (port.ShippedOrder != null)
        {
            FloatingTextBillboard.CreateAsChild("Collect the previous shipment first!", completeButton.transform);
            return;
        }

        if (!TransactionManager.Instance.CanTake(selectedOrder.Cost))
        {
            StateManager.Instance.ShowRequiredMissingResourcesMenu(selectedOrder.Cost, "Port Order", () =>
            {
                // Completion runs only from the missing-resources callback, so no packing sound
                // plays on this path.
                StateManager.Instance.CompletePortOrder(selectedOrder, OrderCollectionSucceeded);
            });
            return;
        }

        StateManager.Instance.CompletePortOrder(selectedOrder, OrderCollectionSucceeded);
        SoundManager.Instance.PlaySoundEffect("mycity_cruiser_pack", false, 0f);
    }

    /// <summary>
    /// Gets a reward from a shipped order.
    /// </summary>
    public void Button_CollectReward()
    {
        // Compares by object reference, unlike the index check in RefreshButtonAvailability.
        var isShipped = port.ShippedOrder == selectedOrder;
        var shipReady = portBuilding.ShipRewardExists && isShipped;
        if (!shipReady)
        {
            FloatingTextBillboard.CreateAsChild("Wait for ship to bring a reward!", collectOrderRewardsButton.transform);
            return;
        }

        // The menu is closed before the building hands out the reward.
        ExitMenu();
        portBuilding.CollectReward();
    }

    void OrderCollectionSucceeded()
    {
        ExitMenu();
    }

    /// <summary>
    /// Button response to shuffle order.
    /// </summary>
    public void Button_Shuffle()
    {
        if (selectedOrder == null || selectedOrder.IsShuffling)
        {
            return;
        }

        // The confirmation popup calls ShuffleResponder, which checks the order again before
        // shuffling.
        MenuManager.Instance.ShowMenu(ShuffleConfirmationPopup.Create(ShuffleResponder), MenuManager.MenuDisplayMode.Instant);
    }

    public void Button_Speedup()
    {
        // After the speed-up the countdown is stopped and the cell and details are redrawn
        // straight away, not waiting for Tick to notice.
        StateManager.Instance.SpeedupPortOrderShuffle(selectedOrder);
        StopCoroutine(timeTicker);
        RefreshOrder(selectedOrder);
        RefreshDetails();
    }

    public void Button_BuyCollectible(BuyResourceLayoutCell item)
    {
        // Buys exactly one unit of the collectible; an ID of 0 or less does nothing.
        if (item.Resource.ID > 0)
        {
            var req = ResourceDictionary.CreateWithCollectibles(new Pair<int, int>(item.Resource.ID, 1));
            StateManager.Instance.BuyMissingResources(req, "Port Missing Collectibles", OnCollectiblePurchaseSuccess);
        }
    }

    public void Button_ShowInfoTooltip()
    {
        // The first press only activates the tooltip; later presses toggle the animator's Open
        // flag to show or hide it.
        if (!infoTooltip.activeSelf)
        {
            infoTooltip.SetActive(true);
        }
        else
        {
            var isOpen = infoTooltipAnimator.GetBool("Open");
            infoTooltipAnimator.SetBool("Open", !isOpen);
        }

        var text = GameController.Instance.Strings.Get(INFO_TOOLTIP_TEXT_KEY);
        // Turns literal backslash-n and backslash-quote pairs from the string table into a real
        // newline and quote.
        text = text.Replace("\\n", "\n").Replace("\\\"", "\"");
        // The text goes to both the legacy Text and the TextMeshPro label.
        infoTooltipText.text = text;
        infoTooltipTextTMPro.text = text;
    }

    void OnCollectiblePurchaseSuccess()
    {
        // A purchase changes owned amounts, so the cost panel and the checkmark pins are both
        // redrawn.
        RefreshDetails();
        RefreshPins();
    }

    void ShuffleResponder()
    {
        if (selectedOrder == null || selectedOrder.IsShuffling)
        {
            return;
        }

        var index = selectedOrderIndex;
        StateManager.Instance.ShufflePortOrder(selectedOrderIndex);
        selectedOrderIndex = index;
        // Re-initializing the cell redraws it in its shuffle state; RefreshDetails then switches
        // to the countdown panel.
        cells[index].Init(selectedOrderIndex, SelectOrder);
        RefreshOrder(selectedOrder);
        RefreshDetails();
    }

    public override void ExitMenu()
    {
        // Matches the subscription in Initialize so a closed menu no longer receives ShipArrived.
        ShipController.ShipArrived -= Reload;

        if(portBuilding != null)
        {
            portBuilding.UpdatePinVisibility();
        }

        base.ExitMenu();

        if (timeTicker != null)
        {
            StopCoroutine(timeTicker);
        }

        if (dockChecker != null)
        {
            StopCoroutine(dockChecker);
        }

        // Pairs with FadeOutBackgroundForMenus in Initialize.
        SoundManager.Instance.FadeInBackgroundForMenus();
    }
}
