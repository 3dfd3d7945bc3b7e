/// <summary>
/// Contract for a checkable goal: given a GameState, it reports a description, fulfillment and
/// progress.
/// </summary>
public interface ICondition
{
    string Key { get; }
    string Parameter { get; set; }
    string ImagePath { get; }

    string Description(GameState gameState);
    bool IsFulfilled(GameState gameState);
    int Progress(GameState gameState);

    GameEvent Event { get; }
}
