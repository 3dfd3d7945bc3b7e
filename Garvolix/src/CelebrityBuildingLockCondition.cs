/// <summary>
/// Condition that can never be met. It listens to no event, always reports zero progress, and only
/// shows a fixed text saying the building comes from celebrity orders.
/// </summary>
public sealed class CelebrityBuildingLockCondition : BooleanCondition {
    public override GameEvent Event {
        get { return GameEvent.None; }
    }

    public override int Progress(GameState gameState) {
        return 0;
    }
    
    public override bool IsFulfilled(GameState gameState) {
        return false;
    }

    public override string Description(GameState gameState) {
        return "Built through celebrity orders";
    }
}
