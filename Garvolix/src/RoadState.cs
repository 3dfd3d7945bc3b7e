/*
 * Road tile state that stores which of its four sides connect to other roads as a bit mask of
 * Direction flags (UP 1, RIGHT 2, DOWN 4, LEFT 8). Connect and Disconnect update both tiles of a
 * pair, and every mask change made through Neighbours recomputes the tile's rotation and raises
 * the state-changed event. GetRoadType and GetRotation together map a mask to one of the U, I, L,
 * T or X pieces and the quarter turn to draw it with. The mask is saved as an int next to the base
 * level object data.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoadState : LevelObjectState {
    private byte _neighbours;

    public RoadState() {
    }

    /// <summary>
    /// Copies profile, transform and mask, and gives the new tile its own list of passed upgrades,
    /// so later upgrades on either tile do not affect the other.
    /// </summary>
    public RoadState(RoadState old) {
        _neighbours = old._neighbours;
        profileId = old.profileId;
        profile = old.profile;
        rotation = old.rotation;
        positionOnGrid = old.positionOnGrid;
        passedUpgrades = new List<int>(old.passedUpgrades);
    }

    public RoadState(int profileId, Vector2 positionOnGrid, int rotation, byte neighbours)
            : base(profileId, positionOnGrid, rotation) {
        _neighbours = neighbours;
    }

    public RoadState(int upgradePathId) : base(upgradePathId) {
    }

    public byte Neighbours {
        get { return _neighbours; }
        set {
            byte old = _neighbours;
            _neighbours = value;
            if (old != _neighbours) {
                // Rotation is rederived only when the mask actually changes, so assigning the same
                // value raises no event.
                rotation = GetRotation(GetNumberOfNeighbours());
                OnStateChanged();
            }
        }
    }

    /// <summary>
    /// Reads the cached profile field directly, so it is null until that field is loaded, and also
    /// for profiles that are not a RoadProfile.
    /// </summary>
    public RoadProfile Profile {
        get { return profile as RoadProfile; }
    }

    public static Direction OppositeDirection(Direction mask) {
        switch (mask) {
            case Direction.DOWN:
                return Direction.UP;
            case Direction.LEFT:
                return Direction.RIGHT;
            case Direction.RIGHT:
                return Direction.LEFT;
            case Direction.UP:
                return Direction.DOWN;
        }

        return Direction.DOWN;
    }

    public bool IsHorizontal() {
        // Masks 2, 8 and 10 (RIGHT, LEFT, or both) are horizontal.
        switch (_neighbours) {
            case 8:
            case 10:
            case 2:
                return true;
        }

        return false;
    }

    public bool IsVertical() {
        // Masks 1, 4 and 5 (UP, DOWN, or both) are vertical.
        switch (_neighbours) {
            case 1:
            case 4:
            case 5:
                return true;
        }

        return false;
    }

    public bool IsStraightPass() {
        switch (_neighbours) {
            case 10:
            case 5:
                return true;
        }

        return false;
    }

    public bool HasNeighbour(Direction mask) {
        return !((Neighbours & (byte) (mask)) == 0);
    }

    public bool HasOnlyNeighbour(Direction mask) {
        return Neighbours == (byte) mask;
    }

    public void SetNeighbour(Direction mask) {
        Neighbours |= (byte) (mask);
    }

    public void RemoveNeighbour(Direction mask) {
        Neighbours &= (byte) ~((byte) mask);
    }

    public int GetNumberOfNeighbours() {
        int neighbours = 0;
        neighbours += ((_neighbours & (byte) Direction.UP) > 0) ? 1 : 0;
        neighbours += ((_neighbours & (byte) Direction.LEFT) > 0) ? 1 : 0;
        neighbours += ((_neighbours & (byte) Direction.RIGHT) > 0) ? 1 : 0;
        neighbours += ((_neighbours & (byte) Direction.DOWN) > 0) ? 1 : 0;
        return neighbours;
    }

    public Direction GetNearestNeighbour(Vector2 positionOnGrid) {
        if (HasNeighbour(Direction.UP))
            return Direction.UP;
        if (HasNeighbour(Direction.DOWN))
            return Direction.DOWN;
        if (HasNeighbour(Direction.LEFT))
            return Direction.LEFT;

        return Direction.RIGHT;
    }

    public RoadProfile.RoadType GetRoadType(int numOfNeighbours) {
        switch (numOfNeighbours) {
            case 1:
                return RoadProfile.RoadType.Road_U;
            case 2:
                // Two neighbours on opposite sides (mask 5 or 10) form a straight piece; any other
                // pair is a corner.
                return IsHorizontal() || IsVertical() ? RoadProfile.RoadType.Road_I : RoadProfile.RoadType.Road_L;
            case 3:
                return RoadProfile.RoadType.Road_T;
            // Zero neighbours also falls here and yields Road_X.
            default:
                return RoadProfile.RoadType.Road_X;
        }
    }

    private int GetRotation(int numOfNeighbours) {
        switch (numOfNeighbours) {
            case 1:
                // With a single neighbour, the turn counts quarter steps from UP, so RIGHT gives
                // 1, DOWN 2 and LEFT 3.
                switch (_neighbours) {
                    case 1:
                        return 0;
                    case 2:
                        return 1;
                    case 4:
                        return 2;
                    case 8:
                        return 3;
                }

                break;
            case 2:
                // Straight pieces use 0 for vertical and 1 for horizontal; corners rotate from
                // UP|RIGHT (3) through RIGHT|DOWN (6) and DOWN|LEFT (12) to UP|LEFT (9).
                switch (_neighbours) {
                    case 5:
                        return 0;
                    case 10:
                        return 1;
                    case 3:
                        return 0;
                    case 6:
                        return 1;
                    case 12:
                        return 2;
                    case 9:
                        return 3;
                }

                break;
            case 3:
                // Junctions are keyed by the missing side: without DOWN (11) gives 0, without LEFT
                // (7) gives 1, without UP (14) gives 2, and without RIGHT (13) gives 3.
                switch (_neighbours) {
                    case 11:
                        return 0;
                    case 7:
                        return 1;
                    case 14:
                        return 2;
                    case 13:
                        return 3;
                }

                break;
            case 4:
                return 0;
        }

        return 0;
    }

    public void Connect(RoadState road) {
        // The x axis is checked first and y only when x is equal; a road with a larger x than the
        // other has it on its LEFT. Identical positions set nothing.
        if (PositionOnGrid.x - road.PositionOnGrid.x > 0) {
            SetNeighbour(Direction.LEFT);
            road.SetNeighbour(Direction.RIGHT);
            return;
        }

        if (PositionOnGrid.x - road.PositionOnGrid.x < 0) {
            SetNeighbour(Direction.RIGHT);
            road.SetNeighbour(Direction.LEFT);
            return;
        }

        if (PositionOnGrid.y - road.PositionOnGrid.y > 0) {
            SetNeighbour(Direction.DOWN);
            road.SetNeighbour(Direction.UP);
        } else if (PositionOnGrid.y - road.PositionOnGrid.y < 0) {
            SetNeighbour(Direction.UP);
            road.SetNeighbour(Direction.DOWN);
        }
    }

    public void Disconnect(RoadState road) {
        // Mirrors Connect, clearing the same pair of flags on both tiles.
        if (PositionOnGrid.x - road.PositionOnGrid.x < 0) {
            RemoveNeighbour(Direction.RIGHT);
            road.RemoveNeighbour(Direction.LEFT);
            return;
        }

        if (PositionOnGrid.x - road.PositionOnGrid.x > 0) {
            RemoveNeighbour(Direction.LEFT);
            road.RemoveNeighbour(Direction.RIGHT);
            return;
        }

        if (PositionOnGrid.y - road.PositionOnGrid.y < 0) {
            RemoveNeighbour(Direction.UP);
            road.RemoveNeighbour(Direction.DOWN);
        } else if (PositionOnGrid.y - road.PositionOnGrid.y > 0) {
            RemoveNeighbour(Direction.DOWN);
            road.RemoveNeighbour(Direction.UP);
        }
    }

    public override bool Decode(IDecoder coder) {
        bool result = base.Decode(coder);

        int neighbours;
        coder.Get("neighbours", out neighbours, 0);
        // Assigning through the property after base.Decode means a non-zero saved mask on a fresh
        // state overwrites the decoded rotation; with mask 6 the rotation becomes 1, while a zero
        // mask keeps the saved rotation.
        Neighbours = (byte) neighbours;

        return result;
    }

    public override void Encode(IEncoder coder) {
        base.Encode(coder);
        coder.Add("neighbours", (int) _neighbours);
    }
}
