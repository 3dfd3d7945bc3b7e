/*
 * Finds grid spots where a building fits. It scans a rectangular window of origins and keeps each
 * one where the footprint lies inside the profile's region area and the grid reports the cells
 * empty or already holding this building. For each spot it records which rotations fit and which
 * sides border roads, then sorts the spots by a priority list of criteria. Rotations 0 to 3 are
 * bit masks, with bit n standing for rotation n. Side n is the one-cell strip built by
 * GetSideRectForPositionAndSize, so side bits and rotation bits line up. Calls go Init (which
 * clears results), then FindAvailableSpotsInRegion (which appends), then SortFoundPositions, then
 * foundPositions is read.
 */
using System;
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

public class BuildingPlaceFinder
{
	public LevelGrid grid;
	public LevelObjectController targetObject;
	public List<FoundPositionData> foundPositions = new List<FoundPositionData>(32);
	public static NanoLog logger = NanoLog.CreateLogger("BuildingPlaceFinder", Color.blue, true);
	/// <summary>
	/// Rect.Contains treats xMax and yMax as exclusive. Pulling the far corner in lets a footprint
	/// that ends exactly on the region edge count as inside. In a region 0 to 10, a size-2
	/// footprint at 8 has its far corner at 10, which fails; 9.9 passes.
	/// </summary>
	protected static Vector2 reallyShortVector = new Vector2(0.1f, 0.1f);

	public enum PlaceSortCriterion
	{
		Distance,
		RoadConnection,
		RoadFacing,
		PreferedRotation,
	}

	/// <summary>
	/// roadConnections has a bit for each side with any road cell next to it. fullRoadConnections
	/// has a bit for each side whose cells next to it are all road.
	/// </summary>
	public struct FoundPositionData
	{
		public Vector2 position;

		private Vector2 center;
		private int rotations;
		private int roadConnections;
		private int fullRoadConnections;

		public FoundPositionData(Vector2 position, int rotations, int roadConnections, int fullRoadConnections, Vector2 center)
		{
			this.position = position;
			this.center = center;
			this.rotations = rotations;
			this.roadConnections = roadConnections;
			this.fullRoadConnections = fullRoadConnections;
		}

		public float GetSquaredDistenceToPoint(Vector2 point)
		{
			return Utility.GetDistanceSquared(center, point);
		}

		public bool HasRoadConnection()
		{
			return roadConnections != 0;
		}

		public bool HasFullRoadConnection()
		{
			return fullRoadConnections != 0;
		}

		public bool CanFaceRoad()
		{
			// The side mask is ANDed with the rotation mask, so this is true when some allowed
			// rotation n has a road on side n.
			return (roadConnections & rotations) != 0;
		}

		public bool CanFaceFullRoad()
		{
			return (fullRoadConnections & rotations) != 0;
		}

		public bool HasRotation(int rotation)
		{
			return (rotations & (1 << rotation)) != 0;
		}

		public int GetClosestRotation(int startRotation)
		{
			return GetClosestAvailableRotation(rotations, startRotation);
		}

		/// <summary>
		/// Preference order is a rotation facing an all-road side, then one facing any road, then
		/// the nearest allowed rotation. With rotations 0b0101, road sides 0b0100 and preferred
		/// rotation 0, the result is 2.
		/// </summary>
		public int GetRoadOrClosestRotation( int preferedRotation )
		{
			int fullRoadMask = fullRoadConnections & rotations;
			if (fullRoadMask != 0)
				return GetClosestAvailableRotation(fullRoadMask, preferedRotation);

			int roadMask = roadConnections & rotations;
			if (roadMask != 0)
				return GetClosestAvailableRotation(roadMask, preferedRotation);

			return GetClosestRotation(preferedRotation);
		}

		/// <summary>
		/// Keeps the preferred rotation if it is allowed. Only otherwise does it fall back to
		/// road-facing rotations.
		/// </summary>
		public int GetPreferedOrRoadRotation( int preferedRotation )
		{
			if (HasRotation( preferedRotation) )
				return preferedRotation;

			return GetRoadOrClosestRotation(preferedRotation);
		}

		public int GetBestRotation( int preferedRotation, bool prioritizeRoad )
		{
			return prioritizeRoad ?  GetRoadOrClosestRotation( preferedRotation ) : GetPreferedOrRoadRotation( preferedRotation );
		}

		/// <summary>
		/// Walks upward from the preferred rotation and wraps past 3. For preferred 3 and mask
		/// 0b0010, it tests 3, then 0, then 1 and returns 1. It returns -1 when none of the low
		/// four bits are set.
		/// </summary>
		public static int GetClosestAvailableRotation( int availableRotations, int preferedRotation )
		{
			for (int step = 0; step < 4; step++)
			{
				int testDirection = (preferedRotation + step) % 4;
				if( (availableRotations & (1 << testDirection)) != 0 )
				{
					return testDirection;
				}
			}

			logger.W("No awailable direciton found: " + availableRotations + " start: " + preferedRotation);
			return -1;
		}
		
		public int CompareByDistance(Vector2 center, FoundPositionData other)
		{
			float distance = this.GetSquaredDistenceToPoint(center);
			float otherDistance = other.GetSquaredDistenceToPoint(center);

			return distance.CompareTo(otherDistance);
		}

		/// <summary>
		/// Spots with a road connection sort first. A result of 0 lets the next criterion decide.
		/// </summary>
		public int CompareByRoadConnection(FoundPositionData other)
		{
			if (HasRoadConnection())
			{
				if (!other.HasRoadConnection())
				{
					return -1;
				}
			}
			else
			{
				if (other.HasRoadConnection())
				{
					return 1;
				}
			}

			return 0;
		}

		public int CompareByRoadFacing(FoundPositionData other)
		{
			if (CanFaceRoad())
			{
				if (!other.CanFaceRoad())
				{
					return -1;
				}
			}
			else
			{
				if (other.CanFaceRoad())
				{
					return 1;
				}
			}

			return 0;
		}

		/// <summary>
		/// Spots that allow the preferred rotation sort before those that do not.
		/// </summary>
		public int CompareByPreferedRotation(int preferedRotation, FoundPositionData other)
		{
			if (HasRotation(preferedRotation))
			{
				if (!other.HasRotation(preferedRotation))
				{
					return -1;
				}
			}
			else
			{
				if ( other.HasRotation(preferedRotation) )
				{
					return 1;
				}
			}
			
			return 0;
		}
	}

	public BuildingPlaceFinder(LevelGrid levelGrid, LevelObjectController targetObject)
	{
		Init(levelGrid, targetObject);
	}

	public void Init(LevelGrid levelGrid, LevelObjectController targetObject)
	{
		this.targetObject = targetObject;
		this.grid = levelGrid;

		foundPositions.Clear();
	}

	/// <summary>
	/// A square footprint is searched once with every allowed rotation. Otherwise mask 5 (rotations
	/// 0 and 2) uses the size as given and mask 10 (rotations 1 and 3) uses the swapped size, so
	/// the same origin can be added once for each orientation.
	/// </summary>
	public void FindAvailableSpotsInRegion( Vector2 searchRegionOrigin, Vector2 searchRegionSize, int allowedRotations, bool checkRoads )
	{
		Vector2 sizeOnGrid = targetObject.Profile.SizeOnGrid;

		if (sizeOnGrid.x == sizeOnGrid.y)
		{
			FindAvailableSpotsInRegionForRotation(searchRegionOrigin, searchRegionSize, sizeOnGrid, allowedRotations, checkRoads);
		}
		else
		{
			int rotation0Mask = allowedRotations & 5;
			int rotation90Mask = allowedRotations & 10;
			if( rotation0Mask != 0 )
				FindAvailableSpotsInRegionForRotation(searchRegionOrigin, searchRegionSize, sizeOnGrid, rotation0Mask, checkRoads);

			if (rotation90Mask != 0)
				FindAvailableSpotsInRegionForRotation(searchRegionOrigin, searchRegionSize, sizeOnGrid.GetSwapped(), rotation90Mask, checkRoads);
		}
	}

	private void FindAvailableSpotsInRegionForRotation( Vector2 searchRegionOrigin, Vector2 searchRegionSize, Vector2 objectSize, int allowedRotations, bool checkRoads )
	{
		Vector2 halfSizeForRotation = objectSize * 0.5f;
		// Last origin at which the footprint still fits in the window. With window origin (40,30),
		// window size (20,20) and object (3,2) it is (57,48), and both loops include their end
		// values.
		Vector2 toTargetPosition = searchRegionOrigin + searchRegionSize - objectSize;
		int xMin = Mathf.RoundToInt(searchRegionOrigin.x); int xMax = Mathf.RoundToInt(toTargetPosition.x);
		int yMin = Mathf.RoundToInt(searchRegionOrigin.y); int yMax = Mathf.RoundToInt(toTargetPosition.y);
		for (int x = xMin; x <= xMax; x++)
		{
			for (int y = yMin; y <= yMax; y++)
			{
				Vector2 position = new Vector2(x, y);
				if ( IsPositionWithinRegionBounds(position, objectSize) &&
					grid.IsGridPositionEmptyOrObject(targetObject, position, objectSize) )
				{
					int roadConnection = 0; int fullRoadConnect = 0;
					if (checkRoads)
						CheckForRoadAllSides(position, objectSize, out roadConnection, out fullRoadConnect);

					// The stored centre (origin plus half size) is what the Distance criterion
					// measures from.
					foundPositions.Add((new FoundPositionData(position, allowedRotations, roadConnection, fullRoadConnect, position + halfSizeForRotation)));
				}
			}
		}
	}

	/// <summary>
	/// The comparator tries the criteria in priority order and the first non-zero result decides.
	/// center defaults to zero and preferedRotation to 0. List.Sort is not stable, so spots that
	/// tie on every criterion can come out in any order.
	/// </summary>
	public void SortFoundPositions( PlaceSortCriterion[] sortCriteriaPriority, Vector2 center = default(Vector2), int preferedRotation = 0 )
	{
		foundPositions.Sort((FoundPositionData first, FoundPositionData second) =>
		{
			for (int criterionIndex = 0; criterionIndex < sortCriteriaPriority.Length; ++criterionIndex)
			{
				int comparisonResult = 0;
				switch (sortCriteriaPriority[criterionIndex])
				{
					case PlaceSortCriterion.Distance:
						comparisonResult = first.CompareByDistance( center, second );
						break;
					case PlaceSortCriterion.PreferedRotation:
						comparisonResult = first.CompareByPreferedRotation(preferedRotation, second);
						break;
					case PlaceSortCriterion.RoadConnection:
						comparisonResult = first.CompareByRoadConnection(second);
						break;
					case PlaceSortCriterion.RoadFacing:
						comparisonResult = first.CompareByRoadFacing(second);
						break;
				}

				if (comparisonResult != 0)
				{
					return comparisonResult;
				}
			}

			return 0;
		});
	}

	public void ClearFoundPositions()
	{
		foundPositions.Clear();
	}

	/// <summary>
	/// Returns the first stored spot that allows this rotation, or -1.
	/// </summary>
	public int GetIndexForRotation(int rotation)
	{
		for (int i = 0; i < foundPositions.Count; i++)
		{
			if (foundPositions[i].HasRotation(rotation))
				return i;
		}
		return -1;
	}

	/// <summary>
	/// Tries rotations from startRotation upward, wrapping past 3. Start 2 tests 2, 3, 0, 1 in that
	/// order.
	/// </summary>
	public int GetIndexForClosestRotation(int startRotation)
	{
		for( int i = startRotation; i < startRotation + 4; i++)
		{
			int index = GetIndexForRotation(i % 4);
			if (index >= 0)
				return index;
		}
		return -1;
	}

	/// <summary>
	/// One-cell-thick strip just outside the footprint: 0 is above the top edge (y plus height), 1
	/// is right, 2 is below and 3 is left. Any other value gives an empty Rect.
	/// </summary>
	private static Rect GetSideRectForPositionAndSize( Vector2 position, Vector2 sizeOnGrid, int rotation )
	{
		switch (rotation)
		{
			case 0:
				return new Rect(new Vector2(position.x, position.y + sizeOnGrid.y), new Vector2(sizeOnGrid.x, 1));
			case 1:
				return new Rect(new Vector2(position.x + sizeOnGrid.x, position.y), new Vector2(1, sizeOnGrid.y));
			case 2:
				return new Rect(new Vector2(position.x, position.y - 1), new Vector2(sizeOnGrid.x, 1));
			case 3:
				return new Rect(new Vector2(position.x - 1, position.y), new Vector2(1, sizeOnGrid.y));
		}
		return new Rect();
	}

	public void CheckForRoadAllSides(Vector2 position, Vector2 sizeOnGrid, out int roadConnections, out int fullRoadConnections)
	{
		roadConnections = 0;
		fullRoadConnections = 0;
		for (int side = 0; side < 4; side++)
		{
			bool anyObjectNot;
			bool allObjects;
			Rect checkRect = GetSideRectForPositionAndSize(position, sizeOnGrid, side);
			// anyObjectNot sets the side's bit in roadConnections, and allObjects sets it in
			// fullRoadConnections.
			grid.IsAnyAllGridPositionObjectType( typeof(RoadController), checkRect.position, checkRect.size, out anyObjectNot, out allObjects );

			if (allObjects)
			{
				fullRoadConnections |= (1 << side);
			}
			if (anyObjectNot)
			{
				roadConnections |= (1 << side);
			}
		}
	}

	public bool CheckForRoadOneSide(Vector2 position, Vector2 sizeOnGrid, int rotation)
	{
		Rect checkRect = GetSideRectForPositionAndSize(position, sizeOnGrid, rotation);
		return grid.IsAnyGridPositionObjectType(typeof(RoadController), checkRect.position, checkRect.size);
	}

	public bool IsPositionWithinRegionBounds( Vector2 gridPosition, Vector2 sizeOnGrid )
	{
		return targetObject.Profile.Region.Area.Contains(gridPosition) && targetObject.Profile.Region.Area.Contains(gridPosition + sizeOnGrid - reallyShortVector);
	}

	/// <summary>
	/// Clamps the origin so the whole footprint fits. In a region with x from 0 to 10, a footprint
	/// of width 3 at x 12 is moved to 7.
	/// </summary>
	public Vector2 GetPositionWithinRegionBounds( Vector2 gridPosition, Vector2 sizeOnGrid )
	{
		if (! IsPositionWithinRegionBounds(gridPosition, sizeOnGrid) )
		{
			Rect regionRectAdjusted = new Rect(targetObject.Profile.Region.Area);
			regionRectAdjusted.xMax -= sizeOnGrid.x;
			regionRectAdjusted.yMax -= sizeOnGrid.y;

			gridPosition.x = Mathf.Clamp(gridPosition.x, regionRectAdjusted.xMin, regionRectAdjusted.xMax);
			gridPosition.y = Mathf.Clamp(gridPosition.y, regionRectAdjusted.yMin, regionRectAdjusted.yMax);
		}

		return gridPosition;
	}
}
