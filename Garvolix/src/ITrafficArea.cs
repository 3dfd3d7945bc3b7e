using UnityEngine;

/// <summary>
/// An area (road tile or building) that reacts to a vehicle entering it.
/// </summary>
public interface ITrafficArea {
	/// <summary>
	/// Called when the vehicle enters the area coming from the given grid position; returns the
	/// speed factor the vehicle takes inside the area.
	/// </summary>
	float VehicleAreaEnter(VehicleController vehicle, Vector2 fromPositionOnGrid);
}
