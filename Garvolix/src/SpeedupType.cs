/// <summary>
/// Kinds of free speedups the player can hold (PlayerState.GetSpeedupsOfType). Saved by name.
/// </summary>
public enum SpeedupType
{
    Contract,
}
