/// <summary>
/// Whether an order is in progress (0) or waiting (1).
/// </summary>
public enum OrderPhase
{
	InProgress = 0,
	Waiting = 1,
}
