/*
 * Builds and runs the level's placed objects on a LevelGrid. Initialize fills the grid with trees
 * and ponds, recreates the saved level objects, adds objects for every extension not yet unlocked,
 * and then notifies listeners. Adding or removing an object parents it under this component,
 * places it from its grid cell, and hides or restores the nature objects around it. Power spreads
 * from the source road across linked roads, then the other objects refresh their power and push
 * zoning changes to nearby buildings. Edit mode switches the edit camera, billboards and day-night
 * edit flag, draws a generated border mesh and raises OnEditModeToggled.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using NanoUtils;

/// <summary>
/// Owns level objects, responsible for placing them on grid 
/// </summary>
public class LevelController : MonoBehaviour
{
	/// <summary>
	/// Raised once at the end of Initialize, after objects, extensions and traffic are loaded.
	/// </summary>
	public delegate void LevelLoaded();
	public event LevelLoaded OnLevelLoaded;

	public delegate void EditModeToggled(bool isOn);
	/// <summary>
	/// Static, so listeners hear every controller; raised with true by both edit entry points and
	/// with false by ExitEditingMode.
	/// </summary>
	public static event EditModeToggled OnEditModeToggled;



	/// <summary>
	/// Created lazily by the first ShowBorders call, then reused; RemoveBorders only deactivates
	/// it.
	/// </summary>
	private GameObject _borderObject;

	/// <summary>
	/// Looked up through GameController on every access rather than stored here.
	/// </summary>
	public static LevelController Instance
	{
		get { return GameController.Instance.LevelController; }
	}

	public GameState GameState;
	public LevelGrid Grid; // grid to place tiles with LevelObjects
	public bool AutoPowering;

	/// <summary>
	/// Converts grid units to world metres in ShowBorders and GetCameraPivotBounds, e.g. grid x 10
	/// becomes 20 m.
	/// </summary>
	private readonly Vector2 _tileSize = new Vector2(2f, 2f); //tile size in meters
	private readonly Vector2 _natureGridSize = new Vector2(60f, 69f); //grid rest size in meters
	public bool EditModeActive { get; private set; }

	/// <summary>
	/// Base camera pivot area in metres (x -30 to 40, y -15 to 134); GetCameraPivotBounds can only
	/// widen its xMax.
	/// </summary>
	private readonly Rect _basePivotBounds = new Rect(-30f, -15f, 70f, 149f);

	#region LC LoadLevel functions
	public static LevelController Create(Transform transform)
	{
		var levelController = new GameObject("Level").AddComponent<LevelController>();
		levelController.transform.SetParent(transform, false);
		// The grid is built here, so Create must run before Initialize, which calls
		// Grid.Initialize.
		levelController.Grid = new LevelGrid(levelController._tileSize, levelController._natureGridSize, Parameters.Instance.GridRectangle());

		return levelController;
	}

	/// <summary>
	/// Order matters: the nature grid is filled before LoadLevel so placed objects can hide the
	/// trees and ponds under them, and traffic data is loaded before vehicles spawn.
	/// </summary>
	public void Initialize(GameState gs)
	{
		GameState = gs;
		Grid.Initialize();
		LoadNatureGrid();
		LoadLevel();
		LoadExtensions();
		EventManager.Instance.CallEvent(EventData.Create(GameEvent.LevelSaveGamePartLoaded).Add("gameState", GameState));
		TrafficManager.Instance.Load();
        TrafficManager.Instance.SpawnVehicles();

		if (OnLevelLoaded != null)
			OnLevelLoaded();
	}

	public void Reset()
	{
		// Leaving edit mode first restores the camera, billboards and border state before the grid
		// is cleared.
		if (EditModeActive)
			ExitEditingMode();
		Grid.Reset();
	}

	private void LoadLevel()
	{
		// create each saved level object that has a profile and place it on the grid
		foreach (var state in GameState.LevelState.GetAllLevelObjects())
		{
			// States without a profile are skipped and get no object.
			if (state.Profile != null) {
				var levelObject = CreateLevelObject (state);
				// When the grid rejects the object, its freshly created GameObject is destroyed so
				// nothing stray stays in the scene.
				if (Grid.AddLevelObject (levelObject))
					AddLevelObjectToLevel (levelObject);
				else {
					RemoveChildObject (levelObject);
					Debug.LogWarningFormat ("Could not add to grid: {0} [{1}]", levelObject.Profile.Name, levelObject.State.ObjectId);
				}
			}
		}
		
		// now that all objects are loaded refresh power grid state (power off buildings that are not connected to roads)
		RefreshPowerGrid(false);
	}

	protected void LoadExtensions()
	{
		foreach(ExtensionProfile extensionState in GameProfile.Instance.GetAllProfiles<ExtensionProfile>())
		{
			// Unlocked extensions are skipped; only the remaining ones get an object, which
			// AddExtension then locks on the grid.
			if (GameState.LevelState.UnlockedExtensions.Contains(extensionState))
				continue;
			
			AddExtension((ExtensionController)LevelObjectController.CreateLevelObject(new ExtensionState(extensionState)));
		}
	}
	#endregion

	#region LC LevelObject manipulation functions
	public void AddExtension(ExtensionController extension)
	{
		// Parent and position first, then register with the grid and lock; RemoveExtension undoes
		// these steps in reverse.
		AddChildLevelObject(extension);
		Grid.Extensions.Add(extension);
		Grid.LockExtension(extension);
	}

	public void RemoveExtension(ExtensionController extension)
	{
		Grid.Extensions.Remove(extension); 
		Grid.UnlockExtension(extension);
		RemoveChildObject(extension);
	}

	public LevelObjectController CreateLevelObject(LevelObjectState state)
	{
		return LevelObjectController.CreateLevelObject(state);
	}

	public void AddChildLevelObject(LevelObjectController levelObject)
	{
		levelObject.name = levelObject.GetHierarchyName();
		AddChildObject(levelObject);
		// World position comes from the object's grid cell through Grid.GetPosition.
		SetObjectPosition(levelObject, Grid.GetPosition(levelObject.State.PositionOnGrid));
	}

	public void AddChildObject(MonoBehaviour levelObject)
	{
		// Setting the parent this way keeps the current world position; AddChildLevelObject sets
		// the real position afterwards.
		levelObject.transform.parent = gameObject.transform;
	}
		
	public void SetObjectPosition(MonoBehaviour levelObject, Vector3 position)
	{
		levelObject.transform.position = position;
	}

	public void RemoveChildObject(MonoBehaviour levelObject)
	{
		// Unity's Destroy takes effect at the end of the frame, so the object's state can still be
		// read right after this call.
		Destroy(levelObject.gameObject);
	}

	public void AddLevelObjectToLevel(LevelObjectController levelObject)
	{
		AddChildLevelObject(levelObject);
		// Nature objects are hidden in a one-cell margin around the footprint (see
		// HideNatureObjects).
		HideNatureObjects(levelObject.State.PositionOnGrid, levelObject.State.SizeOnGrid);
	}

	public void RemoveLevelObjectFromLevel(LevelObjectController levelObject)
	{
		var particles = Instantiate<ParticleSystem>(NanoParticles.BuildingRuinCloud);
		particles.transform.position = levelObject.transform.position + levelObject.GetBottomPosition();
		var shape = particles.shape;
		// Two metres per grid cell minus a 0.25 m margin: a 2x3 footprint gives a 3.75 by 5.75
		// dust box.
		shape.box = new Vector3(levelObject.State.SizeOnGrid.x * 2f - 0.25f, 0, levelObject.State.SizeOnGrid.y * 2f - 0.25f);
		var main = particles.main;

		// Footprints whose width plus depth exceeds 4 cells get size 4: 3x2 gives 5, so 4; 2x2
		// gives 4, so 2.
		main.startSize = levelObject.State.SizeOnGrid.x + levelObject.State.SizeOnGrid.y > 4f ? 4f : 2f;
		// The particle object is destroyed 0.2 s before its main duration ends.
		Destroy(particles.gameObject, particles.main.duration - 0.2f);
		RemoveChildObject(levelObject);
		ShowNatureObjects(levelObject.State.PositionOnGrid, levelObject.State.SizeOnGrid);
	}
	#endregion

	#region LC LevelObject raycast functions
	/// <summary>
	/// Tests every child of type T and keeps the nearest hit; returns null and a default hit when
	/// nothing is hit within maxDistance.
	/// </summary>
	public T GetObjectForRay<T>(Ray ray, out RaycastHit bestHit, float maxDistance = 200f) where T : LevelObjectController
	{
		T best = null;
		bestHit = new RaycastHit();
		foreach(var obj in GetComponentsInChildren<T>())
		{
			RaycastHit hit;
			if (!obj.Raycast(ray, out hit, maxDistance))
				continue;
            // The null check is needed because bestHit starts with distance 0, which no real hit
            // could beat.
            if (best == null || (hit.distance < bestHit.distance))
            {
                bestHit = hit;
                best = obj;
            }
		}

		return best;
	}

	public T GetObjectForRay<T>(Ray ray) where T : LevelObjectController
	{
        RaycastHit bestHit;
		return GetObjectForRay<T>(ray, out bestHit);
	}
	#endregion

	#region Power grid functions
	/// <summary>
	/// Phase one flood-fills power over roads; phase two refreshes every non-road object and its
	/// zoning; finally residential buildings reapply zoning.
	/// </summary>
	public void RefreshPowerGrid(bool refreshPowerState = true, bool refreshTrafficConnection = true)
	{
		if(refreshPowerState)
		{
			// Disable all buildings and roads that are not static
			foreach(var obj in Grid.GetAllLevelObjects().Values)
			{
				// Only non-static roads are switched off; static roads keep their current power
				// state.
				if(obj is RoadController && !obj.IsStatic)
				obj.State.IsPowered = false;
			}

			var sourceRoad = (RoadController)Grid.GetLevelObjectOnGridPosition(RoadConstructionManager.SourceRoadPosition);
			// Without a road at the source position the method returns here, skipping the object
			// refresh and zoning phases too.
			if(sourceRoad == null)
				return;
			
			sourceRoad.State.IsPowered = true;
			var toCheck = new LinkedList<RoadController>();
			toCheck.AddLast(sourceRoad);
			
			// Recursively power on all connected roads starting from SourceRoad
			while(toCheck.Count > 0)
			{
				// Taking from the front while adding to the front makes this a depth-first walk.
				var road = toCheck.First.Value;
				toCheck.RemoveFirst();
				for(var x = -1; x <= 1; x++)
				{
					for(var y = -1; y <= 1; y++)
					{		
						// Skips the centre and the diagonals, leaving only the four neighbours
						// (-1,0), (1,0), (0,-1) and (0,1).
						if((x == 0 && y == 0) || Mathf.Abs(x) == Mathf.Abs(y))
							continue;
					
						var otherRoad = Grid.GetLevelObjectOnGridPosition((int)road.State.PositionOnGrid.x + x, (int)road.State.PositionOnGrid.y + y) as RoadController;
						// Roads already powered are not queued again, so each road is visited at
						// most once and the loop ends.
						if(otherRoad != null && !otherRoad.State.IsPowered && otherRoad.IsLinkedWith(road))
						{
							toCheck.AddFirst(otherRoad);
							otherRoad.State.IsPowered = true;
						}
					}
				}
			}
		}
		
		foreach(var obj in Grid.GetAllLevelObjects().Values)
		{
			if(obj is RoadController)
				continue;

			// Keeps the power state from before RefreshPower so only changes are acted on: zoning
			// is added when a zoning object turns on and removed when it turns off, never applied
			// twice for an unchanged object.
			var isZoning = obj.State.IsPowered;
			obj.RefreshPower(Grid, refreshPowerState, refreshTrafficConnection);
			if (obj.State.Profile.IsZoningObject)
			{
				if (isZoning && !obj.State.IsPowered)
				{
					RemoveZoningFromNeighbours(obj);
				}
				else if (!isZoning && obj.State.IsPowered)
				{
					AddZoningToNeighbours(obj);
				}
			}
		}

		// Every residential building reapplies zoning here, whether or not its value changed.
		foreach(var s in Grid.GetAllLevelObjects())
		{ 
			var residentialState = s.Value.State as ResidentialBuildingState;
			if (residentialState != null)
			{
				residentialState.ApplyZoning();
			}
		}
	}
	#endregion

	public void EnterEditingMode(LevelObjectController selectedObject)
	{
		FadeModeSystem.Instance.EditCamera.SetActive(true);
		MenuManager.Instance.BillboardManager.BillboardsVisible = false;
		DayNightController.Instance.EditMode = true;
		EditModeActive = true;
		// Edit mode is set up first; selecting the object then draws its region borders.
		SelectEditingObject(selectedObject);
		if (OnEditModeToggled != null)
			OnEditModeToggled(true);
	}

	public void SelectEditingObject(LevelObjectController selectedObject)
	{
		// A null selection hides the borders but leaves edit mode on.
		if (selectedObject == null)
		{
			RemoveBorders();
		} else {
			var rect = selectedObject.Profile.Region.Area;
			// The border is drawn at the highest terrain altitude found in the region's area.
			ShowBorders(rect, selectedObject.Profile.Region.Color, Grid.GetMaxAltitudeForRange(rect.position, rect.size));
		}
	}

	public void StartRoadEditing(RoadProfile defaultProfile)
	{
		FadeModeSystem.Instance.EditCamera.SetActive(true);
		MenuManager.Instance.BillboardManager.BillboardsVisible = false;
		DayNightController.Instance.EditMode = true;
		EditModeActive = true;
		// Road editing draws the default profile's region border at altitude 0.
		ShowBorders(defaultProfile.Region.Area, defaultProfile.Region.Color, 0f);
		if (OnEditModeToggled != null)
			OnEditModeToggled(true);
	}

	public void ExitEditingMode()
	{
		FadeModeSystem.Instance.EditCamera.SetActive(false);
		MenuManager.Instance.BillboardManager.BillboardsVisible = true;
		DayNightController.Instance.EditMode = false;
		EditModeActive = false;
		RemoveBorders();
		if (OnEditModeToggled != null)
			OnEditModeToggled(false);
	}

	public void LoadNatureGrid()
	{
		var natureObj = Utility.FindGameObject("Nature");
		var natureObjects = natureObj.GetComponentsInChildren<MeshRenderer>();

		foreach (var treeObj in natureObjects)
		{
			// Every MeshRenderer under "Nature" is registered at the grid cell of its world
			// position.
			Grid.AddNatureObject(treeObj.gameObject, Grid.GetGridPosition(treeObj.gameObject.transform.position));
		}
		var pondParent = Utility.FindGameObject("Ponds");
		// The true argument also collects renderers on inactive ponds.
		var pondsMeshes = pondParent.GetComponentsInChildren<MeshRenderer>(true);
		foreach (var pond in pondsMeshes)
			Grid.AddPond(pond.gameObject);
	}

	#region Nature Grid functions
	public void HideNatureObjects(Vector2 position, Vector2 size)
	{
		var bounds = new Rect(position, size);

		// The tree range is grown by one cell per side: position (4,6) size (2,2) scans (3,5) to
		// (7,9); ponds use the ungrown bounds.
		Grid.ForeachFilledPositionOnNatureGrid(position - Vector2.one, position + size + Vector2.one, (x, y) =>
		{
			Grid.SetNatureObjectsVisibility(x, y, false);
		});

		Grid.ForeachPondInRect(bounds, (pond, pondRect) =>
		{
			pond.SetActive(false);
		});
	}

	public void ShowNatureObjects(Vector2 position, Vector2 size, LevelObjectController ignoreObject = null)
	{
		var bounds = new Rect(position, size);
		Grid.ForeachFilledPositionOnNatureGrid(position - Vector2.one, position + size + Vector2.one, (x, y) =>
            {
                // A cell stays hidden while another active non-extension object covers it;
                // ignoreObject is left out of that test.
                if (Grid.CheckForActiveNonExtensionObjects(new Vector2(x, y), ignoreObject))
                    return;

                Grid.SetNatureObjectsVisibility(x, y, true);
            });
		
		Grid.ForeachPondInRect(bounds, (pond, pondRect) =>
        {
            // A pond reappears only when no active non-extension object lies within its whole
            // rectangle.
            if (Grid.CheckForActiveNonExtensionObjects(pondRect.min, pondRect.max, ignoreObject))
                return;

            pond.SetActive(true);
        });
	}
	#endregion

	#region Zoning functions
	public void AddZoningToNeighbours(LevelObjectController levelObject)
	{
		ZoningApply(levelObject, true);
	}

	public void RemoveZoningFromNeighbours(LevelObjectController levelObject)
	{
		ZoningApply(levelObject, false);
	}

	private void ZoningApply(LevelObjectController levelObject, bool add)
	{
		// Objects with no passed upgrades give no zoning at all.
		if (levelObject.State.PassedUpgrades.Count == 0)
			return;
		
		var checkedBuildings = new List<BuildingController>();
		var changedBuildings = new HashSet<BuildingController>();

		foreach (var r in levelObject.Profile.ZoningEffect)
		{
			// Reset per entry so a multi-cell building counts once per entry; a building inside
			// several entries' ranges receives the sum of their values.
			checkedBuildings.Clear();
			// Each entry grows the footprint by its Key on all sides: position (10,10), size
			// (2,2), key (3,3) scans cells 7 to 14 on each axis.
			var gridMin = levelObject.State.PositionOnGrid - r.Key;
			var gridMax = levelObject.State.PositionOnGrid + levelObject.State.SizeOnGrid + r.Key;
			for (var x = (int) gridMin.x; x < (int) gridMax.x; x++)
			{
				for (var y = (int) gridMin.y; y < (int) gridMax.y; y++)
				{
					var building = Grid.GetLevelObjectOnGridPosition(x, y) as BuildingController;
					if (building == null || checkedBuildings.Contains(building) ||
					    !levelObject.Profile.Region.CanAffect(building.Profile.Region))
						continue;
					checkedBuildings.Add(building);
					// The set collects each touched building once so ApplyZoning runs only once
					// per building after all entries.
					changedBuildings.Add(building);
					if (add)
						building.State.ZoningEffect += r.Value;
					else
						building.State.ZoningEffect -= r.Value;
				}
			}
		}

		foreach (var b in changedBuildings)
		{
			b.State.ApplyZoning();
		}
	}

	/// <summary>
	/// Sums the values of every range from powered, upgraded zoning objects that overlaps the given
	/// area; Rect.Overlaps is strict, so ranges that only touch the area's edge add nothing, and no
	/// region check is made.
	/// </summary>
	public int CalculateZoningEffectForGridPosition(Vector2 gridPosition, Vector2 size)
	{
		var bounds = new Rect(gridPosition, size);
		var ret = 0;
		foreach (var zo in GameState.LevelState.ZoningObjects)
		{
			if (zo.PassedUpgrades.Count == 0 || !zo.IsPowered)
				continue;
			foreach (var r in zo.Profile.ZoningEffect)
			{
				var gridMin = zo.PositionOnGrid - r.Key;
				var gridMax = zo.PositionOnGrid + zo.SizeOnGrid + r.Key;
				var rangeRect = new Rect() {xMin = gridMin.x, xMax = gridMax.x, yMin = gridMin.y, yMax = gridMax.y};

				if(rangeRect.Overlaps(bounds))
					ret += r.Value;
			}
		}

		return ret;
	}

	public void RecalculateZoningEffect()
	{
		// Unlike ZoningApply's add and subtract steps, this zeroes every building and rebuilds all
		// values from scratch, then reapplies zoning on every building.
		var allBuildings = Grid.GetAllLevelObjectsWithType<BuildingController>();
		foreach (var building in allBuildings)
        {
            building.State.ZoningEffect = 0;
        }

        var checkedBuildings = new List<BuildingController>();

		foreach (var zo in GameState.LevelState.ZoningObjects)
		{
            if (zo.PassedUpgrades.Count == 0 || !zo.IsPowered)
                continue;
			
			foreach (var r in zo.Profile.ZoningEffect)
			{
				checkedBuildings.Clear();
				var gridMin = zo.PositionOnGrid - r.Key;
				var gridMax = zo.PositionOnGrid + zo.SizeOnGrid + r.Key;
				for (var x = (int) gridMin.x; x < (int) gridMax.x; x++)
				{
					for (var y = (int) gridMin.y; y < (int) gridMax.y; y++)
					{
						var building = Grid.GetLevelObjectOnGridPosition(x, y) as BuildingController;
						if (building == null || checkedBuildings.Contains(building) ||
							!zo.Profile.Region.CanAffect(building.Profile.Region))
							continue;
						checkedBuildings.Add(building);
						building.State.ZoningEffect += r.Value;

					}
				}
			}
		}

		foreach (var b in allBuildings)
        {
            b.State.ApplyZoning();
        }
	}

	/// <summary>
	/// Uses the given position and size rather than the source's own state and skips the source
	/// itself; returns each affected building with the sum of the values it would receive.
	/// </summary>
	public Dictionary<T, int> GetZonedBuildingsForSource<T>(LevelObjectController building, Vector2 positionOnGrid, Vector2 sizeOnGrid) where T : BuildingController
	{
		var ret = new Dictionary<T, int>();

		var checkedBuildings = new List<T>();

		foreach (var r in building.Profile.ZoningEffect)
		{
			checkedBuildings.Clear();
			var gridMin = positionOnGrid - r.Key;
			var gridMax = positionOnGrid + sizeOnGrid + r.Key;
			for (var x = (int) gridMin.x; x < (int) gridMax.x; x++)
			{
				for (var y = (int) gridMin.y; y < (int) gridMax.y; y++)
				{
					var targetBuilding = Grid.GetLevelObjectOnGridPosition(x, y) as T;
					if (targetBuilding == null || checkedBuildings.Contains(targetBuilding) || targetBuilding == building ||
						!building.Profile.Region.CanAffect(targetBuilding.Profile.Region))
						continue;
					checkedBuildings.Add(targetBuilding);
					if(ret.ContainsKey(targetBuilding))
						ret[targetBuilding] += r.Value;
					else
						ret.Add(targetBuilding, r.Value);
				}
			}
		}

		return ret;
	}
	#endregion
	#region Other functions
	/// <summary>
	/// Converts the grid rect to metres and clips it at the grid rectangle's far edges: xMin 38,
	/// width 5 against an xMax of 40 gives position 76 and size 80 - 76 = 4 instead of 10.
	/// </summary>
	public void ShowBorders(Rect rect, Color tintColor, float altitide)
    {
        Rect gridRect = Parameters.Instance.GridRectangle();
        float tempPosX = rect.xMin * _tileSize.x;
        float tempPosY = rect.yMin * _tileSize.y;
        float tempSizeX = (rect.width) * _tileSize.x;
        float tempSizeY = (rect.height) * _tileSize.y;
        if (tempPosX + tempSizeX > gridRect.xMax * _tileSize.x)
            tempSizeX = (gridRect.xMax * _tileSize.x) - tempPosX;

        if (tempPosY + tempSizeY > gridRect.yMax * _tileSize.y)
            tempSizeY = (gridRect.yMax * _tileSize.y) - tempPosY;
        Mesh madeMesh = new Mesh();
        List<Vector3> verticies = new List<Vector3>(8);
        int[] triangles = new int[24];
        List<Vector2> uvs = new List<Vector2>(8);
        // The frame is lifted 0.02 m above the given altitude.
        float offset = 0.02f;

        // Vertices 0 to 3 form an outer square 0.3 m beyond the area; 4 to 7 form the inner square
        // at 0 to size (the 0.3f/2 pairs cancel or add to 0.3).
        verticies.Add(new Vector3(-0.3f, altitide + offset, -0.3f));
        verticies.Add(new Vector3(-0.3f, altitide + offset, tempSizeY + 0.3f / 2 + 0.3f / 2));
        verticies.Add(new Vector3(tempSizeX + 0.3f / 2 + 0.3f / 2, altitide + offset, tempSizeY + 0.3f / 2 + 0.3f / 2));
        verticies.Add(new Vector3(tempSizeX + 0.3f / 2 + 0.3f / 2, altitide + offset, -0.3f));
        verticies.Add(new Vector3(0, altitide + offset, 0));
        verticies.Add(new Vector3(0, altitide + offset, tempSizeY - 0.3f / 2 + 0.3f / 2));
        verticies.Add(new Vector3(tempSizeX - 0.3f / 2 + 0.3f / 2, altitide + offset, tempSizeY - 0.3f / 2 + 0.3f / 2));
        verticies.Add(new Vector3(tempSizeX - 0.3f / 2 + 0.3f / 2, altitide + offset, 0));

        for (int i = 0; i < 8; i++)
            uvs.Add(new Vector2(verticies[i].x, verticies[i].z));
        int index = 0;
        // Both loops give two triangles per side, eight in all, forming a ring between the two
        // squares; the second loop's index reduces to (i + 1) % 4 + 4.
        for (int i = 0; i < 4; i++)
        {

            triangles[index++] = (i + 1) % 4;
            triangles[index++] = i + 4;
            triangles[index++] = i;

        }
        for (int i = 0; i < 4; i++)
        {
            triangles[index++] = (i + 1) % 4;
            triangles[index++] = ((i + 1) % 4 + 4) % 4 + 4;
            triangles[index++] = i + 4;
        }

        madeMesh.SetVertices(verticies);
        madeMesh.SetUVs(0, uvs);
        madeMesh.SetTriangles(triangles, 0);



        // The first call creates the object and its material; later calls only move it and replace
        // the mesh.
        if (_borderObject == null)
        {
            _borderObject = new GameObject("Surrounding Area");
            _borderObject.transform.position = new Vector3(tempPosX, 0, tempPosY);
            MeshRenderer bR = _borderObject.AddComponent<MeshRenderer>();
            bR.material = Assets.Load<Material>("Prefabs/Materials/Grid");

            MeshFilter bF = _borderObject.AddComponent<MeshFilter>();
            bF.mesh = madeMesh;
        }
        else
        {
            _borderObject.transform.position = new Vector3(rect.xMin * _tileSize.x, 0, rect.yMin * _tileSize.y);

            var meshF = _borderObject.GetComponent<MeshFilter>();
            meshF.mesh = madeMesh;
        }

        var meshRend = _borderObject.GetComponent<MeshRenderer>();
        // Reading .material gives this renderer its own material copy, so the tint affects only
        // the border.
        var matRend = meshRend.material;
        matRend.SetColor("_TintColor", tintColor);
        _borderObject.SetActive(true);
    }

    public void RemoveBorders()
    {
        if (_borderObject != null)
        {
            _borderObject.SetActive(false);
        }
    }

	/// <summary>
	/// Widens xMax to the farthest unlocked extension in metres and never shrinks it: an extension
	/// with xMax 30 gives 60, above the base 40.
	/// </summary>
	public Rect GetCameraPivotBounds()
	{
		var ret = _basePivotBounds;
		var extensions = GameState.LevelState.UnlockedExtensions;
		for (var i = 0; i < extensions.Count; i++)
		{
			if (extensions[i].Area.xMax * _tileSize.x > ret.xMax)
				ret.xMax = extensions[i].Area.xMax * _tileSize.x;
		}

		return ret;
	}
	#endregion
}
