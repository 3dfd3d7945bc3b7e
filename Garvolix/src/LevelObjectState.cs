/*
 * Base saved state for any object placed on the level grid: profile id, grid position, rotation,
 * power flag and the ids of upgrades passed so far. The profile is looked up from GameProfile by
 * id, cached, and dropped whenever ProfileId changes; Decode resolves it eagerly. The setters for
 * position, rotation and profile id, and SetTransform, raise LevelObjectStateChanged, while
 * IsPowered raises its own event only on an actual change. IsPointWithin and IsInZone test grid
 * rectangles for hit and area-of-effect checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelObjectState : IMultiSerializable {
    public delegate void LevelObjectStateChangedHandler();

    public delegate void LevelObjectStatePowerChangedHandler(bool newState);

    /// <summary>
    /// Bit flags, so one byte can hold any combination of the four sides.
    /// </summary>
    [Flags]
    public enum Direction : byte {
        UP = 0x1,
        RIGHT = 0x2,
        DOWN = 0x4,
        LEFT = 0x8,
    }

    protected static NanoLog logger = NanoLog.CreateLogger("LOS", new Color(0.31f, 0.78f, 0.29f));
    [SerializeField] protected long objectId;
    protected int profileId;
    protected int rotation;
    protected Vector2 positionOnGrid;
    protected LevelObjectProfile profile;
    protected bool isPowered = false;
    public bool OverrideSell;
    public bool OverrideSellValue;
    public bool OverrideStore;
    public bool OverrideStoreValue;
    public bool OverrideDemolish;
    public bool OverrideDemolishValue;

    protected List<int> passedUpgrades = new List<int>();

    public LevelObjectState() {
    }

    protected LevelObjectState(int profileId) : this(profileId, new Vector2(), 0) {
    }

    protected LevelObjectState(int profileId, Vector2 positionOnGrid, int rotation) {
        this.profileId = profileId;
        this.positionOnGrid = positionOnGrid;
        this.rotation = rotation;
    }

    public event LevelObjectStateChangedHandler LevelObjectStateChanged;
    public event LevelObjectStatePowerChangedHandler LevelObjectStatePowerChanged;

    public bool IsPowered {
        get { return isPowered; }
        set {
            if (value != isPowered) {
                isPowered = value;
                if (LevelObjectStatePowerChanged != null)
                    LevelObjectStatePowerChanged(isPowered);
            }
            else {
                isPowered = value;
            }
        }
    }

    public int BaseProfileId {
        // The first passed upgrade is treated as the base id; with no upgrades the current profile
        // id is used.
        get { return passedUpgrades.Count > 0 ? passedUpgrades[0] : profileId; }
    }

    public virtual bool Decode(IDecoder coder) {
        coder.Get("objectId", out objectId, 0);
        coder.Get("rotation", out rotation, 0);
        coder.Get("profileId", out profileId, 0);
        coder.Get("positionOnGrid", out positionOnGrid, Vector2.zero);
        coder.Get("isPowered", out isPowered, false);

        IDecoder passedCoder;
        // Passed upgrades are stored as a nested list and appended in saved order, so the last
        // entry stays the newest upgrade.
        if (coder.Get("passedUpgrades", out passedCoder)) {
            for (int i = 0; i < passedCoder.Count; i++) {
                int value;
                passedCoder.Get(i, out value);
                passedUpgrades.Add(value);
            }
        }

        // Looked up after profileId is read so the cache matches the decoded id.
        profile = GameProfile.Instance.GetProfile<LevelObjectProfile>(profileId);

        return true;
    }

    public virtual void Encode(IEncoder coder) {
        coder.Add("objectId", objectId);
        coder.Add("profileId", profileId);
        // Rotation 0 is not written, matching Decode's default of 0; passed upgrades are likewise
        // written only when present.
        if (rotation != 0)
            coder.Add("rotation", rotation);
        coder.Add("positionOnGrid", positionOnGrid);
        coder.Add("isPowered", isPowered);

        if (passedUpgrades.Count > 0) {
            IEncoder passedUpgradesEncoder = coder.CreateEmpty();
            for (int i = 0; i < passedUpgrades.Count; i++)
                passedUpgradesEncoder.Add(passedUpgrades[i]);

            coder.Add("passedUpgrades", passedUpgradesEncoder);
        }
    }

    #region Properties

    public virtual Vector2 PositionOnGrid {
        get { return positionOnGrid; }
        set {
            positionOnGrid = value;
            OnStateChanged();
        }
    }

    public virtual Vector2 SizeOnGrid {
        // Size comes from the profile for the current rotation, so it can change with Rotation.
        get { return Profile.GetSizeForRotation(rotation); }
    }

    public long ObjectId {
        get { return objectId; }
        set { objectId = value; }
    }

    public virtual int ProfileId {
        get { return profileId; }
        set {
            profileId = value;
            // Clearing the cache makes the Profile getter look up the new id on its next access.
            profile = null;
            OnStateChanged();
        }
    }

    public int Rotation {
        get { return rotation; }
        set {
            rotation = value;
            OnStateChanged();
        }
    }

    public LevelObjectProfile Profile {
        get { return profile ?? (profile = GameProfile.Instance.GetProfile<LevelObjectProfile>(profileId)); }
    }
    #endregion

    public List<int> PassedUpgrades {
        get {
            return passedUpgrades;
        }
        set {
            passedUpgrades = value;
        }
    }

    public void SetTransform(Vector2 position, int rotation) {
        positionOnGrid = position;
        this.rotation = rotation;

        OnStateChanged();
    }

    protected void OnStateChanged() {
        if (LevelObjectStateChanged != null)
            LevelObjectStateChanged();
    }

    public bool IsPointWithin(Vector2 point) {
        Vector2 size = SizeOnGrid;

        // Strict comparisons exclude the border: with position (2,3) and size (2,2), point (3,4)
        // is within but (2,4) and (4,4) are not.
        return positionOnGrid.x < point.x
            && positionOnGrid.y < point.y
            && positionOnGrid.x + size.x > point.x
            && positionOnGrid.y + size.y > point.y;
    }

    public bool IsInZone(LevelObjectState zoneObject, Vector2 area) {
        // Only objects whose region the zone's region can affect are tested at all.
        if (zoneObject.Profile.Region.CanAffect(Profile.Region)) {
            Vector2 minAffectedGrid = zoneObject.PositionOnGrid - area;
            Vector2 maxAffectedGrid = zoneObject.PositionOnGrid + zoneObject.SizeOnGrid + area;

            Vector2 maxOwnGrid = PositionOnGrid + SizeOnGrid;
            Vector2 minOwnGrid = PositionOnGrid;

            // The zone rectangle is grown by area on every side and strict overlap is tested: a
            // zone at (10,10) of size (2,2) with area (3,3) covers 7 to 15 on each axis, so an
            // object at (5,5) of size (2,2), ending at 7, is outside.
            if (maxOwnGrid.x > minAffectedGrid.x && maxOwnGrid.y > minAffectedGrid.y && minOwnGrid.x < maxAffectedGrid.x && minOwnGrid.y < maxAffectedGrid.y)
                return true;
        }

        return false;
    }
}
