/*
 * Builds and runs the store menu for gems and cash packs. Init keeps the Gems and Cash profiles
 * whose requirement is fulfilled and creates one cell per pack in the per-tab lists.
 * LoadCurrentTab then shows only the current tab's cells. A buy tap stores the pack and cell,
 * blocks input and starts either a gems-for-cash trade or a store purchase. On success the reward
 * animation plays and the menu exits after a delay; on failure input comes back. OnClose runs the
 * caller's success or failure callback.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.UI;

public class InAppMenu : BaseMenu
{
    /// <summary>
    /// Set by CreateForType; later changed by the tab buttons and by a failed cash trade.
    /// </summary>
    private InAppType tab = InAppType.Gems;
    /// <summary>
    /// Set by BuyInAppProfile and read by the completion handlers to rebuild the reward and place
    /// its animation.
    /// </summary>
    private InAppProfile purchaseInProgress;
    private InAppMenuBaseInAppCell purchaseInProgressCell;
    private HUDState huds = HUDState.ShowTop;
    /// <summary>
    /// Cells per tab. RemoveCells clears this map, so Init must recreate both lists before any cell
    /// is added.
    /// </summary>
    private readonly Dictionary<InAppType, List<InAppMenuCell>> cells = new Dictionary<InAppType, List<InAppMenuCell>>();

    [SerializeField] private GameObject gemsTab;
    [SerializeField] private GameObject cashTab;
    [SerializeField] private RectTransform tableContent;
    [SerializeField] private GameObject dailyInAppReward;

    [SerializeField] private InAppMenuInAppCell inAppCellTemplate;
    [SerializeField] private InAppMenuWelcomeCell welcomeCellTemplate;
    [SerializeField] private InAppMenuVideoCell videoCellTemplate;
    [SerializeField] private InAppMenuDailyOfferCell offerCellTemplate;
    [SerializeField] private GameObject overlay;

    private Action onSuccess;
    private Action onFailure;
    /// <summary>
    /// Set only by the completion handlers; OnClose uses it to choose between onSuccess and
    /// onFailure.
    /// </summary>
    private bool purchaseSuccessful;
    private GameState gameState;

    public override HUDState StateOfHUD
    {
        get { return huds; }
    }

    public static InAppMenu CreateForType(InAppType type)
    {
        var menu = Load<InAppMenu>();
        menu.tab = type;

        if (MenuManager.Instance.ContainsNonHudMenu())
        {
            menu.huds = HUDState.AlwaysHide;
        }

        var eventData = EventData.Create(GameEvent.InAppMenuOpened);
        eventData.Add("type", type);
        EventManager.Instance.CallEvent(eventData);

        return menu;
    }

    public static InAppMenu CreateForCost(ResourceDictionary dict, Action _onSuccess = null, Action _onFailure = null)
    {
        // Any positive cash cost opens the Cash tab, otherwise the Gems tab opens; for example, 0
        // cash and 50 gems opens Gems.
        var type = dict.Cash > 0 ? InAppType.Cash : InAppType.Gems;
        var menu = CreateForType(type);
        menu.onSuccess = _onSuccess;
        menu.onFailure = _onFailure;

        return menu;
    }

    protected override void Initialize()
    {
        Init();
        LoadCurrentTab();
    }

    private void Init()
    {
        gameState = GameState.Instance;

        cells[InAppType.Cash] = new List<InAppMenuCell>();
        cells[InAppType.Gems] = new List<InAppMenuCell>();

        dailyInAppReward.SetActive(gameState.UserState.IsDailyInAppRewardActive(NanoTime.CurrentTime));

        var allInApps = NanoUtils.Utility.Cast<InAppProfile>(GameProfile.Instance.GetAllProfiles<InAppProfile>());

        // The templates stay inactive so they never appear as cells. The video template is itself
        // the visible video entry and is initialized in place.
        inAppCellTemplate.gameObject.SetActive(false);
        welcomeCellTemplate.gameObject.SetActive(false);
        videoCellTemplate.gameObject.SetActive(true);
        offerCellTemplate.gameObject.SetActive(false);

        // The counter cycles 1, 2, 3, 1 through counter%3 + 1 and becomes each cell's order
        // number.
        var counter = 1;
        var anyOfferAdded = false;

        foreach (var iap in allInApps)
        {
            if (iap.Type != InAppType.Gems && iap.Type != InAppType.Cash)
            {
                continue;
            }

            var isFulfilled = iap.Requirement.IsFulfilled();

            // An unfulfilled welcome pack gets no cell but arms the daily offer slot, and a
            // fulfilled one gets a welcome cell. Unfulfilled regular packs are skipped.
            if (iap.IsWelcome)
            {
                if (!isFulfilled)
                {
                    anyOfferAdded = true;
                    continue;
                }
            }
            else
            {
                if (!isFulfilled)
                {
                    continue;
                }
            }

            if (iap.IsWelcome)
            {
                AddWelcomeCell(iap, counter);
            }
            else
            {
                AddInAppCell(iap, counter);
            }

            // The counter advances only for cells actually added, so skipped packs keep the 1-2-3
            // pattern intact.
            counter = counter%3 + 1;
        }

        // AddDailyOfferCell may still add nothing when no daily session is active.
        if (anyOfferAdded)
        {
            AddDailyOfferCell(counter);
        }

        AddVideoRewardCell();
    }

    private void LoadCurrentTab()
    {
        // Each shown cell starts its 0.2 s scale-up 0.1 s after the previous one, so the third
        // cell starts at 0.2 s and reaches full size at 0.4 s.
        float delay = 0f;
        foreach (var type in cells)
        {
            if (type.Key == tab)
            {
                foreach (var cell in type.Value)
                {
                    cell.gameObject.SetActive(true);
                    cell.Background.localScale = Vector3.zero;
                    cell.Background.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack).SetDelay(delay);
                    delay += 0.1f;
                }
            }
            else
            {
                foreach (var cell in type.Value)
                {
                    cell.gameObject.SetActive(false);
                }
            }
        }

        SoundManager.Instance.PlaySoundEffect((tab == InAppType.Cash) ? "mycity_inapp_open_coin_menu" : "mycity_inapp_open_diamond_menu");

        gemsTab.SetActive(tab == InAppType.Gems);
        cashTab.SetActive(tab == InAppType.Cash);
    }

    private void RemoveCells()
    {
        foreach (var type in cells)
        {
            foreach (var cell in type.Value)
            {
                Destroy(cell.gameObject);
            }   
        }

        cells.Clear();
    }

    /// <summary>
    /// Input is blocked both for the menu and for each cell's button, and the overlay is shown
    /// exactly while touches are off.
    /// </summary>
    private void EnableTouches(bool isEnabled)
    {
        MenuManager.Instance.SetMenuTouches(isEnabled);

        foreach (var type in cells)
        {
            foreach (var cell in type.Value)
            {
                cell.Button.interactable = isEnabled;
            }
        }

        EnableOverlay(!isEnabled);
    }

    private void EnableOverlay(bool isEnabled)
    {
        overlay.SetActive(isEnabled);
    }

    private void Refresh()
    {
        RemoveCells();
        Initialize();
    }

    /// <summary>
    /// Exactly one of the two optional callbacks runs, chosen by purchaseSuccessful.
    /// </summary>
    protected override void OnClose()
    {
        base.OnClose();

        EventManager.Instance.Unsubscribe(EventSubscription.Create(GameEvent.FyberVideoFinished, FyberVideoFinished));

        if (purchaseSuccessful)
        {
            if(onSuccess != null)
                onSuccess();
        }
        else
        {
            if(onFailure != null)
                onFailure();
        }
    }

    private void AddDailyOfferCell(int index)
    {
        var flowOffer = gameState.UserState.GetFlowOffer(FlowOfferType.Daily);
        // No cell is added when the user has no daily flow offer or its session is not active now.
        bool isAvailable = flowOffer != null && flowOffer.IsSessionActive(NanoTime.CurrentTime);

        if (!isAvailable)
        {
            return;
        }

        var cell = Instantiate(offerCellTemplate);
        cell.transform.SetParent(tableContent, false);
        var iap = flowOffer.Profile.InAppProfile;
        var localizedPrice = InAppPurchaseManager.Instance.GetLocalizedPriceString(iap);
        var reward = iap.Reward.GenerateInAppPurchaseReward(gameState.PlayerState.Level, 0, 1f, null);
        cell.name = iap.ProfileId.ToString();

        cell.InitWithInApp(iap, localizedPrice, reward, BuyInAppProfile, index);

        // Daily offers are always filed under Gems, like welcome cells.
        cells[InAppType.Gems].Add(cell);
    }

    private void AddVideoRewardCell()
    {
        var firstGameStart = GameState.Instance.UserState.FirstGameStartTime;
        // Two gates apply: the new-user cooldown since the first game start must have passed, and
        // the player's level must be at least the minimum for videos.
        var isAvailableToken = (NanoTime.CurrentTime - firstGameStart) > Parameters.Instance.NewUserFyberVideoCooldown();
        var isAvailablePlayer = !(GameState.Instance.PlayerState.Level < Parameters.Instance.MinimumLevelForFyberVideos());

        bool appOnBoardAvailable = GameController.Instance.AppOnBoardController != null && GameController.Instance.AppOnBoardController.ArePresentationsAvailable() && GameState.Instance.UserState.CanViewAppOnBoardAdsToday(NanoTime.CurrentTime);
        bool isAvailable = isAvailableToken && isAvailablePlayer && appOnBoardAvailable;

        isAvailable = false;

        Action action = () => FloatingTextBillboard.CreateAsChild("No ads available at the moment!", videoCellTemplate.transform);
        if (isAvailable)
            action = ShowAppOnBoardAd;

        videoCellTemplate.Init(action, isAvailable);
    }

    private void AddInAppCell(InAppProfile iap, int index)
    {
        var cell = Instantiate(inAppCellTemplate);
        cell.transform.SetParent(tableContent, false);
        string localizedPrice;
        ResourceDictionary reward;
        // Cash packs cost gems, so the label shows the gem price with group separators (1200
        // becomes "1,200" in an English culture), and the reward uses that price and the cash
        // factor. Gems packs show the store's localized price.
        if (iap.Type == InAppType.Cash)
        {
            localizedPrice = string.Format("{0:n0}", iap.PriceInGems);
            reward = iap.Reward.GenerateInAppPurchaseReward(gameState.PlayerState.Level, iap.PriceInGems, iap.CashFactor, null);
        }
        else
        {
            localizedPrice = InAppPurchaseManager.Instance.GetLocalizedPriceString(iap);
            reward = iap.Reward.GenerateInAppPurchaseReward(gameState.PlayerState.Level, 0, 1f, null);
        }

        cell.name = iap.ProfileId.ToString();
        cell.InitWithInApp(iap, localizedPrice, reward, BuyInAppProfile, index);

        cells[iap.Type].Add(cell);
    }

    private void AddWelcomeCell(InAppProfile iap, int index)
    {
        var cell = Instantiate(welcomeCellTemplate);
        cell.transform.SetParent(tableContent, false);
        var localizedPrice = InAppPurchaseManager.Instance.GetLocalizedPriceString(iap);
        var reward = iap.Reward.GenerateInAppPurchaseReward(gameState.PlayerState.Level, 0, 1f, null);
        cell.name = iap.ProfileId.ToString();

        cell.InitWithInApp(iap, localizedPrice, reward, BuyInAppProfile, index);

        cells[InAppType.Gems].Add(cell);
    }
    private void BuyInAppProfile(InAppMenuBaseInAppCell cell, InAppProfile profile)
    {
        // Ignored unless exactly one touch is active, and ignored while the menu is closing.
        if (Input.touchCount != 1 || menuState == MenuState.Closing)
        {
            return;
        }
        
        purchaseInProgressCell = cell;
        purchaseInProgress = profile;
        EnableTouches(false);

        if (profile.Type == InAppType.Cash)
        {
            // Results are routed through the static Verify methods, which drop them if the menu
            // compares equal to null by then. The reason for a gems failure is discarded.
            StateManager.Instance.BuyCash(profile, () => VerifyCashPurchaseCompleted(this), () => VerifyCashPurchaseFailed(this));
        }
        else
        {
            InAppPurchaseManager.Instance.Purchase(profile.ProductId, () => VerifyGemsPurchaseCompleted(this), reason => VerifyGemsPurchaseFailed(this));
        }           
    }

    private void ShowFyberVideo()
    { 
        if (Input.touchCount != 1 || menuState == MenuState.Closing)
        {
            return;
        }

        EventManager.Instance.Subscribe(EventSubscription.Create(GameEvent.FyberVideoFinished, FyberVideoFinished));
        FyberController.Instance.ShowVideo(FyberRewardType.GemsReward);
        Refresh();
        EnableTouches(false);
    }
    
    public void CollectDailyInAppReward()
    {
        // The state is updated first. The gems animation then starts at the button's viewport
        // point with z set to 0, and the button is hidden so it can't be tapped again here.
        StateManager.Instance.CollectDailyInAppReward();

        var reward = Parameters.Instance.DailyInAppRewardGems();
        var rewards = ResourceDictionary.Create(0, reward, 0);

        var point = GameController.Instance.UICamera.WorldToViewportPoint(dailyInAppReward.transform.position);
        point = point.SetZ(0);

        AnimationData.Create(rewards, point).Play();
        SoundManager.Instance.PlaySoundEffect("mycity_inapp_buying_diamonds");

        dailyInAppReward.SetActive(false);
    }

    private void ShowCommercialMenu()
    {
        if (Input.touchCount != 1 || menuState == MenuState.Closing)
        {
            return;
        }

        MenuManager.Instance.ShowMenu(CommercialMenu.CreateWithCaller(CommercialMenu.CallerType.IapMenu), MenuManager.MenuDisplayMode.Queued);
        ExitMenu();
    }

    private void ShowAppOnBoardAd()
    {
        if (Input.touchCount != 1 || menuState == MenuState.Closing)
        {
            return;
        }

        // The ad plays only if the controller exists and has presentations; the menu exits either
        // way.
        if (GameController.Instance.AppOnBoardController != null && GameController.Instance.AppOnBoardController.ArePresentationsAvailable())
        {
            GameController.Instance.AppOnBoardController.ShowAppOnBoard();
        }

        ExitMenu();
    }

    private static void VerifyCashPurchaseCompleted(InAppMenu menu)
    {
        if (menu != null)
        {
            menu.CashPurchaseCompleted();
        }
    }

    private static void VerifyGemsPurchaseCompleted(InAppMenu menu)
    {
        if (menu != null)
        {
            menu.GemsPurchaseCompleted();
        }
    }

    private static void VerifyCashPurchaseFailed(InAppMenu menu)
    {
        if (menu != null)
        {
            menu.CashPurchaseFailed();
        }
    }

    private static void VerifyGemsPurchaseFailed(InAppMenu menu)
    {
        if (menu != null)
        {
            menu.GemsPurchaseFailed();
        }
    }

    private void CashPurchaseCompleted()
    {
        // The reward is rebuilt from the same inputs used to label the cell, so the animation
        // matches what was shown.
        var reward = purchaseInProgress.Reward.GenerateInAppPurchaseReward(gameState.PlayerState.Level, purchaseInProgress.PriceInGems, purchaseInProgress.CashFactor, null);
        var point = GameController.Instance.UICamera.WorldToViewportPoint(purchaseInProgressCell.transform.position.SetZ(0));
        AnimationData.Create(reward, point).Play();

        // Only the overlay is hidden. Touches stay off until ExitMenu runs by name 1.5 s later, so
        // a second purchase can't start.
        EnableOverlay(false);
        purchaseSuccessful = true;

        SoundManager.Instance.PlaySoundEffect("mycity_inapp_buy_coins_with_diamonds");

        Invoke("ExitMenu", 1.5f);
    }

    private void GemsPurchaseCompleted()
    {
        var reward = purchaseInProgress.Reward.GenerateInAppPurchaseReward(gameState.PlayerState.Level, 0, 1f, null);
        var point = GameController.Instance.UICamera.WorldToViewportPoint(purchaseInProgressCell.transform.position.SetZ(0));
        AnimationData.Create(reward, point).Play();

        EnableOverlay(false);
        purchaseSuccessful = true;
        SoundManager.Instance.PlaySoundEffect("mycity_inapp_buying_diamonds");

        Invoke("ExitMenu", 1.5f);
    }

    private void FyberVideoFinished(EventData data)
    {
        EnableTouches(true);
    }

    private void GemsPurchaseFailed()
    {
        EnableTouches(true);
    }

    private void CashPurchaseFailed()
    {
        // A failed cash trade switches the view to the Gems tab before input is restored.
        tab = InAppType.Gems;
        LoadCurrentTab();
        EnableTouches(true);
    }

    public void ButtonClicked_Tab(bool isCash)
    {
        if (Input.touchCount != 1)
            return;

        tab = isCash ? InAppType.Cash : InAppType.Gems;
        LoadCurrentTab();
    }

    public void ButtonClicked_ExitButton()
    {
        if (Input.touchCount != 1)
            return;

        ExitMenu();
    }

}
