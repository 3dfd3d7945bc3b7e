using System;
using System.Collections.Generic;

public class BuildingUpgradedMoodlet : MoodletRequirement {

    public override Dictionary<GameEvent, Func<MoodletDataSource, bool>> GetSubs(MoodletState state) {
        return new Dictionary<GameEvent, Func<MoodletDataSource, bool>>
        {
            { GameEvent.BuildingUpgraded, OnBuildingUpgraded }
        };
    }

    private bool OnBuildingUpgraded(MoodletDataSource data) {
        BuildingController bc = data.EventData.Get<BuildingController>("building");
        // Only an upgrade of the building this moodlet is attached to counts.
        return bc != null && bc.State.ObjectId == data.ObjectId;
    }

    protected override bool IsDerivationFulfillable(MoodletDataSource data) {
        /* Special Case!
     * For some reason, this moodlet may be added in an event (e.g. Opening Credits) Although its appearance
     * is only possible, once a building is upgraded, the moodlet would be instantly fulfilled. Consequently,
     * as the player advances in upgrading buildings, its visualization wil appear numerous times for a single player.
     * Therefore, we only allow this moodlet to be derived, during a fulfillable moment, when the player has not upgraded
     * a building yet and therefore is still on level 15 or below. */
        if(data.GameState.PlayerState.Level > 15) {
            return false;
        }

        BuildingState bs = data.GameState.LevelState.GetLevelObject(data.ObjectId) as BuildingState;

        // check whether or not, the building can be upgraded any further
        return bs != null && (bs.GetCurrentUpgradeLevel().Type != LevelObjectProfile.LevelObjectUpgrade.UpgradeType.Final);
    }
}
