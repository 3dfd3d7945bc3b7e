/*
 * Shows a social panel whose sidebar switches between a friends list and five global leaderboards,
 * plus a section with a reward for connecting the social account. Choosing a tab runs DisplayTab,
 * which hides the shown cells and asks ELVIVEXGameBridge for either friends or a leaderboard.
 * Replies are kept in friendsCache or dataCache and drawn by coroutines that add one cell per
 * frame. Cells are reused through cellCache, keyed by category and username. A separate bottom
 * cell for the local player fades with BottomCellOpacity, and Update shrinks the scroll view to
 * make room for it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class SocialMenu : BaseMenu, ILinkedMenu
{
    public enum SocialMenuCategory
    {
        Friends,
        Residents,
        Tourists,
        Wealth,
        Likes,
        Activity
    }

    [Header("Cells")]
    [SerializeField] private CanvasGroup playerBottomCellCanvasGroup;
    [SerializeField] private Transform fadeoutUpperPointMarker;
    [SerializeField] private Transform fadeoutLowerPointMarker;

    [Header("Filter Buttons")]
    [SerializeField] private SocialMenuSidebar sidebar;

    [Header("General Menu Control")]
    [SerializeField] private GameObject mainTab;
    [SerializeField] private GameObject facebookConnectSection;
    [SerializeField] private Text title;
    [SerializeField] private RectTransform scrollView;
    [SerializeField] private ScrollRect scrollLayout;
    [SerializeField] private Text loadingInfoLabel;
    [SerializeField] private Text emptyInfoLabel;

    [Header("Other Facebook Stuff")]
    [SerializeField] private GameObject onlyAfterFacebookConnect;
    [SerializeField] private Image rewardBuilding;
    [SerializeField] private Text rewardBuildingName;
    [SerializeField] private Text gemsAmount;
    [SerializeField] private Button connectButton;
    [SerializeField] private Button claimButton;
    [SerializeField] private Text thatLongDescriptionText;

    protected bool IsLoggedIn { get { return FacebookManager.IsLoggedIn; } }
    protected bool IsCollected { get { return GameState.Instance.PlayerState.CollectedFacebookConnectReward; } }
    /// <summary>
    /// On the Friends tab this is zero, and it is one when the player has no row in the current
    /// list. Otherwise it sums how far the player's own row sits below the lower marker and how far
    /// it sits above the upper marker, each clamped to 0..1. Example with the upper marker at y 3
    /// and the lower at y 1: a row at y 2 gives 0 + 0 = 0, so the bottom cell hides while the row
    /// is in view, and a row at y 0.6 gives 0.4.
    /// </summary>
    protected float BottomCellOpacity
    {
        get
        {
            return SelectedCategory == SocialMenuCategory.Friends
                ? 0
                : playerLayoutCellInstance != null
                    ? Mathf.Clamp01(Mathf.Clamp01((fadeoutLowerPointMarker.position.y - playerLayoutCellInstance.transform.position.y)) + Mathf.Clamp01((playerLayoutCellInstance.transform.position.y - fadeoutUpperPointMarker.position.y)))
                    : 1;
        }
    }

    /// <summary>
    /// Timestamp of the last reconnect made by RefreshFriendsIfNecessary. It starts at 0, so the
    /// first open while logged in reconnects.
    /// </summary>
    public static double LastFriendsRefresh;

    /// <summary>
    /// Leaderboard rows per type, appended to when a reply arrives, so returning to a tab redraws
    /// from memory instead of sending another request.
    /// </summary>
    private readonly Dictionary<LeaderboardType, List<LeaderboardItem>> dataCache = new Dictionary<LeaderboardType, List<LeaderboardItem>>();
    /// <summary>
    /// Reusable cells per category, keyed by username, so each user's row is built once per tab and
    /// later only reactivated and reordered.
    /// </summary>
    private readonly Dictionary<SocialMenuCategory, Dictionary<string, SocialMenuCell>> cellCache = new Dictionary<SocialMenuCategory, Dictionary<string, SocialMenuCell>>
    {
        { SocialMenuCategory.Likes, new Dictionary<string, SocialMenuCell>() },
        { SocialMenuCategory.Residents, new Dictionary<string, SocialMenuCell>() },
        { SocialMenuCategory.Tourists, new Dictionary<string, SocialMenuCell>() },
        { SocialMenuCategory.Wealth, new Dictionary<string, SocialMenuCell>() },
        { SocialMenuCategory.Activity, new Dictionary<string, SocialMenuCell>() },
        { SocialMenuCategory.Friends, new Dictionary<string, SocialMenuCell>() }
    };

    private List<PlayerSocial> friendsCache;
    /// <summary>
    /// Cells active in the list, in display order. ClearAllCells hides and empties it.
    /// </summary>
    private List<SocialMenuCell> cells;

    private SocialMenuCell lastSelectedBottomPlayerCell;

    private bool localLeaderboards;
    /// <summary>
    /// The running load coroutine, kept so that a new load can stop the previous one before it adds
    /// more cells.
    /// </summary>
    private IEnumerator currentlyLoadingLeaderboard;
    /// <summary>
    /// True from a leaderboard request until its coroutine ends. While it is set,
    /// ScrollViewScrolled leaves the bottom cell's alpha to the tweens.
    /// </summary>
    private bool isSpawningLeadearboard;
    /// <summary>
    /// The current list's cell for the local player, or null if the player is not in it.
    /// BottomCellOpacity measures its position.
    /// </summary>
    private SocialMenuCell playerLayoutCellInstance;

    /// <summary>
    /// Maps a tab to its leaderboard type. Friends has no leaderboard and yields null.
    /// </summary>
    private static LeaderboardType? ToLeaderboardType(SocialMenuCategory category)
    {
        switch (category)
        {
            case SocialMenuCategory.Likes:
                return LeaderboardType.CityLikes;
            case SocialMenuCategory.Residents:
                return LeaderboardType.Residents;
            case SocialMenuCategory.Tourists:
                return LeaderboardType.Tourists;
            case SocialMenuCategory.Wealth:
                return LeaderboardType.TotalWorth;
            case SocialMenuCategory.Activity:
                return LeaderboardType.LastActive;
        }

        return null;
    }

    /// <summary>
    /// Inverse of ToLeaderboardType, used to check that a reply still matches the open tab.
    /// </summary>
    private static SocialMenuCategory? ToSocialMenuCategory(LeaderboardType type)
    {
        switch (type)
        {
            case LeaderboardType.CityLikes:
                return SocialMenuCategory.Likes;
            case LeaderboardType.Residents:
                return SocialMenuCategory.Residents;
            case LeaderboardType.Tourists:
                return SocialMenuCategory.Tourists;
            case LeaderboardType.TotalWorth:
                return SocialMenuCategory.Wealth;
            case LeaderboardType.LastActive:
                return SocialMenuCategory.Activity;
        }

        return null;
    }

    /// <summary>
    /// Static, so CreateForLastCategorySeen reopens whichever tab any instance selected last. Every
    /// assignment to SelectedCategory updates it.
    /// </summary>
    private static SocialMenuCategory lastCategorySeen;

    private SocialMenuCategory selectedCategory;
    private SocialMenuCategory SelectedCategory
    {
        get { return selectedCategory; }
        set
        {
            selectedCategory = value;
            lastCategorySeen = selectedCategory;
        }
    }

    public ILinkedMenu CreateLinked()
    {
        return Create();
    }

    public static SocialMenu CreateForFriends()
    {
        return Create();
    }

    public static BaseMenu CreateForResidents()
    {
        return Create(SocialMenuCategory.Residents);
    }

    public static BaseMenu CreateForTourists()
    {
        return Create(SocialMenuCategory.Tourists);
    }

    public static SocialMenu CreateForLastCategorySeen()
    {
        return Create(lastCategorySeen);
    }

    /// <summary>
    /// Loads the menu and selects the given tab. SetupMainTab opens whichever tab is selected.
    /// </summary>
    protected static SocialMenu Create(SocialMenuCategory category)
    {
        var menu = Load<SocialMenu>();
        menu.SelectedCategory = category;

        return menu;
    }

    public static SocialMenu Create()
    {
        return Create(SocialMenuCategory.Friends);
    }

    /// <summary>
    /// The cells list must exist before RefreshStage, because DisplayTab calls ClearAllCells, which
    /// walks that list. The sidebar subscription routes tab clicks to DisplayTab.
    /// </summary>
    protected override void Initialize()
    {
        cells = new List<SocialMenuCell>(32);

        sidebar.CategorySelected += OnTabButtonClicked;

        RefreshStage();
        RefreshFriendsIfNecessary();
        SetupFacebookReward();
    }

    public void Refresh()
    {
        RefreshStage();
    }

    /// <summary>
    /// Writes the gem count as "x" followed by the amount. The building's icon and name are set
    /// only when its profile is found. The connect button shows before login and the claim button
    /// after. The description is replaced only when the formatted string is non-empty; otherwise
    /// the prefab's text stays.
    /// </summary>
    private void SetupFacebookReward()
    {
        ResourceDictionary resourceDictionary;
        int buildingId;

        Parameters.Instance.GetFacebookConnectReward(out resourceDictionary, out buildingId);

        if (resourceDictionary != null)
            gemsAmount.text = "x" + resourceDictionary.Gems;

        var buildingProfile = GameProfile.Instance.GetProfile<BuildingProfile>(buildingId);

        if (buildingProfile != null)
        {
            rewardBuilding.sprite = IconUtility.Building(buildingId);
            rewardBuildingName.text = buildingProfile.Name;
        }

        connectButton.gameObject.SetActive(!IsLoggedIn);
        claimButton.gameObject.SetActive(IsLoggedIn);

        var thatLongDescription = NanoText.Format(GameController.Instance.Strings.Get("SocialMenu.FacebookConnectDescription"));

        if (thatLongDescription.Length > 0)
            thatLongDescriptionText.text = thatLongDescription;
    }

    /// <summary>
    /// Shows the loading label, then draws cached rows at once if this type was requested before.
    /// Otherwise it registers an empty list for the type and asks the bridge for the global board,
    /// so a revisit while the request is pending draws that list instead of sending a second
    /// request.
    /// </summary>
    private void RequestLeaderboard(LeaderboardType type)
    {
        isSpawningLeadearboard = true;
        SetupLoadingLabel(true, true);

        if (dataCache.ContainsKey(type))
        {
            LoadLeaderboard(dataCache[type], SelectedCategory);
        }
        else
        {
            dataCache.Add(type, new List<LeaderboardItem>());
            
            GameController.Instance.ELVIVEXGameBridge.GetGlobalLeaderboard(type, response => VerifyLeaderboardResponse(this, response, type));
        }
    }

    /// <summary>
    /// Static callback that takes the menu as an argument. The != null test uses UnityEngine.Object
    /// equality, so a menu destroyed before the reply arrives is skipped.
    /// </summary>
    private static void VerifyLeaderboardResponse(SocialMenu menu, ELVIVEX.WorkerResponse response, LeaderboardType type)
    {
        if (menu != null)
        {
            menu.OnLeaderboardReceived(response, type);
        }
    }

    /// <summary>
    /// Only a successful reply whose "leaderboard" entry is a List&lt;LeaderboardItem&gt; is used;
    /// any other reply changes nothing. Rows are cached either way, but drawn only while the player
    /// is still on the matching tab.
    /// </summary>
    private void OnLeaderboardReceived(ELVIVEX.WorkerResponse response, LeaderboardType type)
    {
        if (response.Status == ELVIVEX.ResponseStatus.Succeeded)
        {
            object items;

            if (response.Data.TryGetValue("leaderboard", out items))
            {
                var leaderboardItems = items as List<LeaderboardItem>;

                if (leaderboardItems != null)
                {
                    dataCache[type].AddRange(leaderboardItems);

                    var category = ToSocialMenuCategory(type);

                    if (category != null && category == SelectedCategory)
                    {
                        LoadLeaderboard(leaderboardItems, SelectedCategory);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops any load in progress and hides the old cells before starting, so two coroutines never
    /// fill the list at once.
    /// </summary>
    private void LoadLeaderboard(List<LeaderboardItem> items, SocialMenuCategory category)
    {
        ClearAllCells();

        currentlyLoadingLeaderboard = LoadLeaderboardOverTime(items, category);
        StartCoroutine(currentlyLoadingLeaderboard);
    }

    /// <summary>
    /// Adds one cell per frame. The bottom cell first fades in for an empty list and out otherwise.
    /// Once enough rows exist to place the player's own row, it fades to BottomCellOpacity: at
    /// index 8 for longer lists, or at the last index for 8 rows or fewer. Example: with 20 rows
    /// the fade happens at the ninth row, and with 5 rows at the fifth.
    /// </summary>
    private IEnumerator LoadLeaderboardOverTime(List<LeaderboardItem> items, SocialMenuCategory category)
    {
        playerBottomCellCanvasGroup.DOKill(false);

        if (items.Count == 0)
            playerBottomCellCanvasGroup.DOFade(BottomCellOpacity, 0.4f);
        else
            playerBottomCellCanvasGroup.DOFade(0, 0.2f);

        var playerUsername = GameController.Instance.ELVIVEXGameBridge.Username;
        var cache = cellCache[category];

        playerLayoutCellInstance = null;

        SetupLoadingLabel(false, items.Count == 0);

        for (var i = 0; i < items.Count; i++)
        {
            var needsCaching = !cache.ContainsKey(items[i].Player.Username);

            if (needsCaching)
            {
                // The player's own row uses the player template. A missing template skips the row
                // entirely, with no caching and no frame wait.
                var cellPrefab = items[i].Player.Username == playerUsername
                    ? sidebar.SelectedCell.TemplatePlayerCell
                    : sidebar.SelectedCell.TemplateCell;

                if (cellPrefab == null)
                    continue;

                cache.Add(items[i].Player.Username,
                          cellPrefab.Duplicate().InitializeLeaderboard(items[i], sidebar.SelectedCell.PrimaryResourceIcon, OnVisitClicked));
            }

            var cell = cache[items[i].Player.Username];

            if (items[i].Player.Username == playerUsername)
                playerLayoutCellInstance = cell;

            // Sibling index follows list position, so cells reused from an earlier load go back
            // into rank order.
            cell.transform.SetSiblingIndex(i);
            cells.Add(cell);
            cell.gameObject.SetActive(true);

            if (i == 8 || (items.Count <= 8 && i == items.Count - 1))
            {
                FindAndSetPlayerRankFromLeaderboard(items);

                playerBottomCellCanvasGroup.DOKill(false);
                playerBottomCellCanvasGroup.DOFade(BottomCellOpacity, 0.4f);
            }

            yield return null;
        }

        // When this category has no cells at all, the empty label shows, and the bottom cell's
        // rank and fade are still set.
        if (cache.Count == 0)
        {
            SetupLoadingLabel(false, true);
            FindAndSetPlayerRankFromLeaderboard(items);

            playerBottomCellCanvasGroup.DOKill(false);
            playerBottomCellCanvasGroup.DOFade(BottomCellOpacity, 0.4f);
        }

        isSpawningLeadearboard = false;
    }

    /// <summary>
    /// Searches from the end and stops at the first match. The rank shown is Rank plus one, so a
    /// Rank of 0 displays as "1.".
    /// </summary>
    private void FindAndSetPlayerRankFromLeaderboard(List<LeaderboardItem> items)
    {
        for (var i = items.Count - 1; i >= 0; i--)
        {
            if (items[i].Player.Username == sidebar.SelectedCell.BottomPlayerCell.Username)
            {
                sidebar.SelectedCell.BottomPlayerCell.SetRank(items[i].Rank + 1);
                return;
            }
        }
    }

    /// <summary>
    /// Sets the alpha directly while scrolling. The bottom cell takes clicks only above 0.05 alpha,
    /// so a nearly hidden cell does not block the list.
    /// </summary>
    public void ScrollViewScrolled(Vector2 delta)
    {
        if (isSpawningLeadearboard)
            return;

        playerBottomCellCanvasGroup.alpha = BottomCellOpacity;
        playerBottomCellCanvasGroup.blocksRaycasts = playerBottomCellCanvasGroup.alpha > 0.05f;
    }

    /// <summary>
    /// Lifts the scroll view's bottom edge by 100 units times the bottom cell's alpha: 100 when
    /// fully shown, 40 at alpha 0.4 and 0 when hidden.
    /// </summary>
    void Update()
    {
        scrollView.offsetMin = NanoUtils.Utility.SetY(scrollView.offsetMin, 100 * playerBottomCellCanvasGroup.alpha);
    }

    /// <summary>
    /// The loading label appears only when the player is logged in and has collected the reward; in
    /// every other case DisplayTab shows the connect section. A cached list loads at once.
    /// Otherwise the request goes out and an empty cache list is created for the reply to be
    /// appended to, so later visits do not request again.
    /// </summary>
    private void RequestFriends()
    {
        var isLoggedInAndCollected = IsLoggedIn && IsCollected;

        SetupLoadingLabel(true, isLoggedInAndCollected);

        if (friendsCache != null)
        {
            LoadFriends(friendsCache);
        }
        else
        {
            GameController.Instance.ELVIVEXGameBridge.GetFriends(response => VerifyFriendsResponse(this, response),
                !isLoggedInAndCollected);

            friendsCache = new List<PlayerSocial>();
        }
    }

    private static void VerifyFriendsResponse(SocialMenu menu, ELVIVEX.WorkerResponse response)
    {
        if (menu != null)
        {
            menu.OnFriendsReceived(response);
        }
    }

    /// <summary>
    /// Works like OnLeaderboardReceived but reads "friendships" as a List&lt;PlayerSocial&gt;.
    /// Friends are cached either way and drawn only while Friends is still the open tab.
    /// </summary>
    private void OnFriendsReceived(ELVIVEX.WorkerResponse response)
    {
        if (response.Status == ELVIVEX.ResponseStatus.Succeeded)
        {
            object items;

            if (response.Data.TryGetValue("friendships", out items))
            {
                var friends = items as List<PlayerSocial>;

                if (friends != null)
                {
                    friendsCache.AddRange(friends);
                    if (SelectedCategory == SocialMenuCategory.Friends)
                        LoadFriends(friends);
                }
            }
        }
    }

    /// <summary>
    /// Sets the bottom cell's rank before drawing, taking it from the list order rather than from a
    /// server rank.
    /// </summary>
    private void LoadFriends(List<PlayerSocial> players)
    {
        ClearAllCells();

        FindAndSetPlayerRankFromFriendsList(players);

        currentlyLoadingLeaderboard = LoadFriendsOverTime(players);
        StartCoroutine(currentlyLoadingLeaderboard);
    }

    /// <summary>
    /// Adds one friend cell per frame, ranked by list position starting at 1. The empty label shows
    /// only for an empty list when the player is logged in and has collected the reward. Every
    /// friend uses the plain template, and the fade runs once at the start.
    /// </summary>
    private IEnumerator LoadFriendsOverTime(List<PlayerSocial> players)
    {
        playerBottomCellCanvasGroup.DOKill(false);
        playerBottomCellCanvasGroup.DOFade(BottomCellOpacity, 0.4f);

        var cache = cellCache[SocialMenuCategory.Friends];

        SetupLoadingLabel(false, players.Count == 0 && IsCollected && IsLoggedIn);

        for (var i = 0; i < players.Count; i++)
        {
            if (!cache.ContainsKey(players[i].Username))
            {
                cache.Add(players[i].Username,
                    sidebar.SelectedCell.TemplateCell.Duplicate().InitializeFriend(players[i], i + 1, sidebar.SelectedCell.PrimaryResourceIcon, OnVisitClicked));
            }

            var cell = cache[players[i].Username];

            cell.transform.SetSiblingIndex(i);
            cells.Add(cell);
            cell.gameObject.SetActive(true);

            yield return null;
        }
    }

    /// <summary>
    /// The first match wins, and position 0 shows as rank 1.
    /// </summary>
    private void FindAndSetPlayerRankFromFriendsList(List<PlayerSocial> players)
    {
        for (var i = 0; i < players.Count; i++)
        {
            if (players[i].Username == sidebar.SelectedCell.BottomPlayerCell.Username)
            {
                sidebar.SelectedCell.BottomPlayerCell.SetRank(i + 1);
                break;
            }
        }
    }

    /// <summary>
    /// Subscribes before requesting so the answer is caught. The handler unsubscribes itself, and
    /// ExitMenu also unsubscribes in case the menu closes first.
    /// </summary>
    private void OnVisitClicked(string username)
    {
        EventManager.Instance.CallEvent(GameEvent.VisitInitiated);
        
        GameController.Instance.VisitManager.VisitRequestAnswered += OnVisitResponseReceived;
        GameController.Instance.VisitManager.RequestVisit(username);
    }

    /// <summary>
    /// A refused visit shows a floating message over the title; an accepted one closes this menu.
    /// </summary>
    private void OnVisitResponseReceived(bool accepted)
    {
        GameController.Instance.VisitManager.VisitRequestAnswered -= OnVisitResponseReceived;

        if (!accepted)
            FloatingTextBillboard.CreateAsChild("Update your game to visit this player!", title.rectTransform);
        else
            DestroySelf();
    }

    /// <summary>
    /// Cells are hidden, not destroyed, because cellCache still holds them for reuse.
    /// </summary>
    private void ClearAllCells()
    {
        if (currentlyLoadingLeaderboard != null)
        {
            StopCoroutine(currentlyLoadingLeaderboard);
            currentlyLoadingLeaderboard = null;
        }

        for (var i = 0; i < cells.Count; i++)
        {
            cells[i].gameObject.SetActive(false);
        }

        cells.Clear();
    }
    
    /// <summary>
    /// Plays the select sound only when the tab actually changes. Swaps the visible bottom cell for
    /// the one of the selected sidebar entry, then requests friends or the matching leaderboard. On
    /// Friends without a login or a collected reward, the connect section shows, the section for
    /// connected players hides and vertical scrolling is turned off. The list always jumps back to
    /// the top.
    /// </summary>
    private void DisplayTab(SocialMenuCategory category, bool isLocal)
    {
        if (SelectedCategory != category)
        {
            SoundManager.Instance.PlaySoundEffect("select_colours_upgrade", false, 0f, false);
        }

        ClearAllCells();

        SelectedCategory = category;
        localLeaderboards = isLocal;

        // The title, the templates and the bottom cell all come from sidebar.SelectedCell, so the
        // sidebar's selection must match the category before this method runs.
        title.text = sidebar.SelectedCell.MenuTitle;

        if (lastSelectedBottomPlayerCell != null)
            lastSelectedBottomPlayerCell.gameObject.SetActive(false);

        sidebar.SelectedCell.BottomPlayerCell.InitializePlayer(GameState.Instance,
            sidebar.SelectedCell.PrimaryResourceIcon, category);

        lastSelectedBottomPlayerCell = sidebar.SelectedCell.BottomPlayerCell;
        lastSelectedBottomPlayerCell.gameObject.SetActive(true);

        if (SelectedCategory == SocialMenuCategory.Friends)
        {
            RequestFriends();
        }
        else
        {
            LeaderboardType? type = ToLeaderboardType(category);
            
            if (type != null)
                RequestLeaderboard(type.Value);
        }

        facebookConnectSection.SetActive(SelectedCategory == SocialMenuCategory.Friends && (!IsLoggedIn || !IsCollected));
        onlyAfterFacebookConnect.SetActive(SelectedCategory == SocialMenuCategory.Friends && IsLoggedIn && IsCollected);

        scrollLayout.verticalNormalizedPosition = 1;
        scrollLayout.vertical = !(SelectedCategory == SocialMenuCategory.Friends && (!IsLoggedIn || !IsCollected));
    }

    private void RefreshStage()
    {
        SetupMainTab();
    }

    private void SetupMainTab()
    {
        sidebar.InitWithType(SelectedCategory, true);

        DisplayTab(SelectedCategory, false);
    }

    private void RefreshFriendsIfNecessary()
    {
        if (IsLoggedIn)
        {
            // Reconnects to Facebook at most once every 300 seconds of NanoTime, shared by all
            // instances.
            if (LastFriendsRefresh + 300 < NanoTime.CurrentTime)
            {
                LastFriendsRefresh = NanoTime.CurrentTime;

                FacebookManager.FacebookConnect();
            }
        }
    }

    /// <summary>
    /// When isActive is false, both labels hide. When it is true, the loading label shows if
    /// isLoading is set, and the empty label shows otherwise. Any running dots animation is stopped
    /// first so only one runs, and it restarts only for the loading state.
    /// </summary>
    private void SetupLoadingLabel(bool isLoading, bool isActive)
    {
        loadingInfoLabel.gameObject.SetActive(isActive && isLoading);
        emptyInfoLabel.gameObject.SetActive(isActive && !isLoading);

        if (loadingLabelCoroutine != null)
            StopCoroutine(loadingLabelCoroutine);

        if (isActive && isLoading)
        {
            loadingLabelCoroutine = TickLoadingLabel();
            StartCoroutine(loadingLabelCoroutine);
        }
    }

    private IEnumerator loadingLabelCoroutine;
    /// <summary>
    /// Cycles through one to three dots every 0.25 seconds, so a full cycle takes 0.75 seconds,
    /// until SetupLoadingLabel stops it.
    /// </summary>
    private IEnumerator TickLoadingLabel()
    {
        while (true)
        {
            loadingInfoLabel.text = "Loading.";
            yield return new WaitForSeconds(0.25f);

            loadingInfoLabel.text = "Loading..";
            yield return new WaitForSeconds(0.25f);

            loadingInfoLabel.text = "Loading...";
            yield return new WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Keeps the current localLeaderboards value; only the tab changes.
    /// </summary>
    public void OnTabButtonClicked(SocialMenuCategory category)
    {
        DisplayTab(category, localLeaderboards);
    }

    /// <summary>
    /// Closes the menu before starting the connect flow, and does nothing when the player is
    /// already logged in.
    /// </summary>
    public void OnConnectClicked()
    {
        if (!FacebookManager.IsLoggedIn)
        {
            ExitMenu();
            FacebookManager.FacebookConnect();
        }
    }

    /// <summary>
    /// The collected flag guards this, so the reward is claimed only once. Buildings unlocked by
    /// the reward are marked before the menu closes.
    /// </summary>
    public void OnClaimClicked()
    {
        if (!GameState.Instance.PlayerState.CollectedFacebookConnectReward)
        {
            StateManager.Instance.CollectFacebookReward();
            GameController.Instance.CityManager.MarkedUnlockedBuildingsForFacebookConnect();

            ExitMenu();
        }
    }

    /// <summary>
    /// Sends an app invite when logged in; otherwise starts the connect flow instead.
    /// </summary>
    public void OnInviteClicked()
    {
        if (FacebookManager.IsLoggedIn)
            FacebookManager.AppInvite();
        else
            FacebookManager.FacebookConnect();
    }

    /// <summary>
    /// Removes the visit handler so that a reply arriving after the menu closes does not reach it.
    /// </summary>
    public override void ExitMenu()
    {
        GameController.Instance.VisitManager.VisitRequestAnswered -= OnVisitResponseReceived;
        base.ExitMenu();
    }
}
