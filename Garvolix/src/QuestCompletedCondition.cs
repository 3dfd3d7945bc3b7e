/*
 * Progress is 1 when the quest whose id is in Parameter is completed, else 0.
 */
using NanoUtils;

public sealed class QuestCompletedCondition : BooleanCondition
{
    public override GameEvent Event
    {
        get { return GameEvent.QuestFinished; }
    }

    public override int Progress(GameState gameState)
    {
        return gameState.TasksState.IsQuestCompleted(Parameter.ParseInt()) ? 1 : 0;
    }
}
