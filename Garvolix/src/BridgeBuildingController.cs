/*
 * The bridge gives traffic one fixed arched route in each horizontal direction. Both routes are
 * built once, when the building is initialised, from a shared list of offsets. The waypoint lists
 * start empty, so initialisation must run before any passage query. Each query picks a direction
 * by comparing an x coordinate with the building's center: coming in from the left gives the
 * left-to-right route, and anything else gives the reverse. Only the two cells beside the bridge
 * on its own row are offered as entries and exits.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BridgeBuildingController : StaticCityBuildingController, ITrafficPassage, ITrafficObject
{
    /// <summary>
    /// These are local offsets from the building's grid corner. They run from x 16 down to 0.7, and
    /// their height climbs to 1.1 in the middle and falls back, which traces the arch.
    /// </summary>
    private static Vector3[] middleWaypoints =
    {
        new Vector3(16f, 0.05f, 1f),
        new Vector3(15.2f, 0.22f, 1f),
        new Vector3(14f, 0.55f, 1f),
        new Vector3(12.4f, 0.85f, 1f),
        new Vector3(11f, 1f, 1f),
        new Vector3(9.6f, 1.1f, 1f),
        new Vector3(6.4f, 1.1f, 1f),
        new Vector3(5f, 1f, 1f),
        new Vector3(3.6f, 0.85f, 1f),
        new Vector3(2f, 0.55f, 1f),
        new Vector3(0.7f, 0.2f, 1f),
    };

    /// <summary>
    /// Each lane is shifted in z by this amount, one each way, so the two directions run 0.5 apart.
    /// </summary>
    private static float waypointOffset = 0.25f;

    private List<Vector3> leftToRightWaypoints = new List<Vector3>();
    private List<Vector3> rightToLeftWaypoints = new List<Vector3>();

    public override void InitWithMeshNode(GameObject meshObject, int profileId, GameState gameState)
    {
        base.InitWithMeshNode(meshObject, profileId, gameState);

        Vector2 tileSize = LevelController.Instance.Grid.TileSize;
        Vector3 bottomOffset = new Vector3(State.PositionOnGrid.x * tileSize.x, 0f,
                                   State.PositionOnGrid.y * tileSize.y - waypointOffset);
        Vector3 topOffset = new Vector3(State.PositionOnGrid.x * tileSize.x, 0f, 
                                State.PositionOnGrid.y * tileSize.y + waypointOffset);
        // Reversing the array makes the left-to-right route start at x 0.7 and end at 16. For
        // example, grid position (3,2) with tile size (4,4) gives a bottomOffset of (12,0,7.75),
        // so that route's first point is (12.7,0.2,8.75).
        for (int i = 0; i < middleWaypoints.Length; ++i)
        {
            rightToLeftWaypoints.Add(middleWaypoints[i] + topOffset);
            leftToRightWaypoints.Add(middleWaypoints[middleWaypoints.Length - i - 1] + bottomOffset);
        }
    }

    protected override void HandleTap()
    {
        // do nothing
    }

    // This is not in interface so it will not be visible from outside
    private Vector2 getCenterGridPosition()
    {
        // For example, a position of (3,2) and a size of (4,1) give a center of (5,2.5).
        return State.PositionOnGrid + State.SizeOnGrid * 0.5f;
    }

    private Vector3 getCenterWorldPosition()
    {
        Vector2 center = getCenterGridPosition();
        Vector2 tileSize = LevelController.Instance.Grid.TileSize;
        return new Vector3(center.x * tileSize.x, 0, center.y * tileSize.y);
    }

    #region ITrafficPassage Implementation
    public bool IsNode()
    {
        return true;
    }

    /// <summary>
    /// The exit position and both track numbers are ignored. The stored list itself is returned.
    /// </summary>
    public List<Vector3> GetPassWaypoints(Vector2 enterPositionOnGrid, int enterTrackNum,
                                          Vector2 exitPositionOnGrid, int exitTrackNum)
    {
        if (enterPositionOnGrid.x < getCenterGridPosition().x)
        {
            return leftToRightWaypoints;
        }
        else
        {
            return rightToLeftWaypoints;
        }
    }

    public Vector3 GetEnterPosition(Vector2 enterPositionOnGrid, int trackNum)
    {
        if (enterPositionOnGrid.x < getCenterGridPosition().x)
        {
            return leftToRightWaypoints[0];
        }
        else
        {
            return rightToLeftWaypoints[0];
        }
    }

    public Vector3 GetExitPosition(Vector2 exitPositionOnGrid, int trackNum)
    {
        if (exitPositionOnGrid.x < getCenterGridPosition().x)
        {
            // Both lists have the same length, so either count gives the last index. Leaving on
            // the left means the right-to-left route ends there.
            return rightToLeftWaypoints[leftToRightWaypoints.Count - 1];
        }
        else
        {
            return leftToRightWaypoints[rightToLeftWaypoints.Count - 1];
        }
    }

    public Vector2 GetEnterPositionOnGridForPosition(Vector3 position)
    {
        // This compares in world space, because the caller supplies a world position.
        if (position.x < getCenterWorldPosition().x)
        {
            return State.PositionOnGrid + new Vector2(-1f, 0f);
        }
        else
        {
            return State.PositionOnGrid + new Vector2(State.SizeOnGrid.x, 0f);
        }
    }

    public List<Vector2> GetEnterPositionsOnGrid()
    {
        return new List<Vector2>()
        {
            State.PositionOnGrid + new Vector2(-1f, 0f),
            State.PositionOnGrid + new Vector2(State.SizeOnGrid.x, 0f),
        };
    }

    public List<Vector2> GetExitPositionsOnGrid(Vector2 enterPositionOnGrid)
    {
        List<Vector2> exitPositions = new List<Vector2>();
        // Each entry yields exactly one exit, on the opposite side of the bridge.
        if (enterPositionOnGrid.x < getCenterGridPosition().x)
        {
            exitPositions.Add(State.PositionOnGrid + new Vector2(State.SizeOnGrid.x, 0f));
        }
        else
        {
            exitPositions.Add(State.PositionOnGrid + new Vector2(-1f, 0f));
        }
        return exitPositions;
    }

    #endregion
}
