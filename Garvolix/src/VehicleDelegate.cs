using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Callbacks a VehicleController uses to plan its trips (implemented by TrafficManager).
/// </summary>
public interface VehicleDelegate {
	ITrafficEndpoint GetRandomSpawnPoint(VehicleController vehicle);

	ITrafficEndpoint GetRandomExitPoint(VehicleController vehicle);

	bool TransferVehicleToDestination(VehicleController vehicle, BuildingController newDestination);

	bool CanStartTrip(VehicleController vehicle);

	/// <summary>
	/// Plans a trip from the vehicle's home to the destination; returns the waypoints, or null
	/// when no route or parking space was found.
	/// </summary>
	List<Vector3> StartNewTrip(VehicleController vehicle, ITrafficEndpoint destinationEndpoint);

	List<Vector3> StartHomeTrip(VehicleController vehicle);

	void EndTrip(VehicleController vehicle);

	bool ShouldDestroy();

	bool ShouldWaitOnDestination(VehicleController vehicle);

	void DestroyVehicle(VehicleController vehicle);

	Vector2 GetGridPosition(VehicleController vehicle);

	bool IsPathPointValid(Vector3 position, VehicleController vehicle);
}
