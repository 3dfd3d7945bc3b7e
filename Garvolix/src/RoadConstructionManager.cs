/*
 * Runs an interactive road editor on the level grid. Taps, drags and holds are snapped to
 * road-sized tiles. In construction mode each tile reached is selected or laid and linked to the
 * previous one; in destruction mode roads are unlinked and removed. While editing, a placed road
 * is hidden and a copy is edited instead, and the copies are staged in _changedRoads or
 * _deletedRoads by grid position. After each edit a coroutine walks the links out from
 * SourceRoadPosition to mark powered roads, then updates each building's power flag and billboard.
 * AcceptAndExit writes the staged copies back through StateManager and the grid, while Reset drops
 * them and shows the originals again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class RoadConstructionManager : ILevelTapHandler {
    /// <summary>
    /// Mask handed to the indicator for every arrow at once; RefreshIndicator subtracts the arrows
    /// it shows from this value to get the ones it hides.
    /// </summary>
    private const byte AllDirections = 15;
    /// <summary>
    /// Width and height in cells of the grid mesh; SetupGizmos offsets it by -10 on x and z from
    /// the selected tile, so that tile sits near its middle.
    /// </summary>
    private const int GridGizmoSize = 22;
    /// <summary>
    /// If the pointer stays on one tile longer than this, ProcessAction drops the remembered drag
    /// direction so the next stroke is not bent onto the old axis.
    /// </summary>
    private const float ThresholdBreakTime = 0.2f;
    /// <summary>
    /// A drag direction must have been held longer than this before ConnectPoints uses it to
    /// straighten a slightly diagonal drag.
    /// </summary>
    private const float ThresholdEnterTime = 0.05f;
    private const int ThresholdTileArea = 1;

    /// <summary>
    /// Power spreads from the road at this tile; destruction input never removes it, and
    /// LocationIsRoad never shows an arrow toward it.
    /// </summary>
    public static readonly Vector2 SourceRoadPosition = new Vector2(0f, 10f);

    /// <summary>
    /// The four orthogonal neighbour offsets, used when unlinking a removed road and when spreading
    /// power.
    /// </summary>
    private static readonly List<Vector2> AdjacencyList = new List<Vector2> {
        new Vector2(-1f, 0f),
        new Vector2(1f, 0f),
        new Vector2(0f, 1f),
        new Vector2(0f, -1f)
    };

    private readonly LevelController _levelController;
    /// <summary>
    /// Staged road copies that are new or have changed links, keyed by grid position; a position is
    /// moved between this and _deletedRoads, never kept in both, by going through RemoveFromCache
    /// first.
    /// </summary>
    private readonly Dictionary<Vector2, RoadController> _changedRoads;
    /// <summary>
    /// Staged road copies marked for removal; they stay inactive, and GetRoadCache still returns
    /// them so later lookups do not build a fresh copy of the same tile.
    /// </summary>
    private readonly Dictionary<Vector2, RoadController> _deletedRoads;
    private readonly RoadProfile _defaultRoadProfile;
    private readonly CameraController _cc;
    private readonly GameObject _gridGizmo;
    private readonly GameObject _flag;
    private readonly RoadIndicator _indicator;
    private readonly bool _hasGizmos;

    private Vector2 _lastTile;
    private Vector2 _lastDirection;
    private RoadManagerState _currentState;
    private RoadController _selectedRoad;
    private Vector2? _selectedLocation;
    private RoadEditBillboard _editBillboard;
    private IEnumerator _roadRefreshEnumerator;
    private ILevelTapHandler previousTapHandler;
    private bool _blockCameraMove;
    /// <summary>
    /// float.MaxValue means no time is recorded: the check "time &lt; now - threshold" is then
    /// false, so neither time threshold fires.
    /// </summary>
    private float _lastTileReachedTime = float.MaxValue;
    private float _lastDirectionChangeTime = float.MaxValue;

    /// <summary>
    /// Rect.zero means no limit; any other rect confines selecting and drawing to positions inside
    /// it.
    /// </summary>
    public Rect AllowedArea = Rect.zero;

    public delegate void OnExitHandler();

    public event OnExitHandler ExitHandler;

    public enum RoadManagerState {
        Construction = 0,
        Destruction = 1,
    }

    /// <summary>
    /// SetMode runs before the gizmos exist, so at this point it only stores the mode. When
    /// addGizmos is false the flag, grid, indicator and saved tap handler stay null and _hasGizmos
    /// stays false, so every gizmo step is skipped.
    /// </summary>
    public RoadConstructionManager(LevelController lc, RoadManagerState state, bool addGizmos = true) {
        _levelController = lc;
        _changedRoads = new Dictionary<Vector2, RoadController>();
        _deletedRoads = new Dictionary<Vector2, RoadController>();
        _cc = LevelTouchController.Instance.CameraController;
        _defaultRoadProfile = GameProfile.Instance.GetProfile<RoadProfile>(RoadProfile.Default);
        SetMode(state);
        _levelController.StartRoadEditing(_defaultRoadProfile);
        if (!addGizmos) {
            return;
        }
        _flag = Object.Instantiate(Assets.Load<GameObject>("GUI/RoadFlag", null));
        _flag.SetActive(false);
        _gridGizmo = Object.Instantiate(Assets.Load<GameObject>("Prefabs/GridMeshObject", null));
        _gridGizmo.SetActive(false);
        _gridGizmo.GetComponent<GridRenderer>().CreateGrid(GridGizmoSize, GridGizmoSize, 2);
        _hasGizmos = true;
        _indicator = RoadIndicator.Create();
        previousTapHandler = LevelTouchController.Instance.TapHandler;
    }

    private Vector2 LastTile {
        // Write-only; the time stamp changes only when a different tile is entered, so
        // _lastTileReachedTime is the moment the pointer arrived on the current tile.
        set {
            if (_lastTile == value) {
                return;
            }
            _lastTile = value;
            _lastTileReachedTime = Time.realtimeSinceStartup;
        }
    }

    private Vector2 LastDirection {
        get { return _lastDirection; }
        // The time stamp moves only on a real change of axis, which lets ConnectPoints tell how
        // long the current axis has been held.
        set {
            if (_lastDirection == value) {
                return;
            }
            _lastDirection = value;
            _lastDirectionChangeTime = Time.realtimeSinceStartup;
        }
    }

    private RoadController SelectedRoad {
        get { return _selectedRoad; }
        // Setting a road also moves SelectedLocation and the indicator to it; setting null leaves
        // the location as is, which RemoveRoad relies on to keep a removed tile selected.
        set {
            _selectedRoad = value;
            if (_selectedRoad != null) {
                SelectedLocation = _selectedRoad.State.PositionOnGrid;
            }
        }
    }

    private Vector2? SelectedLocation {
        get { return _selectedLocation; }
        // The indicator follows the location; a null location hides it.
        set {
            _selectedLocation = value;
            if (!_hasGizmos) {
                return;
            }
            if (value.HasValue) {
                _indicator.gameObject.SetActive(true);
                _indicator.transform.position = _levelController.Grid.GetPosition(_selectedLocation.Value);
            } else {
                _indicator.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Switching mode recolours all arrows and, with a tile selected, fixes its nature:
    /// construction hides it, while destruction shows it again if the road there has no links.
    /// </summary>
    public void SetMode(RoadManagerState mode) {
        _currentState = mode;
        SetupGizmos();
        if (_hasGizmos) {
            _indicator.SetArrowColor(AllDirections, mode == RoadManagerState.Construction ? _indicator.PlacementColor : _indicator.DemolitionColor);
        }
        if (!SelectedLocation.HasValue) {
            return;
        }
        if (mode == RoadManagerState.Construction) {
            _levelController.HideNatureObjects(SelectedLocation.Value, _defaultRoadProfile.SizeOnGrid);
        } else {
            RoadController road = SelectedRoad == null ? GetRoadCache(SelectedLocation.Value) : SelectedRoad;
            if (mode == RoadManagerState.Destruction && road.State.Neighbours == 0) {
                _levelController.ShowNatureObjects(road.State.PositionOnGrid, _defaultRoadProfile.SizeOnGrid, null);
            }
        }
    }

    /// <summary>
    /// Returns false when the tile is outside AllowedArea, when mustTapNearby is set and the tile
    /// is neither the selected one nor an orthogonal neighbour, or when no road can be fetched or
    /// laid there. On success the tile becomes the selection and is staged.
    /// </summary>
    public bool SelectRoad(Vector2 positionOnGrid, bool mustTapNearby = true) {
        if (AllowedArea != Rect.zero && !AllowedArea.Contains(positionOnGrid)) {
            return false;
        }
        bool isNearby = false;
        if (SelectedRoad != null && mustTapNearby) {
            if (!IsNeighbourhood(SelectedRoad.State.PositionOnGrid, positionOnGrid)) {
                return false;
            }
            isNearby = true;
        }
        RoadController road = FetchRoadAtPosition(positionOnGrid);
        if (road == null) {
            return false;
        }
        // Only a tap that passed the adjacency check links the old selection to the new road; a
        // far tap just moves the selection.
        if (isNearby && SelectedRoad != road) {
            SelectedRoad.State.Connect(road.State);
        }
        if (SelectedRoad != road) {
            RestartPowerRefresh();
            // The old selection is removed if it ended up with no links, so tapping an empty tile
            // in construction mode and then moving elsewhere leaves no lone road behind.
            if (SelectedRoad != null && SelectedRoad.State.Neighbours == 0) {
                RemoveRoad(SelectedRoad.State.PositionOnGrid);
            }
        }
        SelectedRoad = road;
        AddIfNecessary(SelectedRoad);
        return true;
    }

    /// <summary>
    /// Returns a staged copy if one exists, including a deleted one. Otherwise a non-road object or
    /// a static road blocks the tile and gives null. A dynamic placed road is hidden and a copy of
    /// its state is returned. An empty tile gets a new default road only in construction mode.
    /// Copies are not staged here; callers stage them.
    /// </summary>
    private RoadController FetchRoadAtPosition(Vector2 positionOnGrid) {
        if (!_defaultRoadProfile.Region.Area.Contains(positionOnGrid)) {
            return null;
        }
        RoadController road = GetRoadCache(positionOnGrid);
        if (road != null) {
            return road;
        }
        LevelObjectController levelObject = _levelController.Grid.GetLevelObjectOnGridPosition(positionOnGrid);
        RoadController existingRoad = levelObject as RoadController;
        if ((levelObject != null && existingRoad == null) || (existingRoad != null && existingRoad.IsStatic)) {
            return null;
        }
        if (existingRoad != null) {
            // The original stays on the grid but hidden, so Reset can show it again or
            // SaveAndReset can compare against it.
            existingRoad.gameObject.SetActive(false);
            road = CreateNewRoad(new RoadState(existingRoad.State));
        } else if (_currentState == RoadManagerState.Construction) {
            road = CreateNewRoad(positionOnGrid, _defaultRoadProfile);
        }
        return road;
    }

    public bool AddRoad(Vector2 positionOnGrid) {
        if (AllowedArea != Rect.zero && !AllowedArea.Contains(positionOnGrid)) {
            return false;
        }
        if (SelectedRoad == null) {
            return false;
        }
        // Dragging over the selected tile counts as success without change; any other tile is
        // joined to the selection by ConnectPoints.
        return SelectedRoad.State.PositionOnGrid == positionOnGrid || ConnectPoints(SelectedRoad.State.PositionOnGrid, positionOnGrid);
    }

    /// <summary>
    /// Activates the road, hides nature under it and stages it in _changedRoads. A road not yet
    /// cached is also parented to the level. A cached one, possibly from _deletedRoads, is first
    /// removed from both dictionaries so the Add cannot hit a duplicate key.
    /// </summary>
    private void AddIfNecessary(RoadController road) {
        road.gameObject.SetActive(true);
        _levelController.HideNatureObjects(road.State.PositionOnGrid, road.State.SizeOnGrid);
        if (GetRoadCache(road.State.PositionOnGrid) == null) {
            _changedRoads.Add(road.State.PositionOnGrid, road);
            _levelController.AddChildLevelObject(road);
        } else {
            RemoveFromCache(road.State.PositionOnGrid);
            _changedRoads.Add(road.State.PositionOnGrid, road);
        }
    }

    /// <summary>
    /// Lays roads from start toward end one tile per step, linking each to the previous selection
    /// and moving the selection along. It stops with false at the first tile FetchRoadAtPosition
    /// refuses; tiles laid before that stay staged and selected, and the power refresh is not
    /// restarted.
    /// </summary>
    private bool ConnectPoints(Vector2 start, Vector2 end) {
        Vector2 delta = end - start;
        // When the current axis has been held over 0.05 s and the drag strays from it by at most
        // one tile, delta is scaled by LastDirection, keeping only the component on that axis.
        if (_lastDirectionChangeTime < Time.realtimeSinceStartup - ThresholdEnterTime) {
            if ((delta - NanoUtils.Utility.GetMultiplied(delta, LastDirection)).magnitude <= 1f) {
                delta.Scale(LastDirection);
            }
        }
        int deltaX = (int)Mathf.Abs(delta.x);
        int deltaY = (int)Mathf.Abs(delta.y);
        int signX = (int)Mathf.Sign(delta.x);
        int signY = (int)Mathf.Sign(delta.y);
        int steps;
        // Short drags follow both axes, long ones only the larger axis. Delta (1,1): sum 2, so 2
        // steps, up then right. Delta (3,1): sum 4, so 3 steps, all to the right, and the one-tile
        // offset on y is dropped. Delta (2,3): 3 steps, all up.
        if (deltaX + deltaY > 2) {
            steps = deltaX > deltaY ? deltaX : deltaY;
        } else {
            steps = deltaX + deltaY;
        }
        // Stores only the axis, as (1,0) or (0,1), not the sign, so Scale keeps the matching
        // component whatever its direction.
        LastDirection = deltaX > deltaY ? new Vector2(Mathf.Abs(signX), 0f) : new Vector2(0f, Mathf.Abs(signY));
        Vector2 current = start;
        for (int step = 0; step < steps; step++) {
            // With equal deltas, as in (1,1), the vertical steps come first, since step >= deltaY
            // picks horizontal only after them.
            bool moveHorizontally = deltaX > deltaY ? step < deltaX : step >= deltaY;
            Vector2 offset = moveHorizontally ? signX * Vector2.right : signY * Vector2.up;
            // Each step is snapped again so a fractional delta still lands on tile corners.
            RoadController road = FetchRoadAtPosition(SnapToGrid(current + offset));
            if (road == null) {
                return false;
            }
            current = road.State.PositionOnGrid;
            AddIfNecessary(road);
            SelectedRoad.State.Connect(road.State);
            SelectedRoad = road;
        }
        RestartPowerRefresh();
        return true;
    }

    /// <summary>
    /// A tile already removed only reports whether it is the current selection. Otherwise, with
    /// mustTapNearby, the tile must be the selected one or an orthogonal neighbour before
    /// RemoveRoad runs.
    /// </summary>
    private bool SelectForRemoval(Vector2 positionOnGrid, bool mustTapNearby = true) {
        if (SelectedLocation.HasValue && _deletedRoads.ContainsKey(positionOnGrid)) {
            return positionOnGrid == SelectedLocation.Value;
        }
        if (SelectedLocation.HasValue && mustTapNearby) {
            if (!IsNeighbourhood(SelectedLocation.Value, positionOnGrid)) {
                return false;
            }
        }
        return RemoveRoad(positionOnGrid);
    }

    /// <summary>
    /// Unpowers and unlinks the road, stages it in _deletedRoads, shows nature under it and leaves
    /// its location selected with no selected road. A tile already removed returns true only if it
    /// is the selected one, so repeated drag input over it does nothing.
    /// </summary>
    private bool RemoveRoad(Vector2 positionOnGrid) {
        if (_deletedRoads.ContainsKey(positionOnGrid)) {
            return SelectedLocation.HasValue && positionOnGrid == SelectedLocation.Value;
        }
        RoadController road = FetchRoadAtPosition(positionOnGrid);
        if (road == null) {
            return false;
        }
        road.State.IsPowered = false;
        for (int i = 0; i < AdjacencyList.Count; i++) {
            // FetchRoadAtPosition inside this can build a copy for a neighbour, even on an empty
            // tile in construction mode; DisconnectIfExists stages such a copy as deleted once it
            // is left with no links.
            DisconnectIfExists(positionOnGrid + AdjacencyList[i], road);
        }
        if (GetRoadCache(positionOnGrid) != null) {
            RemoveFromCache(positionOnGrid);
        } else {
            // A road not yet cached is a fresh copy, so it is parented to the level before it is
            // staged.
            _levelController.AddChildLevelObject(road);
        }
        _deletedRoads.Add(positionOnGrid, road);
        _levelController.ShowNatureObjects(positionOnGrid, _defaultRoadProfile.SizeOnGrid, null);
        for (int x = -1; x <= 1; x++) {
            for (int y = -1; y <= 1; y++) {
                if (x == 0 && y == 0) {
                    continue;
                }
                Vector2 neighbourPosition = positionOnGrid + new Vector2(x, y);
                RoadController neighbour;
                // Each of the eight surrounding tiles whose staged road still has links gets its
                // nature hidden again after the show call on the removed tile.
                if (_changedRoads.TryGetValue(neighbourPosition, out neighbour) && neighbour.State.Neighbours > 0) {
                    _levelController.HideNatureObjects(neighbourPosition, _defaultRoadProfile.SizeOnGrid);
                }
            }
        }
        road.gameObject.SetActive(false);
        // Clearing the link mask after the four disconnects also makes SetMode treat this tile as
        // unconnected when it checks the selection.
        road.State.Neighbours = 0;
        SelectedLocation = positionOnGrid;
        SelectedRoad = null;
        RestartPowerRefresh();
        return true;
    }

    /// <summary>
    /// Unlinks the neighbour at position from main. If the neighbour has no links left, it is moved
    /// to _deletedRoads and hidden. If it still has links and was not cached, it is staged as
    /// changed and parented to the level, since its link mask now differs from the placed road's.
    /// </summary>
    private void DisconnectIfExists(Vector2 position, RoadController main) {
        RoadController road = FetchRoadAtPosition(position);
        if (road == null) {
            return;
        }
        road.State.Disconnect(main.State);
        bool isCached = GetRoadCache(position) != null;
        if (road.State.Neighbours == 0) {
            if (isCached) {
                RemoveFromCache(position);
            } else {
                _levelController.AddChildLevelObject(road);
            }
            _deletedRoads.Add(position, road);
            road.gameObject.SetActive(false);
        } else if (!isCached) {
            _changedRoads.Add(position, road);
            _levelController.AddChildLevelObject(road);
        }
    }

    /// <summary>
    /// Only one refresh runs at a time: the previous coroutine is stopped before the new one
    /// starts, so edits made in quick succession restart the walk from scratch.
    /// </summary>
    private void RestartPowerRefresh() {
        if (_roadRefreshEnumerator != null) {
            NanoScheduler.Instance.StopCoroutine(_roadRefreshEnumerator);
        }
        _roadRefreshEnumerator = RefreshPower();
        NanoScheduler.Instance.StartCoroutine(_roadRefreshEnumerator);
    }

    /// <summary>
    /// Runs over several frames. Frame one clears the power flag of every dynamic placed road;
    /// static roads keep theirs. Next, staged changed copies are cleared and the walk starts at the
    /// source road. Finally each dynamic building is rechecked against its surrounding roads.
    /// </summary>
    private IEnumerator RefreshPower() {
        int indexYield = 0;
        foreach (LevelObjectController levelObject in _levelController.Grid.GetAllLevelObjects().Values) {
            if (levelObject is RoadController && !levelObject.IsStatic) {
                levelObject.State.IsPowered = false;
            }
        }
        yield return null;
        foreach (RoadController changedRoad in _changedRoads.Values) {
            changedRoad.State.IsPowered = false;
        }
        // TryFetchRoad prefers staged copies, so while editing the copies rather than the hidden
        // originals carry the power flag.
        RoadController firstRoad = TryFetchRoad(SourceRoadPosition);
        firstRoad.State.IsPowered = true;
        LinkedList<RoadController> queue = new LinkedList<RoadController>();
        queue.AddLast(firstRoad);
        while (queue.Count > 0) {
            RoadController current = queue.First.Value;
            queue.RemoveFirst();
            foreach (Vector2 neighbour in AdjacencyList) {
                Vector2 position = current.State.PositionOnGrid + neighbour;
                // Removed tiles are skipped even though TryFetchRoad would still return their
                // staged copy.
                if (_deletedRoads.ContainsKey(position)) {
                    continue;
                }
                RoadController road = TryFetchRoad(position);
                // A road is entered only once, since it is flagged before being queued, and only
                // through a link both sides agree on via IsLinkedWith.
                if (road == null || road.State.IsPowered || !road.IsLinkedWith(current)) {
                    continue;
                }
                // New roads go to the front of the list, so the order is depth-first; the set of
                // roads reached is the same as for a queue.
                queue.AddFirst(road);
                road.State.IsPowered = true;
                indexYield++;
                // Yields after every eighth road powered to spread a large network over several
                // frames.
                if (indexYield % 8 == 0) {
                    yield return null;
                }
            }
        }
        foreach (LevelObjectController loc in _levelController.Grid.GetAllLevelObjects().Values) {
            BuildingController bc = loc as BuildingController;
            // A building whose power state flips costs one frame; unchanged buildings are handled
            // in the same frame.
            if (bc != null && !loc.IsStatic && RefreshPowerForBuilding(bc)) {
                yield return null;
            }
        }
    }

    /// <summary>
    /// A building counts as powered if its profile says so or a powered road touches one of its
    /// sides. Corners are not checked. A building at (4,6) of size (2,3) tests (4,5), (5,5), (4,9)
    /// and (5,9), then (3,6..8) and (6,6..8). Returns true only when the power flag changed.
    /// </summary>
    private bool RefreshPowerForBuilding(BuildingController building) {
        BuildingState state = building.State;
        bool isPowered = state.Profile.IsAlwaysPowered;
        if (!isPowered) {
            for (int x = 0; x < state.SizeOnGrid.x; x++) {
                RoadController road = TryFetchRoad(new Vector2(state.PositionOnGrid.x + x, state.PositionOnGrid.y - 1f));
                if (road != null && road.State.IsPowered) {
                    isPowered = true;
                    break;
                }
                road = TryFetchRoad(new Vector2(state.PositionOnGrid.x + x, state.PositionOnGrid.y + state.SizeOnGrid.y));
                if (road != null && road.State.IsPowered) {
                    isPowered = true;
                    break;
                }
            }
        }
        if (!isPowered) {
            for (int y = 0; y < state.SizeOnGrid.y; y++) {
                RoadController road = TryFetchRoad(new Vector2(state.PositionOnGrid.x - 1f, state.PositionOnGrid.y + y));
                if (road != null && road.State.IsPowered) {
                    isPowered = true;
                    break;
                }
                road = TryFetchRoad(new Vector2(state.PositionOnGrid.x + state.SizeOnGrid.x, state.PositionOnGrid.y + y));
                if (road != null && road.State.IsPowered) {
                    isPowered = true;
                    break;
                }
            }
        }
        bool wasPowered = state.IsPowered;
        state.IsPowered = isPowered;
        PowerBillboard billboard = building.GetBillboard<PowerBillboard>();
        // A powered building closes its warning billboard. An unpowered one gets a new billboard
        // if it has none or the old one is closing, or has a hidden one shown again.
        if (state.IsPowered && billboard != null) {
            if (!billboard.IsClosing) {
                billboard.Close();
            }
        } else if (!state.IsPowered && (billboard == null || billboard.IsClosing)) {
            billboard = PowerBillboard.Create(building);
            MenuManager.Instance.BillboardManager.AddBillboardMenu(billboard, 0f);
            billboard.gameObject.SetActive(true);
        } else if (!state.IsPowered && billboard != null && !billboard.gameObject.activeSelf) {
            billboard.gameObject.SetActive(true);
        }
        return wasPowered != state.IsPowered;
    }

    /// <summary>
    /// Looks up without creating anything: a staged copy first, deleted ones included, then a road
    /// on the grid; any other object gives null.
    /// </summary>
    private RoadController TryFetchRoad(Vector2 position) {
        return GetRoadCache(position) ?? _levelController.Grid.GetLevelObjectOnGridPosition(position) as RoadController;
    }

    private RoadController GetRoadCache(Vector2 position) {
        RoadController road;
        // _changedRoads is checked first, though the two dictionaries are kept free of shared
        // keys.
        if (_changedRoads.TryGetValue(position, out road) || _deletedRoads.TryGetValue(position, out road)) {
            return road;
        }
        return null;
    }

    private void RemoveFromCache(Vector2 position) {
        if (_changedRoads.ContainsKey(position)) {
            _changedRoads.Remove(position);
        }
        if (_deletedRoads.ContainsKey(position)) {
            _deletedRoads.Remove(position);
        }
    }

    /// <summary>
    /// A road is legal when its profile's region holds its position and the grid there is empty or
    /// holds only roads.
    /// </summary>
    private bool IsLegal(RoadController road) {
        return road.Profile.Region.Area.Contains(road.State.PositionOnGrid) && _levelController.Grid.IsGridPositionEmptyOrObjectType(typeof(RoadController), road.State.PositionOnGrid, road.State.SizeOnGrid);
    }

    /// <summary>
    /// Every staged road, changed or deleted, must be legal; the first failure ends the check, and
    /// empty staging counts as valid.
    /// </summary>
    public bool IsValid() {
        bool isValid = true;
        foreach (KeyValuePair<Vector2, RoadController> changed in _changedRoads) {
            isValid &= IsLegal(changed.Value);
            if (!isValid) {
                break;
            }
        }
        foreach (KeyValuePair<Vector2, RoadController> deleted in _deletedRoads) {
            isValid &= IsLegal(deleted.Value);
            if (!isValid) {
                break;
            }
        }
        return isValid;
    }

    /// <summary>
    /// Collects the renderers of every road under the level and combines them for static batching
    /// with the level object as root.
    /// </summary>
    public void BatchRoads() {
        List<GameObject> renderObjects = new List<GameObject>();
        foreach (RoadController road in _levelController.GetComponentsInChildren<RoadController>()) {
            foreach (Renderer roadRenderer in road.gameObject.GetComponentsInChildren<Renderer>()) {
                renderObjects.Add(roadRenderer.gameObject);
            }
        }
        Debug.Log("RoadManager: found " + renderObjects.Count + " roads, batching...");
        StaticBatchingUtility.Combine(renderObjects.ToArray(), _levelController.gameObject);
    }

    /// <summary>
    /// Floors each coordinate to a multiple of the road size. With size (1,1), (3.7,-0.2) gives
    /// (3,-1); with size (2,2), (5.3,3.9) gives (4,2).
    /// </summary>
    private Vector2 SnapToGrid(Vector2 positionOnGrid) {
        float x = (float)System.Math.Floor(positionOnGrid.x / _defaultRoadProfile.SizeOnGrid.x) * _defaultRoadProfile.SizeOnGrid.x;
        float y = (float)System.Math.Floor(positionOnGrid.y / _defaultRoadProfile.SizeOnGrid.y) * _defaultRoadProfile.SizeOnGrid.y;
        return new Vector2(x, y);
    }

    /// <summary>
    /// True when the distance is at most 1.01: the same tile (distance 0) or one of four orthogonal
    /// neighbours; a diagonal tile at about 1.414 is not.
    /// </summary>
    private static bool IsNeighbourhood(Vector2 position1, Vector2 position2) {
        return Mathf.Abs((position2 - position1).magnitude) - 1f < 0.01f;
    }

    /// <summary>
    /// New state with the profile's id and the given position; the level controller builds the
    /// object, and the cast gives null if it is not a road.
    /// </summary>
    private RoadController CreateNewRoad(Vector2 positionOnGrid, RoadProfile profile) {
        RoadState state = new RoadState(profile.ProfileId) { PositionOnGrid = positionOnGrid };
        return CreateNewRoad(state);
    }

    private RoadController CreateNewRoad(RoadState state) {
        return _levelController.CreateLevelObject(state) as RoadController;
    }

    /// <summary>
    /// Sets nature visibility at each staged tile from what is on the grid: a placed road there
    /// hides nature, an empty tile shows it. Callers run this before clearing the dictionaries.
    /// </summary>
    private void RefreshNature() {
        foreach (KeyValuePair<Vector2, RoadController> changed in _changedRoads) {
            RoadController existing = _levelController.Grid.GetLevelObjectOnGridPosition(changed.Key) as RoadController;
            if (existing == null) {
                _levelController.ShowNatureObjects(changed.Key, changed.Value.State.SizeOnGrid, null);
            } else {
                _levelController.HideNatureObjects(changed.Key, changed.Value.State.SizeOnGrid);
            }
        }
        foreach (KeyValuePair<Vector2, RoadController> deleted in _deletedRoads) {
            RoadController existing = _levelController.Grid.GetLevelObjectOnGridPosition(deleted.Key) as RoadController;
            if (existing != null) {
                _levelController.HideNatureObjects(deleted.Key, deleted.Value.State.SizeOnGrid);
            } else {
                _levelController.ShowNatureObjects(deleted.Key, deleted.Value.State.SizeOnGrid, null);
            }
        }
    }

    /// <summary>
    /// Reads the first touch, or the mouse when there is none, instead of the event's position.
    /// Construction selects with no adjacency check; destruction removes with none, except on the
    /// source tile.
    /// </summary>
    public void OnTap(PointerEventData data) {
        switch (_currentState) {
            case RoadManagerState.Construction: {
                Vector2 position = SnapToGrid(_levelController.Grid.ScreenToGridPosition(Input.touchCount > 0 ? Input.GetTouch(0).position : new Vector2(Input.mousePosition.x, Input.mousePosition.y)));
                SelectRoad(position, false);
                SetupGizmos();
                break;
            }
            case RoadManagerState.Destruction: {
                Vector2 position = SnapToGrid(_levelController.Grid.ScreenToGridPosition(Input.touchCount > 0 ? Input.GetTouch(0).position : new Vector2(Input.mousePosition.x, Input.mousePosition.y)));
                if (position != SourceRoadPosition) {
                    SelectForRemoval(position, false);
                    SetupGizmos();
                }
                break;
            }
        }
    }

    /// <summary>
    /// Handles a long tap exactly like a single tap in both modes.
    /// </summary>
    public void OnLongTap() {
        switch (_currentState) {
            case RoadManagerState.Construction: {
                Vector2 position = SnapToGrid(_levelController.Grid.ScreenToGridPosition(Input.touchCount > 0 ? Input.GetTouch(0).position : new Vector2(Input.mousePosition.x, Input.mousePosition.y)));
                SelectRoad(position, false);
                SetupGizmos();
                break;
            }
            case RoadManagerState.Destruction: {
                Vector2 position = SnapToGrid(_levelController.Grid.ScreenToGridPosition(Input.touchCount > 0 ? Input.GetTouch(0).position : new Vector2(Input.mousePosition.x, Input.mousePosition.y)));
                if (position != SourceRoadPosition) {
                    SelectForRemoval(position, false);
                    SetupGizmos();
                }
                break;
            }
        }
    }

    /// <summary>
    /// Only when the first action succeeds does the stroke take over from the camera:
    /// _blockCameraMove lets OnDrag and OnHold keep editing, and the edit billboard is hidden while
    /// drawing.
    /// </summary>
    public void OnPointerDown(PointerEventData data) {
        if (!ProcessAction(data.position, true)) { return; }
        _blockCameraMove = true;
        if (_editBillboard != null) { _editBillboard.SetHidden(true); }
    }

    public void OnDrag(PointerEventData data) {
        if (!_blockCameraMove) {
            return;
        }
        // The drag is marked as used before editing.
        data.Use();
        // A failed step, such as leaving the region or hitting a blocked tile, passes the
        // pointer's level position to the camera controller as its hold point.
        if (!ProcessAction(data.position, false)) {
            _cc.levelHoldPoint = _levelController.Grid.ScreenToLevelPosition(data.position);
        }
    }

    public void OnPointerUp(PointerEventData data) {
        _blockCameraMove = false;
        if (_hasGizmos) { _indicator.gameObject.SetActive(_selectedLocation.HasValue); }
        // Both time stamps go back to float.MaxValue so the next stroke starts with no remembered
        // direction and no break timer.
        _lastDirectionChangeTime = float.MaxValue;
        _lastTileReachedTime = float.MaxValue;
        if (_editBillboard != null) { _editBillboard.SetHidden(false); }
    }

    /// <summary>
    /// Repeats the current action at a held pointer position, which lets a stroke continue while
    /// the pointer rests.
    /// </summary>
    public void OnHold(Vector2 position) {
        if (!_blockCameraMove) {
            return;
        }
        if (!ProcessAction(position, false)) {
            _cc.levelHoldPoint = _levelController.Grid.ScreenToLevelPosition(position);
        }
    }

    /// <summary>
    /// Snaps the screen position to a tile and runs the mode's action there. The first move of a
    /// stroke selects with the adjacency check; later moves extend or remove directly. Returns
    /// false outside the road region, on the source tile in destruction mode, or when the action
    /// fails.
    /// </summary>
    private bool ProcessAction(Vector3 screenPosition, bool isFirstMove = false) {
        Vector2 positionOnGrid = SnapToGrid(_levelController.Grid.ScreenToGridPosition(screenPosition));
        if (!_defaultRoadProfile.Region.Area.Contains(positionOnGrid)) {
            return false;
        }
        LastTile = positionOnGrid;
        // Resting on a tile breaks the direction lock: a tile entered at 1.00 s and still held at
        // 1.25 s passes 1.00 < 1.05, so the direction time is cleared.
        if (_lastTileReachedTime < Time.realtimeSinceStartup - ThresholdBreakTime) {
            _lastDirectionChangeTime = float.MaxValue;
        }
        switch (_currentState) {
            case RoadManagerState.Construction: {
                bool result = isFirstMove ? SelectRoad(positionOnGrid, true) : AddRoad(positionOnGrid);
                SetupGizmos();
                return result;
            }
            case RoadManagerState.Destruction: {
                if (positionOnGrid == SourceRoadPosition) {
                    return false;
                }
                bool result = isFirstMove ? SelectForRemoval(positionOnGrid, true) : RemoveRoad(positionOnGrid);
                SetupGizmos();
                return result;
            }
            default:
                return false;
        }
    }

    /// <summary>
    /// With no selection the flag and grid are hidden. Otherwise the arrows are refreshed, the flag
    /// and grid move to the tile and the billboard follows. The small y offsets of 0.02 and 0.01
    /// lift them above the ground.
    /// </summary>
    private void SetupGizmos() {
        if (!_hasGizmos) {
            return;
        }
        if (!SelectedLocation.HasValue) {
            _flag.SetActive(false);
            _gridGizmo.SetActive(false);
            return;
        }
        RefreshIndicator();
        _flag.SetActive(true);
        _flag.transform.position = _levelController.Grid.GetPosition(SelectedLocation.Value) + new Vector3(1f, 0.02f, 1f);
        _gridGizmo.SetActive(true);
        _gridGizmo.transform.position = _levelController.Grid.GetPosition(SelectedLocation.Value) + new Vector3(-10f, 0.01f, -10f);
        // The billboard is made once per session. While the tutorial is unlocked it points at the
        // first unpowered building. Without either unlock it stays null and no billboard is
        // shown.
        if (!_editBillboard) {
            if (GameState.Instance.PlayerState.IsUnlocked(Feature.RoadConstruction)) {
                _editBillboard = RoadEditBillboard.Create(SelectedLocation.Value);
            } else if (GameState.Instance.PlayerState.IsUnlocked(Feature.RoadConstructionTutorial)) {
                List<BuildingState> buildings = GameState.Instance.LevelState.GetAllLevelObjectsWithType<BuildingState>();
                foreach (BuildingState building in buildings) {
                    if (!building.IsPowered) {
                        _editBillboard = RoadEditTutorialBillboard.Create(SelectedLocation.Value, building);
                        break;
                    }
                }
                if (!_editBillboard) {
                    _editBillboard = RoadEditBillboard.Create(SelectedLocation.Value);
                }
            }
            if (!_editBillboard) {
                return;
            }
            // Accept and cancel are subscribed once, when the billboard is made, so they are not
            // added again on later calls.
            _editBillboard.ConstructionAccepted += AcceptAndExit;
            _editBillboard.ConstructionCanceled += CancelAndExit;
            MenuManager.Instance.BillboardManager.AddBillboardMenu(_editBillboard, 0f);
            _editBillboard.gameObject.SetActive(true);
        }
        // Runs on every call so the billboard follows the selected tile.
        _editBillboard.CurrentPosition = _levelController.Grid.GetPosition(SelectedLocation.Value);
    }

    /// <summary>
    /// Builds an arrow mask around the selected tile. Construction shows arrows toward tiles where
    /// the road can be extended; destruction shows arrows toward neighbouring roads that can still
    /// be removed. Every other arrow is hidden.
    /// </summary>
    private void RefreshIndicator() {
        switch (_currentState) {
            case RoadManagerState.Construction:
                _indicator.gameObject.SetActive(_selectedLocation.HasValue);
                if (_selectedLocation.HasValue) {
                    byte freeDirections = 0;
                    freeDirections |= LocationIsEmpty(_selectedLocation.Value + new Vector2(0f, 1f), LevelObjectState.Direction.UP);
                    freeDirections |= LocationIsEmpty(_selectedLocation.Value + new Vector2(1f, 0f), LevelObjectState.Direction.RIGHT);
                    freeDirections |= LocationIsEmpty(_selectedLocation.Value + new Vector2(0f, -1f), LevelObjectState.Direction.DOWN);
                    freeDirections |= LocationIsEmpty(_selectedLocation.Value + new Vector2(-1f, 0f), LevelObjectState.Direction.LEFT);
                    _indicator.SetArrowVisibility(freeDirections, true);
                    _indicator.SetArrowVisibility((byte)(AllDirections - freeDirections), false);
                }
                break;
            case RoadManagerState.Destruction:
                _indicator.gameObject.SetActive(_selectedLocation.HasValue);
                if (_selectedLocation.HasValue) {
                    byte roadDirections = 0;
                    roadDirections |= LocationIsRoad(_selectedLocation.Value + new Vector2(0f, 1f), LevelObjectState.Direction.UP);
                    roadDirections |= LocationIsRoad(_selectedLocation.Value + new Vector2(1f, 0f), LevelObjectState.Direction.RIGHT);
                    roadDirections |= LocationIsRoad(_selectedLocation.Value + new Vector2(0f, -1f), LevelObjectState.Direction.DOWN);
                    roadDirections |= LocationIsRoad(_selectedLocation.Value + new Vector2(-1f, 0f), LevelObjectState.Direction.LEFT);
                    _indicator.SetArrowVisibility(roadDirections, true);
                    _indicator.SetArrowVisibility((byte)(AllDirections - roadDirections), false);
                }
                break;
        }
    }

    /// <summary>
    /// Returns the direction bit when the neighbour tile is inside the region and either empty with
    /// no staged copy, or holds a road, staged copy first, that has no link back toward the
    /// selected tile. A building, or a road already linked back, gives 0.
    /// </summary>
    private byte LocationIsEmpty(Vector2 position, LevelObjectState.Direction direction) {
        if (!_defaultRoadProfile.Region.Area.Contains(position)) {
            return 0;
        }
        RoadController cachedRoad = GetRoadCache(position);
        if (_levelController.Grid.IsGridPositionEmpty(position, _defaultRoadProfile.SizeOnGrid) && cachedRoad == null) {
            return (byte)direction;
        }
        if (cachedRoad != null && !cachedRoad.State.HasNeighbour(RoadState.OppositeDirection(direction))) {
            return (byte)direction;
        }
        RoadController gridRoad = _levelController.Grid.GetLevelObjectOnGridPosition(position) as RoadController;
        if (cachedRoad == null && gridRoad != null && !gridRoad.State.HasNeighbour(RoadState.OppositeDirection(direction))) {
            return (byte)direction;
        }
        return 0;
    }

    /// <summary>
    /// Returns the direction bit for any road, staged or placed, inside the region, unless it is
    /// already staged for removal or is the source road.
    /// </summary>
    private byte LocationIsRoad(Vector2 position, LevelObjectState.Direction direction) {
        if (!_defaultRoadProfile.Region.Area.Contains(position)) {
            return 0;
        }
        if (_deletedRoads.ContainsKey(position)) {
            return 0;
        }
        if (position == SourceRoadPosition) {
            return 0;
        }
        RoadController road = GetRoadCache(position) ?? _levelController.Grid.GetLevelObjectOnGridPosition(position) as RoadController;
        if (road != null) {
            return (byte)direction;
        }
        return 0;
    }

    /// <summary>
    /// Reverts every pending edit, gives the tap handler back only if this manager still owns it,
    /// ends the level's editing mode, and tears down the gizmos and the billboard.
    /// </summary>
    public void Exit() {
        // After SaveAndReset the dictionaries are already empty, so this Reset only shows nature
        // and refreshes the power grid.
        Reset();
        if (LevelTouchController.Instance.TapHandler == this) {
            LevelTouchController.Instance.TapHandler = previousTapHandler;
        }
        _levelController.ExitEditingMode();
        if (!_hasGizmos) {
            return;
        }
        Object.Destroy(_flag);
        Object.Destroy(_gridGizmo);
        Object.Destroy(_indicator.gameObject);
        if (_editBillboard != null) {
            _editBillboard.Close();
        }
    }

    /// <summary>
    /// Reverts staged edits, destroys any gizmo still present, raises ExitHandler and stops the
    /// power coroutine. Unlike Exit, it leaves the tap handler, the level's editing mode and the
    /// edit billboard as they are.
    /// </summary>
    public void OnExit() {
        Reset();
        if (_hasGizmos) {
            if (_flag != null) {
                Object.Destroy(_flag);
            }
            if (_gridGizmo != null) {
                Object.Destroy(_gridGizmo);
            }
            if (_indicator != null) {
                Object.Destroy(_indicator.gameObject);
            }
        }
        if (ExitHandler != null) {
            ExitHandler();
        }
        if (_roadRefreshEnumerator != null) {
            NanoScheduler.Instance.StopCoroutine(_roadRefreshEnumerator);
        }
    }

    /// <summary>
    /// Invalid edits are not saved; Exit's Reset then discards them.
    /// </summary>
    public void AcceptAndExit() {
        if (IsValid()) {
            SaveAndReset();
        }
        Exit();
    }

    /// <summary>
    /// The first cancel with edits only reverts them and keeps the editor open; a cancel with
    /// nothing to revert exits.
    /// </summary>
    public void CancelAndExit() {
        if (!Reset()) {
            Exit();
        }
    }

    public bool Reset() {
        // A single changed entry, which merely selecting a tile produces, does not count as a
        // change.
        bool hadChanges = _changedRoads.Count > 1 || _deletedRoads.Count > 0;
        // Each copy is taken off the level; its hidden original is shown again, or nature returns
        // where there was none.
        foreach (KeyValuePair<Vector2, RoadController> changed in _changedRoads) {
            RoadController existing = _levelController.Grid.GetLevelObjectOnGridPosition(changed.Key) as RoadController;
            if (existing != null) {
                existing.gameObject.SetActive(true);
            } else {
                _levelController.ShowNatureObjects(changed.Key, changed.Value.State.SizeOnGrid, null);
            }
            _levelController.RemoveChildObject(changed.Value);
        }
        foreach (KeyValuePair<Vector2, RoadController> deleted in _deletedRoads) {
            RoadController existing = _levelController.Grid.GetLevelObjectOnGridPosition(deleted.Key) as RoadController;
            if (existing != null) {
                existing.gameObject.SetActive(true);
            }
            _levelController.RemoveChildObject(deleted.Value);
        }
        RefreshNature();
        _changedRoads.Clear();
        _deletedRoads.Clear();
        // Runs after the dictionaries are cleared, so the level rebuilds power from the placed
        // roads alone.
        _levelController.RefreshPowerGrid(true, true);
        return hadChanges;
    }

    /// <summary>
    /// Copies the placed road's ObjectId onto each staged state. A changed copy with the same links
    /// as its original is dropped, and one left with no links is treated as a removal. Removals of
    /// tiles never placed are dropped. The rest go to StateManager.ChangeRoads, after which the
    /// scene objects are swapped and the level is recomputed.
    /// </summary>
    public void SaveAndReset() {
        List<RoadState> changedStates = new List<RoadState>();
        List<RoadController> changedControllers = new List<RoadController>();
        foreach (KeyValuePair<Vector2, RoadController> changed in _changedRoads) {
            RoadController existing = _levelController.Grid.GetLevelObjectOnGridPosition(changed.Key) as RoadController;
            if (existing != null) {
                changed.Value.State.ObjectId = existing.State.ObjectId;
                if (existing.State.Neighbours == changed.Value.State.Neighbours) {
                    existing.gameObject.SetActive(true);
                    _levelController.RemoveChildObject(changed.Value);
                    continue;
                }
            }
            // Adding to _deletedRoads here is allowed since the loop iterates _changedRoads, and
            // the ContainsKey check avoids a duplicate key.
            if (changed.Value.State.Neighbours == 0) {
                if (!_deletedRoads.ContainsKey(changed.Key)) {
                    _deletedRoads.Add(changed.Key, changed.Value);
                }
                continue;
            }
            changedControllers.Add(changed.Value);
            changedStates.Add(changed.Value.State);
        }
        List<RoadState> deletedStates = new List<RoadState>();
        List<RoadController> deletedControllers = new List<RoadController>();
        foreach (KeyValuePair<Vector2, RoadController> deleted in _deletedRoads) {
            _levelController.RemoveChildObject(deleted.Value);
            RoadController existing = _levelController.Grid.GetLevelObjectOnGridPosition(deleted.Key) as RoadController;
            // A removed copy with no placed road under it was never saved, so it is only taken off
            // the level.
            if (existing == null) {
                continue;
            }
            deleted.Value.State.ObjectId = existing.State.ObjectId;
            deletedControllers.Add(deleted.Value);
            deletedStates.Add(deleted.Value.State);
        }
        if (deletedStates.Count > 0 || changedStates.Count > 0) {
            StateManager.Instance.ChangeRoads(changedStates, deletedStates);
            SoundManager.Instance.PlaySoundEffect("mycity_place_road", false, 0f, false);
        }
        foreach (RoadController road in changedControllers) {
            LevelObjectController levelObject = _levelController.Grid.GetLevelObjectOnGridPosition(road.State.PositionOnGrid);
            RoadController existing = levelObject as RoadController;
            // Where a road is already placed, the original is shown and the copy taken off the
            // level. On an empty tile the copy becomes the placed object in level and grid. A tile
            // held by another kind of object gets neither.
            if (existing != null) {
                existing.gameObject.SetActive(true);
                _levelController.RemoveChildObject(road);
            } else if (levelObject == null) {
                _levelController.AddLevelObjectToLevel(road);
                _levelController.Grid.AddLevelObject(road);
            }
            road.ShowPlacementDust();
        }
        foreach (RoadController road in deletedControllers) {
            LevelObjectController levelObject = _levelController.Grid.GetLevelObjectOnGridPosition(road.State.PositionOnGrid);
            RoadController existing = levelObject as RoadController;
            if (existing != null) {
                _levelController.RemoveLevelObjectFromLevel(existing);
                _levelController.Grid.RemoveLevelObject(existing);
            }
        }
        // Other systems are told the road network changed before nature and power are recomputed.
        EventData eventData = EventData.Create(GameEvent.RoadsChangedTraffic, null);
        EventManager.Instance.CallEvent(eventData);
        // Must run before the dictionaries are cleared, since it walks them.
        RefreshNature();
        _deletedRoads.Clear();
        _changedRoads.Clear();
        _levelController.RefreshPowerGrid(true, true);
        StateManager.Instance.RecalculateResidents();
        StateManager.Instance.RecalculateTouristLimit();
        GuideManager.Instance.StartFeatureTutorial(Feature.RoadConstruction, "_Completed", null);
    }
}
