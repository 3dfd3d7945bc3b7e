/*
 * Moves a building around the level grid while it is being edited, turning screen positions into a
 * grid corner and rotation and reporting whether that spot is legal. Init must run first: it
 * builds the BuildingPlaceFinder, copies the building's current grid position and rotation, hides
 * nature objects under the footprint and records a grip offset if a press is already down. Drag,
 * hold and tap input all go through SetPosition, which searches nearby legal spots and applies the
 * best one, or the raw snapped corner when none fits. ApplyPositionChange is the single step that
 * moves the mesh, swaps hidden nature objects and recomputes legality, while ApplyPosition commits
 * the result to the building state and RemoveBuilding undoes the visual side effects.
 */
using DG.Tweening;
using NanoUtils;
using UnityEngine;
using UnityEngine.EventSystems;

public class BuildingTouchHandler
{
    /// <summary>
    /// True while input should move the building: set by Init, then by SetOffset only when a press
    /// raycasts onto the building, and cleared on release or multi-touch; OnDrag and OnHold do
    /// nothing while it is false.
    /// </summary>
    private bool isBuildingMoved = false;
    /// <summary>
    /// Cached result of IsCurrentPositionLegal, refreshed on every position or rotation change in
    /// ApplyPositionChange and returned by the input methods.
    /// </summary>
    private bool isLegalPosition = false;

    /// <summary>
    /// Level-space XZ distance from the footprint centre to the point where the press hit;
    /// SetPosition subtracts it so the building keeps the spot it was grabbed by instead of jumping
    /// its centre under the finger.
    /// </summary>
    private Vector2 touchOffset = Vector2.zero;

    private Vector2 lastSearchedPosition;
    /// <summary>
    /// Compared against a squared distance, so a search is skipped while the centre stays within
    /// about 0.316 units of the last searched centre; Init resets the last position to (-100, -100)
    /// so the first search always runs.
    /// </summary>
    private const float TouchDistanceThreshold = 0.1f;

    private BuildingController targetObject;
    private LevelGrid grid;
    /// <summary>
    /// Bit mask of allowed rotations: bit r set means rotation r (0 to 3) may be used.
    /// </summary>
    private int regionAllowedRotations;

    private bool prefersRoad;
    private bool disabledOffRoad;

    /// <summary>
    /// True until the player rotates by hand; while true, SetPosition may adopt whatever rotation
    /// the place finder prefers.
    /// </summary>
    private bool autoRotate = true;

    protected BuildingPlaceFinder placeFinder;

    public Vector2 TargetPosition { get; private set; }
    public int TargetRotation { get; private set; }

    public Vector2 TargetSize
    {
        get
        {
            return GetTargetSizeForRotation(TargetRotation);
        }
    }

    public bool CanRotate
    {
        get
        {
            // False only when the mask holds exactly the current rotation's bit. Example: mask
            // 0b0100 with rotation 2 gives 4 == 4, so no rotate; mask 0b0101 with rotation 2 gives
            // 4 != 5, so rotate is offered.
            return ((1 << TargetRotation) != regionAllowedRotations);
        }
    }

    /// <summary>
    /// Returns whether the building's starting spot is legal; the grip offset is taken only when
    /// adjustInputOffset is set and a mouse button or tap is down at this moment.
    /// </summary>
    public bool Init(BuildingController _targetObject, LevelGrid _grid, bool adjustInputOffset)
    {
        autoRotate = true;
        lastSearchedPosition = new Vector2(-100, -100);

        targetObject = _targetObject;
        grid = _grid;
        placeFinder = new BuildingPlaceFinder(grid, targetObject);
        TargetPosition = targetObject.State.PositionOnGrid;
        TargetRotation = targetObject.State.Rotation;
        regionAllowedRotations = targetObject.Profile.Region.AllowedDirections;
        // Buildings that are not always powered prefer roads: this picks the road sort order and
        // is passed to the finder and to rotation choice.
        prefersRoad = !(targetObject.Profile.IsAlwaysPowered);
        // When off-road construction is turned off, a road connection becomes a hard requirement
        // in IsPositionLegal.
        disabledOffRoad = !(GuideManager.Instance.OffRoadConstructionEnabled);
        isLegalPosition = IsCurrentPositionLegal();
        targetObject.EditPositionChanged(isLegalPosition);
        LevelController.Instance.HideNatureObjects(TargetPosition, TargetSize);

        // Set before SetOffset so that with no press down the building still follows later drags;
        // SetOffset replaces it with its raycast result.
        isBuildingMoved = true;
        if (adjustInputOffset && Utility.IsMouseOrTapDown())
        {
            SetOffset(Utility.GetTapOrMousePosition());
        }
        else
        {
            touchOffset = Vector2.zero;
        }

        return isLegalPosition;
    }

    private void SetOffset(Vector2 screenPosition)
    {
        Ray ray = Camera.main.ScreenPointToRay(screenPosition);
        RaycastHit hit;
        // If the ray misses the building, moving stays off and the previous offset is kept.
        isBuildingMoved = targetObject.Raycast(ray, out hit, 200);

        if (isBuildingMoved)
        {
            // Intersects the ray with the ground plane y = 0. Example: origin y 10 and direction y
            // -0.5 give a factor of -20, so the point is origin + 20 * direction, whose y is 0.
            Vector3 cursorLevelPosition = ray.origin - ray.direction * (ray.origin.y / ray.direction.y);
            Vector3 buildingLevelPosition = grid.GetPosition(TargetPosition + TargetSize * 0.5f);

            touchOffset.x = cursorLevelPosition.x - buildingLevelPosition.x;
            touchOffset.y = cursorLevelPosition.z - buildingLevelPosition.z;
        }
    }

    public void AdjustCamera(Vector2 currentPosition)
    {
        int screenWidth = Screen.width;
        int screenHeight = Screen.height;

        // Inner area kept free of auto-scrolling, sized from the screen width. Example at 1000 x
        // 2000: x spans 100 to 900 and y spans 150 to 1900, leaving a 150 px bottom margin and a
        // 100 px top margin.
        Rect touchableRect = new Rect(
                                screenWidth * 0.1f,
                                screenWidth * 0.15f,
                                screenWidth * 0.8f,
                                screenHeight - screenWidth * 0.25f);

        if (!touchableRect.Contains(currentPosition))
        {
            // Nudges the camera 0.5 units per call toward the pointer's level position, measured
            // from the camera's parent, so holding near an edge keeps scrolling every frame.
            Vector3 nudgeDirection = grid.ScreenToLevelPosition(currentPosition) - Camera.main.transform.parent.position;

            CameraController cameraController = LevelTouchController.Instance.CameraController;
            cameraController.PositionTo(cameraController.Position + nudgeDirection.normalized * 0.5f, 0f, true);
        }
    }

    private Vector2 GetTargetSizeForRotation(int rotation)
    {
        return targetObject.Profile.GetSizeForRotation(rotation);
    }

    /// <summary>
    /// Returns whether this press grabbed the building; a second touch cancels moving so pinch
    /// gestures are not taken as building drags.
    /// </summary>
    public bool OnPointerDown(PointerEventData data)
    {
        if (targetObject != null)
        {
            if (Input.touchCount > 1)
                isBuildingMoved = false;
            else
                SetOffset(data.position);
        }

        return isBuildingMoved;
    }

    public bool OnDrag(PointerEventData data)
    {
        if (isBuildingMoved)
        {
            data.Use();
            SetPosition(data.position);
            AdjustCamera(data.position);
        }
        return isLegalPosition;
    }
    
    public bool OnHold(Vector2 currentPosition)
    {
        if (isBuildingMoved)
        {
            SetPosition(currentPosition);
            AdjustCamera(currentPosition);
        }
        return isLegalPosition;
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (isBuildingMoved)
            data.Use();

        // Clearing the offset here means a following OnTap places the building centred on the tap
        // point.
        touchOffset = Vector2.zero;
        isBuildingMoved = false;
    }

    /// <summary>
    /// Unlike drag and hold, a tap moves the building whether or not it was grabbed.
    /// </summary>
    public bool OnTap(PointerEventData data)
    {
        data.Use();
        SetPosition(data.position);

        return isLegalPosition;
    }

    public bool IsCurrentPositionLegal()
    {
        return IsPositionLegal(TargetPosition, TargetSize);
    }

    /// <summary>
    /// Legal means inside the region bounds, on tiles that are empty or already hold this building,
    /// and, only when off-road building is disabled, touching a road on at least one side.
    /// </summary>
    public bool IsPositionLegal(Vector2 position, Vector2 size)
    {
        bool fulfilsRoadPriority = true;

        if (disabledOffRoad)
        {
            int roadConnectionAmount;
            int roadFacingAmount;
            placeFinder.CheckForRoadAllSides(position, size, out roadConnectionAmount, out roadFacingAmount);

            fulfilsRoadPriority = roadConnectionAmount > 0;
        }

        return
            placeFinder.IsPositionWithinRegionBounds(position, size) &&
            grid.IsGridPositionEmptyOrObject(targetObject, position, size) &&
            (fulfilsRoadPriority);
    }

    public bool IsCurrentPositionWithinRegionBounds()
    {
        return placeFinder.IsPositionWithinRegionBounds(TargetPosition, TargetSize);
    }

    /// <summary>
    /// Scans four rotations from startRotation, wrapping with % 4. Example: mask 0b1010 and start 4
    /// tries 0 (clear), then 1 (set), returning 1. Returns -1 only when the mask is 0.
    /// </summary>
    private int GetNextRegionAllowedRotation(int startRotation)
    {
        for (int i = startRotation; i < startRotation + 4; i++)
        {
            int iClamp = i % 4;
            if ((regionAllowedRotations & (1 << iClamp)) != 0)
                return iClamp;
        }

        return -1;
    }

    protected static BuildingPlaceFinder.PlaceSortCriterion[] normalSortPriority =
        new BuildingPlaceFinder.PlaceSortCriterion[] 
    {
        BuildingPlaceFinder.PlaceSortCriterion.PreferedRotation, 
        BuildingPlaceFinder.PlaceSortCriterion.Distance
    };

    protected static BuildingPlaceFinder.PlaceSortCriterion[] roadSortPriority = 
        new BuildingPlaceFinder.PlaceSortCriterion[]
    {
        BuildingPlaceFinder.PlaceSortCriterion.RoadConnection,
        BuildingPlaceFinder.PlaceSortCriterion.RoadFacing,
        BuildingPlaceFinder.PlaceSortCriterion.Distance,
        BuildingPlaceFinder.PlaceSortCriterion.PreferedRotation
    };

    /// <summary>
    /// Searches a box two tiles larger than the footprint, starting one tile before the corner at
    /// centre minus size. Square buildings search once for all allowed rotations. Otherwise
    /// rotations are split by parity (mask 5 for 0 and 2, mask 10 for 1 and 3) and each group is
    /// searched with the footprint it produces: example, mask 0b0111 at rotation 0 searches 0 and 2
    /// with the current size and 1 with the swapped size.
    /// </summary>
    private void SearchForLegalPlaces(Vector2 centerLevelPosition, int currentRotation)
    {
        if (Utility.GetDistanceSquared(centerLevelPosition, lastSearchedPosition) >= TouchDistanceThreshold)
        {
            lastSearchedPosition = centerLevelPosition;

            Vector2 currentSize = GetTargetSizeForRotation(currentRotation);
            // Centre expressed in tile units, used as the reference point for distance sorting.
            Vector2 gridPositionOfLevelPosition = Utility.GetDivided(centerLevelPosition, grid.TileSize);
            Vector2 gridPositionForForemostCorner = grid.GetGridPosition(centerLevelPosition - currentSize) - Vector2.one;
            Vector2 searchAreaSize = currentSize + new Vector2(2, 2);

            placeFinder.ClearFoundPositions();

            if (currentSize.x == currentSize.y)
            {
                placeFinder.FindAvailableSpotsInRegion(gridPositionForForemostCorner, searchAreaSize, regionAllowedRotations, prefersRoad);
            }
            else
            {
                int V_AllowedRots = regionAllowedRotations & 5;
                int H_AllowedRots = regionAllowedRotations & 10;

                Vector2 gridPositionForForemostCorner2 = grid.GetGridPosition(centerLevelPosition - currentSize.GetSwapped()) - Vector2.one;
                Vector2 searchAreaSize2 = currentSize.GetSwapped() + new Vector2(2, 2);

                placeFinder.FindAvailableSpotsInRegion(gridPositionForForemostCorner, searchAreaSize, (currentRotation % 2 == 0 ? V_AllowedRots : H_AllowedRots), prefersRoad);
                placeFinder.FindAvailableSpotsInRegion(gridPositionForForemostCorner2, searchAreaSize2, (currentRotation % 2 == 0 ? H_AllowedRots : V_AllowedRots), prefersRoad);
            }

            // Results are ordered by the chosen priority list, with the current rotation as the
            // preferred one.
            placeFinder.SortFoundPositions(prefersRoad ? roadSortPriority : normalSortPriority, gridPositionOfLevelPosition, TargetRotation);
        }
    }

    private void SetPosition(Vector2 tapPosition)
    {
        Vector3 currentLevelPosition = grid.ScreenToLevelPosition(tapPosition);
        currentLevelPosition.x -= touchOffset.x;
        currentLevelPosition.z -= touchOffset.y;

        Vector2 centerLevelPosition = currentLevelPosition.GetXZ();
        // Converts the footprint centre to its lower grid corner: centre minus size plus one tile.
        Vector2 innerCornerPosition = (centerLevelPosition - TargetSize + Vector2.one);
        Vector2 cornerPositionOnGrid = grid.GetGridPosition(innerCornerPosition);

        // Nothing happens until the snapped corner differs from the current one, which keeps small
        // finger jitter from re-running the search.
        if (cornerPositionOnGrid != TargetPosition)
        {
            SearchForLegalPlaces(centerLevelPosition, TargetRotation);

            // The best candidate is used if rotation is automatic or it supports the current
            // rotation; otherwise the raw corner is applied with the current rotation and may be
            // illegal.
            if (placeFinder.foundPositions.Count > 0 && (autoRotate || placeFinder.foundPositions[0].HasRotation(TargetRotation)))
            {
                BuildingPlaceFinder.FoundPositionData match = placeFinder.foundPositions[0];
                // Road preference steers the rotation choice only while rotation is still
                // automatic.
                ApplyPositionChange(match.position, match.GetBestRotation(TargetRotation, (prefersRoad && autoRotate)));
            }
            else
            {
                ApplyPositionChange(cornerPositionOnGrid, TargetRotation);
            }
        }
    }

    private void ApplyPositionChange(Vector2 position, int rotation)
    {
        // No-op when neither position nor rotation changes, so legality and visuals are not
        // refreshed needlessly.
        if (TargetPosition != position || TargetRotation != rotation)
        {
            // Clamped with the footprint of the new rotation, so a rotated non-square building
            // stays inside its region.
            position = placeFinder.GetPositionWithinRegionBounds(position, GetTargetSizeForRotation(rotation));

            //Restore nature objects at last position before hiding them at new one
            LevelController.Instance.ShowNatureObjects(TargetPosition, TargetSize, targetObject);

            // Taken before TargetPosition is overwritten, so it is the step of this move, used for
            // the tilt.
            Vector2 diff = position - TargetPosition;

            // The tween id lets RemoveBuilding kill a move still in progress.
            targetObject.transform.DOMove(grid.GetPosition(position), 0.1f, false).SetId("LevelObject move");

            // Must come before hiding and the legality check, because it updates TargetRotation
            // and therefore TargetSize.
            TiltForDirection(rotation, ref diff);
            LevelController.Instance.HideNatureObjects(position, TargetSize);
            TargetPosition = position;
            isLegalPosition = IsCurrentPositionLegal();

            targetObject.EditPositionChanged(isLegalPosition);
        }
    }

    private void TiltForDirection(int rotation, ref Vector2 vector)
    {
        // The mesh receives both the new and the old rotation, so TargetRotation is only
        // overwritten afterwards.
        targetObject.TiltMesh(ref vector, rotation, TargetRotation);
        TargetRotation = rotation;
    }

    public bool RotateBuilding()
    {
        // Once the player rotates by hand, later moves keep their rotation until the next Init.
        autoRotate = false;

        // Begins at the next rotation so repeated presses cycle through the allowed ones; nothing
        // is applied if no other rotation is allowed.
        int rotation = GetNextRegionAllowedRotation(TargetRotation + 1);

        if (rotation != TargetRotation && rotation != -1)
            ApplyPositionChange(TargetPosition, rotation);

        return isLegalPosition;
    }

    public void ApplyPosition()
    {
        // Writes the target position and rotation into the building's state; moving the handler
        // alone changes only the visuals.
        targetObject.State.SetTransform(TargetPosition, TargetRotation);
    }

    /// <summary>
    /// Restores nature objects under the current target footprint and stops any running move tween.
    /// </summary>
    public void RemoveBuilding()
    {
        LevelController.Instance.ShowNatureObjects(TargetPosition, TargetSize, targetObject);
        targetObject.KillMoveAnimationTweens();
        DOTween.Kill("LevelObject move");
    }
}
