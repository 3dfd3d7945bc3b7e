/// <summary>
/// Logging severity levels with explicit values: Log 0, Warning 1, Error 2.
/// </summary>
public enum BFLogType
{
    Log = 0,
    Warning = 1,
    Error = 2,
}
