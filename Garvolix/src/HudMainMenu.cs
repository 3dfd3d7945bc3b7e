/*
 * Drives the main in-game HUD. It mirrors player and city values (cash, gems, residents, tourists,
 * experience and collectible storage) into labels and fill bars, animates counters and icons, and
 * shows or hides HUD sections through bool parameters on a shared Animator. OnInitialize
 * subscribes to state-change events and then calls each handler once, so the labels start in step
 * with game state; OnUninitialize removes those handlers. Most value handlers start a coroutine
 * that waits for end of frame and writes the label only when MenuManager reports no icon animation
 * running for that resource. The Update* methods instead tween from the shown number and re-run
 * the handler when the tween ends. The class also keeps HUD pins for registered billboards and
 * buildings: a pin is shown when its target leaves the viewport and hidden when the target
 * returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

using NanoUtils;

public partial class HudMainMenu : HudBaseMenu
{
	/// <summary>
	/// Signature of TweetLayoutDisplayed. The argument is true when the tweets area becomes
	/// visible, which is the negation of the flag passed to SetTweetsHidden.
	/// </summary>
	public delegate void TweetLayoutDisplayedHandler(bool isDisplayed);

	[Header("Sections")]
    [SerializeField] private CanvasGroup topSection;
    [SerializeField] private CanvasGroup buildMenuSection;
    [SerializeField] private CanvasGroup playerMenuSection;

	[Header("Animators")]
    [SerializeField] private Animator playMenu;
	/// <summary>
	/// Main HUD animator. SetAnimatorUnlocked and the Set*Hidden methods drive it through bool
	/// parameters named "&lt;Feature&gt; Unlocked" and "&lt;Section&gt; Hidden".
	/// </summary>
	[SerializeField] private Animator animator;
	[SerializeField] private Animator avatarAnimator;
	[SerializeField] private Animator storageAnimator;
	/// <summary>
	/// Its "Opened" bool toggles the experience tooltip. CloseXPTooltip closes it by re-running the
	/// level button toggle.
	/// </summary>
	[SerializeField] private Animator xpTooltip;
	[SerializeField] private Animator touristAnimator;

	[Header("Labels")]
	[SerializeField] private Text cashLabel;
	[SerializeField] private Text gemsLabel;
	[SerializeField] private Text populationLabel;
	[SerializeField] private Text touristsLabel;
	[SerializeField] private Text levelLabel;
	[SerializeField] private Image xpBar;
	/// <summary>
	/// Holds text of the form "amount/limit". RefreshCollectibles and RefreshStorageLimit each
	/// parse back from this label the half they do not update, so the label's text is part of the
	/// storage state.
	/// </summary>
	[SerializeField] private Text storageLabel;
	[SerializeField] private Image storageBar;
	[SerializeField] private Text xpProgress;

	[Header("Icons")]
	public Image CashIcon;
	public Image GemIcon;
	public Image PopulationIcon;
	public Image TouristsIcon;
	public Image LevelIcon;
	public Image StorageIcon;

	[Header("Helper Nodes")]
	[SerializeField] private RectTransform cashFloatingAnchor;
	[SerializeField] private RectTransform gemsFloatingAnchor;
	[SerializeField] private RectTransform buildingsFloatingAnchor;
	/// <summary>
	/// Tourist bar, filled as Tourists divided by TouristLimit.
	/// </summary>
	[SerializeField] private Image touristsFill;

	[Header("Player")]
	public RawImage ThumbImage;
	public SpineAvatar PlayerAvatar;

	[Header("Buttons")]
    public QuestButton QuestButton;
    public CityStatusButton CityStatusButton;
    public ConstructionPanel ConstructionPanel;
	[SerializeField] private Button avatarButton;
	[SerializeField] private Button communityButton;

	[Header("Connection Issues")]
	[SerializeField] private Image connectionIssue;

	[Header("Tracked Pins")]
	public Transform TrackedPinContainer;
	public Transform TrackedPinTemplate;
	public List<HudBillboard> TrackedPins = new List<HudBillboard>();

	[Header("Misc")]
	public GameObject SpecialOfferEffect;

	/// <summary>
	/// Event-manager subscriptions built by SetupSubscriptions and returned by GetSubscriptions.
	/// </summary>
	private readonly List<EventSubscription> subscriptions = new List<EventSubscription>();

    [SerializeField] private GameObject gemsNotificationMarker;

	/// <summary>
	/// Last value passed to SetLowerHUDHidden. RefreshSpecialOffer keeps the offer hidden while it
	/// is true.
	/// </summary>
	private bool lowerHudHidden;
	/// <summary>
	/// Set by FindConstructionMarkVisibility when at least one residential building can still be
	/// placed.
	/// </summary>
	private bool cachedBuildableResidentials;
	/// <summary>
	/// Targets that currently have a pin. The Contains checks in the register methods keep each
	/// target in these lists at most once, with one pin each.
	/// </summary>
	private List<BillboardBaseMenu> _trackedBillboards = new List<BillboardBaseMenu>();
	private List<BuildingController> _trackedBuildings = new List<BuildingController>();

	public event TweetLayoutDisplayedHandler TweetLayoutDisplayed;
	
    #region Custom Properties

	/// <summary>
	/// World positions of the HUD icons, written by SetupSinks at the end of OnInitialize.
	/// SetupSinks does not set BuildingSink.
	/// </summary>
	public override Vector3 CashSink { get ; protected set; }
	public override Vector3 GemsSink { get ; protected set; }
	public override Vector3 GoldSink { get ; protected set; }
	public override Vector3 ResidentsSink { get ; protected set; }
	public override Vector3 TouristsSink { get ; protected set; }
	public override Vector3 ExperienceSink { get ; protected set; }
	public override Vector3 CollectiblesSink { get ; protected set; }
	public override Vector3 BuildingSink { get ; protected set; }

    #endregion

	public static HudMainMenu Create()
	{
		return Load<HudMainMenu> ();
	}

	/// <summary>
	/// Collapses the player menu to zero X and Z scale each time the object is enabled, then
	/// reapplies the feature-lock bools. CheckForLocks skips its work while gameState is null.
	/// </summary>
	private void OnEnable ()
	{
		playMenu.transform.localScale = new Vector3(0, 1, 0);
		CheckForLocks ();
	}

	/// <summary>
	/// Subscribes first, then calls every handler with default arguments so the HUD shows current
	/// values without waiting for a change. SetupSinks runs last and reads the icon positions as
	/// they stand at that point.
	/// </summary>
	protected override void OnInitialize ()
	{
		gameState.PlayerState.CashChanged += OnCashValueChanged;
		gameState.PlayerState.GemsChanged += OnGemsValueChanged;
		gameState.PlayerState.ExperienceChanged += OnExperienceChanged;
		gameState.CityState.ResidentsChanged += OnResidentsChanged;
		gameState.CityState.TouristsChanged += OnTouristsChanged;
		gameState.CityState.TouristLimitChanged += OnTouristLimitChanged;
		gameState.CityState.CollectibleChanged += OnCollectiblesChanged;
		gameState.CityState.CollectibleStorageLevelChanged += OnCollectiblesStorageLevelChanged;
		gameState.CityState.CityStatusChanged += OnCityStatusChanged;

		LevelTouchController.Instance.LevelTap += OnLevelTap;
		
		GameController.Instance.ELVIVEXGameBridge.ConnectionProblem += OnConnectionProblem;
		GameController.Instance.ELVIVEXGameBridge.ConnectionSuccess += OnConnectionSuccess;

		GameController.Instance.CityManager.ConstructionMarkChanged += OnConstructionMarkChanged;

		// Seeding calls. Because diff defaults to 0, RefreshCash and RefreshGems spawn no floating
		// number here.
		OnCashValueChanged();
		OnGemsValueChanged();
		OnResidentsChanged();
		OnTouristsChanged();
		OnExperienceChanged();
		OnLevelChanged (null);
		OnCollectiblesChanged ();
		// Not animated, so the limit half of the storage label is written now.
		// RefreshCollectibles, started just before, waits until end of frame and then reads that
		// limit back from the label.
		RefreshStorageLimit(false);

		OnCityStatusChanged(gameState.CityState.CityStatus);
		OnAvatarLookChanged (null);
		RefreshSpecialOffer(null);
		RefreshGemsNotificationMarker(null);

		// Computes cachedBuildableResidentials. The call after it refreshes the construction panel
		// icons and does not use its argument.
		FindConstructionMarkVisibility ();
		OnConstructionMarkChanged (GameController.Instance.CityManager.ShouldDisplayConstructionMark);

		CheckForLocks ();

		SetupSubscriptions ();

		CityStatusButton.RefreshMarkers(gameState, false, true);

		SetupSinks ();
	}

	/// <summary>
	/// Reverses the subscriptions made in OnInitialize and destroys every tracked pin. gameState
	/// and the CityManager are null-checked before their handlers are removed; the bridge and
	/// LevelTouchController.Instance are used directly.
	/// </summary>
	protected override void OnUninitialize ()
	{
		GameController.Instance.ELVIVEXGameBridge.ConnectionProblem -= OnConnectionProblem;
		GameController.Instance.ELVIVEXGameBridge.ConnectionSuccess -= OnConnectionSuccess;

		if (gameState != null) {
			gameState.PlayerState.CashChanged -= OnCashValueChanged;
			gameState.PlayerState.GemsChanged -= OnGemsValueChanged;
			gameState.PlayerState.ExperienceChanged -= OnExperienceChanged;
			gameState.CityState.ResidentsChanged -= OnResidentsChanged;
			gameState.CityState.TouristsChanged -= OnTouristsChanged;
			gameState.CityState.TouristLimitChanged -= OnTouristLimitChanged;
			gameState.CityState.CollectibleChanged -= OnCollectiblesChanged;
			gameState.CityState.CollectibleStorageLevelChanged -= OnCollectiblesStorageLevelChanged;
			gameState.CityState.CityStatusChanged -= OnCityStatusChanged;
		}

		UninitializeTrackedBillboardSubscriptions();
		UninitializeTrackedBuildingSubscriptions();

		LevelTouchController.Instance.LevelTap -= OnLevelTap;
		
		if (GameController.Instance != null && GameController.Instance.CityManager != null)
		{
			GameController.Instance.CityManager.ConstructionMarkChanged -= OnConstructionMarkChanged;
		}
	}

	/// <summary>
	/// Detaches the viewport handlers from each tracked billboard and destroys its pin;
	/// RemoveHudPin reorders the remaining pins on each call. The list is cleared after the loop,
	/// because removing items from a List during foreach throws.
	/// </summary>
	private void UninitializeTrackedBillboardSubscriptions()
	{
		foreach (var trackedBillboard in _trackedBillboards)
		{
			trackedBillboard.OnBillboardEnteredViewport -= OnTrackedBillboardEnteredViewport;
			trackedBillboard.OnBillboardExitedViewport -= OnTrackedBillboardExitedViewport;

			RemoveHudPin(trackedBillboard);
		}
		_trackedBillboards.Clear();
	}

	/// <summary>
	/// Adds the viewport handlers, then creates a pin only for a billboard that is not already
	/// tracked.
	/// </summary>
	public override void RegisterTrackedBillboard(BillboardBaseMenu billboard)
	{
		billboard.OnBillboardEnteredViewport += OnTrackedBillboardEnteredViewport;
		billboard.OnBillboardExitedViewport += OnTrackedBillboardExitedViewport;

		if (!_trackedBillboards.Contains(billboard))
		{
			_trackedBillboards.Add(billboard);

      		AddHudPin(billboard);
		}
	}

	/// <summary>
	/// A new pin starts hidden and is shown only when its billboard reports that it left the
	/// viewport.
	/// </summary>
	private void AddHudPin(BillboardBaseMenu billboard)
	{
		var pin = CopyTemplateHudPin();
		pin.SetupWithBillboard(billboard);
		pin.Hide(null);
		
		TrackedPins.Add(pin);
	}

	/// <summary>
	/// Same as the billboard overload, but the pin is set up from the building and the given pin
	/// prefab.
	/// </summary>
	private void AddHudPin(BuildingController building, GameObject hudPinPrefab)
	{
		var pin = CopyTemplateHudPin();
		pin.SetupWithBuilding(building, hudPinPrefab);
		pin.Hide(null);

		TrackedPins.Add(pin);
	}

	/// <summary>
	/// Instantiates the template under TrackedPinContainer with worldPositionStays set to false, so
	/// the copy takes the container's local layout. Returns the copy's HudBillboard component,
	/// which GetComponent gives as null if the template has none.
	/// </summary>
	private HudBillboard CopyTemplateHudPin()
	{
		Transform pinTransform = (Transform)Instantiate(TrackedPinTemplate, TrackedPinContainer, false);
		HudBillboard pin = pinTransform.GetComponent<HudBillboard>();

		return pin;
	}

	/// <summary>
	/// The handlers are always detached; the pin is removed only if the billboard was tracked.
	/// </summary>
	public override void UnregisterTrackedBillboard(BillboardBaseMenu billboard)
	{
		billboard.OnBillboardEnteredViewport -= OnTrackedBillboardEnteredViewport;
		billboard.OnBillboardExitedViewport -= OnTrackedBillboardExitedViewport;

		if (_trackedBillboards.Contains(billboard))
		{
			_trackedBillboards.Remove(billboard);

			RemoveHudPin(billboard);
		}
	}

	/// <summary>
	/// Does nothing when no pin targets this billboard. Otherwise the pin leaves TrackedPins before
	/// it is destroyed, so ReorderHudPins walks only the pins that remain.
	/// </summary>
	private void RemoveHudPin(BillboardBaseMenu billboard)
	{
		HudBillboard pin = GetTrackedPinForBillboard(billboard);
		
		if (pin == null)
		{
			return;
		}
		
		TrackedPins.Remove(pin);
		
		pin.DestroySelf();
		
		ReorderHudPins();
	}

	/// <summary>
	/// Building counterpart of the billboard RemoveHudPin, with the same order of steps.
	/// </summary>
	private void RemoveHudPin(BuildingController building)
	{
		HudBillboard pin = GetTrackedPinForBuilding(building);

		if (pin == null)
		{
			return;
		}

		TrackedPins.Remove(pin);

		pin.DestroySelf();

		ReorderHudPins ();
	}

	/// <summary>
	/// Moves active pins ahead of inactive ones among the container's children. Each pair holds a
	/// pin's index in TrackedPins and its activeSelf flag. Example: flags false, true, false at
	/// indices 0, 1, 2 sort so that pin 1 comes first and gets sibling index 0, while pins 0 and 2
	/// take indices 1 and 2 in whatever order the sort leaves equal flags.
	/// </summary>
	private void ReorderHudPins()
	{
		PairList<int, bool> sortPairList = new PairList<int, bool>();

		for (var i = 0; i < TrackedPins.Count; i++)
		{
			var pin = TrackedPins[i];
			sortPairList.Add(i, pin.gameObject.activeSelf);
		}

		// bool.CompareTo ranks false below true, so negating it puts active pins first.
		sortPairList.Sort((a, b) => { return a.Value.CompareTo(b.Value) * -1; });

		for (var i = 0; i < TrackedPins.Count; i++)
		{
			var pinTransform = TrackedPins[i].transform;

			// Null check
			Pair<int, bool> sortPair = sortPairList.Where(x => x.Key == i).FirstOrDefault();
			if (sortPair == null)
			{
				continue;
			}

			// Each pin is moved to the sibling index of its own entry's position in the sorted
			// list.
			pinTransform.SetSiblingIndex(sortPairList.IndexOf(sortPair));
		}
	}

	/// <summary>
	/// Returns the first pin whose TargetBillBoard matches, or null when the list is empty or
	/// nothing matches.
	/// </summary>
	private HudBillboard GetTrackedPinForBillboard(BillboardBaseMenu billboard)
	{
		if (TrackedPins.Count == 0)
		{
			return null;
		}

		HudBillboard foundPin = TrackedPins.Where(p => p.TargetBillBoard == billboard).FirstOrDefault();
		return foundPin;
	}

	/// <summary>
	/// Takes a LevelObjectController and compares it with each pin's TargetBuilding; returns null
	/// when nothing matches.
	/// </summary>
	private HudBillboard GetTrackedPinForBuilding(LevelObjectController levelObject)
	{
		if (TrackedPins.Count == 0)
		{
			return null;
		}
		
		HudBillboard foundPin = TrackedPins.Where(p => p.TargetBuilding == levelObject).FirstOrDefault();
		return foundPin;
	}

	/// <summary>
	/// The billboard has left the screen, so its pin is shown in the HUD.
	/// </summary>
	private void OnTrackedBillboardExitedViewport(BillboardBaseMenu billboard)
	{
		HudBillboard trackedPin = GetTrackedPinForBillboard(billboard);
		
		if (trackedPin == null)
		{
			return;
		}
		
		trackedPin.Show();
	}

	/// <summary>
	/// The billboard is back on screen. ReorderHudPins is passed as Hide's callback, so the order
	/// is recomputed from each pin's activeSelf once the hide finishes.
	/// </summary>
	private void OnTrackedBillboardEnteredViewport(BillboardBaseMenu billboard)
	{
		HudBillboard trackedPin = GetTrackedPinForBillboard(billboard);

		if (trackedPin == null)
		{
			return;
		}

		trackedPin.Hide(ReorderHudPins);
	}

	/// <summary>
	/// Building counterpart of the billboard cleanup. The list is cleared after the loop for the
	/// same foreach reason.
	/// </summary>
	private void UninitializeTrackedBuildingSubscriptions()
	{
		foreach (BuildingController trackedBuilding in _trackedBuildings)
		{
			trackedBuilding.OnBuildingEnteredViewport -= OnTrackedBuildingEnteredViewport;
			trackedBuilding.OnBuildingExitedViewport -= OnTrackedBuildingExitedViewport;

			RemoveHudPin(trackedBuilding);
		}

		_trackedBuildings.Clear();
	}

	/// <summary>
	/// Removing each handler before adding it leaves exactly one copy of it on the building, even
	/// if the building is registered twice. The pin is created only on first registration.
	/// </summary>
	public override void RegisterTrackedBuilding(BuildingController building, GameObject hudPinPrefab)
	{
		building.OnBuildingEnteredViewport -= OnTrackedBuildingEnteredViewport;
		building.OnBuildingExitedViewport -= OnTrackedBuildingExitedViewport;
		building.OnBuildingEnteredViewport += OnTrackedBuildingEnteredViewport;
		building.OnBuildingExitedViewport += OnTrackedBuildingExitedViewport;

		if (!_trackedBuildings.Contains(building))
		{
			_trackedBuildings.Add(building);

			AddHudPin(building, hudPinPrefab);
		}
	}

	/// <summary>
	/// The handlers are always detached; the pin is removed only if the building was tracked.
	/// </summary>
	public override void UnregisterTrackedBuilding(BuildingController building)
	{
		building.OnBuildingEnteredViewport -= OnTrackedBuildingEnteredViewport;
		building.OnBuildingExitedViewport -= OnTrackedBuildingExitedViewport;

		if (_trackedBuildings.Contains(building))
		{
			_trackedBuildings.Remove(building);

			RemoveHudPin(building);
		}
	}

	/// <summary>
	/// The building has left the screen, so its pin is shown.
	/// </summary>
	private void OnTrackedBuildingExitedViewport(BuildingController building)
	{
		HudBillboard trackedPin = GetTrackedPinForBuilding(building);

		if (trackedPin == null)
		{
			return;
		}

		trackedPin.Show();
	}

	/// <summary>
	/// The building is visible again. The pin hides, and ReorderHudPins runs as the hide callback.
	/// </summary>
	private void OnTrackedBuildingEnteredViewport(BuildingController building)
	{
		HudBillboard trackedPin = GetTrackedPinForBuilding(building);

		if (trackedPin == null)
		{
			return;
		}

		trackedPin.Hide(ReorderHudPins);
	}

	/// <summary>
	/// Takes a one-time snapshot of the icons' world positions.
	/// </summary>
	private void SetupSinks()
	{
		CashSink = CashIcon.transform.position;
		GemsSink = GemIcon.transform.position;
		GoldSink = CityStatusButton.StatusIcon.transform.position;
		ResidentsSink = PopulationIcon.transform.position;
		TouristsSink = TouristsIcon.transform.position;
		ExperienceSink = LevelIcon.transform.position;
		CollectiblesSink = StorageIcon.transform.position;
	}

	/// <summary>
	/// Registers the event-manager handlers. The GameStarted subscription gets an extra argument of
	/// 12, which the other subscriptions leave at its default; LevelUpRewardCollected reuses
	/// OnLevelChanged.
	/// </summary>
	private void SetupSubscriptions()
	{
		subscriptions.Add(EventSubscription.Create(GameEvent.GameStarted, OnGameStarted, 12));
		subscriptions.Add(EventSubscription.Create(GameEvent.AvatarLookChanged, OnAvatarLookChanged));
		subscriptions.Add(EventSubscription.Create(GameEvent.FeatureLockChanged, OnFeatureLockChanged));
		subscriptions.Add(EventSubscription.Create(GameEvent.FlowOfferStarted, RefreshSpecialOffer));
		subscriptions.Add(EventSubscription.Create(GameEvent.FlowOfferSessionStarted, RefreshSpecialOffer));
		subscriptions.Add(EventSubscription.Create(GameEvent.FyberVideoFinished, RefreshGemsNotificationMarker));
		subscriptions.Add(EventSubscription.Create(GameEvent.FyberVideoReceived, RefreshGemsNotificationMarker));
		subscriptions.Add(EventSubscription.Create(GameEvent.DailyInAppRewardCollected, RefreshGemsNotificationMarker));
		subscriptions.Add(EventSubscription.Create(GameEvent.LevelUpRewardCollected, OnLevelChanged));
	}

	/// <summary>
	/// Returns the field itself, so callers see the list this class fills.
	/// </summary>
	public override List<EventSubscription> GetSubscriptions()
	{
		return this.subscriptions;
	}


	#region interface elements animation events

	/// <summary>
	/// Pushes the unlocked state of eight features into the HUD animator, then greys out the avatar
	/// and community buttons when their features are locked.
	/// </summary>
	private void CheckForLocks ()
	{
		if (gameState != null)
		{
			SetAnimatorUnlocked (Feature.CityStatus, gameState.PlayerState.IsUnlocked (Feature.CityStatus));
			SetAnimatorUnlocked (Feature.Quests, gameState.PlayerState.IsUnlocked (Feature.Quests));
			SetAnimatorUnlocked (Feature.Population, gameState.PlayerState.IsUnlocked (Feature.Population));
			SetAnimatorUnlocked (Feature.Tourists, gameState.PlayerState.IsUnlocked (Feature.Tourists));
			SetAnimatorUnlocked (Feature.Tweets, gameState.PlayerState.IsUnlocked (Feature.Tweets));
			SetAnimatorUnlocked (Feature.BuildingConstruction, gameState.PlayerState.IsUnlocked (Feature.BuildingConstruction));
			SetAnimatorUnlocked (Feature.PlayerMenu, gameState.PlayerState.IsUnlocked (Feature.PlayerMenu));
			SetAnimatorUnlocked (Feature.Storage, gameState.PlayerState.IsUnlocked (Feature.Storage));
			CheckAvatarAndSocial();
		}
	}

	/// <summary>
	/// Reads the feature, which defaults to Feature.None, and the status from the event.
	/// SetAnimatorUnlocked skips any feature whose parameter the animator lacks. The button
	/// materials are recomputed only for the avatar and social features.
	/// </summary>
	private void OnFeatureLockChanged (EventData eventData)
	{
		Feature feature = eventData.Get<Feature>("feature", Feature.None);
		bool status = eventData.Get<bool> ("status");

		SetAnimatorUnlocked (feature, status);

		if (feature == Feature.AvatarMenu || feature == Feature.Social) {
			CheckAvatarAndSocial();
		} 
	}

	private void CheckAvatarAndSocial()
	{
		// A null material restores the default UI material; locked features get the greyscale one.
		avatarButton.image.material = gameState.PlayerState.IsUnlocked (Feature.AvatarMenu) ? null : Utility.GreyscaleUIMaterial;
		communityButton.image.material = gameState.PlayerState.IsUnlocked (Feature.Social) ? null : Utility.GreyscaleUIMaterial;
	}

	/// <summary>
	/// Changes anything only when the requested state differs from the animator's "Opened" bool.
	/// While the menu is open, construction, quests and tracked pins are hidden and the avatar is
	/// shown. The event is then sent tagged "PlayMenu".
	/// </summary>
	public void SetPlayerMenuOpened(bool open)
	{
		bool wasOpened = playMenu.GetBool("Opened");
		GameEvent ev = GameEvent.None;
		if (wasOpened != open)
		{
			SetConstructionHidden(open);
			SetQuestsHidden(open);
			// "Opened" must be set before RefreshSpecialOffer below, because that method reads it
			// and keeps the offer hidden while the menu is open.
			playMenu.SetBool ("Opened", open);
			SetAvatarDisplay(open);
			SetTrackedPinsHidden(open);
			RefreshSpecialOffer(null);
			ev = open ? GameEvent.PlayerMenuOpened : GameEvent.PlayerMenuClosed;
		}
		EventManager.Instance.CallEvent(EventData.Create(ev).Add("name", "PlayMenu"));
	}

    /// <summary>
    /// Shows the gems marker when the daily in-app reward is active at the current time.
    /// </summary>
    private void RefreshGemsNotificationMarker(EventData data)
    {
        long unixNow = (long)NanoTime.CurrentTime;

        bool isVideoActive = false;

        bool isDailyRewardActive = gameState.UserState.IsDailyInAppRewardActive(unixNow);
        gemsNotificationMarker.SetActive(isVideoActive || isDailyRewardActive);
    }

	/// <summary>
	/// Waits until end of frame and writes the label only when no cash icon animation is running;
	/// otherwise the label is left to that animation. A negative diff also spawns a floating
	/// resource billboard carrying that diff at the cash anchor.
	/// </summary>
	private IEnumerator RefreshCash (int diff)
	{
		yield return new WaitForEndOfFrame ();
		
		if (MenuManager.Instance.ActiveAnimations [GameResource.Cash] == 0) {
			cashLabel.text = NanoText.ToThousandsString (gameState.PlayerState.Cash);

			if (diff < 0)
			{
				FloatingResourceBillboard.CreateAsChild(GameResource.Cash, diff, cashFloatingAnchor);
			}
		}
	}

	/// <summary>
	/// Same gating as RefreshCash, applied to gems and the gems anchor.
	/// </summary>
	private IEnumerator RefreshGems (int diff)
	{
		yield return new WaitForEndOfFrame ();

		if (MenuManager.Instance.ActiveAnimations [GameResource.Gems] == 0) {
			gemsLabel.text = NanoText.ToThousandsString (gameState.PlayerState.Gems);

			if (diff < 0)
			{
				FloatingResourceBillboard.CreateAsChild(GameResource.Gems, diff, gemsFloatingAnchor);
			}
		}
	}

	/// <summary>
	/// Writes the resident count only when no population icon animation is running.
	/// </summary>
	private IEnumerator RefreshResidents ()
	{
		yield return new WaitForEndOfFrame ();
		
		if (MenuManager.Instance.ActiveAnimations [GameResource.Population] == 0) {
			populationLabel.text = NanoText.ToThousandsString (gameState.CityState.Residents);
		}
	}

	/// <summary>
	/// The label shows LimitedTourists, while the bar uses raw Tourists over TouristLimit. Unity
	/// clamps Image.fillAmount to the range 0 to 1, so a count above the limit shows a full bar.
	/// </summary>
	private IEnumerator RefreshTourists ()
	{
		yield return new WaitForEndOfFrame ();

		if (MenuManager.Instance.ActiveAnimations [GameResource.Tourists] == 0) {
			touristsLabel.text = NanoText.ToThousandsString (gameState.CityState.LimitedTourists);
			touristsFill.fillAmount = gameState.CityState.Tourists / (float)gameState.CityState.TouristLimit;
		}
	}
	
	/// <summary>
	/// The tooltip text "experience/required" is written at once, before the frame wait and
	/// whatever animations are running. Only the bar update is gated, and passing 0 instead of -1
	/// makes UpdateExperience shake the level icon.
	/// </summary>
	private IEnumerator RefreshExperience ()
	{
		xpProgress.text = NanoText.ToThousandsString (gameState.PlayerState.Experience) + "/" + NanoText.ToThousandsString (Parameters.Instance.GetExperienceForLevelSingle(gameState.PlayerState.Level));

		yield return new WaitForEndOfFrame ();

		if (MenuManager.Instance.ActiveAnimations [GameResource.Experience] == 0) {
			UpdateExperience (0);
		}
	}

	/// <summary>
	/// Keeps the limit from the text after '/' and replaces only the amount. Example: label
	/// "120/500" with 130 collectibles gives "130/500" in white, with the bar tweened to 0.26 over
	/// 0.2 s. Once the amount reaches the limit, the text turns orange-red.
	/// </summary>
	private IEnumerator RefreshCollectibles ()
	{
		yield return new WaitForEndOfFrame ();

		int amount = gameState.CityState.NumberOfCollectibles ();
        int storage = Utility.ParseInt(storageLabel.text.Split('/')[1], 0);
        storageLabel.text = string.Format("{0:n0}/{1:n0}", amount, storage);
        storageLabel.color = amount < storage ? Color.white : (Color)new Color32(0xFF, 0x6F, 0x3D, 0xFF);
        storageBar.DOFillAmount((float)amount / storage, 0.2f);
	}

	/// <summary>
	/// Counterpart of RefreshCollectibles: keeps the amount before '/' and writes the new limit.
	/// When animated, it fires the "Upgraded" trigger and stores the write as the
	/// ManualAnimatorListener's TriggeredAction instead of running it now.
	/// </summary>
	private void RefreshStorageLimit (bool animated = true)
	{
		System.Action action = () =>
		{
            int limit = gameState.CityState.StorageLevel.Limit;
            int amount = Utility.ParseInt(storageLabel.text.Split('/')[0], 0);
            storageLabel.text = string.Format("{0:n0}/{1:n0}", amount, limit);
            storageLabel.color = amount < limit ? Color.white : (Color)new Color32(0xFF, 0x6F, 0x3D, 0xFF);
            storageBar.DOFillAmount((float)amount / limit, 0.2f);

            // The action clears itself from the listener, so a later trigger does not run it
            // again.
            storageAnimator.GetComponent<ManualAnimatorListener>().TriggeredAction = null;
		};

		if (animated)
		{
			storageAnimator.SetTrigger("Upgraded");
			storageAnimator.GetComponent<ManualAnimatorListener>().TriggeredAction = action;
		}
		else
		{
			action();
		}	
	}

	/// <summary>
	/// diff defaults to 0, so the same handler can also be called with no argument as a plain
	/// refresh.
	/// </summary>
	private void OnCashValueChanged (int diff = 0)
	{
		StartCoroutine (RefreshCash (diff));
	}

	private void OnGemsValueChanged (int diff = 0)
	{
		StartCoroutine (RefreshGems (diff));
	}

	private void OnResidentsChanged (int diff = 0)
	{
		StartCoroutine (RefreshResidents ());
	}

	/// <summary>
	/// Also checks whether tourists have reached 90% of the limit, e.g. 900 of 1000; a zero limit
	/// skips the check. If the resort tutorial is not finished, it unlocks TouristCap and triggers
	/// that tutorial. Otherwise, if the upgrade tutorial is not finished and the grid reports an
	/// upgradeable resort, it triggers that tutorial with the resort's object id. This also runs
	/// each time an UpdateTourists tween completes.
	/// </summary>
	private void OnTouristsChanged (int diff = 0)
	{
		StartCoroutine (RefreshTourists ());

        if (gameState.CityState.TouristLimit > 0 && gameState.CityState.LimitedTourists >= gameState.CityState.TouristLimit * 0.9f)
        {
            if (!gameState.TutorialState.IsFinished("Feature_TouristResort"))
            {
                StateManager.Instance.SetFeatureLockState(Feature.TouristCap, true);
                EventManager.Instance.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial).Add("name", "Feature_TouristResort"));
            }
            else if (!gameState.TutorialState.IsFinished("Feature_TouristResortUpgrade"))
            {
				TouristResortBuildingController f = (TouristResortBuildingController)LevelController.Instance.Grid.UpgradeableResort();
				if (f != null)
				{
					EventManager.Instance.CallEvent(EventData.Create(GameEvent.TriggerFeatureTutorial)
						.Add("name", "Feature_TouristResortUpgrade")
						.Add("parameters", GuideParameters.Create().Add("objectId", (double)f.State.ObjectId)));
				}
            }
        }
	}

	/// <summary>
	/// current is unused; RefreshTourists reads the new limit from city state.
	/// </summary>
	private void OnTouristLimitChanged (int current)
	{
		StartCoroutine (RefreshTourists ());
	}

	private void OnExperienceChanged (int diff = 0)
	{
		StartCoroutine (RefreshExperience ());
	}

	/// <summary>
	/// Both arguments are ignored; the stored count is recomputed from city state.
	/// </summary>
	private void OnCollectiblesChanged (int id = 0, int diff = 0)
	{
		StartCoroutine (RefreshCollectibles ());
	}

	private void OnCollectiblesStorageLevelChanged ()
	{
		RefreshStorageLimit ();
	}

	/// <summary>
	/// Shows LastCollectedLevel rather than Level, empties the bar, then tweens it through
	/// UpdateExperience(1), which also shakes the level icon. The event data is unused.
	/// </summary>
	private void OnLevelChanged (EventData eventData)
	{
		levelLabel.text = gameState.PlayerState.LastCollectedLevel.ToString ();
		xpBar.fillAmount = 0.0f;
		UpdateExperience(1);
	}

	#endregion

	private void OnGameStarted (EventData data)
	{
		ConstructionPanel.RefreshIcons ();
	}

	private void OnAvatarLookChanged (EventData data)
	{
		AvatarGenerator.Create(ThumbImage, gameState.PlayerState.AvatarLook);
		PlayerAvatar.LoadLook(gameState.PlayerState.AvatarLook);
	}
	
	private void OnCityStatusChanged (CityStatusProfile newLevel)
	{
		CityStatusButton.SetStatus (newLevel);
	}

	#region interactions

	/// <summary>
	/// Dispatches to the matching Update* method; a toValue of -1 means the value is read from game
	/// state. Building resources pass their ID instead of toValue, and any other resource does
	/// nothing.
	/// </summary>
	public override void UpdateResource (GameResource res, int toValue = -1)
	{
		if (res.Equals(GameResource.Cash)){
			UpdateCash(toValue);
		}
		else if (res.Equals(GameResource.Gems)){
			UpdateGems(toValue);
		}
		else if (res.Equals(GameResource.Population)){
			UpdatePopulation(toValue);
		}
		else if (res.Equals(GameResource.Tourists)){
			UpdateTourists(toValue);
		}
		else if (res.Equals(GameResource.Experience)){
			UpdateExperience(toValue);
		}
		else if (res.IsBuilding){
			UpdateBuildings(res.ID);
		}
		
	}

	/// <summary>
	/// Counts the label from the number it currently shows to the target over 0.2 s, then calls
	/// OnCashValueChanged so the final text comes from game state through the gated refresh. If the
	/// label does not parse as a thousands-separated integer in the current culture, the text is
	/// set directly. Only an explicit target (0 or more) shakes the icon.
	/// </summary>
	public void UpdateCash(int toValue = -1)
	{
		int amount = toValue == -1 ? gameState.PlayerState.Cash : toValue;
		int currentlyShownAmount;
		if (int.TryParse (cashLabel.text, System.Globalization.NumberStyles.AllowThousands, null, out currentlyShownAmount))
		{
			NanoUtils.Utility.DOCountIntShort(cashLabel, currentlyShownAmount, amount, 0.2f).OnComplete<Tweener>(()=>
			{
				OnCashValueChanged();
			});
		}
		else
		{
			cashLabel.text = NanoText.ToThousandsString(amount);
		}

		if (toValue >= 0){
			ShakeIcon(CashIcon);
		}
	}

	/// <summary>
	/// Same flow as UpdateCash, applied to gems.
	/// </summary>
	public void UpdateGems(int toValue = -1)
	{
		int amount = toValue == -1 ? gameState.PlayerState.Gems : toValue;
		int currentlyShownAmount;
		if (int.TryParse(gemsLabel.text, System.Globalization.NumberStyles.AllowThousands, null, out currentlyShownAmount))
		{
			NanoUtils.Utility.DOCountIntShort(gemsLabel, currentlyShownAmount, amount, 0.2f).OnComplete<Tweener>(()=>
			{
				OnGemsValueChanged();
			});
		}
		else
		{
			gemsLabel.text = NanoText.ToThousandsString(amount);
		}
		
		if (toValue >= 0){
			ShakeIcon(GemIcon);
		}
	}

	/// <summary>
	/// Same flow as UpdateCash, applied to residents.
	/// </summary>
	public void UpdatePopulation (int toValue = -1)
	{
		int amount = toValue == -1 ? gameState.CityState.Residents : toValue;
		int currentlyShownAmount;
		if (int.TryParse(populationLabel.text, System.Globalization.NumberStyles.AllowThousands, null, out currentlyShownAmount))
		{
			Utility.DOCountIntShort(populationLabel, currentlyShownAmount, amount, 0.2f).OnComplete<Tweener>(()=>
			{
				OnResidentsChanged();
			});
		}
		else
		{
			populationLabel.text = NanoText.ToThousandsString(amount);
		}
		
		if (toValue >= 0){
			ShakeIcon(PopulationIcon);
		}
	}

	/// <summary>
	/// Clamps the target to the range 0 to TouristLimit before counting; e.g. a request for 1200
	/// with a limit of 1000 counts to 1000. The bar tweens only when the label parsed. With an
	/// explicit value at or above the limit, the "Limit reached" trigger fires instead of a shake;
	/// that comparison uses the unclamped toValue.
	/// </summary>
	public void UpdateTourists (int toValue = -1)
	{
		int amount = toValue == -1 ? gameState.CityState.Tourists : toValue;
		amount = Mathf.Clamp(amount, 0, gameState.CityState.TouristLimit);
		int currentlyShownAmount;
		if (int.TryParse(touristsLabel.text, System.Globalization.NumberStyles.AllowThousands, null, out currentlyShownAmount)){
			Utility.DOCountIntShort(touristsLabel, currentlyShownAmount, amount, 0.2f).OnComplete<Tweener>(()=>
			{
				OnTouristsChanged();
			});
			touristsFill.DOFillAmount(gameState.CityState.Tourists / (float)gameState.CityState.TouristLimit, 0.2f);
		}
		else
		{
			touristsLabel.text = NanoText.ToThousandsString(amount);
		}
		
		if (toValue >= 0){
			if (toValue < gameState.CityState.TouristLimit)
			{
				ShakeIcon(TouristsIcon);
			}
			else 
			{
				touristAnimator.SetTrigger("Limit reached");
			}
		}
	}

	/// <summary>
	/// The fill is experience over the amount needed for the current level; e.g. 300 of 1200 gives
	/// 0.25, tweened over 0.5 s. While LastCollectedLevel differs from Level, the bar fills to 1
	/// instead. toValue only decides whether the icon shakes and is never shown.
	/// </summary>
	public void UpdateExperience (int toValue = -1)
	{
		float fillAmount = (float)gameState.PlayerState.Experience / (float)Parameters.Instance.GetExperienceForLevelSingle (gameState.PlayerState.Level);
		if (gameState.PlayerState.LastCollectedLevel == gameState.PlayerState.Level)
		{
			xpBar.DOFillAmount(fillAmount, 0.5f);
		}
		else
		{
			xpBar.DOFillAmount(1, 0.4f);
		}

		if (toValue >= 0){
			ShakeIcon(LevelIcon);
		}
	}

	/// <summary>
	/// Looks up the building profile by ID and floats its name followed by "stored!", 100 units to
	/// the left of the construction-panel button for the profile's category. An ID with no profile
	/// does nothing.
	/// </summary>
	public void UpdateBuildings(int buildingReceived)
	{
		BuildingProfile buildingProfile = GameProfile.Instance.GetProfile<BuildingProfile>(buildingReceived);

		if (buildingProfile != null)
		{
			ConstructionPanelButton button = ConstructionPanel.GetButton(ConstructionMenuCategoryUtil.ToMenuCategory(buildingProfile.Type));

			FloatingTextBillboard.CreateAsChild(buildingProfile.Name + "\nstored!", button.RectTransform, new Vector3(-100f, 0, 0));
		}
	}

	public void AnimateInsufficientStorage (Transform floatingTextParent)
	{
		AnimateInsufficientStorage (floatingTextParent, Vector3.zero);
	}

	/// <summary>
	/// The first time, while the preference flag is unset and the storage level is upgradeable, it
	/// opens the storage menu on the upgrade tab and sets the flag, so later calls only float the
	/// upgrade hint. A non-upgradeable level always floats the free-space hint. A null parent skips
	/// all text and menu handling, but the sound and the "Insufficient" trigger always play.
	/// </summary>
	public void AnimateInsufficientStorage (Transform floatingTextParent, Vector3 offset)
	{
		if (floatingTextParent != null)
		{
			if (NanoPrefs.GetBool(PreferenceParameters.InsufficientResourcesShown))
			{
				if (gameState.CityState.StorageLevel.IsUpgradeable)
				{
					FloatingTextBillboard.CreateAsChild(GameController.Instance.Strings.Get("FloatingText.NotEnoughStorageUpgrade"), floatingTextParent, offset);
				}
				else
				{
					FloatingTextBillboard.CreateAsChild(GameController.Instance.Strings.Get("FloatingText.NotEnoughStorageFree"), floatingTextParent, offset);
				}
			}
			else
			{
				if (gameState.CityState.StorageLevel.IsUpgradeable)
				{
					MenuManager.Instance.ShowMenu(StorageMenu.CreateWithTab<CollectibleMenuUpgradeTab>(), MenuManager.MenuDisplayMode.Single);
					NanoPrefs.SetBool(PreferenceParameters.InsufficientResourcesShown, true);
				}
				else
				{
					FloatingTextBillboard.CreateAsChild(GameController.Instance.Strings.Get("FloatingText.NotEnoughStorageFree"), floatingTextParent, offset);
				}
			}
		}

		SoundManager.Instance.PlaySoundEffect("mycity_hud_storage_full");

		storageAnimator.SetTrigger("Insufficient");
	}

	/// <summary>
	/// Chooses between the upgrade hint and the free hint by comparing TouristLimit with a fixed
	/// threshold. The sound and the trigger always play.
	/// </summary>
	public void AnimateInsufficientTouristLimit(Transform floatingTextParent, Vector3 offset)
	{
		if (floatingTextParent != null)
		{
			if (gameState.CityState.TouristLimit < 2000000)
			{
				FloatingTextBillboard.CreateAsChild(GameController.Instance.Strings.Get("FloatingText.NotEnoughTouristsUpgrade"), floatingTextParent, offset);
			}
			else
			{
				FloatingTextBillboard.CreateAsChild(GameController.Instance.Strings.Get("FloatingText.NotEnoughTouristsFree"), floatingTextParent, offset);
			}
		}
		
		SoundManager.Instance.PlaySoundEffect("mycity_hud_storage_full");
		
		touristAnimator.SetTrigger("Limit reached");
	}

	/// <summary>
	/// Marks a tourist icon animation as running, which makes RefreshTourists leave the label
	/// alone, and sets the label and bar to highValue. After 1 s it fires "Tourists lost", counts
	/// down for 1 s, then drains the bar for 1 s; the bar tween's completion clears the mark.
	/// Example: 500 to 300 with a limit of 1000 drains the bar from 0.5 to 0.3.
	/// </summary>
	public void AnimateTouristFalloff (int highValue, int lowValue)
	{
		MenuManager.Instance.IconAnimationBegan(GameResource.Tourists);
		touristsLabel.text = NanoText.ToThousandsString(highValue);
		touristsFill.fillAmount = highValue / (float)gameState.CityState.TouristLimit;
		DOTween.Sequence().AppendInterval(1f).AppendCallback(() =>
		{
			touristAnimator.SetTrigger("Tourists lost");
		}).Append(Utility.DOCountIntShort(touristsLabel, highValue, lowValue, 1f)).Append(touristsFill.DOFillAmount(lowValue / (float)gameState.CityState.TouristLimit, 1f).OnComplete(()=>
		{
			MenuManager.Instance.IconAnimationEnded(GameResource.Tourists);
		})).Play();
	}

	/// <summary>
	/// Shows the connection-issue icon when the bridge reports a problem; OnConnectionSuccess hides
	/// it again.
	/// </summary>
	private void OnConnectionProblem()
	{
		connectionIssue.gameObject.SetActive(true);
	}

	private void OnConnectionSuccess()
	{
		connectionIssue.gameObject.SetActive(false);
	}

	/// <summary>
	/// While a flow offer is active, it starts a once-per-second CheckForSpecialOfferEnd poll,
	/// invoked by name, so the string must match the method name. The offer stays hidden if the
	/// lower HUD is hidden, no offer is active, or the player menu is open.
	/// </summary>
	private void RefreshSpecialOffer(EventData data = null)
	{
		bool isActive = gameState.UserState.IsFlowOfferActive(FlowOfferType.Flow, (long)NanoTime.CurrentTime);

		if (isActive)
		{
			InvokeRepeating("CheckForSpecialOfferEnd", 0f, 1f);
		}

		SetSpecialOfferHidden(lowerHudHidden || !isActive || playMenu.GetBool("Opened"));
	}

	/// <summary>
	/// Stops the poll and hides the offer once the flow offer is no longer active at the current
	/// time.
	/// </summary>
	private void CheckForSpecialOfferEnd()
	{
		if (!(gameState.UserState.IsFlowOfferActive(FlowOfferType.Flow, (long)NanoTime.CurrentTime)))
		{
			CancelInvoke("CheckForSpecialOfferEnd");
			SetSpecialOfferHidden(true);
		}
	}

	/// <summary>
	/// Looks for a root residential profile that is not hidden in menus, has its requirement
	/// fulfilled, and allows more copies at the player's level than already exist; it stops at the
	/// first match. Example: a maximum of 3 at this level with 2 built sets the flag to true.
	/// </summary>
	private void FindConstructionMarkVisibility()
	{
		cachedBuildableResidentials = false;

		foreach (Profile p in GameProfile.Instance.GetAllProfiles<BuildingProfile>())
		{
			BuildingProfile profile = p as BuildingProfile;

			if (profile != null && profile.Type == LevelObjectProfile.ObjectType.Residential && profile.IsRoot && profile.IsHiddenInMenu == false && profile.Requirement.IsFulfilled() && profile.GetMaximumAmount(gameState.PlayerState.Level) > gameState.LevelState.AmountOfBuildingsWithBaseProfileId(profile.ProfileId))
			{
				cachedBuildableResidentials = true;
				break;
			}
		}
	}

	/// <summary>
	/// newValue is ignored; the panel recomputes its own icons.
	/// </summary>
	private void OnConstructionMarkChanged(bool newValue)
	{
		ConstructionPanel.RefreshIcons ();
	}

	#endregion

	#region Button Callbacks

	public void OnCashButtonClicked ()
	{
        MenuManager.Instance.ShowMenu(InAppMenu.CreateForType(InAppType.Cash), MenuManager.MenuDisplayMode.Single);
	}

	public void OnGemsButtonClicked ()
	{
		MenuManager.Instance.ShowMenu(InAppMenu.CreateForType(InAppType.Gems), MenuManager.MenuDisplayMode.Single);
	}

	/// <summary>
	/// Acts only when no menu is on top; a click while a construction or road menu is on top closes
	/// that menu instead. Roads open the relocation menu. For categories with subcategories, it
	/// opens on the lowest-index subcategory that holds a building CityManager reports as unlocked
	/// and unanimated. Example: subcategories A, B, C with qualifying buildings in C and B opens B.
	/// </summary>
	public void OnBuildButtonClicked(ConstructionPanelButton sender)
	{
        if (MenuManager.Instance.TopMenu == null)
        {
            if (sender.Type == ConstructionMenuCategory.Road)
            {
                MenuManager.Instance.ShowMenu(RoadRelocationMenu.Create(null), MenuManager.MenuDisplayMode.Instant);
            }
            else
            {
                var subCategories = ConstructionMenuCategoryUtil.ToMenuSubCategories(sender.Type);

                if (subCategories.Count > 0)
                {
                    var profiles = ConstructionPanel.GetBuildings()[sender.Type];
                    
                    // subCategories.Count marks "none found yet", because any real index is
                    // smaller.
                    var startIndex = subCategories.Count;

                    foreach (var profile in profiles)
                    {
                        if (!GameController.Instance.CityManager.IsUnlockedAndUnanimated (profile.ProfileId))
                        {
                            continue;
                        }

                        var subIndex = subCategories.IndexOf(ConstructionMenuCategoryUtil.GetMenuSubcategory(profile));

                        if (subIndex >= 0 && subIndex < startIndex)
                        {
                            startIndex = subIndex;
                        }

                        // Index 0 cannot be beaten, so the scan stops there.
                        if (subIndex == 0)
                        {
                            break;
                        }
                    }

                    // No qualifying building was found, so the menu falls back to the first
                    // subcategory.
                    if (startIndex == subCategories.Count)
                    {
                        startIndex = 0;
                    }
                    
                    MenuManager.Instance.ShowMenu(ConstructionMenu.CreateOnSubcategory(subCategories[startIndex]), MenuManager.MenuDisplayMode.Single);
                }
                else
                {
                    MenuManager.Instance.ShowMenu(ConstructionMenu.CreateOnCategory(sender.Type), MenuManager.MenuDisplayMode.Single);
                }
                
                SoundManager.Instance.PlaySoundEffect("mycity_hud_open_build_menu");
            }
        }
        else if (MenuManager.Instance.TopMenu is ConstructionMenu || MenuManager.Instance.TopMenu is RoadRelocationMenu)
        {
            MenuManager.Instance.TopMenu.ExitMenu();
        }
    }

	/// <summary>
	/// Ignored while a single-display menu is active; otherwise it toggles the player menu.
	/// </summary>
	public void OnPlayButtonClicked ()
	{
		if (MenuManager.Instance.IsSingleMenuActive)
		{
			return;
		}

		SetPlayerMenuOpened(!playMenu.GetBool("Opened"));
	}

	public void OnCityButtonClicked ()
	{
        MenuManager.Instance.ShowMenu(CityStatusMenu.Create(), MenuManager.MenuDisplayMode.Single);
	}

	/// <summary>
	/// Toggles the tooltip and rewrites its text, so the numbers are current whenever it opens.
	/// </summary>
	public void OnLevelButtonClicked ()
	{
		xpTooltip.SetBool ("Opened", !xpTooltip.GetBool ("Opened"));
		xpProgress.text = NanoText.ToThousandsString (gameState.PlayerState.Experience) + "/" + NanoText.ToThousandsString (Parameters.Instance.GetExperienceForLevelSingle(gameState.PlayerState.Level));
	}

	/// <summary>
	/// When the feature is locked, it floats the unlock level if Parameters provides one; otherwise
	/// it floats a generic hint over the population label.
	/// </summary>
	public void OnAvatarButtonClicked ()
	{
		if (gameState.PlayerState.IsUnlocked (Feature.AvatarMenu)) {
			SoundManager.Instance.PlaySoundEffect("mycity_hud_avatar_menu");
			MenuManager.Instance.ShowMenu(AvatarMenu.Create(), MenuManager.MenuDisplayMode.Single);
		} else {
			int levelForFeature;
			if (Parameters.Instance.GetLevelForFeatureIfApplicable (Feature.AvatarMenu, out levelForFeature)) {
				FloatingTextBillboard.CreateAsChild("Reach level " + levelForFeature + " to unlock!", avatarButton.transform);
			} else {
				FloatingTextBillboard.CreateAsChild("Play more to unlock!", populationLabel.transform);
			}
		}
	}

	public void OnCityStatsButtonClicked ()
	{
        MenuManager.Instance.ShowMenu(CityHallMenu.Create(), MenuManager.MenuDisplayMode.Single);
	}

	public void OnAchievementsButtonClicked ()
	{
        MenuManager.Instance.ShowMenu(AchievementsMenu.Create(), MenuManager.MenuDisplayMode.Single);
	}

	/// <summary>
	/// Same locked-feature handling as the avatar button, using the Social feature and the
	/// community button.
	/// </summary>
	public void OnCommunityButtonClicked ()
	{
		if (gameState.PlayerState.IsUnlocked (Feature.Social)) {
            MenuManager.Instance.ShowMenu(SocialMenu.Create(), MenuManager.MenuDisplayMode.Single);
		} else {
			int levelForFeature;
			if (Parameters.Instance.GetLevelForFeatureIfApplicable (Feature.Social, out levelForFeature)) {
				FloatingTextBillboard.CreateAsChild("Reach level " + levelForFeature + " to unlock!", communityButton.transform);
			} else {
				FloatingTextBillboard.CreateAsChild("Play more to unlock!", populationLabel.transform);
			}
		}
	}

	public void OnSettingsButtonClicked ()
	{
        MenuManager.Instance.ShowMenu(SettingsMenu.Create(), MenuManager.MenuDisplayMode.Single);
	}

	public void OnStorageButtonClicked ()
	{
        MenuManager.Instance.ShowMenu(StorageMenu.Create(), MenuManager.MenuDisplayMode.Single);
	}

	/// <summary>
	/// The residents and tourists buttons are gated on the Social feature.
	/// </summary>
	public void OnResidentsButtonClicked ()
	{
		if (GameState.Instance.PlayerState.IsUnlocked (Feature.Social)) {
            MenuManager.Instance.ShowMenu(SocialMenu.CreateForResidents(), MenuManager.MenuDisplayMode.Single);
		} else {
			int levelForFeature;
			if (Parameters.Instance.GetLevelForFeatureIfApplicable (Feature.Social, out levelForFeature)) {
				FloatingTextBillboard.CreateAsChild("Reach level " + levelForFeature + " to unlock!", populationLabel.transform);
			} else {
				FloatingTextBillboard.CreateAsChild("Play more to unlock!", populationLabel.transform);
			}
		}
	}

	public void OnTouristsButtonClicked ()
	{
		if (GameState.Instance.PlayerState.IsUnlocked (Feature.Social)) {
            MenuManager.Instance.ShowMenu(SocialMenu.CreateForTourists(), MenuManager.MenuDisplayMode.Single);
		} else {
			int levelForFeature;
			if (Parameters.Instance.GetLevelForFeatureIfApplicable (Feature.Social, out levelForFeature)) {
				FloatingTextBillboard.CreateAsChild("Reach level " + levelForFeature + " to unlock!", touristsLabel.transform);
			} else {
				FloatingTextBillboard.CreateAsChild("Play more to unlock!", touristsLabel.transform);
			}
		}
	}
	
	public void OnSpecialOfferButtonClicked ()
	{
        MenuManager.Instance.ShowMenu(SpecialOfferPopup.Create(), MenuManager.MenuDisplayMode.Single);
	}

	#endregion

	/// <summary>
	/// The idle animation is started only when the avatar is being shown.
	/// </summary>
	private void SetAvatarDisplay(bool showAvatar)
	{
		avatarAnimator.SetBool("Shown", showAvatar);
		
		if (showAvatar)
		{
			PlayerAvatar.AnimationIdle (true);
		}
	}

	/// <summary>
	/// While the player menu is open, a level tap closes it and marks the pointer event as used.
	/// The initialization check means the bool is read only from a ready animator. The XP tooltip
	/// closes on every tap.
	/// </summary>
	private void OnLevelTap(PointerEventData data)
	{
        if (playMenu.isInitialized && playMenu.GetBool("Opened"))
        {
            OnPlayButtonClicked();
            data.Use();
        }

        CloseXPTooltip();
	}

	#region show/hide

	/// <summary>
	/// Stores the flag for RefreshSpecialOffer and hides or shows the lower sections. It then
	/// closes the player menu by setting "Opened" directly, without the event that
	/// SetPlayerMenuOpened sends. Finally it recomputes residential availability and refreshes the
	/// construction icons.
	/// </summary>
	public override void SetLowerHUDHidden (bool hidden)
	{
		lowerHudHidden = hidden;
		SetConstructionHidden(hidden);
		SetPlayerMenuHidden(hidden);
		SetQuestsHidden(hidden);
		SetTrackedPinsHidden(hidden);
		bool isActive = gameState.UserState.IsFlowOfferActive(FlowOfferType.Flow, (long)NanoTime.CurrentTime);
		SetSpecialOfferHidden(hidden || !(isActive));
		playMenu.SetBool ("Opened", false);
		SetAvatarDisplay(false);
		CloseXPTooltip();
		FindConstructionMarkVisibility();
		OnConstructionMarkChanged(cachedBuildableResidentials);
	}

	/// <summary>
	/// Hides or shows the upper sections and closes the XP tooltip.
	/// </summary>
	public override void SetUpperHUDHidden (bool hidden)
	{
		SetCityStatusHidden(hidden);
		SetTweetsHidden(hidden);
		SetPopulationHidden(hidden);
		SetTouristsHidden(hidden);
		SetStatsHidden(hidden);
		SetStorageHidden(hidden);
		CloseXPTooltip();
	}

	/// <summary>
	/// Builds the parameter name from the enum name, e.g. "Quests Unlocked", and sets it only if
	/// the animator defines that parameter.
	/// </summary>
	private void SetAnimatorUnlocked (Feature feature, bool unlocked)
	{
		string name = string.Format ("{0} Unlocked", feature);
		if (NanoUtils.Utility.ContainsParam (animator, name)) {
			animator.SetBool (name, unlocked);
		}
	}

	private void SetConstructionHidden (bool hidden)
	{
		animator.SetBool ("BuildingConstruction Hidden", hidden);
		ConstructionPanel.SetHidden (hidden);
	}

	private void SetPlayerMenuHidden (bool hidden)
	{
		animator.SetBool("PlayerMenu Hidden", hidden);
	}
	
	private void SetTrackedPinsHidden (bool hidden)
	{
		animator.SetBool("TrackedPins Hidden", hidden);
	}
	
	private void SetCityStatusHidden (bool hidden)
	{
		animator.SetBool ("CityStatus Hidden", hidden);
	}

	/// <summary>
	/// After setting the animator bool, notifies any TweetLayoutDisplayed listeners of the visible
	/// state.
	/// </summary>
	private void SetTweetsHidden (bool hidden)
	{
		animator.SetBool ("Tweets Hidden", hidden);

		if (TweetLayoutDisplayed != null)
		{
			TweetLayoutDisplayed (!hidden);
		}
	}
	
	private void SetQuestsHidden (bool hidden)
	{
		QuestButton.SetHidden (hidden);
		animator.SetBool ("Quests Hidden", hidden);
	}

	/// <summary>
	/// Toggles the effect object directly, alongside the animator bool.
	/// </summary>
	private void SetSpecialOfferHidden (bool hidden)
	{
		SpecialOfferEffect.SetActive(!hidden);
		animator.SetBool ("SpecialOffer Hidden", hidden);
	}

	private void SetPopulationHidden (bool hidden)
	{
		animator.SetBool ("Population Hidden", hidden);
	}

	private void SetTouristsHidden (bool hidden)
	{
		animator.SetBool ("Tourists Hidden", hidden);
	}

	private void SetStorageHidden (bool hidden)
	{
		animator.SetBool ("Storage Hidden", hidden);
	}

	private void SetStatsHidden (bool hidden)
	{
		animator.SetBool ("Stats Hidden", hidden);
	}

	/// <summary>
	/// Closes the tooltip by reusing the level button toggle, which flips "Opened" to false and
	/// rewrites the text.
	/// </summary>
	private void CloseXPTooltip()
	{
		if (xpTooltip.isInitialized && xpTooltip.GetBool("Opened"))
		{
			OnLevelButtonClicked();
		}
	}

	#endregion
}
