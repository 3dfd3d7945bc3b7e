namespace ELVIVEX
{
	/// <summary>
	/// Kind of a message, written in every header: Control and Game go to the server,
	/// WebserverResponse and WorkerResponse come back (Response.Deserialize picks the class by it).
	/// </summary>
	public enum MessageType
	{
		Control,
		Game,
		WebserverResponse,
		WorkerResponse
	}
}
