// Stand-in for MsgPack.Cli's MsgPack.Serialization.MessagePackMemberAttribute (MsgPack.Cli is not
// served; the packing itself runs on the MessagePack 2.5.307 package, see MessagePackSerializer.cs).
using System;

namespace MsgPack.Serialization
{
	/// <summary>
	/// Marks a field or property to be packed. Id is the position in the packed array; ids go on
	/// from the base class into the subclasses. Name is the key when an object comes as a map.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class MessagePackMemberAttribute : Attribute
	{
		public int Id { get; private set; }

		public string Name { get; set; }

		public MessagePackMemberAttribute(int id)
		{
			Id = id;
		}
	}
}
