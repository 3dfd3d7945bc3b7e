/*
 * Drives one road tile on the grid: it builds the tile's mesh, trigger collider and optional
 * traffic-light controller from its RoadState, and answers vehicle routing queries. RefreshState
 * is the setup path, run from Start and able to run again; it caches the transform and Size that
 * every waypoint method reads, so routing only gives sensible points after a model has loaded. The
 * grid-level calls pick neighbouring cells, and GetDirection turns such a cell into a side of this
 * tile. GetPassWaypoints, GetEnterPosition and GetExitPosition turn those sides into world points,
 * and VehicleAreaEnter lets the semaphore hold a vehicle by returning zero speed.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoadController : LevelObjectController, ITrafficPassage, ITrafficArea, IStandardSelectable, ITrafficObject {

	/// <summary>
	/// Static and shared by every road: ReloadMaterial fills it once, each cloned prefab is given
	/// this one instance, and SetLightFactor writes to it, so a change shows on all roads at once.
	/// </summary>
	public static Material RoadMaterial;
	/// <summary>
	/// Piece shape picked in ReloadModel from the neighbour count; it selects the prefab path.
	/// </summary>
	protected RoadProfile.RoadType RoadType;

	//placed object relevant Properties & values
	protected Vector2 Size;
	/// <summary>
	/// Cached in RefreshState; Size holds the prefab's bounds on x and z and is set in ReloadModel.
	/// Every waypoint method builds points from this position plus fractions of Size, so
	/// RefreshState must have run first.
	/// </summary>
	private Transform _transform;

	/// <summary>
	/// Speed VehicleAreaEnter returns when the semaphore does not hold the vehicle.
	/// </summary>
	public const float VehicleIntersectionSpeed = 1.4f;

	/// <summary>
	/// Copied from the state in Start, after RefreshState.
	/// </summary>
	public long ObjectId;

	//Waypoints
	public List<Vector3> Waypoints;

	/// <summary>
	/// Starts at -1, so the first call with any factor not approximately -1 writes the shader
	/// value.
	/// </summary>
	private float _lastLightFactor = -1f;

	/// <summary>
	/// The cast throws if the base state is not a RoadState.
	/// </summary>
	public RoadState State {
		get {
            return (RoadState) state;
        }
	}

	/// <summary>
	/// RefreshState builds the tile first; the object id is copied afterwards.
	/// </summary>
	void Start () {
		RefreshState();
		ObjectId = state.ObjectId;
	}

	/// <summary>
	/// Skips the shader write when the factor is approximately the last one this road set. The
	/// cache is kept per road while the material is shared, so one road's write changes every road.
	/// </summary>
	public void SetLightFactor(float factor)
	{
		if (!Mathf.Approximately (factor, _lastLightFactor)) {

			RoadMaterial.SetFloat ("_LightFactor", factor);

			_lastLightFactor = factor;
		}

	}

	/// <summary>
	/// Only raises the profile: a profile with an equal or lower upgrade level is ignored. Only the
	/// state's ProfileId changes here, and this method does not reload the model itself.
	/// </summary>
	public void UpgradeTo(RoadProfile roadProfile)
	{
		if (roadProfile.GetUpgradeLevel() > ((RoadProfile)Profile).GetUpgradeLevel()) {
			
			state.ProfileId = roadProfile.ProfileId;
		}
	}

	
	/// <summary>
	/// Order matters: the material is loaded before the model so the clone receives it. ReloadModel
	/// sets Size and MeshNode, which the collider, semaphore and rotation steps then read.
	/// </summary>
	public override void RefreshState() {

		ProfileId = Profile.ProfileId;

		//save transform
		_transform = transform;

		//init mesh object from state
		ReloadMaterial ();
		ReloadModel ();

		RemoveColliders ();

		//add Collider unless the road is a straight pass
		AddTrafficCollider ();

		AddSemaphoreController ();

		ApplyRotation ();
	}

	/// <summary>
	/// With no neighbours the tile gets no mesh. Otherwise the neighbour count picks a RoadType
	/// whose prefab is cloned and given the shared material, and Size keeps the prefab's x and z
	/// bounds. A missing prefab only logs a warning, leaving MeshNode and Size as they were.
	/// </summary>
	protected override void ReloadModel ()
	{
		int tmp = State.GetNumberOfNeighbours ();

		if (tmp > 0)
		{
			RoadType = State.GetRoadType(tmp);

			Renderer p = Assets.Load<Renderer>( ((RoadProfile)Profile).GetPrefabPath(RoadType) );

			if (p != null)
			{
				Renderer clonedPrefab = Instantiate(p) as Renderer;
				
				MeshNode = clonedPrefab.gameObject;

				//save size
				Size = new Vector2(clonedPrefab.bounds.size.x, clonedPrefab.bounds.size.z);

				//assign material
				clonedPrefab.sharedMaterial = RoadMaterial;
			}
			else
			{
				logger.W("Missing Road prefab: " + ((RoadProfile)Profile).GetPrefabPath(RoadType));
			}
		}
		else
			MeshNode = null;
	}

	/// <summary>
	/// Straight passes get no collider, matching IsNode. The box spans Size on x and z and is 0.5
	/// high, centred at half its size so one corner sits at the tile origin; e.g. Size (4, 4) gives
	/// size (4, 0.5, 4) and center (2, 0.25, 2).
	/// </summary>
	protected void AddTrafficCollider()
	{
		if (State.IsStraightPass()) {
			return;
		}

		BoxCollider collider = gameObject.AddComponent<BoxCollider>();
		collider.size = new Vector3 (Size.x, 0.5f, Size.y);
		collider.center = collider.size * 0.5f;
		collider.isTrigger = true;

		gameObject.layer = 9;
	}

	/// <summary>
	/// Loads only while the static field is unset, and clones the asset so later SetFloat calls
	/// change the copy. A failed load leaves the field null, so the next refresh tries again.
	/// </summary>
	protected void ReloadMaterial()
	{
		if (RoadMaterial == null) {
			var sharedRoadMaterial = Assets.Load<Material>( Profile.GetMaterialPath() );
			if (sharedRoadMaterial != null) {
				RoadMaterial = Instantiate (sharedRoadMaterial) as Material;
			}
		}
	}

	/// <summary>
	/// add SemaphoreController if road joins 3 or more roads, otherwise destroy the existing SemaphoreController
	/// </summary>
	public void AddSemaphoreController ()
	{
		// An existing component is reused rather than a second one added.
		var controller = GetComponent<SemaphoreController>();
		if (HasSemaphore())
		{
			if (controller == null)
			{
				controller = gameObject.AddComponent<SemaphoreController>();
			}

			controller.RoadController = this;

			// The presenter is read from the cloned mesh, not from this object; when the prefab
			// lacks one, a warning is logged and one is added there.
			var trafficLightPresenter = meshNode.GetComponent<TrafficLightPresenter>();
			if (trafficLightPresenter == null)
			{
				logger.W("Road at ( " + state.PositionOnGrid.x + ", " + state.PositionOnGrid.y + ") is missing a TrafficLightPresenter.");
				trafficLightPresenter = meshNode.AddComponent<TrafficLightPresenter>();
			}

			controller.TrafficLightPresenter = trafficLightPresenter;
		}
		else if (controller != null)
		{
			Destroy(controller);
		}
	}
	
	/// <summary>
	/// Three or more neighbours make a junction; AddSemaphoreController and VehicleAreaEnter both
	/// use this test.
	/// </summary>
	public bool HasSemaphore()
	{
		return State.GetNumberOfNeighbours() >= 3;
	}
	
	public Vector2 GetPositionOnGrid()
	{
		return State.PositionOnGrid;
	}
	
	/// <summary>
	/// Reads the yaw of the mesh node in degrees, not of this object.
	/// </summary>
	public float GetRotation()
	{
		return meshNode.transform.eulerAngles.y;
	}
	
	public bool IsNode()
	{
		return !State.IsStraightPass();
	}
	
	/// <summary>
	/// Builds the world path across this tile, from the side of the cell the vehicle comes from to
	/// the side of the cell it leaves to, and overwrites the public Waypoints list on each call.
	/// The list is the enter point, any turn points, then the exit point.
	/// </summary>
	public List<Vector3> GetPassWaypoints(Vector2 enterPositionOnGrid, int enterTrackNum, Vector2 exitPositionOnGrid, int exitTrackNum)
	{
		Waypoints = new List<Vector3>();
		
		LevelObjectState.Direction drivingTo = GetDrivingToRoadDirection(enterPositionOnGrid);
		LevelObjectState.Direction drivingFrom = GetDrivingFromRoadDirection(exitPositionOnGrid);

		Vector3 enterPos = GetEnterPoint (drivingTo);
		Vector3 exitPos = GetExitNodePoint (drivingFrom);

		Waypoints.Add(enterPos);
		
		// Equal headings mean the vehicle drives straight on, so the enter and exit points are
		// joined directly.
		if (drivingTo != drivingFrom)
		{	
			LevelObjectState.Direction opp = RoadState.OppositeDirection(drivingFrom);
			// Any pair that is neither straight nor reversed is a quarter turn, and it gets one
			// corner point.
			if (drivingTo != opp)
			{ 
				// Each entry and exit pair has its own corner fractions; e.g. with Size (4, 4),
				// heading RIGHT and leaving UP gives (x+1.9, z+2.1) from the tile origin, while
				// leaving DOWN gives (x+1.25, z+1.25).
				switch(drivingTo) 
				{ 
				case LevelObjectState.Direction.RIGHT:
					if (drivingFrom == LevelObjectState.Direction.UP)
					{
						Waypoints.Add( new Vector3(_transform.position.x + 0.95f*Size.x/2, _transform.position.y, _transform.position.z + 1.05f*Size.y/2));
					}
					else //drivingFrom == LevelObjectState.Direction.DOWN
					{
						Waypoints.Add( new Vector3(_transform.position.x + 1.25f*Size.x/4, _transform.position.y, _transform.position.z + 1.25f*Size.y/4));
					}
					break;
				case LevelObjectState.Direction.LEFT:
					if (drivingFrom == LevelObjectState.Direction.DOWN)
					{
						Waypoints.Add( new Vector3(_transform.position.x + 1.05f*Size.x/2, _transform.position.y, _transform.position.z + 0.95f*Size.y/2));
					}
					else //drivingFrom == LevelObjectState.Direction.UP
					{
						Waypoints.Add( new Vector3(_transform.position.x + 2.75f*Size.x/4, _transform.position.y, _transform.position.z + 2.75f*Size.y/4));
					}
					break;
				case LevelObjectState.Direction.UP:
					if (drivingFrom == LevelObjectState.Direction.LEFT)
					{
						Waypoints.Add( new Vector3(_transform.position.x + 0.95f*Size.x/2, _transform.position.y, _transform.position.z + 0.95f*Size.y/2));
					}
					else //drivingFrom == LevelObjectState.Direction.RIGHT
					{
						Waypoints.Add( new Vector3(_transform.position.x + 2.75f*Size.x/4, _transform.position.y, _transform.position.z + 1.25f*Size.y/4));
					}
					break;
				case LevelObjectState.Direction.DOWN:
					if (drivingFrom == LevelObjectState.Direction.RIGHT)
					{
						Waypoints.Add( new Vector3(_transform.position.x + 1.05f*Size.x/2, _transform.position.y, _transform.position.z + 1.05f*Size.y/2));
					}
					else //drivingFrom == LevelObjectState.Direction.LEFT
					{
						Waypoints.Add( new Vector3(_transform.position.x + 1.25f*Size.x/4, _transform.position.y, _transform.position.z + 2.75f*Size.y/4));
					}
					break;
				}
			}
			else if (drivingTo == opp && State.GetNumberOfNeighbours() == 1) {
				Vector3 pos_1, pos_2;
				// pos_1 and pos_2 lie on one cross line, in the entry and exit lanes, and the tile
				// centre lies between them. E.g. heading DOWN with Size (4, 4), both sit at z+2.5,
				// at the enter point's x and then at the exit point's x.
				switch(drivingTo) 
				{
					case LevelObjectState.Direction.DOWN:
						pos_1 = new Vector3(enterPos.x, _transform.position.y, _transform.position.z + 2.5f*Size.y/4);
						pos_2 = new Vector3(exitPos.x, _transform.position.y, _transform.position.z + 2.5f*Size.y/4);
						break;
					case LevelObjectState.Direction.UP:
						pos_1 = new Vector3(enterPos.x, _transform.position.y, _transform.position.z + 1.5f*Size.y/4);
						pos_2 = new Vector3(exitPos.x, _transform.position.y, _transform.position.z + 1.5f*Size.y/4);
						break;
					case LevelObjectState.Direction.LEFT:
						pos_1 = new Vector3(_transform.position.x + 2.5f*Size.x/4, _transform.position.y, enterPos.z);
						pos_2 = new Vector3(_transform.position.x + 2.5f*Size.x/4, _transform.position.y, exitPos.z);
						break;
					default:
						pos_1 = new Vector3(_transform.position.x + 1.5f*Size.x/4, _transform.position.y, enterPos.z);
						pos_2 = new Vector3(_transform.position.x + 1.5f*Size.x/4, _transform.position.y, exitPos.z);
						break;
				}
				Waypoints.Add(pos_1);
				Waypoints.Add(new Vector3(_transform.position.x + Size.x/2, _transform.position.y, _transform.position.z + Size.y/2));
				Waypoints.Add(pos_2);
			}
		}
		
		Waypoints.Add(exitPos);
		
		return Waypoints;
	}
	
	/// <summary>
	/// Lists one cell outside the tile for each connected side, in the order down, up, left, right,
	/// using the profile's grid size. E.g. a 2 by 2 profile at (5, 5) with a DOWN neighbour gives
	/// (6, 4), since wHalf is 1.
	/// </summary>
	public List<Vector2> GetEnterPositionsOnGrid()
	{
		int w = (int)Profile.SizeOnGrid.x;
		int h = (int)Profile.SizeOnGrid.y;
		int wHalf = (int)(w*0.5f);
		int hHalf = (int) (h*0.5f);
	
		var possiblePositionsOnGrid = new List<Vector2>();

		if (State.HasNeighbour(LevelObjectState.Direction.DOWN))
			possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(wHalf, -1));
		if (State.HasNeighbour(LevelObjectState.Direction.UP))
			possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(0, h));
		if (State.HasNeighbour(LevelObjectState.Direction.LEFT))
			possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(-1, 0));
		if (State.HasNeighbour(LevelObjectState.Direction.RIGHT))
			possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(w, hHalf));

		return possiblePositionsOnGrid;
	}

	/// <summary>
	/// Lists the cells a vehicle arriving from enterPositionOnGrid may leave to. Each connected
	/// side is offered, except the side the vehicle arrived through.
	/// </summary>
	public List<Vector2> GetExitPositionsOnGrid(Vector2 enterPositionOnGrid)
	{
		int w = (int)Profile.SizeOnGrid.x;
		int h = (int)Profile.SizeOnGrid.y;
		int wHalf = (int)(w*0.5f);
		int hHalf = (int)(h*0.5f);

		LevelObjectState.Direction drivingTo = GetDrivingToRoadDirection(enterPositionOnGrid);
		List<Vector2> possiblePositionsOnGrid = new List<Vector2>();

		switch (drivingTo)
		{
		case LevelObjectState.Direction.DOWN:
			if (State.HasNeighbour(LevelObjectState.Direction.DOWN)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(0, -1));
			}
			// Turning back toward the entry side is offered only with more than two neighbours, or
			// on a dead end whose only neighbour is that side.
			if (State.GetNumberOfNeighbours () > 2 || State.HasOnlyNeighbour (LevelObjectState.Direction.UP)) {
				possiblePositionsOnGrid.Add (State.PositionOnGrid + new Vector2 (wHalf, h));
			}
			if (State.HasNeighbour (LevelObjectState.Direction.LEFT)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(-1, hHalf));
			}
			if (State.HasNeighbour (LevelObjectState.Direction.RIGHT)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(w, 0));
			}
			break;
		case LevelObjectState.Direction.UP:
			if (State.GetNumberOfNeighbours () > 2 || State.HasOnlyNeighbour (LevelObjectState.Direction.DOWN)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(0, -1));
			}
			if (State.HasNeighbour (LevelObjectState.Direction.UP)) {
				possiblePositionsOnGrid.Add (State.PositionOnGrid + new Vector2 (wHalf, h));
			}
			if (State.HasNeighbour (LevelObjectState.Direction.LEFT)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(-1, hHalf));
			}
			if (State.HasNeighbour (LevelObjectState.Direction.RIGHT)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(w, 0));
			}
			break;
		case LevelObjectState.Direction.RIGHT:
			if (State.HasNeighbour (LevelObjectState.Direction.DOWN)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(0, -1));
			}
			if (State.HasNeighbour (LevelObjectState.Direction.UP)) {
				possiblePositionsOnGrid.Add (State.PositionOnGrid + new Vector2 (wHalf, h));
			}
			if (State.GetNumberOfNeighbours () > 2 || State.HasOnlyNeighbour (LevelObjectState.Direction.LEFT)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(-1, hHalf));
			}
			if (State.HasNeighbour (LevelObjectState.Direction.RIGHT)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(w, 0));
			}
			break;
		case LevelObjectState.Direction.LEFT:
			if (State.HasNeighbour (LevelObjectState.Direction.DOWN)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(0, -1));
			}
			if (State.HasNeighbour (LevelObjectState.Direction.UP)) {
				possiblePositionsOnGrid.Add (State.PositionOnGrid + new Vector2 (wHalf, h));
			}
			if (State.HasNeighbour (LevelObjectState.Direction.LEFT)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(-1, hHalf));
			}
			if (State.GetNumberOfNeighbours () > 2 || State.HasOnlyNeighbour (LevelObjectState.Direction.RIGHT)) {
				possiblePositionsOnGrid.Add(State.PositionOnGrid + new Vector2(w, 0));
			}
			break;
		}
		
		return possiblePositionsOnGrid;
	}

	/// <summary>
	/// The enter cell is a side of the tile and the vehicle travels away from it, hence the
	/// opposite direction.
	/// </summary>
	public Vector3 GetEnterPosition(Vector2 enterPositionOnGrid, int trackNum)
	{
		return GetEnterPoint(RoadState.OppositeDirection(GetDirection(enterPositionOnGrid)));
	}
	
	/// <summary>
	/// The exit cell's side is also the heading on leaving, so it is passed as is.
	/// </summary>
	public Vector3 GetExitPosition(Vector2 exitPositionOnGrid, int trackNum)
	{
		return GetExitNodePoint(GetDirection(exitPositionOnGrid));
	}
	
	/// <summary>
	/// Picks the cell a vehicle at a world position most likely came from, based on the neighbour
	/// count. With one neighbour it is that cell. A straight pass picks by which half of the tile,
	/// split at the centre m, the position lies in. Corners pick by quadrant against specific
	/// State.Neighbours values, three neighbours map each missing side to a fixed cell, four return
	/// the left cell, and anything else falls back to the left cell.
	/// </summary>
	public Vector2 GetEnterPositionOnGridForPosition(Vector3 position)
	{
		int w = (int)Profile.SizeOnGrid.x;
		int h = (int)Profile.SizeOnGrid.y;
		int wHalf = (int)(w*0.5f);
		int hHalf = (int)(h*0.5f);

		switch(State.GetNumberOfNeighbours()) {

		case 1:
			if (State.HasNeighbour(LevelObjectState.Direction.LEFT))
				return State.PositionOnGrid + new Vector2(-1, 0);
			if (State.HasNeighbour(LevelObjectState.Direction.RIGHT))
				return State.PositionOnGrid + new Vector2(w, hHalf);
			if (State.HasNeighbour(LevelObjectState.Direction.UP))
				return State.PositionOnGrid + new Vector2(0, h);
			if (State.HasNeighbour(LevelObjectState.Direction.DOWN))
				return State.PositionOnGrid + new Vector2(wHalf, -1);
			break;
		case 2:
			{
			Vector3 m = new Vector3 (_transform.position.x + Size.x/2, _transform.position.y, _transform.position.z + Size.y/2);

				if (State.IsStraightPass())
				{
					if (State.IsVertical())
					{
						// In a vertical pass the lane is chosen by x: left of the centre gives the
						// cell above, otherwise the cell below.
						if (position.x < m.x) {
							return State.PositionOnGrid + new Vector2 (0, h);
						} else {
							return State.PositionOnGrid + new Vector2 (wHalf, -1);
						}
					}
					else if (State.IsHorizontal())
					{
						// In a horizontal pass the lane is chosen by z: below the centre gives the
						// left cell, otherwise the right cell.
						if (position.z < m.z) {
							return State.PositionOnGrid + new Vector2 (-1, 0);
						} else {
							return State.PositionOnGrid + new Vector2 (w, hHalf);
						}
					}
				}
				else {

				// Each listed value returns one cell when the position lies in a given quadrant
				// around m, and another cell otherwise; 10 and 11 break out and reach the
				// left-cell fallback.
				switch(State.Neighbours) {
				case 10:
					break;
				case 11:
					break;
				case 6:
					if (position.x > m.x && position.z < m.z)
					{
						return State.PositionOnGrid + new Vector2 (wHalf, -1);
					}
					else
					{
						return State.PositionOnGrid + new Vector2 (w, hHalf);
					}
				case 12:
					if (position.x < m.x && position.z < m.z)
					{
						return State.PositionOnGrid + new Vector2 (-1, 0);
					}
					else
					{
						return State.PositionOnGrid + new Vector2 (wHalf, -1);
					}
				case 3:
					if (position.x > m.x && position.z > m.z)
					{
						return State.PositionOnGrid + new Vector2 (w, hHalf);
					}
					else
					{
						return State.PositionOnGrid + new Vector2 (0, h);
					}
				case 9:
					if (position.x < m.x && position.z > m.z)
					{
						return State.PositionOnGrid + new Vector2 (0, h);
					}
					else
					{
						return State.PositionOnGrid + new Vector2 (-1, 0);
					}
				}

			}
			break;
			}
		case 3:
			// E.g. with no left neighbour this returns the cell above.
			if (!State.HasNeighbour(LevelObjectState.Direction.LEFT))
				return State.PositionOnGrid + new Vector2(0, h);
			else if (!State.HasNeighbour(LevelObjectState.Direction.RIGHT))
				return State.PositionOnGrid + new Vector2(wHalf, -1);
			else if (!State.HasNeighbour(LevelObjectState.Direction.UP))
				return State.PositionOnGrid + new Vector2(w, hHalf);
			else if (!State.HasNeighbour(LevelObjectState.Direction.DOWN))
				return State.PositionOnGrid + new Vector2(-1, 0);
			break;

		case 4:
			return State.PositionOnGrid + new Vector2(-1, 0);
		}

		// Reached by every case that did not return, such as zero neighbours.
		return State.PositionOnGrid + new Vector2(-1, 0);
	}

	/// <summary>
	/// Two roads count as linked only when each lists the other's side as a neighbour.
	/// </summary>
	public bool IsLinkedWith(RoadController other)
	{
		if (other == null)
			return false;

		var neighbourRelativeDirection = other.State.PositionOnGrid - State.PositionOnGrid;

		var dir = DirectionFromVector(neighbourRelativeDirection);

		return State.HasNeighbour(dir) && other.State.HasNeighbour(RoadState.OppositeDirection(dir));
	}

	/// <summary>
	/// Checks x first: -1 is LEFT and 1 is RIGHT. Otherwise a y of -1 is DOWN, and any other
	/// vector, even a non-adjacent one, is UP.
	/// </summary>
	static LevelObjectState.Direction DirectionFromVector(Vector2 directionVector)
	{
		if (directionVector.x == -1)
			return LevelObjectState.Direction.LEFT;
		else if (directionVector.x == 1)
			return LevelObjectState.Direction.RIGHT;
		else if (directionVector.y == -1)
			return LevelObjectState.Direction.DOWN;
		else
			return LevelObjectState.Direction.UP;
	}
	
	/// <summary>
	/// Spawns dust parented to this road at its bottom position, with a 2 by 2 box emitter and
	/// start size 1.5, and destroys it 0.2 seconds before its main duration ends.
	/// </summary>
	public override void ShowPlacementDust()
	{
		var startFx = Instantiate(NanoParticles.BuildingRuinCloud, transform);
		startFx.transform.position   = transform.position + GetBottomPosition() + new Vector3(0, 0, 0);
		var sm = startFx.shape;
		sm.box       = new Vector3(2 ,1 ,2);

		var em = startFx.main;
		em.startSize = 1.5f;

		Destroy(startFx.gameObject, startFx.main.duration - 0.2f);
	}

	public override void OnTap() {
	}

	/// <summary>
	/// Opens the relocation menu when road building is unlocked, or when only the tutorial feature
	/// is unlocked and no menu is on top.
	/// </summary>
	public override void OnLongTap() {

		if (GameState.Instance.PlayerState.IsUnlocked(Feature.RoadConstruction) ||
		    (GameState.Instance.PlayerState.IsUnlocked(Feature.RoadConstructionTutorial) && MenuManager.Instance.TopMenu == null))
		{
			MenuManager.Instance.ShowMenu(RoadRelocationMenu.Create(this), MenuManager.MenuDisplayMode.Instant);
		}
	}

	/// <summary>
	/// Returns zero when the semaphore controller's VehicleOnSemaphore returns true for the
	/// vehicle's heading, and VehicleIntersectionSpeed otherwise. At a junction whose controller is
	/// missing, it only logs a warning and returns the normal speed.
	/// </summary>
	public float VehicleAreaEnter (VehicleController vehicle, Vector2 fromPositionOnGrid)
	{
		if (HasSemaphore ()) {
			var controller = GetComponent<SemaphoreController>();
			var drivingTo = GetDrivingToRoadDirection (fromPositionOnGrid);

			if (controller == null) {
				logger.W ("Missing semaphore controller on road: " + state.PositionOnGrid);
			} else if (controller.VehicleOnSemaphore (vehicle, drivingTo)) {
				return 0;
			}
		}

		return VehicleIntersectionSpeed;
	}

	/// <summary>
	/// Compares truncated grid coordinates, x before y, so a diagonal cell counts as left or right,
	/// and a cell at or below this tile's position is DOWN. E.g. for a road at (5, 5), (6, 7) is
	/// RIGHT and (5, 5) is DOWN.
	/// </summary>
	public LevelObjectState.Direction GetDirection(Vector2 positionOnGrid)
	{
		if((int)positionOnGrid.x > (int)State.PositionOnGrid.x) 
			return LevelObjectState.Direction.RIGHT;
		else if((int)positionOnGrid.x < (int)State.PositionOnGrid.x) 
			return LevelObjectState.Direction.LEFT;
		else if((int)positionOnGrid.y > (int)State.PositionOnGrid.y) 
			return LevelObjectState.Direction.UP;
		else
			return LevelObjectState.Direction.DOWN;
	}
	
	/// <summary>
	/// A vehicle coming from a cell on the left is heading RIGHT, and so on.
	/// </summary>
	public LevelObjectState.Direction GetDrivingToRoadDirection(Vector2 fromPositionOnGrid)
	{
		return RoadState.OppositeDirection(GetDirection(fromPositionOnGrid));
	}
	
	public LevelObjectState.Direction GetDrivingFromRoadDirection(Vector2 toPositionOnGrid)
	{
		return GetDirection(toPositionOnGrid);
	}

	/// <summary>
	/// World point on the tile edge where a vehicle with this heading enters, in a lane about a
	/// third of the way across. E.g. with Size (3, 3), heading DOWN enters at (x+1.1, z+3) and
	/// heading UP enters at (x+1.9, z).
	/// </summary>
	public Vector3 GetEnterPoint(LevelObjectState.Direction drivingDirection)
	{
		Vector3 pos;

		switch(drivingDirection) {
		case LevelObjectState.Direction.DOWN:
			pos = new Vector3(_transform.position.x + Size.x/3 + 0.1f, _transform.position.y, _transform.position.z + Size.y);
			break;
		case LevelObjectState.Direction.UP:
			pos = new Vector3(_transform.position.x + 2*Size.x/3 - 0.1f, _transform.position.y, _transform.position.z);
			break;
		case LevelObjectState.Direction.LEFT:
			pos = new Vector3(_transform.position.x + Size.x, _transform.position.y, _transform.position.z + 2*Size.y/3 - 0.1f);
			break;
		default:
			pos = new Vector3(_transform.position.x, _transform.position.y, _transform.position.z + Size.y/3 + 0.1f);
			break;
		}
		return pos;
	}

	/// <summary>
	/// Uses the edge opposite GetEnterPoint for the same heading, with the same lane offset, so a
	/// straight pass is one line; e.g. heading DOWN leaves at (x+Size.x/3+0.1, z).
	/// </summary>
	private Vector3 GetExitNodePoint(LevelObjectState.Direction drivingDirection)
	{
		Vector3 pos;

		switch(drivingDirection) {
		case LevelObjectState.Direction.DOWN:
			pos = new Vector3(_transform.position.x + Size.x/3 + 0.1f, _transform.position.y, _transform.position.z);
			break;
		case LevelObjectState.Direction.UP:
			pos = new Vector3(_transform.position.x + 2*Size.x/3 - 0.1f, _transform.position.y, _transform.position.z + Size.y);
			break;
		case LevelObjectState.Direction.LEFT:
			pos = new Vector3(_transform.position.x, _transform.position.y, _transform.position.z + 2*Size.y/3 - 0.1f);
			break;
		default:
			pos = new Vector3(_transform.position.x + Size.x, _transform.position.y, _transform.position.z + Size.y/3 + 0.1f);
			break;
		}
		return pos;
	}

	public void OnDrawGizmos()
	{
		base.OnDrawGizmos();
	}
}
