using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A parking slot of a building, in the local space of the building's mesh node. It holds a number
/// of free spots that vehicles claim and give back, and the way a vehicle drives between the
/// building's entry/exit point and the slot.
/// </summary>
[Serializable]
public class ParkingSpace {
	/// <summary>
	/// Where vehicles park, local to the mesh node.
	/// </summary>
	public Vector3 Position;

	/// <summary>
	/// Heading of a vehicle parked here, in degrees around the up axis of the world; the mesh's
	/// rotation is taken off it when a vehicle is placed.
	/// </summary>
	public float Angle;

	/// <summary>
	/// Free spots left; claiming takes one, unclaiming gives it back.
	/// </summary>
	public int NumberOfSpots = 1;

	/// <summary>
	/// Where a vehicle coming from the road enters the building's footprint.
	/// </summary>
	public Vector3 EntryPoint;

	/// <summary>
	/// Where a vehicle leaving the slot joins the road again.
	/// </summary>
	public Vector3 ExitPoint;

	/// <summary>
	/// Local waypoints from the entry point to the slot (the slot's position ends the way).
	/// </summary>
	public List<Vector3> WayTo = new List<Vector3>();

	/// <summary>
	/// Local waypoints from the slot to the exit point.
	/// </summary>
	public List<Vector3> WayFrom = new List<Vector3>();

	/// <summary>
	/// A parking space stands for its position wherever a point is expected.
	/// </summary>
	public static implicit operator Vector3(ParkingSpace parkingSpace) {
		return parkingSpace.Position;
	}
}
