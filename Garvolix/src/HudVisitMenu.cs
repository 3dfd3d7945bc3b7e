/*
 * Drives the heads-up display shown while the player visits another player's city. OnInitialize
 * fills the labels, avatar and like state once, then waits for the visited level to load before
 * deciding whether the speedup and market nodes stay visible. Every resource sink points at the
 * home icon, and any resource update just shakes that icon. The speedup counter is set at start
 * and refreshed whenever a remote contract speedup is sent. The button handlers end the visit,
 * open other menus, send a like or fly the camera to a busy building.
 */
using UnityEngine;
using UnityEngine.UI;
using NanoUtils;

public class HudVisitMenu : HudBaseMenu
{
    #region Editor

    [SerializeField, Header("Visit HUD")] private Text cityName;
    [SerializeField] private SpineAvatar characterHolder;
    [SerializeField] private Button likeButton;
    [SerializeField] private Text numberOfWorth;
    [SerializeField] private Text numberOfResidents;
    [SerializeField] private Text numberOfTourists;
    [SerializeField] private Text numberOfLikes;
    [SerializeField] private Animator likesAnimator;
    [SerializeField] private Image statusIcon;
    [SerializeField] private Text speedupAmounts;
    [SerializeField] private Animator animator;
    [SerializeField] private Image homeIcon;
    [SerializeField] private GameObject marketNode;
    [SerializeField] private GameObject speedupNode;

    #endregion

    #region Sinks

    public override Vector3 CashSink { get; protected set; }
    public override Vector3 GemsSink { get; protected set; }
    public override Vector3 GoldSink { get; protected set; }
    public override Vector3 ResidentsSink { get; protected set; }
    public override Vector3 TouristsSink { get; protected set; }
    public override Vector3 ExperienceSink { get; protected set; }
    public override Vector3 CollectiblesSink { get; protected set; }
    public override Vector3 BuildingSink { get; protected set; }

    #endregion

    #region Default

    public static HudVisitMenu Create()
    {
        return Load<HudVisitMenu>();
    }

    protected override void OnInitialize()
    {
        // The visited player's username; its only use here is as the key into LikesSent.
        string username = GameController.Instance.VisitManager.VisitUsername;

        cityName.text = gameState.CityState.CityName;

        numberOfWorth.text = NanoText.ToShortNumberString(gameState.PlayerState.TotalPlayerWorth);
        numberOfResidents.text = NanoText.ToShortNumberString(gameState.CityState.Residents);
        numberOfTourists.text = NanoText.ToShortNumberString(gameState.CityState.Tourists);
        // The suffix is " Like" only when the count is exactly 1, and " Likes" for 0 and every
        // larger count. OnLikeClicked repeats this expression, so the two must be kept in step.
        numberOfLikes.text = NanoText.ToThousandsString(gameState.CityState.NumOfLikes) + (gameState.CityState.NumOfLikes == 1 ? " Like" : " Likes");

        statusIcon.sprite = IconUtility.IconForCityStatusFramed(gameState.CityState.CityStatus.ProfileId);

        characterHolder.LoadLook(CharacterLook.GetLookOrDefault(gameState.PlayerState.AvatarLook));
        characterHolder.AnimationHello(false);

        // If the visited username is already in LikesSent, the button is hidden and the animator
        // jumps to Activate, which is the same end state OnLikeClicked leaves behind.
        bool alreadySentLike = GameState.Instance.CityState.LikesSent.ContainsKey(username);

        likeButton.gameObject.SetActive(!alreadySentLike);

        if (alreadySentLike)
        {
            likesAnimator.SetTrigger("Activate");
        }

        UpdateSpeedups();

        // Node visibility is only ever turned off here; once hidden it stays hidden for the life
        // of this menu. Both look at the visited city's buildings, so they wait for its level.
        LevelController.Instance.OnLevelLoaded += OnVisitedLevelLoaded;

        // The sinks take homeIcon's position at this moment and are not refreshed afterwards.
        SetupSinks();
    }

    /// <summary>
    /// The level is kept for the next city, so the hook comes off once it has run.
    /// </summary>
    private void OnVisitedLevelLoaded()
    {
        LevelController.Instance.OnLevelLoaded -= OnVisitedLevelLoaded;
        SetupSpeedupNode();
        SetupMarketNode();
    }

    private void SetupSinks()
    {
        CashSink = homeIcon.transform.position;
        GemsSink = homeIcon.transform.position;
        GoldSink = homeIcon.transform.position;
        ResidentsSink = homeIcon.transform.position;
        TouristsSink = homeIcon.transform.position;
        ExperienceSink = homeIcon.transform.position;
        CollectiblesSink = homeIcon.transform.position;
        BuildingSink = homeIcon.transform.position;
    }

    #endregion

    #region Subscriptions
    /// <summary>
    /// Only the counter label reacts to ContractSpeedupRemoteSent; node visibility is not
    /// re-evaluated by this event.
    /// </summary>
    public override System.Collections.Generic.List<EventSubscription> GetSubscriptions()
    {
        return new System.Collections.Generic.List<EventSubscription>
        {
            EventSubscription.Create(GameEvent.ContractSpeedupRemoteSent, UpdateSpeedups)
        };
    }

    protected void UpdateSpeedups(EventData data = null)
    {
        // Shows the player's own remaining outgoing speedups, not the visited city's incoming
        // count.
        speedupAmounts.text = GameState.Instance.PlayerVisitState.RemainingOutgoingSpeedups.ToString();
    }

    protected void SetupSpeedupNode()
    {
        // Both quotas must be positive. For example, outgoing 3 and incoming 0 hides the node
        // without scanning the grid.
        bool availableSpeedups = (GameState.Instance.PlayerVisitState.RemainingOutgoingSpeedups > 0 && GameController.Instance.VisitManager.VisitGameState.PlayerVisitState.RemainingIncomingSpeedups > 0);

        if (!availableSpeedups)
        {
            speedupNode.SetActive(false);
            return;
        }

        // The flag is reused to mean that some business building has a busy contract; the loop
        // stops at the first one it finds.
        availableSpeedups = false;

        System.Collections.Generic.List<BusinessBuildingController> businessBuildings = LevelController.Instance.Grid.GetAllLevelObjectsWithType<BusinessBuildingController>();

        foreach (BusinessBuildingController building in businessBuildings)
        {
            if (building.Contracts.IsBusy)
            {
                availableSpeedups = true;
                break;
            }
        }

        if (!availableSpeedups)
        {
            speedupNode.SetActive(false);
        }
    }

    protected void SetupMarketNode()
    {
        // The node stays only if there is at least one online offer, the Market feature is
        // unlocked and a market building is built.
        bool availableSpeedups = ((OnlineMarketManager.Instance.GetOffers().Count > 0) && (GameState.Instance.PlayerState.IsUnlocked(Feature.Market) && MarketBuildingController.IsBuilt()));

        if (!availableSpeedups)
        {
            marketNode.SetActive(false);
        }
    }
    #endregion

    #region Delegates
    /// <summary>
    /// Chooses one busy business building and only moves the camera to it; no speedup is spent in
    /// this method.
    /// </summary>
    public void OnSpeedUpClicked(Transform floatingTextLocation)
    {
        System.Collections.Generic.List<BusinessBuildingController> businessBuildings = LevelController.Instance.Grid.GetAllLevelObjectsWithType<BusinessBuildingController>();

        BusinessBuildingController buildingToSpeedup = null;
        long speedupThisBuildingFirst = 0;

        foreach (BusinessBuildingController building in businessBuildings)
        {
            // The quota checks are the same for every building and only IsBusy varies, so with
            // either quota at zero no building qualifies.
            bool availableSpeedups = ((GameState.Instance.PlayerVisitState.RemainingOutgoingSpeedups > 0) && (GameController.Instance.VisitManager.VisitGameState.PlayerVisitState.RemainingIncomingSpeedups > 0) && building.Contracts.IsBusy);

            if (availableSpeedups)
            {
                if (buildingToSpeedup == null)
                {
                    buildingToSpeedup = building;
                    speedupThisBuildingFirst = buildingToSpeedup.Contracts.GetClosestEndTime();
                    continue;
                }

                long closestBuildingEndTime = building.Contracts.GetClosestEndTime();

                // The first qualifying building is taken whatever its end time. A later one
                // replaces it only if its closest end time is finite and larger. Trace: A ends at
                // 100, B at 300 and C is idle, so A is taken, B replaces it because 300 > 100, and
                // the camera goes to B.
                if (closestBuildingEndTime < long.MaxValue && closestBuildingEndTime > speedupThisBuildingFirst)
                {
                    buildingToSpeedup = building;
                    speedupThisBuildingFirst = closestBuildingEndTime;
                    continue;
                }
            }

        }

        if (buildingToSpeedup != null)
        {
            CamCinematicController.MoveToBuilding(buildingToSpeedup);
        }
        else
        {
            // Reached when nothing qualified, including when the grid has no business buildings.
            FloatingTextBillboard.CreateAsChild(GameController.Instance.Strings.Get("Visit.NoSpeedupBuildings"), floatingTextLocation);
        }
    }

    public void OnBackClicked()
    {
        GameController.Instance.VisitManager.EndVisit();
    }

    /// <summary>
    /// Bumps the visited city's like count locally so the label changes without reloading state.
    /// </summary>
    public void OnLikeClicked()
    {
        var visitManager = GameController.Instance.VisitManager;
        StateManager.Instance.LikeCity(visitManager.VisitUsername);
        visitManager.VisitGameState.CityState.NumOfLikes++;
        numberOfLikes.text = NanoText.ToThousandsString(gameState.CityState.NumOfLikes) + (gameState.CityState.NumOfLikes == 1 ? " Like" : " Likes");
        likeButton.gameObject.SetActive(false);
        likesAnimator.SetTrigger("Activate");
    }

    public void OnNoLikeClicked()
    {
        FloatingTextBillboard.CreateAsChild("Already liked!", likeButton.transform);
    }

    public void OnInspectClicked()
    {
        MenuManager.Instance.ShowMenu(SocialMenu.CreateForFriends(), MenuManager.MenuDisplayMode.Single);
    }

    public void OnMarketClicked(Transform floatingTextLocation)
    {

        // The floating text also appears when CreateWithBuyTab returns null.
        if (OnlineMarketManager.Instance.GetOffers().Count > 0)
        {
            MarketMenu marketMenu = MarketMenu.CreateWithBuyTab();

            if (marketMenu != null)
            {
                MenuManager.Instance.ShowMenu(marketMenu, MenuManager.MenuDisplayMode.Single);
                return;
            }
        }

        FloatingTextBillboard.CreateAsChild(GameController.Instance.Strings.Get("Visit.NoMarketOffers"), floatingTextLocation);
    }


    #endregion


    public override void SetLowerHUDHidden(bool hidden)
    {
        // The flag goes straight into each animator bool, so true hides the footer and avatar.
        SetFooterVisibility(hidden);
        SetAvatarVisibility(hidden);
    }

    public override void SetUpperHUDHidden(bool hidden)
    {
        // Each setter only writes a named animator parameter, so these names must match those in
        // the animator controller.
        SetHeaderVisibility(hidden);
        SetHomeVisibility(hidden);
        SetSocialVisibility(hidden);
        SetMarketVisibility(hidden);
        SetSpeedupVisibility(hidden);
    }

    private void SetFooterVisibility(bool hidden)
    {
        animator.SetBool("Footer Hidden", hidden);
    }

    private void SetHeaderVisibility(bool hidden)
    {
        animator.SetBool("Header Hidden", hidden);
    }

    private void SetMarketVisibility(bool hidden)
    {
        animator.SetBool("Market Hidden", hidden);
    }

    private void SetHomeVisibility(bool hidden)
    {
        animator.SetBool("Home Hidden", hidden);
    }

    private void SetSocialVisibility(bool hidden)
    {
        animator.SetBool("Social Hidden", hidden);
    }

    private void SetAvatarVisibility(bool hidden)
    {
        animator.SetBool("Avatar Hidden", hidden);
    }

    private void SetSpeedupVisibility(bool hidden)
    {
        animator.SetBool("Speedup Hidden", hidden);
    }

    public override void UpdateResource(GameResource resource, int toValue = -1)
    {
        // The resource and value are ignored; every update shakes the home icon, where all the
        // sinks point.
        ShakeIcon(homeIcon);
    }

}
