using MsgPack.Serialization;

namespace ELVIVEX
{
	/// <summary>
	/// The one serialization context every message and cache takes its serializers from.
	/// </summary>
	public static class MsgPackContext
	{
		public static readonly SerializationContext Context = new SerializationContext();
	}
}
