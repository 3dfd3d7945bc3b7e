/*
 * Keeps a level's tile grid: a 2D array of object controllers addressed in grid coordinates offset
 * by the measurements rect, an id-keyed dictionary of the same objects, a 0-based nature grid of
 * per-cell GameObject lists, a pond list and rectangular altitude zones loaded from parameters.
 * AddLevelObject writes an object into every covered cell only when all are empty, and
 * RemoveLevelObject clears them by the object's stored footprint. Occupancy queries all funnel
 * into CompareAnyAll, which walks the footprint and stops early. Screen touches become world
 * points by raycasting a ground plane at height 0, then cells by floor division by TileSize. Until
 * Initialize runs the altitude list is empty and every altitude lookup returns 0.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using NanoUtils;

public class LevelGrid
{
	//Variables
	private Plane groundPlane = new Plane(Vector3.up, 0);

	//Constructor
	public LevelGrid(Vector2 tileSize, Vector2 natureGridSize, Rect measurements)
	{
		// Level cell (i, j) is stored at array index (i - origin.x, j - origin.y). E.g.
		// measurements at (-10, -5) sized 40x30: cell (-10, -5) is array [0, 0] and cell (29, 24)
		// is [39, 29].
		this.TileSize = tileSize;
		this.natureGridSize = natureGridSize;
		this.measurements = measurements;
		this.gridArray = new LevelObjectController[(int)measurements.size.x, (int)measurements.size.y];
		// The nature grid has no origin offset, and each cell stays null until an object is added
		// there.
		this.natureGrid = new List<GameObject>[(int)natureGridSize.x, (int)natureGridSize.y];
	}

	public Vector2 GridOrigin
	{
		get { return measurements.position; }
	}

	public Vector2 GridSize
	{
		get { return measurements.size; }
	}

	public void Initialize()
	{
		LoadAltitudes();
	}

	private void LoadAltitudes()
	{
		// Clearing first lets Initialize run again without duplicating zones.
		altitudes.Clear();
		// A missing gridAltitudes key leaves the list empty, so every altitude lookup returns 0.
		var gridAltitudesDecoder = Parameters.Instance.DecoderForKey("gridAltitudes");
		if (gridAltitudesDecoder != null)
		{
			for (int i = 0; i < gridAltitudesDecoder.Count; i++)
			{
				GridAltitude gridAltitude = new GridAltitude();
				// Entries that fail to decode are skipped instead of stopping the load.
				if (gridAltitudesDecoder.Get(i, ref gridAltitude))
				{
					altitudes.Add(gridAltitude);
				}
			}
		}
	}

	/// <summary>
	/// An axis-aligned rectangle of grid cells with one height, plus a horizontal plane at that
	/// height for raycasts.
	/// </summary>
	public class GridAltitude : IDecodable
	{
		public Rect rect;
		public float altitude;
		public Plane plane = new Plane(Vector3.up, 0);

		/// <summary>
		/// Used for decoding; plane stays at height 0 until Decode or RecalculatePlane runs.
		/// </summary>
		public GridAltitude()
		{
		}

		public GridAltitude(Rect aRect, float anAltitude)
		{
			rect = aRect;
			altitude = anAltitude;
			RecalculatePlane();
		}

		public GridAltitude(float x, float y, float width, float height, float anAltitude)
		{
			rect = new Rect(x, y, width, height);
			altitude = anAltitude;
			RecalculatePlane();
		}

		public bool Decode(IDecoder coder)
		{
			// Both keys must decode; otherwise the plane is not recomputed and false is returned.
			if (coder.Get("rect", out rect) && coder.Get("altitude", out altitude))
			{
				RecalculatePlane();
				return true;
			}
			return false;
		}

		public void RecalculatePlane()
		{
			// An upward plane with distance d contains points where y = -d, so distance -altitude
			// puts it at y = altitude; altitude 2 gives distance -2.
			plane.distance = -altitude;
		}
	}

	/// <summary>
	/// Takes level grid coordinates and subtracts the origin; there is no bounds check, so callers
	/// must clip first or the array access throws IndexOutOfRangeException.
	/// </summary>
	protected LevelObjectController this[int i, int j]
	{
		get
		{
			return gridArray[(int)(i - measurements.position.x), (int)(j - measurements.position.y)];
		}
		set
		{
			gridArray[(int)(i - measurements.position.x), (int)(j - measurements.position.y)] = value;
		}
	}

	/// <summary>
	/// Returns the level object on the given position.
	/// </summary>
	public LevelObjectController GetLevelObjectOnPosition(Vector2 position)
	{
		// Positions outside measurements return null before the array is indexed.
		if (!CheckPosition(ref position))
			return null;

		// Floor division keeps negatives right: x = -0.5 with tile width 1 gives cell -1, where a
		// plain cast would give 0.
		Vector2 positionOnGrid = GetGridPosition(position);
		return this[(int)positionOnGrid.x, (int)positionOnGrid.y];
	}

	/// <summary>
	/// Returns the level object on the given 3D cartesian position.
	/// </summary>
	public LevelObjectController GetLevelObjectOnPosition(Vector3 position)
	{
		// World x and z map to grid x and y; height is dropped.
		return GetLevelObjectOnPosition(new Vector2(position.x, position.z));
	}

	public LevelObjectController GetLevelObjectOnGridPosition(Vector2 positionOnGrid)
	{
		return GetLevelObjectOnGridPosition((int)positionOnGrid.x, (int)positionOnGrid.y);
	}

	public LevelObjectController GetLevelObjectOnGridPosition(int x, int y)
	{
		// Bounds are half-open, so xMax and yMax themselves lie outside.
		if (x < measurements.xMin || x >= measurements.xMax || y < measurements.yMin || y >= measurements.yMax)
			return null;
		return this[x, y];
	}

	public LevelObjectController GetLevelObjectOnGridPosition(float x, float y)
	{
		return GetLevelObjectOnGridPosition((int)x, (int)y);
	}

	public bool CanPlaceLevelObject(LevelObjectController levelObject)
	{
		// Passes when every covered cell is empty or already holds this same object, so an object
		// can be checked against its own footprint.
		return IsGridPositionEmptyOrObject(levelObject, levelObject.State.PositionOnGrid, levelObject.State.SizeOnGrid);
	}

	public bool IsGridPositionEmpty(Vector2 positionOnGrid, Vector2 sizeOnGrid)
	{
		// A footprint that leaves the grid counts as not empty.
		return CompareAll((levelObject) => (levelObject == null), ref positionOnGrid, ref sizeOnGrid);
	}

	public bool IsGridPositionObjectType(Type type, Vector2 positionOnGrid, Vector2 sizeOnGrid)
	{
		// Matches the exact type or any subclass; empty cells do not match.
		return CompareAll((levelObject) => (levelObject != null && (levelObject.GetType() == type || levelObject.GetType().IsSubclassOf(type))), ref positionOnGrid, ref sizeOnGrid);
	}

	public bool IsAnyGridPositionObjectType(Type type, Vector2 positionOnGrid, Vector2 sizeOnGrid)
	{
		return CompareAny((levelObject) => (levelObject != null && (levelObject.GetType() == type || levelObject.GetType().IsSubclassOf(type))), ref positionOnGrid, ref sizeOnGrid);
	}

	/// <summary>
	/// Both results come from one walk; a footprint leaving the grid sets both to false.
	/// </summary>
	public void IsAnyAllGridPositionObjectType(Type type, Vector2 positionOnGrid, Vector2 sizeOnGrid, out bool any, out bool all)
	{
		any = false;
		all = true;
		CompareAnyAll((levelObject) => (levelObject != null && (levelObject.GetType() == type || levelObject.GetType().IsSubclassOf(type))), ref positionOnGrid, ref sizeOnGrid, ref any, ref all);
	}

	public bool IsGridPositionEmptyOrObjectType(Type type, Vector2 positionOnGrid, Vector2 sizeOnGrid)
	{
		// Empty cells pass as well, so a mix of empty cells and matching objects succeeds.
		return CompareAll((levelObject) => (levelObject == null || levelObject.GetType() == type || levelObject.GetType().IsSubclassOf(type)), ref positionOnGrid, ref sizeOnGrid);
	}

	public bool IsGridPositionEmptyOrObject(LevelObjectController _levelObject, Vector2 positionOnGrid, Vector2 sizeOnGrid)
	{
		return CompareAll((levelObject) => (levelObject == null || levelObject == _levelObject), ref positionOnGrid, ref sizeOnGrid);
	}

	public bool AddLevelObject(LevelObjectController levelObject)
	{
		// Placement is all or nothing: one occupied or out-of-bounds cell rejects the object and
		// no cell is written.
		if (IsGridPositionEmpty(levelObject.State.PositionOnGrid, levelObject.State.SizeOnGrid))
		{
			SetLevelObject(levelObject, levelObject.State.PositionOnGrid, levelObject.State.SizeOnGrid);
			// ObjectId must be unique among registered objects; Dictionary.Add throws on a
			// duplicate key.
			this.levelObjects.Add(levelObject.State.ObjectId, levelObject);
			return true;
		}

		return false;
	}

	public bool RemoveLevelObjectOnGridPosition(Vector2 positionOnGrid)
	{
		LevelObjectController levelObject = GetLevelObjectOnGridPosition(positionOnGrid);
		// Unity's bool conversion treats null and destroyed objects as false, so an empty cell
		// returns false without calling RemoveLevelObject.
		return (levelObject && RemoveLevelObject(levelObject));
	}

	public bool RemoveLevelObject(LevelObjectController levelObject)
	{
		// Cells are cleared by the object's stored position and size, so State must still hold the
		// footprint it was added with.
		SetLevelObject(null, levelObject.State.PositionOnGrid, levelObject.State.SizeOnGrid);
		this.levelObjects.Remove(levelObject.State.ObjectId);
		return true;
	}

	/// <summary>
	/// Returns the position on the grid based on where on the screen you touch.
	/// </summary>
	public Vector2 ScreenToGridPosition(Vector2 screenCoordinates)
	{
		Ray ray = LevelTouchController.Instance.CameraController.Camera.ScreenPointToRay(screenCoordinates);
		Vector2 gridPosition = Vector2.zero;

		float distance;
		// When the ray misses the plane, the result stays Vector2.zero, which is also a valid
		// cell.
		if (groundPlane.Raycast(ray, out distance))
		{
			Vector3 hit = ray.GetPoint(distance);
			gridPosition = GetGridPosition(new Vector2(hit.x, hit.z));
		}

		return gridPosition;
	}

	public Vector3 ScreenToLevelPosition(Vector2 screenCoordinates)
	{
		Ray ray = LevelTouchController.Instance.CameraController.Camera.ScreenPointToRay(screenCoordinates);
		Vector3 gridPosition = Vector3.zero;

		float distance;
		if (groundPlane.Raycast(ray, out distance))
		{
			// Unlike ScreenToGridPosition this keeps the raw world hit point, or Vector3.zero on a
			// miss.
			gridPosition = ray.GetPoint(distance);
		}

		return gridPosition;
	}

	public Vector3 RayToPlanePosition(Ray ray, Plane plane)
	{
		float distance;
		// Lets callers raycast against a plane other than the ground, such as a GridAltitude
		// plane; a miss gives Vector3.zero.
		if (plane.Raycast(ray, out distance))
		{
			return ray.GetPoint(distance);
		}
		return Vector3.zero;
	}

	public Vector2 GetGridPosition(Vector2 position)
	{
		// Example: TileSize (2, 2) maps world (5.0, -0.5) to cell (2, -1).
		int x = (int)Math.Floor(position.x / TileSize.x);
		int y = (int)Math.Floor(position.y / TileSize.y);
		return new Vector2(x, y);
	}

	public Vector2 GetGridPosition(Vector3 position)
	{
		return GetGridPosition(position.GetXZ());
	}

	public float GetAltitudeForPosition(Vector2 positionOnGrid)
	{
		// Zones are checked in load order and the first containing one wins; min edges are
		// inclusive, max edges exclusive, and cells in no zone get 0.
		foreach (GridAltitude gridAltitude in altitudes)
		{
			if (gridAltitude.rect.min.x <= positionOnGrid.x && gridAltitude.rect.min.y <= positionOnGrid.y &&
				gridAltitude.rect.max.x > positionOnGrid.x && gridAltitude.rect.max.y > positionOnGrid.y)
			{
				return gridAltitude.altitude;
			}
		}
		return 0;
	}

	public float GetMaxAltitudeForRange(Vector2 positionOnGrid, Vector2 range)
	{
		// Only the first and last cells (position + range - 1) are sampled; position (4, 4) with
		// range (2, 3) checks (4, 4) and (5, 6), and other cells are not consulted.
		return Math.Max(GetAltitudeForPosition(positionOnGrid),
			GetAltitudeForPosition(new Vector2(positionOnGrid.x + range.x - 1, positionOnGrid.y + range.y - 1)));
	}

	public Vector3 GetPosition(Vector2 positionOnGrid)
	{
		// The cell's minimum corner in world space, lifted to its zone altitude.
		float x = positionOnGrid.x * TileSize.x;
		float z = positionOnGrid.y * TileSize.y;
		return new Vector3(x, GetAltitudeForPosition(positionOnGrid), z);
	}

	public Vector3 GetCentralPosition(Vector2 positionOnGrid, Vector2 sizeOnGrid)
	{
		// Example: cell (3, 4), size (2, 2), TileSize (1, 1) gives x 4, z 5; height comes from the
		// first cell only.
		float x = (positionOnGrid.x + sizeOnGrid.x * 0.5f) * TileSize.x;
		float z = (positionOnGrid.y + sizeOnGrid.y * 0.5f) * TileSize.y;
		return new Vector3(x, GetAltitudeForPosition(positionOnGrid), z);
	}

	public Dictionary<long, LevelObjectController> GetAllLevelObjects()
	{
		// Hands out the internal dictionary itself, so changes made through it do not touch the
		// cell array.
		return levelObjects;
	}

	public List<LevelObjectController> GetAllLevelObjectsWithType(Type type)
	{
		List<LevelObjectController> objects = new List<LevelObjectController>();

		foreach (KeyValuePair<long, LevelObjectController> kvp in levelObjects)
		{
			// Exact type or any subclass, chosen by a runtime Type.
			if (kvp.Value.GetType() == type || kvp.Value.GetType().IsSubclassOf(type))
			{
				objects.Add(kvp.Value);
			}
		}
		return objects;
	}

	public List<LevelObjectController> GetAllLevelObjectsWithObjectType(LevelObjectProfile.ObjectType type)
	{
		// Filters by the profile's ObjectType, not by controller class.
		return levelObjects.Values.Where(o => o.Profile.Type == type).ToList();
	}


	public List<T> GetAllLevelObjectsWithType<T>() where T : LevelObjectController, new()
	{
		var objects = new List<T>();

		foreach (KeyValuePair<long, LevelObjectController> kvp in levelObjects)
		{
			T obj = kvp.Value as T;
			// The as-cast gives null for other types, which the Unity bool check rejects.
			if (obj)
			{
				objects.Add(obj);
			}
		}
		return objects;
	}

	public LevelObjectController GetLevelObjectWithObjectId(long objectId)
	{
		LevelObjectController result;
		levelObjects.TryGetValue(objectId, out result);
		return result;
	}

	public long GetLastUsedObjectId()
	{
		// Because there is no proper Last function in this mono c# version
		long id = 0;
		// Returns 0 when no objects are registered; GetLevelObjectWithHighestObjectId then finds
		// nothing unless an object is registered under id 0.
		foreach (KeyValuePair<long, LevelObjectController> kvp in levelObjects)
		{
			if (kvp.Key > id)
			{
				id = kvp.Key;
			}
		}
		return id;
	}

	public LevelObjectController GetLevelObjectWithHighestObjectId()
	{
		return GetLevelObjectWithObjectId(GetLastUsedObjectId());
	}

	public List<LevelObjectController> GetAllLevelObjectsWithProfileId(int pid)
	{
		var objects = new List<LevelObjectController>();

		foreach (KeyValuePair<long, LevelObjectController> kvp in levelObjects)
		{
			// Compares each controller's profile ProfileId, so every placed copy of a profile is
			// returned.
			if (kvp.Value.Profile.ProfileId == pid)
			{
				objects.Add(kvp.Value);
			}
		}
		return objects;
	}

	public T GetFirstLevelObjectWithProfileId<T>(int pid) where T : LevelObjectController
	{
		foreach (KeyValuePair<long, LevelObjectController> kvp in levelObjects)
		{
			if (kvp.Value.Profile.ProfileId == pid)
			{
				// Returns on the first profile match even if it is not a T; the as-cast then
				// yields null instead of searching further.
				return kvp.Value as T;
			}
		}
		return null;
	}

	public T GetFirstLevelObjectWithType<T>() where T :LevelObjectController
	{
		foreach (KeyValuePair<long, LevelObjectController> kvp in levelObjects)
		{
			T obj = kvp.Value as T;
			if (obj)
			{
				return obj;
			}
		}
		return null;
	}

	public TouristResortBuildingController UpgradeableResort()
	{
		foreach (KeyValuePair<long, LevelObjectController> kvp in levelObjects)
		{
			TouristResortBuildingController obj = kvp.Value as TouristResortBuildingController;
			if (obj)
			{
				LevelObjectProfile.LevelObjectUpgrade upg = obj.State.GetCurrentUpgradeLevel();
				// A resort qualifies when its current upgrade level has an entry at index 0.
				if (upg.GetUpgradeForIndex(0) != null)
				{
					return obj;
				}
			}
		}
		return null;
	}

	public void LockExtension(ExtensionController extension)
	{
		// Area is in level grid coordinates and the indexer does no bounds check, so the
		// extension's area must lie inside measurements.
		Rect area = extension.Profile.Area;

		for (int i = (int)area.position.x; i < area.position.x + area.size.x; ++i)
		{
			for (int j = (int)area.position.y; j < area.position.y + area.size.y; ++j)
			{
				// Only empty cells are claimed: objects already placed keep their cells, and the
				// claimed cells block later AddLevelObject calls there.
				if (this[i, j] == null)
				{
					this[i, j] = extension;
				}
			}
		}
	}

	public void UnlockExtension(ExtensionController extension)
	{
		Rect area = extension.Profile.Area;

		for (int i = (int)area.position.x; i < area.position.x + area.size.x; ++i)
		{
			for (int j = (int)area.position.y; j < area.position.y + area.size.y; ++j)
			{
				// Only cells still holding this extension are freed; cells taken by other objects
				// stay as they are.
				if (this[i, j] == extension)
				{
					this[i, j] = null;
				}
			}
		}
	}

	public bool AddNatureObject(GameObject natureObject, Vector2 positionOnGrid)
	{
		// Nature coordinates are 0-based and independent of the level grid's measurements.
		if (CheckNatureGridPosition(ref positionOnGrid))
		{
			List<GameObject> natureObjectList = natureGrid[(int)positionOnGrid.x, (int)positionOnGrid.y];
			// A cell's list is created on its first object.
			if (natureObjectList == null)
			{
				natureObjectList = new List<GameObject>();
				natureGrid[(int)positionOnGrid.x, (int)positionOnGrid.y] = natureObjectList;
			}

			natureObjectList.Add(natureObject);
			return true;
		}
		return false;
	}

	public List<GameObject> GetNatureObjectsOnPosition(Vector2 positionOnGrid)
	{
		// Returns null both for out-of-range positions and for in-range cells that never received
		// an object.
		if (CheckNatureGridPosition(ref positionOnGrid))
		{
			List<GameObject> natureObjectList = natureGrid[(int)positionOnGrid.x, (int)positionOnGrid.y];
			return natureObjectList;
		}
		return null  ;
	}

	public List<GameObject> GetAllNatureObjectsInArea(Vector2 position, Vector2 size)
	{
		// With the margin, position (5, 5) and size (2, 2) scan cells 4 to 7 on each axis, since
		// the max is exclusive.
		List<GameObject> natureObjects = new List<GameObject>();

		// Add +-1 to overdraw a bit, nature objects are much bigger than the grid cells.
		ForeachNatureObjectOnGrid(position - Vector2.one, position + size + Vector2.one, delegate (GameObject obj)
		{
			natureObjects.Add(obj);
		});

		return natureObjects;
	}

	public bool AddPond(GameObject pond)
	{
		// Ponds are kept in a flat list; ForeachPondInRect derives their cells from renderer
		// bounds on every call.
		pondList.Add(pond);
		return true;
	}

	public List<GameObject> GetAllPonds()
	{
		return pondList;
	}

	public void ForeachFilledPositionOnNatureGrid(Vector2 minPosition, Vector2 maxPosition, Action<int, int> action)
	{
		// The range is clamped to the nature grid, min inclusive and max exclusive, and only cells
		// that hold a list are visited.
		for (int x = Math.Max(0, (int)minPosition.x); x < Math.Min((int)natureGridSize.x, (int)maxPosition.x); ++x)
		{
			for (int y = Math.Max(0, (int)minPosition.y); y < Math.Min((int)natureGridSize.y, (int)maxPosition.y); ++y)
			{
				if (natureGrid[x, y] != null)
				{
					action(x, y);
				}
			}
		}
	}

	public void ForeachNatureObjectOnGrid(Vector2 minPosition, Vector2 maxPosition, Action<GameObject> action)
	{
		ForeachFilledPositionOnNatureGrid(minPosition, maxPosition, delegate(int i, int j)
		{
			foreach (GameObject obj in natureGrid[i, j])
			{
				action(obj);
			}
		});
	}

	public void ForeachPondInRect(Rect rect, Action<GameObject, Rect> action)
	{
		foreach (GameObject pondObject in pondList)
		{
			// Each pond needs a Renderer component, since its cell rect is rebuilt from the
			// renderer bounds.
			Bounds bounds = pondObject.GetComponent<Renderer>().bounds;

			Vector2 min = GetGridPosition(bounds.min);
			Vector2 max = GetGridPosition(bounds.max);
			// The +1 makes the max cell inclusive: bounds spanning cells 2 to 4 in x give a rect
			// from 2 to 5, width 3.
			Rect pondRect = Rect.MinMaxRect(min.x, min.y, max.x + 1, max.y + 1);

			if (pondRect.Overlaps(rect))
			{
				action(pondObject, pondRect);
			}
		}
	}

	public void SetNatureObjectsVisibility(int x, int y, bool visibility)
	{
		// Expects the cell to hold a list; a never-filled nature cell is null and foreach over it
		// throws.
		foreach (GameObject obj in natureGrid[x, y])
		{
			obj.SetActive(visibility);
		}
	}

	public void Reset()
	{
		// Clears every cell, including those claimed by extensions, before the rebuild below.
		Array.Clear(gridArray, 0, gridArray.Length);

		Dictionary<long, LevelObjectController> staticObjects = new Dictionary<long, LevelObjectController>();
		// Destroy all the game objects (visual representation)
		foreach (var kvp in levelObjects)
		{
			// Static objects survive and are re-added below; every other object has its GameObject
			// destroyed.
			if (kvp.Value.IsStatic)
			{
				staticObjects.Add(kvp.Key, kvp.Value);
			}
			else
			{
				GameObject.Destroy(kvp.Value.gameObject);
			}

		}

		// The registry must be emptied first, because AddLevelObject needs free cells and unused
		// ids.
		levelObjects.Clear();
		foreach (var kvp in staticObjects)
		{
			// A static object is re-added only if its footprint is still placeable; the return
			// value is ignored.
			AddLevelObject(kvp.Value);
		}


		var length0 = natureGrid.GetLength(0);
		var length1 = natureGrid.GetLength(1);

		List<GameObject> gameObjects;
		for (int i = 0; i < length0; ++i)
		{
			for (int j = 0; j < length1; ++j)
			{
				gameObjects = natureGrid[i, j];
				if (gameObjects != null)
				{
					// Nature objects are reactivated before the grid drops them, undoing
					// visibility set through SetNatureObjectsVisibility.
					foreach (GameObject nature in gameObjects)
					{
						nature.gameObject.SetActive(true);
					}
				}
			}
		}

		// Only the references are cleared here; the nature GameObjects remain in the scene.
		Array.Clear(natureGrid, 0, natureGrid.Length);

		foreach (var go in pondList)
		{
			go.gameObject.SetActive(true);
		}
		pondList.Clear();

		foreach (var ext in Extensions)
		{
			GameObject.Destroy(ext.gameObject);
		}
		Extensions.Clear();

		TrafficManager.Instance.Clear();
	}

	private void SetLevelObject(LevelObjectController levelObject, Vector2 positionOnGrid, Vector2 sizeOnGrid)
	{
		// Clips the footprint to measurements so that no index falls outside the array.
		for (int i = (int)Math.Max(positionOnGrid.x, measurements.position.x); i < (int)Math.Min(positionOnGrid.x + sizeOnGrid.x, measurements.xMax); ++i)
		{
			for (int j = (int)Math.Max(positionOnGrid.y, measurements.position.y); j < (int)Math.Min(positionOnGrid.y + sizeOnGrid.y, measurements.yMax); ++j)
			{
				this[i, j] = levelObject;
			}
		}
	}

	/// <summary>
	/// Predicate applied to each covered cell's content, which may be null.
	/// </summary>
	private delegate bool CompareDelegate(LevelObjectController levelObject);

	private bool CompareAll(CompareDelegate comp, ref Vector2 positionOnGrid, ref Vector2 sizeOnGrid)
	{
		// any starts true so the first non-matching cell ends the walk at once with all false.
		var any = true;
		var all = true;
		CompareAnyAll(comp, ref positionOnGrid, ref sizeOnGrid, ref any, ref all);
		return all;
	}

	private bool CompareAny(CompareDelegate comp, ref Vector2 positionOnGrid, ref Vector2 sizeOnGrid)
	{
		// all starts false so the first matching cell ends the walk at once with any true.
		var any = false;
		var all = false;
		CompareAnyAll(comp, ref positionOnGrid, ref sizeOnGrid, ref any, ref all);
		return any;
	}

	/// <summary>
	/// The starting values choose the early exit: the walk returns on a match once all is already
	/// false, or on a mismatch once any is already true. Starting with any false and all true gives
	/// exact answers for both.
	/// </summary>
	private void CompareAnyAll(CompareDelegate comp, ref Vector2 positionOnGrid, ref Vector2 sizeOnGrid, ref bool any, ref bool all)
	{
		// Footprints not fully inside the grid fail both tests, overriding the caller's starting
		// values.
		if (!CheckGridPosition(ref positionOnGrid, ref sizeOnGrid))
		{
			any = false;
			all = false;
			return;
		}

		// A zero-size footprint visits no cells and keeps the starting values, so CompareAll
		// reports true and CompareAny reports false.
		for (int i = (int)Math.Max(positionOnGrid.x, measurements.position.x); i < (int)Math.Min(positionOnGrid.x + sizeOnGrid.x, measurements.xMax); ++i)
		{
			for (int j = (int)Math.Max(positionOnGrid.y, measurements.position.y); j < (int)Math.Min(positionOnGrid.y + sizeOnGrid.y, measurements.yMax); ++j)
			{
				LevelObjectController levelObject = this[i, j];
				if (comp(levelObject))
				{
					any = true;
					if (!all)
					{
						return; // Everything else is already calculated.
					}
				}
				else
				{
					all = false;
					if (any)
					{
						return; // Everything else is already calculated.
					}
				}
			}
		}
	}

	private bool CheckGridPosition(ref Vector2 positionOnGrid, ref Vector2 sizeOnGrid)
	{
		// The far edge may equal xMax or yMax: position 36 with size 4 in a grid ending at 40
		// passes.
		return positionOnGrid.x >= measurements.xMin && positionOnGrid.x + sizeOnGrid.x <= measurements.xMax && positionOnGrid.y >= measurements.yMin && positionOnGrid.y + sizeOnGrid.y <= measurements.yMax;
	}

	private bool CheckPosition(ref Vector2 position)
	{
		// No floor is applied before the Rect test, and Rect.Contains treats the max edges as
		// exclusive.
		return measurements.Contains(position.GetDivided(TileSize));
	}

	private bool CheckNatureGridPosition(ref Vector2 positionOnGrid)
	{
		// Valid range is 0 inclusive up to natureGridSize exclusive, with sizes truncated to int.
		return positionOnGrid.x >= 0 && positionOnGrid.x < (int)natureGridSize.x && positionOnGrid.y >= 0 && positionOnGrid.y < (int)natureGridSize.y;
	}

	public bool CheckForActiveNonExtensionObjects(Vector2 minPosition, Vector2 maxPosition, LevelObjectController ignoreObject)
	{
		// The scan is clipped to measurements. A cell counts if it holds an object that is not
		// ignoreObject, whose GameObject is active, and whose exact type is not
		// ExtensionController, so subclasses still count.
		for (int i = (int)Math.Max(measurements.xMin, minPosition.x); i < (int)Math.Min(measurements.xMax, maxPosition.x); ++i)
		{
			for (int j = (int)Math.Max(measurements.yMin, minPosition.y); j < (int)Math.Min(measurements.yMax, maxPosition.y); ++j)
			{
				LevelObjectController levelObject = this[i, j];
				if (levelObject != ignoreObject && levelObject != null && levelObject.gameObject.activeSelf && levelObject.GetType() != typeof(ExtensionController))
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool CheckForActiveNonExtensionObjects(Vector2 position, LevelObjectController ignoreObject)
	{
		// Scans the 3x3 cells centred on position: position (5, 5) covers 4 to 6 on each axis.
		return CheckForActiveNonExtensionObjects(position - Vector2.one, position + new Vector2(2, 2), ignoreObject);
	}

	// Public
	public readonly List<ExtensionController> Extensions = new List<ExtensionController>();
	/// <summary>
	/// World size of one cell along x and z; every grid and world conversion divides or multiplies
	/// by it.
	/// </summary>
	public readonly Vector2 TileSize;

	// Private
	private readonly Dictionary<long, LevelObjectController> levelObjects = new Dictionary<long, LevelObjectController>();
	private readonly Vector2 natureGridSize;
	private readonly Rect measurements;
	/// <summary>
	/// Holds the same controller in every cell of its footprint, plus extensions in the cells they
	/// claim; read through this[i, j] with the origin offset.
	/// </summary>
	private readonly LevelObjectController[,] gridArray;
	/// <summary>
	/// Each entry is null until a nature object is added to that cell.
	/// </summary>
	private readonly List<GameObject>[,] natureGrid;
	private readonly List<GameObject> pondList = new List<GameObject>();
	/// <summary>
	/// Zones in load order; where zones overlap, the first one wins.
	/// </summary>
	private readonly List<GridAltitude> altitudes = new List<GridAltitude>();
}
