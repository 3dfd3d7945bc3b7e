/*
 * Requirement tied to one building profile id decoded from data. It subscribes to BuildingFinished
 * and counts only events whose profile id matches. It can be derived only while the profile
 * exists, its requirement is met, and fewer buildings of that base profile stand than the player's
 * level allows.
 */
using System;
using System.Collections.Generic;

public class BuildingIdBuiltMoodlet : MoodletRequirement {

    private int profileId;

    public override Dictionary<GameEvent, Func<MoodletDataSource, bool>> GetSubs(MoodletState state) {
        return new Dictionary<GameEvent, Func<MoodletDataSource, bool>>
{
            { GameEvent.BuildingFinished, OnBuildingFinished }
        };
    }

    private bool OnBuildingFinished(MoodletDataSource data) {
        return data.EventData.Get<int>("profileId") == this.profileId;
    }

    protected override bool IsDerivationFulfillable(MoodletDataSource data) {
        LevelObjectProfile prof = GameProfile.Instance.GetProfile<LevelObjectProfile>(this.profileId);
        // Example: if the profile allows 3 at the player's level and 2 buildings with this base
        // profile exist, 3 > 2, so derivation is allowed; once 3 exist it is not.
        return (prof != null
                        && prof.Requirement.IsFulfilled()
                        && prof.GetMaximumAmount(data.GameState.PlayerState.Level) > data.GameState.LevelState.AmountOfBuildingsWithBaseProfileId(this.profileId));
    }

    protected override bool DerivedDecode(IDecoder coder) {
        return coder.Get("profileId", out this.profileId, 0);
    }
}
