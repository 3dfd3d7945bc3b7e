/*
 * Turns a road mesh already placed in a static city layout into a road tile. InitWithMeshNode
 * snaps the mesh's yaw to a quarter turn and its world position to a grid cell, then builds a
 * RoadState whose neighbour byte comes from GetNeighboursForTypeAndRotation and moves the mesh to
 * the middle of the tile. Start applies the road material and copies the object id, so it needs
 * InitWithMeshNode to have set state first.
 */
using UnityEngine;

public class StaticCityRoadController : RoadController
{
	#region Properties

	public override bool IsStatic 
	{
		get { return true; }
	}

	#endregion
	
	#region MonoBehaviour Methods

	private RoadProfile.RoadType _meshRoadType;

	private void Start () {
		ReloadMaterial();
		GetComponentInChildren<MeshRenderer>().material = RoadMaterial;
		ObjectId = state.ObjectId;
	}

	public override void InitWithMeshNode (GameObject meshObject, int profileId, GameState gameState) {
		// Road_Empty has no case in GetNeighboursForTypeAndRotation, so a road set up through this
		// overload gets 0 neighbours.
		InitWithMeshNode(meshObject, profileId, gameState, RoadProfile.RoadType.Road_Empty, RoadProfile.RoadType.Road_Empty);
	}

	public void InitWithMeshNode (GameObject meshObject, int profileId, GameState gameState, RoadProfile.RoadType roadType, RoadProfile.RoadType meshType)
	{
		ProfileId = profileId;

		// Yaw becomes a count of quarter turns wrapped into 0..3: 270° gives 3, 360° gives 4 % 4 =
		// 0, and a negative result such as -1 is lifted to 3 below.
		int rotation = (Mathf.RoundToInt(meshObject.transform.localRotation.eulerAngles.y / 90) % 4);
		if (rotation < 0)
		{
			rotation += 4;
		}

		RoadType = roadType;
		_meshRoadType = meshType;
		state = new RoadState(profileId, Vector2.zero, rotation, GetNeighboursForTypeAndRotation(RoadType, rotation));
		state.ObjectId = gameState.LevelState.GetNextStaticObjectId();
		Vector2 tileSize = LevelController.Instance.Grid.TileSize;
		// With tile size 2, x = 10 and a footprint 2 wide, 10 / 2 - 2 * 0.5 = 4, and the road
		// object is then placed at 4 * 2 = 8.
		state.PositionOnGrid = new Vector2(Mathf.Round(meshObject.transform.position.x / tileSize.x - state.SizeOnGrid.x * 0.5f),
			Mathf.Round(meshObject.transform.position.z / tileSize.y - state.SizeOnGrid.y * 0.5f));
		gameObject.transform.position = new Vector3(state.PositionOnGrid.x * tileSize.x, meshObject.transform.position.y,
			state.PositionOnGrid.y * tileSize.y);
		// Moves the mesh by half the footprint, e.g. 2 * 0.5 * 2 = 2, so it sits in the middle of
		// the tile.
		meshObject.transform.position = new Vector3(state.SizeOnGrid.x * 0.5f * tileSize.x, 0, state.SizeOnGrid.y * 0.5f * tileSize.y);
		MeshNode = meshObject;
		this.gameObject.name = $"[{state.Profile.ProfileId}] {state.Profile.Name}";

		RefreshState();
		state.IsPowered = true;
	}
	
	protected override void ReloadModel()
	{
		RoadProfile profile = ((RoadProfile) Profile);
		// The prefab comes from _meshRoadType, which can differ from RoadType, and Size takes the
		// x and z extents of the instance's render bounds.
		Renderer meshObject = Assets.Load<Renderer>(profile.GetPrefabPath(_meshRoadType));
		
		if (meshObject!=null)
		{
			Renderer meshInstance = Instantiate(meshObject);
			MeshNode = meshInstance.gameObject;
			Size = new Vector2(meshInstance.bounds.size.x, meshInstance.bounds.size.z);
			meshInstance.sharedMaterial = RoadMaterial;
		}
		else
		{
			// A missing prefab only logs a warning and leaves MeshNode and Size as they were.
			logger.W("Missing Road prefab: " +  profile.GetPrefabPath(_meshRoadType));
		}
	}

	public override void OnLongTap() { }

	public override void OnDestroy() { }
	#endregion

	/// <summary>
	/// Returns the neighbours that the road has.
	/// </summary>
	public byte GetNeighboursForTypeAndRotation(RoadProfile.RoadType type, int rotation)
	{
		// Road_X gives the same value for every rotation, while a rotation outside 0..3 or a type
		// with no case falls through to 0.
		switch (type)
		{
			case RoadProfile.RoadType.Road_I:
				switch (rotation)
				{
					case 0: return 5;
					case 1: return 10;
					case 2: return 5;
					case 3: return 10;
				};

				break;
			case RoadProfile.RoadType.Road_L:
				switch (rotation)
				{
					case 0: return 3;
					case 1: return 6;
					case 2: return 12;
					case 3: return 9;
				};

				break;
			case RoadProfile.RoadType.Road_U:
				switch (rotation)
				{
					case 0: return 1;
					case 1: return 2;
					case 2: return 4;
					case 3: return 8;
				};

				break;
			case RoadProfile.RoadType.Road_T:
				switch (rotation)
				{
					case 0: return 11;
					case 1: return 7;
					case 2: return 14;
					case 3: return 13;
				};

				break;
			case RoadProfile.RoadType.Road_X:
				return 15;
		}

		return 0;
	}
}
