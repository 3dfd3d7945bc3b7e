/*
 * Progression condition that counts airport celebrities whose profile HouseId equals buildingId.
 * It is fulfilled once that count reaches buildingAmount, and it is checked on BuildingUpgraded
 * events.
 */
using System;
using NanoUtils;

public sealed class CelebritiesUnlockedCondition : ProgressionCondition {
    public int buildingId;
    public int buildingAmount;

    public override string Parameter {
        get { return buildingId.ToString(); }
        // Expects "id-amount", so "12-3" sets buildingId 12 and buildingAmount 3. A value without
        // a dash leaves buildingAmount as it was. The getter returns only the id.
        set {
            var tokens = value.Split(new char[] { '-' });
            if (tokens.Length > 0) {
                buildingId = Utility.ParseInt(tokens[0], 0);
            }
            if (tokens.Length > 1) {
                buildingAmount = Utility.ParseInt(tokens[1], 0);
            }
        }
    }

    public override GameEvent Event {
        get { return GameEvent.BuildingUpgraded; }
    }

    public override int Progress(GameState gameState) {
        int counter = 0;
        for(int i = 0; i < gameState.TasksState.Airport.Celebrities.Count; i++) {
            if (gameState.TasksState.Airport.Celebrities[i].Profile.HouseId == buildingId) {
                counter++;
            }
        }
        
        return counter;
    }
    
    public override bool IsFulfilled(GameState gameState) {
        // With buildingAmount at 0, this is true even with no matching celebrities.
        return Progress(gameState) >= buildingAmount;
    }
}
