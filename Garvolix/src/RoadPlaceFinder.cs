/*
 * Finds grid positions inside a search rectangle where a road of the profile's size can go. A
 * position qualifies when its footprint is already road or is empty, and the footprint lies inside
 * the profile's region. Matches are added to the public foundPositions list, which is cleared only
 * at construction, so repeated searches accumulate. SortFoundPositions then orders the list by a
 * caller-given priority of criteria.
 */
using System.Collections.Generic;
using NanoUtils;
using UnityEngine;


public class RoadPlaceFinder
{
    public struct FoundPositionData
    {
        public readonly Vector2 position;
        /// <summary>
        /// True when the footprint is already covered by road.
        /// </summary>
        private readonly bool isRoad;


        public FoundPositionData(Vector2 position, bool isRoad)
        {
            this.position = position;
            this.isRoad = isRoad;
        }


        private float GetSquaredDistenceToPoint(Vector2 point)
        {
            return Utility.GetDistanceSquared(position, point);
        }


        public int CompareByDistance(Vector2 center, FoundPositionData other)
        {
            // Compares squared distances, which give the same order as real distances without a
            // square root.
            float distance = GetSquaredDistenceToPoint(center);
            float otherDistance = other.GetSquaredDistenceToPoint(center);
            return distance.CompareTo(otherDistance);
        }


        public int CompareByRoad(FoundPositionData other)
        {
            // Road positions come before non-road positions. Two positions of the same kind
            // compare as equal.
            if (this.isRoad)
            {
                if (other.isRoad == false)
                    return -1; // this before other
            }
            else
            {
                if (other.isRoad)
                    return 1; // other before that
            }

            return 0;
        }
    }


    public enum PlaceSortCriterion
    {
        Distance,
        Road
    }

    /// <summary>
    /// The far-corner bounds check tests a point 0.1 inside the footprint's far corner rather than
    /// the corner itself.
    /// </summary>
    private static readonly Vector2 ReallyShortVector = new Vector2(0.1f, 0.1f);

    private LevelGrid grid;
    private RoadProfile roadProfile;

    public readonly List<FoundPositionData> foundPositions = new List<FoundPositionData>(32);


    public RoadPlaceFinder(LevelGrid levelGrid, RoadProfile road)
    {
        Init(levelGrid, road);
    }


    private void Init(LevelGrid levelGrid, RoadProfile road)
    {
        roadProfile = road;
        grid = levelGrid;
        ClearFoundPositions();
    }


    public void FindAvailableSpotsInRegion(Vector2 searchRegionOrigin, Vector2 searchRegionSize)
    {
        FindAvailableSpotsInRegionForRotation(searchRegionOrigin, searchRegionSize, roadProfile.SizeOnGrid);
    }


    private void FindAvailableSpotsInRegionForRotation(Vector2 searchRegionOrigin, Vector2 searchRegionSize, Vector2 objectSize)
    {
        // Last origin whose footprint still fits the search rectangle. Origin (0,0), size (10,10)
        // and object (2,2) scan x and y from 0 to 8.
        var regionEnd = searchRegionOrigin + searchRegionSize - objectSize;

        for (int x = Mathf.RoundToInt(searchRegionOrigin.x); x <= Mathf.RoundToInt(regionEnd.x); x++)
        {
            for (int y = Mathf.RoundToInt(searchRegionOrigin.y); y <= Mathf.RoundToInt(regionEnd.y); y++)
            {
                Vector2 currentSearchPosition = new Vector2(x, y);

                if (IsPositionWithinRegionBounds(currentSearchPosition, objectSize))
                {
                    // The road test runs first, so a footprint that counts as road is never
                    // recorded as empty.
                    if (grid.IsGridPositionObjectType(typeof(RoadController), currentSearchPosition, objectSize))
                    {
                        foundPositions.Add(new FoundPositionData(currentSearchPosition, true));
                    }
                    else if (grid.IsGridPositionEmpty(currentSearchPosition, objectSize))
                    {
                        foundPositions.Add(new FoundPositionData(currentSearchPosition, false));
                    }
                }
            }
        }
    }


    public void SortFoundPositions(PlaceSortCriterion[] sortCriteriaPriority, Vector2 center = new Vector2())
    {
        // Criteria are tried in array order, and the first non-zero result decides. For [Road,
        // Distance], road spots come first, each group nearest to center. List.Sort is not stable,
        // so positions that tie on every criterion may end in any order.
        foundPositions.Sort((FoundPositionData first, FoundPositionData second) =>
        {
            foreach (PlaceSortCriterion sortCriterion in sortCriteriaPriority)
            {
                int result = 0;
                switch (sortCriterion)
                {
                    case PlaceSortCriterion.Distance:
                        result = first.CompareByDistance(center, second);
                        break;
                    case PlaceSortCriterion.Road:
                        result = first.CompareByRoad(second);
                        break;
                }

                bool terminateOnFirstNonZeroReturnValue = result != 0;
                if (terminateOnFirstNonZeroReturnValue)
                {
                    return result;
                }
            }

            return 0;
        });
    }


    private void ClearFoundPositions()
    {
        foundPositions.Clear();
    }


    private bool IsPositionWithinRegionBounds(Vector2 gridPosition, Vector2 sizeOnGrid)
    {
        return roadProfile.Region.Area.Contains(gridPosition) && roadProfile.Region.Area.Contains(gridPosition + sizeOnGrid - ReallyShortVector);
    }
}
