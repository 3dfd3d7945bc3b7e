// Stand-in for MsgPack.Cli's MsgPack.Serialization.SerializationContext: hands out one serializer
// a type, with MsgPack.Cli's default settings (objects as arrays in member-id order, enums by name).
using System;
using System.Collections.Generic;

namespace MsgPack.Serialization
{
	public class SerializationContext
	{
		private readonly Dictionary<Type, object> serializers = new Dictionary<Type, object>();

		public SerializationContext()
		{
		}

		public MessagePackSerializer<T> GetSerializer<T>()
		{
			lock (serializers) {
				object serializer;
				if (!serializers.TryGetValue(typeof(T), out serializer)) {
					serializer = new MessagePackSerializer<T>(this);
					serializers[typeof(T)] = serializer;
				}
				return (MessagePackSerializer<T>)serializer;
			}
		}
	}
}
