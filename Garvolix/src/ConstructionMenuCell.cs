/*
 * A scrollable construction-menu cell for one building: it draws the icon, a lock or cost ribbon,
 * an optional unlock animation, and turns taps and drags into tooltips, scrolling or a building
 * drop. Setup must run first, because it stores the menu, the entry and the game state that every
 * handler reads, and it builds the condition switches before choosing between an unlock animation
 * and a plain requirement ribbon. Once the group is selected, a coroutine waits until the cell
 * passes rightUnlockLimit and then plays or skips the unlock. OnUnlockAnimationEnd then sets up
 * the final ribbon. Pointer handlers claim one gesture in touch and send drags either to the
 * parent ScrollRect or, after a drop, to LevelTouchController.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using NanoUtils;

/// <summary>
/// Represents a single cell inside a group holder in the construction menu
/// </summary>
public class ConstructionMenuCell : Selectable, IDragHandler, IBeginDragHandler, IEndDragHandler,
	IPointerDownHandler, IPointerUpHandler {
	[SerializeField] private RectTransform tooltipHolder;
	public Image Icon;
	public RectTransform IconTransform;
	public RectTransform Transform;
	[SerializeField] private RectTransform rightUnlockLimit;
	[SerializeField] private GameObject newMarker;
	[SerializeField] private RectTransform lockHolder;
	[Header("Lock Ribbons")] [SerializeField] private ConstructionMenuLockRibbon levelLock;
	[SerializeField] private ConstructionMenuLockRibbon facebookConnect;
	[SerializeField] private ConstructionMenuLockRibbon resourceLock;
	[SerializeField] private ConstructionMenuLockRibbon statusLock;
	[SerializeField] private ConstructionMenuLockRibbon buildingUpgradedLock;
	[SerializeField] private ConstructionMenuLockRibbon populationLock;
	[SerializeField] private ConstructionMenuLockRibbon touristsLock;
	[SerializeField] private ConstructionMenuLockRibbon celebrityBuildingLock;
	/// <summary>
	/// Used inside rich-text color tags for Gold, Stars and Collectible costs the player cannot yet
	/// afford.
	/// </summary>
	[SerializeField] private string UnsatisfiedRequirementsHexColor = "#FF6F3DFF";
	public ConstructionMenuContent ParentContent;
	
	/// <summary>
	/// When set, CanBuild is false, so neither a tap nor a drag drops a building.
	/// </summary>
	public bool Blocked;
	/// <summary>
	/// True while the current drag has not yet been classed as a scroll or a drop; OnBeginDrag
	/// resets it and the first decision in OnDrag clears it.
	/// </summary>
	private bool shouldTest = true;

	public ConstructionMenu.BuildingMenuObject MenuObject { get; private set; }

	private ConstructionMenu parentMenu;
	private GameState gameState;
	private BuildingProfile profile;
	private Vector2 startVector;

	/// <summary>
	/// Set once this gesture has dropped a building; later drag events then go to
	/// LevelTouchController instead of the ScrollRect.
	/// </summary>
	private bool buildingDropped;
	private bool showTooltip;
	private bool isTouchDrag;
	private bool isInStorage;
	private bool animateUnlock;
	/// <summary>
	/// Animator of the unlock ribbon; while non-null CanBuild is false, and it is cleared only when
	/// the follow-up ribbon animation reports back.
	/// </summary>
	private Animator unlockAnimator;
	private IEnumerator unlockCoroutine;
	/// <summary>
	/// Event data of the gesture this cell owns; events from any other pointer fail the equality
	/// checks until it is cleared.
	/// </summary>
	private PointerEventData touch;
	private bool refreshUnlockAnimator;
	/// <summary>
	/// Set for stored buildings that are unlocked but not yet animated; they are marked as seen
	/// when scrolled into view, with no animation.
	/// </summary>
	private bool unlockOnView;
	private ConstructionMenuLockRibbon activeRibbon;
		
	private TypeSwitch requirementRibbonPicker;
	private TypeSwitch requirementAnimationPicker;
	
	public void Setup( ConstructionMenu menu, ConstructionMenu.BuildingMenuObject bmo, GameState gs ) {
		parentMenu = menu;
		MenuObject = bmo;
		profile = MenuObject.Profile;
		gameState = gs;
		
		// Storage state is read once here and not refreshed afterwards.
		isInStorage = gameState.LevelState.ExistsInStorage( MenuObject.Profile.ProfileId );
		Icon.sprite = IconUtility.Building( profile.ProfileId );
		// The icon stays in colour only when the building is buildable, under both limits, and
		// unlocked or stored; for example an unlocked building at its max amount turns grey.
		Icon.material = MenuObject.IsBuildable && !MenuObject.IsMaxAmountReached && !MenuObject.IsMaxPlotAmountReached && (MenuObject.IsUnlocked || isInStorage)
			? null
			: Utility.GreyscaleUIMaterial;

		newMarker.SetActive(false);
		// Hides every child already under lockHolder before a new ribbon is instantiated into it.
		for ( int i = 0; i < lockHolder.childCount; i++ ) {
			lockHolder.GetChild( i ).gameObject.SetActive( false );
		}

		// Must come before SetupUnlockAnimationIfRequired, which relies on
		// requirementAnimationPicker.
		SetupSwitches();
		// When an unlock animation is prepared, the normal ribbon is deferred until
		// OnUnlockAnimationEnd.
		if ( SetupUnlockAnimationIfRequired() ) {
			unlockAnimator.gameObject.SetActive( true );
		} else {
			SetupRequirement();
		}

		name = profile.ProfileId.ToString();
	}

	/// <summary>
	/// Returns true only for an unlocked, unanimated, non-stored building whose first condition
	/// produced an Animator. In every other case it falls through and marks the capacity increase
	/// as seen; the animated path defers that to CheckForUnlockAnimation.
	/// </summary>
	private bool SetupUnlockAnimationIfRequired() {
		if ( GameController.Instance.CityManager.IsUnlockedAndUnanimated( profile.ProfileId ) ) {
			if ( isInStorage ) {
				unlockOnView = true;
			} else {
				if ( MenuObject.IsUnlocked && MenuObject.Profile.Requirement.Conditions.Count > 0 ) {
					// Only the first condition chooses the ribbon; with no conditions,
					// unlockAnimator stays unset and the method returns false.
					requirementAnimationPicker.Switch( MenuObject.Profile.Requirement.Conditions[ 0 ] );
				}

				if ( unlockAnimator != null ) {
					animateUnlock = true;
					return true;
				}
			}
		} else if ( ShouldMarkCapacityIncrease( profile.ProfileId ) && MenuObject.IsUnlocked ) {
			newMarker.SetActive( true );
		}

		GameController.Instance.CityManager.SetCapacityIncreaseSeen( profile.ProfileId );
		return false;
	}

	private void SetupRequirement() {
		// Ribbons are chosen by priority: unmet requirement, then limit reached or unlock level,
		// then stored, then cost, then Free.
		if ( !MenuObject.IsUnlocked && !MenuObject.Profile.Requirement.IsFulfilled() && !isInStorage ) {
			// Only the first condition is shown, and an unfulfilled requirement must have at least
			// one.
			requirementRibbonPicker.Switch( MenuObject.Profile.Requirement.Conditions[ 0 ] );
		}
		else if ( MenuObject.IsMaxAmountReached || MenuObject.IsMaxPlotAmountReached ) {
			// At a limit the ribbon reads "Limit reached" once the player's level is at least
			// UnlockLevel; otherwise it shows that level, for example 8 against a player level of
			// 6.
			if ( MenuObject.UnlockLevel <= gameState.PlayerState.Level ) {
				activeRibbon = Instantiate( resourceLock, lockHolder );
				activeRibbon.Icon.gameObject.SetActive( false );
				activeRibbon.Label.text = "Limit reached";
				activeRibbon.Label.color = new Color32( 55, 145, 169, 255 );
			} else {
				activeRibbon = Instantiate( levelLock, lockHolder );
				activeRibbon.Label.text = MenuObject.UnlockLevel.ToString();
			}
		} else if ( isInStorage ) {
			activeRibbon = Instantiate( resourceLock, lockHolder );
			activeRibbon.Icon.gameObject.SetActive( false );
			activeRibbon.Label.text = "Stored";
		} else if ( !MenuObject.Cost.IsEmpty() ) {
			activeRibbon = Instantiate( resourceLock, lockHolder );
			activeRibbon.Icon.gameObject.SetActive( true );
			// Only the first non-zero resource, checked in the order Cash, Gems, Gold, Stars,
			// Collectibles, is shown.
			if ( MenuObject.Cost.Cash > 0 ) {
				activeRibbon.Icon.sprite = GameResource.Cash.Sprite;
				activeRibbon.Label.text = MenuObject.Cost.Cash.ToThousandsString();
			} else if ( MenuObject.Cost.Gems > 0 ) {
				activeRibbon.Icon.sprite = GameResource.Gems.Sprite;
				activeRibbon.Label.text = MenuObject.Cost.Gems.ToThousandsString();
			} else if ( MenuObject.Cost.Gold > 0 ) {
				activeRibbon.Icon.sprite = GameResource.Gold.Sprite;
				int currentGold = gameState.PlayerState.Gold;
				int goldCost = MenuObject.Cost.Gold;
				// Label order differs by case: with gold cost 50 and 30 owned it shows a coloured
				// "50 (30)", and with 80 owned it shows "80 (50)", the owned amount first.
				if ( currentGold < goldCost ) {
					activeRibbon.Label.text =
						"<color=" + UnsatisfiedRequirementsHexColor + "><b>" + goldCost + "</b> (" + currentGold +
						")</color>";
				} else {
					activeRibbon.Label.text = "<b>" + currentGold + "</b> (" + goldCost +
					                   ")";
				}
			} else if ( MenuObject.Cost.Stars > 0 ) {
				activeRibbon.Icon.sprite = GameResource.Stars.Sprite;
				int currentStar = gameState.PlayerState.Stars;
				int starCost = MenuObject.Cost.Stars;
				if ( currentStar < starCost ) {
					activeRibbon.Label.text =
						"<color=" + UnsatisfiedRequirementsHexColor + "><b>" + starCost + "</b> (" + currentStar +
						")</color>";
				} else {
					activeRibbon.Label.text = "<b>" + currentStar + "</b> (" + starCost + ")";
				}
			} else if ( MenuObject.Cost.Collectibles.Count > 0 ) {
				// Only the first collectible of the cost is shown.
				int collectibleId = MenuObject.Cost.GetFirstCollectible();
				activeRibbon.Icon.sprite = IconUtility.Collectible( collectibleId );
				int collectibleAmount = gameState.CityState.GetCollectibleAmount( collectibleId );
				int costCollectibleAmount = MenuObject.Cost.Collectibles[ collectibleId ];
				if ( collectibleAmount < costCollectibleAmount ) {
					activeRibbon.Label.text =
						"<color=" + UnsatisfiedRequirementsHexColor + "><b>" + costCollectibleAmount + "</b> (" +
						collectibleAmount + ")</color>";
				} else {
					activeRibbon.Label.text = "<b>" + collectibleAmount + "</b> (" +
					                   costCollectibleAmount + ")";
				}
			}
		} else {
			activeRibbon = Instantiate( resourceLock, lockHolder );
			activeRibbon.Icon.gameObject.SetActive( false );
			activeRibbon.Label.text = "Free";
		}
		
	}

	private bool CanBuild() {
		// A stored building skips the unlock check but still needs IsBuildable and both limits
		// clear; a pending unlock animation also blocks building.
		return !Blocked && unlockAnimator == null && (isInStorage || MenuObject.IsUnlocked) && (MenuObject.IsBuildable && !MenuObject.IsMaxAmountReached) && !MenuObject.IsMaxPlotAmountReached;
	}

	private void SetupSwitches() {
		// Both switches cover the same seven condition types. The ribbon picker shows a static
		// lock, and the animation picker also captures the ribbon's Animator into unlockAnimator.
		requirementRibbonPicker = new TypeSwitch().Case<FacebookConnectedCondition>( CaseFacebookRibbon )
			.Case<CityStatusCondition>( CaseCityStatusRibbon ).Case<LevelCondition>( CaseLevelRibbon )
			.Case<BuildingUpgradedCondition>( CaseBuildingUpgradedRibbon )
			.Case<RecordPopulationCondition>( CaseRecordPopulationRibbon )
			.Case<RecordTouristsCondition>( CaseRecordTouristsRibbon )
			.Case<CelebritiesReachedHotelStageCondition>( CaseCelebritiesReachedHotelStageRibbon );
		requirementAnimationPicker = new TypeSwitch().Case<FacebookConnectedCondition>( CaseFacebookAnimation )
			.Case<CityStatusCondition>( CaseCityStatusAnimation ).Case<LevelCondition>( CaseLevelAnimation )
			.Case<BuildingUpgradedCondition>( CaseBuildingUpgradedAnimation )
			.Case<RecordPopulationCondition>( CaseRecordPopulationAnimation )
			.Case<RecordTouristsCondition>( CaseRecordTouristsAnimation )
			.Case<CelebritiesReachedHotelStageCondition>( CaseCelebritiesReachedHotelStageAnimation );
	}

	private void CaseFacebookRibbon( FacebookConnectedCondition condition ) {
		activeRibbon = Instantiate( facebookConnect, lockHolder );
	}

	private void CaseCityStatusRibbon( CityStatusCondition condition ) {
		activeRibbon = Instantiate( statusLock, lockHolder );
		activeRibbon.Label.text = GameProfile.Instance.GetProfile<CityStatusProfile>( condition.profileId ).Name;
		activeRibbon.Icon.sprite = IconUtility.IconForCityStatusFramed( condition.profileId );
	}

	private void CaseLevelRibbon( LevelCondition condition ) {
		activeRibbon = Instantiate( levelLock, lockHolder );
		activeRibbon.Label.text = condition.Parameter;
	}

	private void CaseBuildingUpgradedRibbon( BuildingUpgradedCondition condition ) {
		activeRibbon = Instantiate( buildingUpgradedLock, lockHolder );
		for ( int i = 0; i < activeRibbon.Stars.Count; i++ ) {
			// Shows stars with an index below buildingLevel; buildingLevel 2 with five stars
			// enables the first two.
			activeRibbon.Stars[ i ].SetActive( i < condition.buildingLevel );
		}
	}

	private void CaseRecordPopulationRibbon( RecordPopulationCondition condition ) {
		activeRibbon = Instantiate( populationLock, lockHolder );
		// Parameter is parsed as an integer before formatting.
		activeRibbon.Label.text = Utility.ParseInt( condition.Parameter ).ToThousandsString();
	}

	private void CaseRecordTouristsRibbon( RecordTouristsCondition condition ) {
		activeRibbon = Instantiate( touristsLock, lockHolder );
		activeRibbon.Label.text = Utility.ParseInt( condition.Parameter ).ToThousandsString();
	}

	private void CaseCelebritiesReachedHotelStageRibbon( CelebritiesReachedHotelStageCondition condition ) {
		activeRibbon = Instantiate( celebrityBuildingLock, lockHolder );
	}

	private void CaseFacebookAnimation( FacebookConnectedCondition condition ) {
		activeRibbon = Instantiate( facebookConnect, lockHolder );
		unlockAnimator = activeRibbon.GetComponent<Animator>();
	}

	private void CaseCityStatusAnimation( CityStatusCondition condition ) {
		activeRibbon = Instantiate( statusLock, lockHolder );
		unlockAnimator = activeRibbon.GetComponent<Animator>();
		// Text and icon are filled only when an Animator exists; otherwise
		// SetupUnlockAnimationIfRequired returns false and SetupRequirement builds the ribbon.
		if ( unlockAnimator != null ) {
			activeRibbon.Label.text = GameProfile.Instance.GetProfile<CityStatusProfile>( condition.profileId ).Name;
			activeRibbon.Icon.sprite = IconUtility.IconForCityStatusFramed( condition.profileId );
		}
	}

	private void CaseLevelAnimation( LevelCondition condition ) {
		activeRibbon = Instantiate( levelLock, lockHolder );
		unlockAnimator = activeRibbon.GetComponent<Animator>();
		if ( unlockAnimator != null ) {
			activeRibbon.Label.text = condition.Parameter;
		}
	}

	private void CaseBuildingUpgradedAnimation( BuildingUpgradedCondition condition ) {
		activeRibbon = Instantiate( buildingUpgradedLock, lockHolder );
		unlockAnimator = activeRibbon.GetComponent<Animator>();
		if ( unlockAnimator != null ) {
			for ( int i = 0; i < activeRibbon.Stars.Count; i++ ) {
				activeRibbon.Stars[ i ].SetActive( i < condition.buildingLevel );
			}
		}
	}

	private void CaseRecordPopulationAnimation( RecordPopulationCondition condition ) {
		activeRibbon = Instantiate( populationLock, lockHolder );
		unlockAnimator = activeRibbon.GetComponent<Animator>();
		if ( unlockAnimator != null ) {
			activeRibbon.Label.text = Utility.ParseInt( condition.Parameter ).ToThousandsString();
		}
	}

	private void CaseRecordTouristsAnimation( RecordTouristsCondition condition ) {
		activeRibbon = Instantiate( touristsLock, lockHolder );
		unlockAnimator = activeRibbon.GetComponent<Animator>();
		if ( unlockAnimator != null ) {
			activeRibbon.Label.text = Utility.ParseInt( condition.Parameter ).ToThousandsString();
		}
	}

	private void CaseCelebritiesReachedHotelStageAnimation( CelebritiesReachedHotelStageCondition condition ) {
		activeRibbon = Instantiate( celebrityBuildingLock, lockHolder );
		unlockAnimator = activeRibbon.GetComponent<Animator>();
	}

	/// <summary>
	/// Checks once per frame, starting on the next frame, until the cell's world x is left of
	/// rightUnlockLimit. It then triggers "Unlock" and hooks OnUnlockAnimationEnd to the ribbon's
	/// listener. Clearing animateUnlock stops a later OnGroupSelected from starting it again.
	/// </summary>
	private IEnumerator CheckForUnlockAnimation() {
		while ( true ) {
			yield return null;
			if ( transform.position.x < rightUnlockLimit.position.x ) {
				unlockAnimator.SetTrigger( "Unlock" );
				unlockAnimator.GetComponent<ManualAnimatorListener>().TriggeredAction = OnUnlockAnimationEnd;
				GameController.Instance.CityManager.SetCapacityIncreaseSeen( profile.ProfileId );
				SoundManager.Instance.PlaySoundEffectWithDelay( "new_building_unlock", 0.8f );
				animateUnlock = false;
				break;
			}
		}
	}

	/// <summary>
	/// Same visibility test as the animated path, but it only records the building as seen and
	/// animated.
	/// </summary>
	private IEnumerator CheckForInstantUnlock() {
		while ( true ) {
			yield return null;
			if ( transform.position.x < rightUnlockLimit.position.x ) {
				GameController.Instance.CityManager.SetCapacityIncreaseSeen( profile.ProfileId);
				GameController.Instance.CityManager.SetUnlockedAnimated( profile.ProfileId );
				unlockOnView = false;
				break;
			}
		}
	}

	/// <summary>
	/// Builds the final ribbon, hides it at zero scale, and on the next frame plays its own
	/// "Unlock". Only that animation's callback clears unlockAnimator, which lets CanBuild return
	/// true.
	/// </summary>
	public void OnUnlockAnimationEnd() {
		GameController.Instance.CityManager.SetUnlockedAnimated( profile.ProfileId );
		SetupRequirement();
		if ( activeRibbon.gameObject.activeSelf ) {
			activeRibbon.transform.localScale = Vector3.zero;
			Animator resourceAnimator = activeRibbon.GetComponent<Animator>();
			Utility.ExecuteNextFrame( this, () => {
				resourceAnimator.SetTrigger( "Unlock" );
				resourceAnimator.GetComponent<ManualAnimatorListener>().TriggeredAction = () => {
					unlockAnimator = null;
				};
			}	);
		}

		newMarker.SetActive( true );
	}

	void OnEnable() {
		// A refresh requested through OnContainerMarkedForRefresh is applied when the cell is
		// enabled again.
		if ( refreshUnlockAnimator ) {
			OnGroupSelected();
			refreshUnlockAnimator = false;
		}
	}

	public void OnGroupSelected() {
		if ( animateUnlock ) {
			unlockCoroutine = CheckForUnlockAnimation();
			StartCoroutine( unlockCoroutine );
		} else if ( unlockOnView ) {
			unlockCoroutine = CheckForInstantUnlock();
			StartCoroutine( unlockCoroutine );
		} else if ( unlockAnimator != null && unlockAnimator.gameObject.activeSelf ) {
			unlockAnimator.gameObject.SetActive( false );
			OnUnlockAnimationEnd();
		}
	}

	public void OnGroupDeselected() {
		// animateUnlock and unlockOnView stay set, so selecting the group again restarts the wait.
		if ( unlockCoroutine != null ) {
			StopCoroutine( unlockCoroutine );
			unlockCoroutine = null;
		}
	}

	public void OnContainerMarkedForRefresh() {
		if ( ShouldAnimate( MenuObject.Profile.ProfileId ) ) {
			refreshUnlockAnimator = true;
		}
	}

	public void OnPointerDown( PointerEventData eventData ) {
		// A new gesture is ignored while one is owned, during multi-touch, or when the cell is not
		// interactable.
		if ( touch != null || Input.touchCount > 1 || !IsInteractable() ) {
			return;
		}

		touch = eventData;
		isTouchDrag = false;
		showTooltip = true;
		parentMenu.SetAutoclose( false );
		// The tooltip opens on press only for a fully buildable entry; locked entries toggle it on
		// release instead.
		if ( showTooltip && MenuObject.IsBuildable && MenuObject.IsUnlocked && !MenuObject.IsMaxAmountReached && !MenuObject.IsMaxPlotAmountReached ) {
			parentMenu.ShowTooltip( profile, tooltipHolder );
		}

		if ( !IsInvoking( "Hold" ) ) {
			// Hold is empty; its pending call works as a 0.3 s timer that OnPointerUp checks with
			// IsInvoking.
			Invoke( "Hold", 0.3f );
		}
	}

	public void OnPointerUp( PointerEventData eventData ) {
		if ( touch != eventData || !IsInteractable() ) {
			return;
		}
		// During a drag, touch is released in OnEndDrag instead.
		if ( !isTouchDrag ) {
			touch = null;
		}

		// A release within 0.3 s on a buildable entry drops the building at the camera parent's
		// position.
		if ( showTooltip && IsInvoking( "Hold" ) && CanBuild() ) {
			parentMenu.DropBuildingOnPosition( profile.ProfileId, Camera.main.transform.parent.position, true );
			parentMenu.ResetTooltip();
			buildingDropped = true;
		} else {
			if ( showTooltip &&
					!(MenuObject.IsUnlocked && MenuObject.IsBuildable && !MenuObject.IsMaxAmountReached && !MenuObject.IsMaxPlotAmountReached) ) {
				parentMenu.ShowOrToggleTooltip( profile, tooltipHolder );
			} else if ( MenuObject.IsUnlocked && MenuObject.IsBuildable && !MenuObject.IsMaxAmountReached && !MenuObject.IsMaxPlotAmountReached ) {
				parentMenu.HideTooltip();
			}
		}

		// After a drop, the pointer-up is also forwarded to LevelTouchController so it can finish
		// the placement gesture.
		if ( buildingDropped ) {
			parentMenu.DisableContentHolder();
			buildingDropped = false;
			LevelTouchController.Instance.OnPointerUp( eventData );
		}

		showTooltip = false;
		parentMenu.SetAutoclose( true );
	}

	public void OnBeginDrag( PointerEventData eventData ) {
		// The ScrollRect always gets the begin event, so it can scroll if OnDrag later decides
		// this is a scroll.
		ParentContent.ScrollRect.OnBeginDrag( eventData );
		if ( touch != eventData || !IsInteractable() ) {
			return;
		}

		isTouchDrag = true;
		LevelTouchController.Instance.OnBeginDrag( eventData );
		startVector = eventData.position;
		shouldTest = true;
		buildingDropped = false;
	}

	public void OnDrag( PointerEventData eventData ) {
		if ( touch != eventData || !IsInteractable() ) {
			ParentContent.ScrollRect.OnDrag( eventData );
			return;
		}

		if ( shouldTest ) {
			// Horizontal movement is tested first. A move of (35, 40) pixels becomes a scroll; a
			// move of (10, 40) drops the building at the pointer when CanBuild passes. If CanBuild
			// fails, testing continues and the ScrollRect keeps scrolling.
			if ( Mathf.Abs( eventData.position.x - startVector.x ) > 30f ) {
				parentMenu.HideTooltip();
				showTooltip = false;
				shouldTest = false;
			} else if ( Mathf.Abs( eventData.position.y - startVector.y ) > 30f && CanBuild() ) {
				parentMenu.DropBuildingOnPosition( profile.ProfileId,
					Camera.main.ScreenToWorldPoint( eventData.position ) );
				parentMenu.HideTooltip();
				showTooltip = false;
				shouldTest = false;
				buildingDropped = true;
			}
		}

		if ( buildingDropped ) {
			LevelTouchController.Instance.OnDrag( eventData );
		} else {
			ParentContent.ScrollRect.OnDrag( eventData );
		}
	}

	public void OnEndDrag( PointerEventData eventData ) {
		if ( touch != eventData || !IsInteractable() ) {
			ParentContent.ScrollRect.OnEndDrag( eventData );
			return;
		}
		if ( isTouchDrag ) {
			touch = null;
		}

		// The ScrollRect gets an end event only when drags were routed to it, which matches
		// OnDrag.
		if ( !buildingDropped ) {
			ParentContent.ScrollRect.OnEndDrag( eventData );
		}
	}

	private void Hold() {
	}

	/// <summary>
	/// Clearing touch makes the rest of the current gesture fail the ownership checks, so it cannot
	/// drop a building or toggle the tooltip.
	/// </summary>
	public void InvalidateTap() {
		touch = null;
	}

	bool ShouldAnimate( int buildingId ) {
		// Stored buildings never take the animated path.
		return GameController.Instance.CityManager.IsUnlockedAndUnanimated( buildingId ) && !isInStorage;
	}

	static bool ShouldMarkCapacityIncrease( int buildingId ) {
		return GameController.Instance.CityManager.IsCapacityIncreaseUnseen( buildingId );
	}
	/// <summary>
	/// Opens the tooltip whatever the lock or limit state.
	/// </summary>
	public void ForceShowTooltip() {
		parentMenu.ShowTooltip( profile, tooltipHolder );
	}
}
