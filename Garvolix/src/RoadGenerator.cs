/*
 * Builds road tiles for a level. InitializeObject takes the StaticCityRoadController from the
 * parent object and initializes it with this node, ProfileId, the game state and both road types.
 * OnValidate, which Unity runs in the editor, sets DerivedRoadType from the tile's mesh name.
 */
using UnityEngine;

public sealed class RoadGenerator : LevelBuildingGenerator
{
    public RoadProfile.RoadType RoadType;

    [ReadOnlyField]
    public RoadProfile.RoadType DerivedRoadType;

    protected override LevelObjectController InitializeObject(GameObject parent, GameState gameState)
    {
        StaticCityRoadController road = parent.GetComponent<StaticCityRoadController>();
        road.InitWithMeshNode(gameObject, ProfileId, gameState, RoadType, DerivedRoadType);
        return road;
    }

    /// <summary>
    /// Automatically detect and set road type.
    /// </summary>
    void OnValidate()
    {
        // Requires a MeshFilter with an assigned shared mesh. A name matching none of the five
        // cases leaves DerivedRoadType at its previous value.
        string meshName = GetComponent<MeshFilter>().sharedMesh.name;
        if (meshName == "road tile.007")
        {
            DerivedRoadType = RoadProfile.RoadType.Road_I;
        }
        else if (meshName == "road tile.004")
        {
            DerivedRoadType = RoadProfile.RoadType.Road_T;
        }
        else if (meshName == "road tile.006")
        {
            DerivedRoadType = RoadProfile.RoadType.Road_L;
        }
        else if (meshName == "road tile.003")
        {
            DerivedRoadType = RoadProfile.RoadType.Road_X;
        }
        else if (meshName == "road tile.005")
        {
            DerivedRoadType = RoadProfile.RoadType.Road_U;
        }
    }
}
