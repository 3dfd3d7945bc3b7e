/*
 * Runs the airport order menu, which shows one airport order at a time, chosen through header
 * cells (terminals). LoadOrder stops the previous order's tickers and picks one view. That view
 * shows the shipped order's reward, a shuffle countdown, a VIP timed order or a standard order.
 * Reload runs LoadOrder again for the current index. Initialize picks the starting order, starts a
 * header ticker and a 0.3 s polling loop, and subscribes Reload to the static PlaneArrived event.
 * ExitMenu removes that subscription and stops all coroutines, so the two calls must stay paired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using NanoUtils;
using TMPro;

public class AirportMenu : BaseMenu, ILinkedMenu
{
    /// <summary>
    /// Key looked up in the game's string table for the info tooltip text.
    /// </summary>
    private const string INFO_TOOLTIP_TEXT_KEY = "Airport.InfoTooltip.OrderDetails";

    //Universal Menu Elements
    [Header("Universal Menu Elements")]
    [SerializeField] private List<AirportMenuHeaderCell> headerCells = null;
    [SerializeField] private GameObject standardDetails = null;
    [SerializeField] private ResourceLayout cost = null;
    [SerializeField] private Button takeOffButton = null;
    [SerializeField] private Animator bounceAnimator = null;
    [SerializeField] private Image shineImage = null;
    [SerializeField] private Button shuffleButton = null;

    //Standard Order Elements
    [Header("Standard Order Elements")]
    [SerializeField] private ResourceLayout rewards = null;
    [SerializeField] private GameObject infoTooltip = null;
    [SerializeField] private Animator infoTooltipAnimator = null;
    [SerializeField] private Text infoTooltipText = null;
    [SerializeField] private TextMeshProUGUI infoTooltipTextTMPro = null;

    //Order Reward Elements
    [Header("Order Reward Elements")]
    [SerializeField] private GameObject orderRewardsDetails = null;
    [SerializeField] private ResourceLayout orderRewards = null;
    [SerializeField] private Button collectOrderRewardsButton = null;
    [SerializeField] private GameObject inProgressPrompt = null;
    [SerializeField] private GameObject vipRewardGift = null;

    //VIP Order Elements
    [Header("VIP Order Elements")]
    [SerializeField] private GameObject vipGift = null;
    [SerializeField] private Text vipTimerLabel = null;

    //Shuffle Tab Elements
    [Header("Shuffle Tab Elements")]
    [SerializeField] private GameObject shuffleDetails = null;
    [SerializeField] private Text speedupGemsLabel = null;
    [SerializeField] private Text shuffleTimerLabel = null;
    [SerializeField] private GameObject regularShuffle = null;
    [SerializeField] private GameObject vipShuffle = null;

    private AirportState state = null;
    private StateManager stateManager = null;
    private int currentIndex = 0;
    /// <summary>
    /// Reads the order at currentIndex from the live state list, so every use sees the current
    /// contents of state.Orders.
    /// </summary>
    private AirportOrderData CurrentOrder { get { return state.Orders[currentIndex]; } }
    private AirportBuildingController airportBuilding = null;

    /// <summary>
    /// Coroutine handles are kept so they can be stopped individually; null means that ticker is
    /// not running.
    /// </summary>
    private IEnumerator timeTicker = null;
    private IEnumerator vipTicker = null;
    private IEnumerator headerTicker = null;

    /// <summary>
    /// Read once by Initialize to decide whether the shipped order's terminal opens first. Create
    /// resets it, and OpenOrderWithRewardFirst sets it.
    /// </summary>
    private bool shouldCollectRewardFirst = false;

    /// <summary>
    /// The menu is loaded either way, but null is returned while the airport hasn't been opened, so
    /// callers must handle null.
    /// </summary>
    public static AirportMenu Create()
    {
        AirportMenu menu = Load<AirportMenu>();
        menu.shouldCollectRewardFirst = false;
        return GameState.Instance.TasksState.Airport.AirportOpened ? menu: null;
    }

    public ILinkedMenu CreateLinked()
    {
        return Create();
    }

    protected override void Initialize()
    {
        // state and airportBuilding must be assigned before OpenAppropriateOrder, which reads
        // both.
        base.Initialize();
        state = GameState.Instance.TasksState.Airport;
        stateManager = StateManager.Instance;
        airportBuilding = LevelController.Instance.Grid.GetFirstLevelObjectWithType<AirportBuildingController>();
        OpenAppropriateOrder(shouldCollectRewardFirst);
        InitHeader();
        StartCoroutine(CheckAirport());
        SoundManager.Instance.FadeOutBackgroundForMenus();
        // Removing before adding keeps Reload subscribed only once even if Initialize runs again;
        // the static event would otherwise call it multiple times.
        OrderPlaneController.PlaneArrived -= Reload;
        OrderPlaneController.PlaneArrived += Reload;
    }

    public void OpenOrderWithRewardFirst()
    {
        shouldCollectRewardFirst = true;
    }

    /// <summary>
    /// Priority: the shipped order's terminal when one is shipped (or a plane reward is requested
    /// first); otherwise the first order the player can afford; otherwise terminal 0. Example:
    /// nothing shipped and only order 1 affordable opens terminal 1.
    /// </summary>
    private void OpenAppropriateOrder(bool collectRewardFirst = false)
    {
        if ((airportBuilding.PlaneRewardExists && collectRewardFirst) || state.ShippedOrderIndex != -1)
        {
            AirportOrderData shippedOrder = state.ShippedOrder;
            int index = state.ShippedOrderIndex;
            Button_Terminal(headerCells[index]);
        }
        else
        {
            AirportOrderData firstCompletableOrder = state.Orders.FirstOrDefault(o => TransactionManager.Instance.CanTake(o.Cost));
            if (firstCompletableOrder == null)
            {
                Button_Terminal(headerCells[0]);
            }
            else
            {
                int index = state.GetOrderIndex(firstCompletableOrder);
                Button_Terminal(headerCells[index]);
            }
        }
    }

    private void InitHeader()
    {
        for (int i = 0; i < headerCells.Count; i++)
        {
            // Terminals with no order behind them are greyed out; e.g. four cells and three orders
            // greys only the last.
            headerCells[i].Init(i < state.Orders.Count);
        }

        if (headerTicker == null)
        {
            headerTicker = TickHeader();
            StartCoroutine(headerTicker);
        }
    }

    private void LoadOrder(int index)
    {
        // Stop the old order's countdowns before switching, so only the tickers for the shown
        // order keep running.
        if (timeTicker != null)
        {
            StopCoroutine(timeTicker);
        }

        if (vipTicker != null)
        {
            StopCoroutine(vipTicker);
        }

        timeTicker = null;
        vipTicker = null;
        currentIndex = index;
        AirportOrderData order = CurrentOrder;

        // View priority: shipped reward, then shuffling, then timed (VIP), then standard. A
        // shipped order that is also timed still shows the reward view.
        if (state.ShippedOrderIndex == currentIndex)
        {
            InitReward();
        }
        else if (order.IsShuffling)
        {
            InitShuffling();
        }
        else if (order.IsTimed)
        {
            InitVIP();
        }
        else
        {
            InitStandard();
        }
    }

    private void InitStandard()
    {
        infoTooltip.SetActive(false);
        standardDetails.SetActive(true);
        shuffleDetails.SetActive(false);
        orderRewardsDetails.SetActive(false);
        vipGift.SetActive(false);

        rewards.gameObject.SetActive(true);
        // Cost cells compare the order cost against a snapshot of the player's resources taken
        // now.
        cost.InitWithRequirements(TransactionManager.Instance.CreatePlayerResourceDictionary(), CurrentOrder.Cost);
        rewards.InitWithReward(CurrentOrder.Reward);
        RefreshButtonAvailability();

        // Each cost cell that can be bought with gems gets its buy button and satisfied state
        // refreshed.
        foreach (KeyValuePair<GameResource, ResourceLayoutCell> kvp in cost.Cells)
        {
            RefreshCollectiblePurchaseButton(kvp.Value);
        }
    }

    private void InitVIP()
    {
        infoTooltip.SetActive(false);
        standardDetails.SetActive(true);
        shuffleDetails.SetActive(false);
        orderRewardsDetails.SetActive(false);
        vipGift.SetActive(true);

        // VIP orders hide the reward list and show the gift object instead.
        rewards.gameObject.SetActive(false);
        cost.InitWithRequirements(TransactionManager.Instance.CreatePlayerResourceDictionary(), CurrentOrder.Cost);
        RefreshButtonAvailability();

        foreach (KeyValuePair<GameResource, ResourceLayoutCell> kvp in cost.Cells)
        {
            RefreshCollectiblePurchaseButton(kvp.Value);
        }

        if (vipTicker == null)
        {
            vipTicker = TickVIP();
            StartCoroutine(vipTicker);
        }
    }

    private void InitShuffling()
    {
        infoTooltip.SetActive(false);
        // Regular and VIP shuffle visuals are chosen by whether the order being shuffled is timed.
        regularShuffle.SetActive(!CurrentOrder.IsTimed);
        vipShuffle.SetActive(CurrentOrder.IsTimed);
        standardDetails.SetActive(false);
        shuffleDetails.SetActive(true);
        orderRewardsDetails.SetActive(false);

        if (timeTicker == null)
        {
            timeTicker = TickShuffle();
            StartCoroutine(timeTicker);
        }
    }

    private void InitReward()
    {
        infoTooltip.SetActive(false);
        standardDetails.SetActive(false);
        shuffleDetails.SetActive(false);
        vipGift.SetActive(false);
        orderRewardsDetails.SetActive(true);
        bool isShipped = state.ShippedOrderIndex == currentIndex;
        bool planeHasReward = airportBuilding.PlaneRewardExists && isShipped;
        // A VIP gift is shown when the plane's reward is a VIP gift, or when no reward has arrived
        // yet and the order is timed; otherwise the concrete reward list is shown.
        bool planeVIP = (airportBuilding.IsRewardVIPGift || (!airportBuilding.PlaneRewardExists && CurrentOrder.IsTimed));

        inProgressPrompt.SetActive(false);
        vipRewardGift.SetActive(planeVIP);
        orderRewards.gameObject.SetActive(!planeVIP);

        if (!planeVIP)
        {
            orderRewards.InitWithReward(CurrentOrder.Reward);
        }

        RefreshButtonAvailability();
    }

    private void Reload()
    {
        LoadOrder(currentIndex);
    }

    /// <summary>
    /// Updates once per real second, unaffected by time scale, while the order is shuffling.
    /// Remaining seconds are truncated to int before being formatted and priced in gems. When
    /// shuffling ends, Reload sends the view to the order's new state.
    /// </summary>
    private IEnumerator TickShuffle()
    {
        while (CurrentOrder.IsShuffling)
        {
            int remainingTime = (int) (CurrentOrder.ShuffleEndTime - NanoTime.CurrentTime);
            shuffleTimerLabel.text = NanoTime.TimeToString(remainingTime, true);
            speedupGemsLabel.text = NanoText.ToThousandsString(Parameters.Instance.GetSpeedupGemsCostForDuration(remainingTime));
            yield return new WaitForSecondsRealtime(1);
        }

        Reload();
    }

    private IEnumerator TickVIP()
    {
        // Starts at 1 so the loop body runs at least once and reads the real remaining time.
        float remainingTime = 1;

        while (remainingTime > 0)
        {
            remainingTime = CurrentOrder.OrderEndTime - NanoTime.CurrentTime;
            vipTimerLabel.text = NanoTime.TimeToString((int)remainingTime, true);
            yield return new WaitForSecondsRealtime(0.05f);
        }

        // After the timer runs out, the manager is asked to check expiry before the view reloads,
        // so Reload sees the updated order.
        AirportManager.Instance.CheckForExpiry();
        Reload();
    }

    /// <summary>
    /// Polls button materials and header checkmarks every 0.3 scaled seconds. It runs until
    /// ExitMenu's StopAllCoroutines, because nothing else stops it.
    /// </summary>
    private IEnumerator CheckAirport()
    {
        while (true)
        {
            RefreshButtonAvailability();
            RefreshHeaderCompletedStatus();
            yield return new WaitForSeconds(0.3f);
        }
    }

    private IEnumerator TickHeader()
    {
        while (true)
        {
            for (int i = 0; i < headerCells.Count; i++)
            {
                // Cells without an order are skipped; RefreshHeaderCompletedStatus hides their
                // timer instead.
                if (i >= state.Orders.Count) continue;
                headerCells[i].Tick(state.Orders[i], i == state.ShippedOrderIndex);
            }

            yield return new WaitForSecondsRealtime(0.05f);
        }
    }

    private void RefreshHeaderCompletedStatus()
    {
        for (int i = 0; i < headerCells.Count; i++)
        {
            if (i >= state.Orders.Count)
            {
                headerCells[i].RefreshCompletedStatus(false);
                headerCells[i].ToggleTimer(false);
            }
            else
            {
                AirportOrderData order = state.Orders[i];
                bool isShipped = state.ShippedOrderIndex == i;
                // A checkmark means the order can be shipped now: not the shipped one, affordable
                // and not shuffling.
                bool showCompletedCheckmark = !isShipped && TransactionManager.Instance.CanTake(order.Cost) && !order.IsShuffling;
                headerCells[i].RefreshCompletedStatus(showCompletedCheckmark);
            }
        }
    }

    public void Button_Terminal(AirportMenuHeaderCell cell)
    {
        // The cell's position in headerCells is the order index. A cell not in the list gives -1,
        // and a cell past the order count also falls into the locked branch.
        int index = headerCells.IndexOf(cell);
        if (index >= 0 && index < state.Orders.Count)
        {
            foreach (AirportMenuHeaderCell hCell in headerCells)
            {
                hCell.SetSelected(hCell == cell);
            }

            LoadOrder(index);
            SoundManager.Instance.PlaySoundEffect("mycity_general_click");
        }
        else
        {
            FloatingTextBillboard.CreateAsChild("Get to level 12 to unlock!", cell.gameObject.transform);
        }
    }

    public void Button_Shuffle()
    {
        // Shuffling is confirmed through a popup; ShuffleResponder repeats these checks because
        // the order may change while the popup is open.
        if (CurrentOrder == null || CurrentOrder.IsShuffling) return;
        MenuManager.Instance.ShowMenu(ShuffleConfirmationPopup.Create(ShuffleResponder), MenuManager.MenuDisplayMode.Instant);
    }

    public void Button_SpeedupShuffle()
    {
        StateManager.Instance.SpeedupAirportOrderShuffle(CurrentOrder);
        // Stops the countdown before Reload. LoadOrder would stop it too, but stopping it first
        // means the old countdown does not run alongside the reload.
        StopCoroutine(timeTicker);
        Reload();
    }

    public void Button_TakeOff()
    {
        if (CurrentOrder == null) return;

        // Checks run in order: plane landed, no earlier shipment waiting, resources available.
        // Only the last, direct path plays the takeoff sound.
        if (!airportBuilding.PlaneLanded)
        {
            FloatingTextBillboard.CreateAsChild("The plane needs to land before you can ship orders!", takeOffButton.gameObject.transform);
        }
        else if (state.ShippedOrder != null)
        {
            FloatingTextBillboard.CreateAsChild("Collect the previous shipment first!", takeOffButton.gameObject.transform);
        }
        else if (!TransactionManager.Instance.CanTake(CurrentOrder.Cost))
        {
            // Missing Resources
            stateManager.ShowRequiredMissingResourcesMenu(CurrentOrder.Cost, "Airport Order", () =>
            {
                // The callback reads CurrentOrder when it runs, i.e. the order shown at that
                // moment, and closes the menu after completion through ExitMenu.
                StateManager.Instance.CompleteAirportOrder(CurrentOrder, ExitMenu);
            }, null);
        }
        else
        {
            stateManager.CompleteAirportOrder(CurrentOrder, ExitMenu);
            SoundManager.Instance.PlaySoundEffect("mycity_plane_takeoff");
        }
    }

    public void Button_BuyCollectible(BuyResourceLayoutCell item)
    {
        // Only resources with a positive ID are bought, one unit at a time; Reload is handed to
        // the purchase as its callback.
        if (item.Resource.ID > 0)
        {
            StateManager.Instance.BuyMissingResources(ResourceDictionary.CreateWithCollectibles(new Pair<int, int>[] { new Pair<int, int>(item.Resource.ID, 1) }), "Airport Missing Collectibles", Reload, null);
        }
    }

    public void Button_CollectReward()
    {
        bool isShipped = state.ShippedOrderIndex == currentIndex;
        // Reward collection is allowed only on the shipped order's terminal and only once the
        // plane holds a reward.
        bool planeHasReward = airportBuilding.PlaneRewardExists && isShipped;

        if (!planeHasReward)
        {
            FloatingTextBillboard.CreateAsChild("Wait for plane to bring a reward!", collectOrderRewardsButton.gameObject.transform);
            return;
        }

        // The menu is closed before the building collects the reward.
        ExitMenu();
        airportBuilding.CollectReward();
    }

    public void Button_ShowInfoTooltip()
    {
        // The first press only activates the tooltip; later presses toggle the animator's Open
        // flag.
        if (!infoTooltip.activeSelf)
        {
            infoTooltip.SetActive(true);
        }
        else
        {
            bool open = infoTooltipAnimator.GetBool("Open");
            infoTooltipAnimator.SetBool("Open", !open);
        }

        string textToUpdate = GameController.Instance.Strings.Get(INFO_TOOLTIP_TEXT_KEY);
        // Turns the literal backslash-n and backslash-quote sequences from the string table into a
        // real newline and quote. Both the legacy Text and the TMP label get the same text.
        textToUpdate = textToUpdate.Replace("\\n", "\n").Replace("\\\"", "\"");
        infoTooltipText.text = textToUpdate;
        infoTooltipTextTMPro.text = textToUpdate;
    }

    private void ShuffleResponder()
    {
        if (CurrentOrder == null || CurrentOrder.IsShuffling) return;
        StateManager.Instance.ShuffleAirportOrder(currentIndex, false);
        Reload();
    }

    private void RefreshCollectiblePurchaseButton(ResourceLayoutCell cell)
    {
        // Only buy-capable cells have a gems button; other cells are left untouched.
        BuyResourceLayoutCell buyCell = cell as BuyResourceLayoutCell;
        if (buyCell != null)
        {
            int requiredAmount = CurrentOrder.Cost.GetCollectibleAmount(buyCell.Resource.ID);
            int availableAmount = GameState.Instance.CityState.GetCollectibleAmount(buyCell.Resource.ID);
            // Example: cost needs 3 of a collectible and the city holds 1, so the cell is
            // unsatisfied, and the gems button shows that collectible's GemsCost, matching the
            // single-unit purchase in Button_BuyCollectible.
            bool satisfied = availableAmount >= requiredAmount;
            buyCell.GemsButton.gameObject.SetActive(!satisfied);
            buyCell.Checkmark.SetActive(false);
            buyCell.SetSatisfied(satisfied);
            if (!satisfied)
            {
                CollectibleProfile collectible = GameProfile.Instance.GetProfile<CollectibleProfile>(buyCell.Resource.ID);
                buyCell.GemsAmount.text = NanoText.ToThousandsString(collectible.GemsCost);
            }
        }
    }

    private void RefreshButtonAvailability()
    {
        bool shouldTakeoffButtonBeActive = airportBuilding.PlaneLanded && CurrentOrder != null && state.ShippedOrder == null;
        bool shouldShuffleButtonBeActive = CurrentOrder != null && !CurrentOrder.IsShuffling;
        takeOffButton.image.material = shouldTakeoffButtonBeActive ? Utility.UIShineMaskMaterial : Utility.GreyscaleUIMaterial;
        // The bounce flag is only written while shuffling is possible, so during a shuffle it
        // keeps its previous value.
        if (shouldShuffleButtonBeActive) bounceAnimator.SetBool("Bounce", shouldTakeoffButtonBeActive);
        shineImage.gameObject.SetActive(shouldTakeoffButtonBeActive);
        shuffleButton.image.material = shouldShuffleButtonBeActive ? null : Utility.GreyscaleUIMaterial;

        bool isShipped = state.ShippedOrderIndex == currentIndex;
        bool planeHasReward = airportBuilding.PlaneRewardExists && isShipped;
        // The collect button shines only when this terminal's shipment has brought a reward back.
        collectOrderRewardsButton.image.material = planeHasReward ? Utility.UIShineMaskMaterial : Utility.GreyscaleUIMaterial;
    }

    public override void ExitMenu()
    {
        // Unsubscribe from the static event first so a plane arriving after close can't reload
        // this menu.
        OrderPlaneController.PlaneArrived -= Reload;
        airportBuilding.UpdatePinVisibility();
        base.ExitMenu();
        // Stops every ticker, including the endless CheckAirport and header loops.
        StopAllCoroutines();
        SoundManager.Instance.FadeInBackgroundForMenus();
    }
}
