using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Origin or destination of a vehicle trip, with the parking spaces vehicles claim on it.
/// </summary>
public interface ITrafficEndpoint : ITrafficObject {
	/// <summary>
	/// Whether vehicles may currently start or end trips here.
	/// </summary>
	bool IsActive();

	Vector2 GetPositionOnGrid();

	float GetRotation();

	TrafficEndpointType GetEndpointType();

	TrafficTypeProfile GetTrafficType();

	/// <summary>
	/// World waypoints from the entry grid position to the given parking space.
	/// </summary>
	List<Vector3> GetEnterWaypoints(Vector2 enterPositionOnGrid, ParkingSpace toParkingSpace);

	/// <summary>
	/// World waypoints from the given parking space to the exit grid position.
	/// </summary>
	List<Vector3> GetExitWaypoints(Vector2 exitPositionOnGrid, ParkingSpace fromParkingSpace);

	List<Vector2> GetEnterPositionsOnGrid(ParkingSpace parkingSpace);

	List<Vector2> GetExitPositionsOnGrid(ParkingSpace parkingSpace);

	int GetNumberOfParkingPlaces();

	/// <summary>
	/// Takes one spot of the given space (or of any free space); null when all are full.
	/// </summary>
	ParkingSpace ClaimParkingSpace(ParkingSpace parkingSpace = null);

	/// <summary>
	/// Gives back a spot taken with ClaimParkingSpace.
	/// </summary>
	void UnclaimParkingSpace(ParkingSpace parkingSpace);

	Vector3 WorldPositionOfParkingSpace(ParkingSpace parkingSpace);
}
