namespace ELVIVEX
{
	/// <summary>
	/// A message kept in a Cache: found and removed by its identifier.
	/// </summary>
	public interface IMessageData
	{
		string Identifier { get; }

		double Timestamp { get; }
	}
}
