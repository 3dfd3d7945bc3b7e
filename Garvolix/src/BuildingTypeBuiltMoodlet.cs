/*
 * Requirement met when a finished building's profile has a given object type, decoded from an
 * "objectType" string. GetSubs routes BuildingFinished to OnBuildingFinished, which resolves the
 * event's profile id to a BuildingProfile and compares types. Derivation adds an unlock check for
 * landmarks only.
 */
using System;
using System.Collections.Generic;
using NanoUtils;

public class BuildingTypeBuiltMoodlet : MoodletRequirement {

    private LevelObjectProfile.ObjectType type;

    public override Dictionary<GameEvent, Func<MoodletDataSource, bool>> GetSubs(MoodletState state) {
        Dictionary<GameEvent, Func<MoodletDataSource, bool>> dict = new Dictionary<GameEvent, Func<MoodletDataSource, bool>>
        {
            { GameEvent.BuildingFinished, OnBuildingFinished }
        };
        return dict;
    }

    private bool OnBuildingFinished(MoodletDataSource data) {
        int profileId = data.EventData.Get<int>("profileId");
        // A profile id with no BuildingProfile yields false rather than matching.
        BuildingProfile prof = GameProfile.Instance.GetProfile<BuildingProfile>(profileId);
        return (prof != null && prof.Type == this.type);
    }

    protected override bool IsDerivationFulfillable(MoodletDataSource data) {
        bool special_case = true;

        // Only landmarks need the unlock check; every other type goes straight to the base class
        // test.
        if (this.type == LevelObjectProfile.ObjectType.Landmark)
        {
            special_case = GameProfile.Instance.HasUnlockedBuildingOfType(type);
        }

        return special_case && base.IsDerivationFulfillable(data);
    }

    protected override bool DerivedDecode(IDecoder coder) {
        String _;
        // A missing objectType key makes decoding return false, leaving type unchanged.
        if (coder.Get("objectType", out _, String.Empty)) {
            // Residential is passed to EnumFromString as the fallback value.
            this.type = _.EnumFromString(LevelObjectProfile.ObjectType.Residential);
        } else return false;

        return true;
    }
}
