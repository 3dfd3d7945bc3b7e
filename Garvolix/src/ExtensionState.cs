/*
 * Level object state for a map extension whose grid position and size are always read from its
 * profile's area rather than from stored fields.
 */
using UnityEngine;

public class ExtensionState : LevelObjectState {
    public ExtensionState(ExtensionProfile profile) {
        profileId = profile.ProfileId;
        positionOnGrid = profile.Area.position;
    }

    public override Vector2 PositionOnGrid {
        get { return ((ExtensionProfile) Profile).Area.position; }
        set { base.PositionOnGrid = value; }
    }

    public override Vector2 SizeOnGrid {
        get { return ((ExtensionProfile) Profile).Area.size; }
    }
}
