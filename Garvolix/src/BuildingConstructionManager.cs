/*
 * Lets the player place one building at a time. Refresh creates or swaps the building controller,
 * using a stored state if one exists and a new one if not, and makes this object the level tap
 * handler. It also picks a starting spot, searching near the camera with BuildingPlaceFinder when
 * asked, and sets up an edit billboard. Tap, drag and hold input goes to a BuildingTouchHandler,
 * and its validity result is sent through ConstructionValidityChanged to the billboard's accept
 * button and to zoning. Exit records the player's decision once. OnExit then removes or finishes
 * the building, closes the billboard and raises ConstructionCompleted. Refresh must run before any
 * input callback, because those callbacks use billboard, handler and zoningHandler.
 */
using UnityEngine;
using System;
using DG.Tweening;
using NanoUtils;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildingConstructionManager : ILevelTapHandler
{
	#region Delegates

	public delegate void ConstructionValidityHandler( bool isValid );

	public delegate void TargetObjectConstructionCompletedHandler( bool accepted );

	public delegate void TargetObjectConstructionVerifiedHandler( bool accepted );

	#endregion

	#region Events

	public event TargetObjectConstructionCompletedHandler ConstructionCompleted;
	public event ConstructionValidityHandler ConstructionValidityChanged;
	public event TargetObjectConstructionVerifiedHandler ConstructionVerified;

	#endregion

	private bool isConstructionAccepted;
	private BuildingController targetObject;
	private EditBillboard billboard;
	private Vector2 searchSize = new Vector2( 10, 10 );
	private readonly LevelGrid grid;
	private readonly LevelController lc;
	private ZoningEditModeHandler zoningHandler;
	private static NanoLog logger = NanoLog.CreateLogger( "BuildingConstructionManager", Color.blue, true);
	public bool IgnoreStateManager;
	private bool isLoadedFromStorage;
	private ILevelTapHandler previousTapHandler;
	private Vector3 lastTapBuildingPosition;
	private BuildingTouchHandler handler = new BuildingTouchHandler();
	private bool exiting;

	public BuildingController Target { get { return targetObject; } }

	public BuildingConstructionManager()
	{
		lc = LevelController.Instance;
		grid = lc.Grid;
		// targetObject is still null at this point, so Refresh calls placeFinder.Init with the
		// real building before any search.
		placeFinder = new BuildingPlaceFinder(grid, targetObject);
	}

	/// <summary>
	/// Needs a current target; this reads through targetObject without a null check.
	/// </summary>
	public bool IsTargetRegionDisplayed { get { return targetObject.Profile.Region.IsDisplayedInMenus; } }

	public void Refresh( int buildingId, Vector3 startingWorldposition, bool approximate = false )
	{
		BuildingState state = FetchBuildingState( buildingId );

		BuildingController controller = lc.CreateLevelObject( state ) as BuildingController;
		if ( controller == null )
		{
			logger.W("Object selected for construction was not a building!");
			return;
		}

		// A target already exists, so only the building type is being swapped. The existing
		// billboard and its event subscriptions are reused and nothing is subscribed a second
		// time.
		if ( targetObject != null )
		{
			// The new building takes over the old building's grid position, so switching type does
			// not move the placement.
			state.PositionOnGrid = targetObject.State.PositionOnGrid;
			lc.RemoveChildObject( targetObject );

			targetObject = controller;
			targetObject.transform.localEulerAngles = Vector3.zero;

			lc.AddChildLevelObject( targetObject );
			billboard.TrackedObject = targetObject.gameObject;
		}
		else
		{
			// Saves the current tap handler so it can be restored once this placement ends.
			previousTapHandler = LevelTouchController.Instance.TapHandler;
			LevelTouchController.Instance.TapHandler = this;

			targetObject = controller;

			if ( approximate )
			{
				// Always-powered buildings skip road checks. roadSortPriority then ranks spots by
				// road connection before distance.
				bool checkRoads = !targetObject.Profile.IsAlwaysPowered;
				Vector2 desiredPosition = GetClosestPointInBuildRegion();

				placeFinder.Init(grid, targetObject);
				// The search window is centred on desiredPosition. With the default size (10,10)
				// and a desired point (50,40), the window starts at (40,30) and is (20,20) in
				// size.
				placeFinder.FindAvailableSpotsInRegion(desiredPosition - searchSize, searchSize * 2f, targetObject.Profile.Region.AllowedDirections, checkRoads);

				BuildingPlaceFinder.PlaceSortCriterion[] sortingPriorityCriteria = checkRoads ? roadSortPriority : normalSortPriority;

				placeFinder.SortFoundPositions(sortingPriorityCriteria, desiredPosition);

				// After sorting, index 0 holds the best candidate.
				if (placeFinder.foundPositions.Count > 0)
				{
					BuildingPlaceFinder.FoundPositionData position = placeFinder.foundPositions[0];
					state.SetTransform(position.position, position.GetBestRotation(0, checkRoads) );
				}
				else
				{
					int firstAllowedRotation = targetObject.Profile.Region.GetFirstAllowedDirection(0);
					Vector2 sizeForRotation = targetObject.Profile.GetSizeForRotation(firstAllowedRotation);
					// Fallback when no free spot was found: centre the footprint on the desired
					// point. A footprint of (4,2) at (50,40) gives the origin (48,39), even if
					// that spot is occupied.
					Vector2 toPlaceGridCoordsOrigin = (desiredPosition - sizeForRotation * 0.5f).RoundToInt();
					state.SetTransform( toPlaceGridCoordsOrigin, firstAllowedRotation );
				}
				
				// Moves the camera to the centre of the chosen footprint.
				CamCinematicController.Instance.MoveTo( grid.GetPosition( state.PositionOnGrid + state.SizeOnGrid * 0.5f ), 0.5f );
			}
			else
			{
				int firstAllowedRotation = targetObject.Profile.Region.GetFirstAllowedDirection(0);
				// Direct placement: the tapped world position is converted to grid coordinates,
				// and no free-spot search is done.
				state.SetTransform( grid.GetGridPosition( startingWorldposition ), firstAllowedRotation );
			}

			lc.AddChildLevelObject( targetObject );

			this.billboard = EditBillboard.Create( targetObject, true );
			MenuManager.Instance.BillboardManager.AddBillboardMenu( this.billboard, 0f );
			billboard.gameObject.SetActive(true);

			// These subscriptions happen only when the billboard is first created. The validity
			// subscription is removed again in OnExit.
			billboard.ConstructionAccepted += Exit;
			billboard.BuildingRotated += RotateBuilding;
			ConstructionValidityChanged += billboard.SetAcceptButtonInteractable;
			billboard.gameObject.SetActive( true );
		}
		targetObject.StartEditing();

		// Clears the Exit guard so this placement can be accepted or cancelled again.
		exiting = false;

		billboard.SetHidden(approximate == false, false);
		lc.SelectEditingObject(targetObject);

		// handler.Init returns whether the starting position is valid. Broadcasting it sets the
		// accept button's state from the start.
		SetConstructionValidity( handler.Init( targetObject, grid, true ) );
		billboard.SetRotateButtonVisible( handler.CanRotate );

		// A new zoning handler is made on every Refresh and receives the storage flag set by
		// FetchBuildingState.
		zoningHandler = new ZoningEditModeHandler(targetObject, handler, isLoadedFromStorage);
	}

	protected Vector2 GetClosestPointInBuildRegion()
	{
		// The camera parent's XZ position divided by the tile size gives grid coordinates. The
		// result is then brought inside the region area, keeping a border of half the footprint so
		// the footprint can be centred there.
		Vector2 positionOnGrid = Camera.main.transform.parent.position.GetXZ().GetDivided(grid.TileSize);
		Vector2 targetSize = targetObject.Profile.GetSizeForRotation(targetObject.Profile.Region.GetFirstAllowedDirection(0)) * 0.5f;
		return Utility.ClosestPointWithBorder(targetObject.Profile.Region.Area, positionOnGrid, targetSize);
	}

	public void PositionCameraWithinRegion( )
	{
		CamCinematicController.Instance.MoveTo( grid.GetPosition( GetClosestPointInBuildRegion() ), 0.5f );
	}

	public void SetSearchSize( Vector2 newSize )
	{
		searchSize = newSize;
	}

	/// <summary>
	/// Reuses the first stored building with this profile id. isLoadedFromStorage later decides
	/// whether RefreshState runs and is passed to StateManager and zoning.
	/// </summary>
	protected BuildingState FetchBuildingState(int buildingId)
	{
		foreach (LevelObjectState state in GameState.Instance.LevelState.GetAllStoredLevelObjects())
		{
			if (state.ProfileId == buildingId && state is BuildingState)
			{
				isLoadedFromStorage = true;
				return (BuildingState)state;
			}
		}

		isLoadedFromStorage = false;
		return BuildingState.Create(buildingId);
	}

	private void RotateBuilding()
	{
		bool isValid = handler.RotateBuilding();

		SetConstructionValidity( isValid );
		billboard.SetRotateButtonVisible( handler.CanRotate );

		zoningHandler.UpdateEditModeZoning(targetObject, handler, isValid);
	}

	#region Construction

	/// <summary>
	/// The exiting guard makes this run only once per Refresh, because both the billboard's accept
	/// and a double tap call it.
	/// </summary>
	public void Exit(bool isConstructionAccepted)
	{
		if (!exiting)
		{
			exiting = true;
			this.isConstructionAccepted = isConstructionAccepted;

			if (isConstructionAccepted)
			{
				TryFinishConstruction();
				if (ConstructionVerified != null)
					ConstructionVerified( true );
			}
			else
			{
				if (ConstructionVerified != null)
					ConstructionVerified( false );

				// The tap handler is restored only if this object still holds it, so a handler set
				// by some other code is left alone.
				if (LevelTouchController.Instance.TapHandler == (ILevelTapHandler)this)
					LevelTouchController.Instance.TapHandler = previousTapHandler;
			}
		}
	}

	/// <summary>
	/// Tears down according to isConstructionAccepted, which the StateManager failure callback can
	/// set to false. ConstructionCompleted is raised even when there is no target.
	/// </summary>
	public void OnExit()
	{
		if (targetObject != null)
		{

			if (!isConstructionAccepted)
			{
				// A rejected building is taken off the grid by the touch handler and removed from
				// the level.
				handler.RemoveBuilding();
				lc.RemoveChildObject(targetObject);

			}
			else
			{
				targetObject.FinishEditing();
			}
			targetObject = null;
			billboard.Close();

			ConstructionValidityChanged -= billboard.SetAcceptButtonInteractable;
			zoningHandler.CleanUpZoning(isConstructionAccepted);
		}
		lc.SelectEditingObject(null);

		if (ConstructionCompleted != null)          
			ConstructionCompleted( isConstructionAccepted );
	}
	#endregion

	public  bool IsCurrentPositionLegal()
	{
		return handler.IsCurrentPositionLegal(); 
	}

	public bool IsCurrentPositionWithinRegionBounds()
	{
		return handler.IsCurrentPositionWithinRegionBounds();
	}

	protected void TryFinishConstruction()
	{
		if (targetObject == null) 
			return;

		// The dragged position is committed before either completion path adds the building to the
		// level.
		handler.ApplyPosition();

		if (IgnoreStateManager)
		{
			lc.AddLevelObjectToLevel(targetObject);

			// Only buildings with a build duration that were newly created refresh their state;
			// stored ones keep theirs.
			if (targetObject.Profile.Duration > 0 && !isLoadedFromStorage) 
				targetObject.RefreshState();

			if (LevelTouchController.Instance.TapHandler == (ILevelTapHandler)this)
			{
				lc.ExitEditingMode();
				LevelTouchController.Instance.TapHandler = previousTapHandler;
			}
		}
		else
		{
			// The callback can run after OnExit has set targetObject to null, so it uses this
			// local copy.
			BuildingController targetControllerCopy = targetObject;
			StateManager.Instance.StartBuildingConstruction(targetObject, isLoadedFromStorage, lc, rewardResources =>
			{
				lc.AddLevelObjectToLevel(targetControllerCopy);

				if (rewardResources != null)
				{
					targetControllerCopy.PlayConstructionResourcesCollectionAnimation(targetControllerCopy.Profile, rewardResources);
				}

				if (targetControllerCopy.Profile.Duration > 0 && !isLoadedFromStorage)
					targetControllerCopy.RefreshState();

				if (LevelTouchController.Instance.TapHandler == (ILevelTapHandler)this)
				{
					lc.ExitEditingMode();
					LevelTouchController.Instance.TapHandler = previousTapHandler;
				}
			}, () =>
			{
				// Failure callback. Marks the construction as not accepted so a later OnExit
				// removes the building.
				isConstructionAccepted = false;
				if (LevelTouchController.Instance.TapHandler == (ILevelTapHandler)this)
				{
					lc.ExitEditingMode();
					LevelTouchController.Instance.TapHandler = previousTapHandler;
				}
			});
		}
	}

	private void SetConstructionValidity( bool isValid )
	{
		if( ConstructionValidityChanged != null )
			ConstructionValidityChanged( isValid );
	}

	#region ILevelTapHandler
	/// <summary>
	/// Shows the billboard again when the finger lifts.
	/// </summary>
	public void OnPointerUp( PointerEventData data )
	{
		handler.OnPointerUp( data );
		billboard.SetHidden( false, false );
	}

	public void OnDrag( PointerEventData data )
	{
		bool isValid = handler.OnDrag( data );

		SetConstructionValidity( isValid );
		billboard.SetRotateButtonVisible( handler.CanRotate );

		zoningHandler.UpdateEditModeZoning(targetObject, handler, isValid);
	}

	public void OnHold(Vector2 position)
	{
		bool isValid = handler.OnHold(position);

		SetConstructionValidity(isValid);
		billboard.SetRotateButtonVisible(handler.CanRotate);
	}

	/// <summary>
	/// Hides the billboard only when the touch handler takes the press.
	/// </summary>
	public void OnPointerDown( PointerEventData data )
	{
		if( handler.OnPointerDown( data ) )
		{                 
			billboard.SetHidden( true, false );
		}
	}

	public void OnTap( PointerEventData data )
	{
		bool isValid = handler.OnTap( data );

		SetConstructionValidity( isValid );
		billboard.SetRotateButtonVisible( handler.CanRotate );

		zoningHandler.UpdateEditModeZoning(targetObject, handler, isValid);

		// Only a tap that leaves the building in a valid position can count toward a double-tap
		// accept.
		if (isValid)
		{
			TryDoubleTap(data);
		}
	}

	public void OnLongTap()
	{

	}

	private void TryDoubleTap(PointerEventData data)
	{
		// True when the building has not moved since the last valid tap. A squared distance under
		// 0.1 means less than about 0.32 units. The position is then stored for the next tap.
		bool alreadyTappedOne = (lastTapBuildingPosition - targetObject.transform.position).sqrMagnitude < 0.1f;
		lastTapBuildingPosition = targetObject.transform.position;

		// Needs exactly one touch with a tap count of 2. With mouse input touchCount is 0, so this
		// is false.
		bool isSingleTapThisTime = Input.touchCount == 1 ? Input.GetTouch(0).tapCount == 2 : false;

		if (alreadyTappedOne && isSingleTapThisTime)
		{
			Ray ray = Camera.main.ScreenPointToRay(data.position);

			RaycastHit hit;
			// Accepts only if the tap ray hits the building itself within 200 units.
			if (targetObject.Raycast(ray, out hit, 200f))
			{
				Exit(true);
			}
		}
	}
	#endregion

	#region Place Finding
	/// <summary>
	/// Sort order for always-powered buildings: nearest spot first.
	/// </summary>
	protected static BuildingPlaceFinder.PlaceSortCriterion[] normalSortPriority = new BuildingPlaceFinder.PlaceSortCriterion[1] { BuildingPlaceFinder.PlaceSortCriterion.Distance };
	/// <summary>
	/// Sort order for buildings that need roads: spots that touch a road first, then ranked by
	/// distance.
	/// </summary>
	protected static BuildingPlaceFinder.PlaceSortCriterion[] roadSortPriority = new BuildingPlaceFinder.PlaceSortCriterion[2] { BuildingPlaceFinder.PlaceSortCriterion.RoadConnection, BuildingPlaceFinder.PlaceSortCriterion.Distance };
	protected BuildingPlaceFinder placeFinder;
	#endregion
}
