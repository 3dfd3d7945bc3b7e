/// <summary>
/// Fulfilled once the player's last collected level reaches the level in Parameter, re-checked on
/// LevelUpRewardCollected; the description shows the target level only, not progress.
/// </summary>
public sealed class LevelCondition : ProgressionCondition
{
    public override string ImagePath
    {
        get
        {
            return "Icons/GameResourceIcons/Experience-icon";
        }
    }

    public override GameEvent Event
    {
        get { return GameEvent.LevelUpRewardCollected; }
    }

    public override string Description(GameState gameState)
    {
        return string.Format("Player Level {0}", Parameter);
    }

    public override int Progress(GameState gameState)
    {
        return gameState.PlayerState.LastCollectedLevel;
    }
}
