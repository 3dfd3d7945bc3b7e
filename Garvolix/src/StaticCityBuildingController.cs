/*
 * Turns a building mesh already placed in the scene into a fixed city building. InitWithMeshNode
 * builds a CityBuildingState from the mesh's transform, snaps this object onto the grid, moves the
 * mesh to the footprint centre and loads the model. It also subscribes to the level-loaded event
 * so RefreshState runs again, and OnDestroy removes that subscription. A tap opens the menu linked
 * to the mesh, while long taps, visit taps and power refresh do nothing.
 */
using System;
using System.Linq;
using UnityEngine;

public class StaticCityBuildingController : BuildingController
{
    private EventSubscription levelLoadedSub;

    public override bool IsStatic { get { return true; } }
    public override bool IsStorable { get { return false; } }

    public override void InitWithMeshNode(GameObject meshObject, int profileId, GameState gameState)
    {
		ProfileId = profileId;

		// Snaps the yaw to a quarter-turn count from 0 to 3; e.g. 350 degrees rounds to 4 and
		// wraps to 0. The negative check guards the modulo of a negative count.
		int rot = Mathf.RoundToInt(meshObject.transform.localRotation.eulerAngles.y / 90f) % 4;
		if (rot < 0)
			rot += 4;

        state = new CityBuildingState(profileId, Vector2.zero, rot)
        {
            ObjectId = gameState.LevelState.GetNextStaticObjectId(),
            IsPowered = true
        };
        

        // The cell is the mesh position in tiles minus half the footprint, rounded. E.g. with tile
        // size (2, 2), a 2 by 2 footprint and the mesh at x 12, the cell is 5, this object moves
        // to x 10, and the mesh is set to local x 2.
        Vector2 tileSize = LevelController.Instance.Grid.TileSize;

        state.PositionOnGrid = new Vector2(
            Mathf.Round(meshObject.transform.position.x / tileSize.x - state.SizeOnGrid.x * 0.5f),
            Mathf.Round(meshObject.transform.position.z / tileSize.y - state.SizeOnGrid.y * 0.5f)
            );
        transform.position = new Vector3(state.PositionOnGrid.x * tileSize.x, meshObject.transform.position.y, state.PositionOnGrid.y * tileSize.y);

        // building positioning
        meshObject.transform.position = new Vector3(state.SizeOnGrid.x*0.5f*tileSize.x, 0, state.SizeOnGrid.y*0.5f*tileSize.y);

        MeshNode = meshObject;
        gameObject.name = string.Format("[{0}] {1}", state.Profile.ProfileId, state.Profile.Name);

        // Runs RefreshState again whenever a save-game part of the level loads.
        levelLoadedSub = EventSubscription.Create(GameEvent.LevelSaveGamePartLoaded, RefreshStaticState);
        EventManager.Instance.Subscribe(levelLoadedSub);

        ReloadModel();
    }

    private void RefreshStaticState(EventData data)
    {
        RefreshStaticState(data.Get<GameState>("gameState"));
    }

    public override void RefreshStaticState(GameState gameState)
    {
        RefreshState();
    }

    public override bool IsActive()
    {
        return true;
    }

    public override void OnVisitTap()
    {
    }

    protected override void HandleTap()
    {
        ShowLinkedMenu();
    }

    public override void OnLongTap()
    {}

    public override void OnDestroy()
    {
        if (levelLoadedSub != null)
        {
            EventManager.Instance.Unsubscribe(levelLoadedSub);
        }
    }

    protected override void RefreshMeshNode()
    {
        // Uses the BuildingMesh already under this object or adds one to it, so meshNode can be
        // this object itself.
        MeshInfo = GetComponentInChildren<BuildingMesh>() ?? gameObject.AddComponent<BuildingMesh>();
        meshNode = MeshInfo.gameObject;
        AddTrafficCollider();
    }

    protected override void ReloadModel()
    {
        RefreshMeshNode();
        ReloadMaterial();
        ReloadColliders();
        ReloadParking();
        MeshInfo.enabled = true;
    }

    public override void RefreshState()
    {
        ReloadModel();
    }

    protected override void TryRefreshingPower(LevelGrid grid, bool refreshPowerState, bool refreshTrafficConnection)
    {}


	/// <summary>
	/// The mesh's local position, which InitWithMeshNode set to the footprint centre.
	/// </summary>
	public override Vector3 GetBottomPosition() {
		return meshNode.transform.localPosition;
	}
        
    /// <summary>
    /// Opens a menu only when the mesh's tap menu is linkable, and a BuildingMenu also gets this
    /// building as its target.
    /// </summary>
    protected void ShowLinkedMenu()
    {
        if (MeshInfo.OnTapMenu != null && MeshInfo.OnTapMenu is ILinkedMenu)
        {
            var menu = (MeshInfo.OnTapMenu as ILinkedMenu).CreateLinked();
            if (menu is BuildingMenu)
            {
                (menu as BuildingMenu).Target = this;
            }

            MenuManager.Instance.ShowMenu(menu as BaseMenu, MenuManager.MenuDisplayMode.Single);
        }
    }
}
