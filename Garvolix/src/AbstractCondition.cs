/*
 * Conditions measured against the game state share one base. Each subclass supplies Progress and
 * the event that re-checks it. BooleanCondition counts any positive progress as fulfilled.
 * ProgressionCondition needs progress to reach Parameter read as an integer.
 */
using System;
using NanoUtils;

public abstract class AbstractCondition : ICondition
{
    public abstract bool IsFulfilled(GameState gameState);

    public abstract GameEvent Event { get; }

    public string Key
    {
        // Drops the last nine characters of the type name, so BuildingOwnedCondition yields
        // BuildingOwned; a type name shorter than nine characters throws.
        get { return GetType().Name.Substring(0, GetType().Name.Length - 9); }
    }

    public virtual string Parameter { get; set; }
    public virtual string ImagePath { get { return IconUtility.CollectiblePath(0); } }

    public abstract int Progress(GameState gameState);

    public virtual string Description(GameState gameState)
    {
        return Utility.SplitPascalCase(Key) + " (" + Progress(gameState) + "/" + Parameter + ")";
    }
}

public abstract class BooleanCondition : AbstractCondition
{
    public override bool IsFulfilled(GameState gameState)
    {
        return Progress(gameState) > 0;
    }
}

public abstract class ProgressionCondition : AbstractCondition
{
    public override bool IsFulfilled(GameState gameState)
    {
        return Progress(gameState) >= Parameter.ParseInt();
    }
}
