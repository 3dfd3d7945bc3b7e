using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tile vehicles pass through (road or bridge): its grid entries and exits and the waypoints
/// between them on each track.
/// </summary>
public interface ITrafficPassage : ITrafficObject {
	/// <summary>
	/// Whether the passage is a node of the route graph (a crossing or dead end rather than a
	/// straight piece).
	/// </summary>
	bool IsNode();

	Vector2 GetPositionOnGrid();

	List<Vector2> GetEnterPositionsOnGrid();

	List<Vector2> GetExitPositionsOnGrid(Vector2 enterPositionOnGrid);

	Vector2 GetEnterPositionOnGridForPosition(Vector3 position);

	Vector3 GetEnterPosition(Vector2 enterPositionOnGrid, int trackNum);

	Vector3 GetExitPosition(Vector2 exitPositionOnGrid, int trackNum);

	List<Vector3> GetPassWaypoints(Vector2 enterPositionOnGrid, int enterTrackNum, Vector2 exitPositionOnGrid, int exitTrackNum);
}
