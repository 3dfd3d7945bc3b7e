/// <summary>
/// Severity of a NanoLog message, used by the development and production log filters.
/// </summary>
public enum NanoLogLevel
{
	Debug,
	Info,
	Warning,
	Assert,
	Error,
	Exception
}
