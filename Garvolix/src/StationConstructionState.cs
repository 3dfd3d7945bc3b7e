/// <summary>
/// Construction phase of a station (train station, port). InProgress is 0, so a state saved
/// without the key starts in construction; ReadyToOpen waits for the player to open it.
/// </summary>
public enum StationConstructionState
{
    InProgress,
    ReadyToOpen,
    Opened,
}
