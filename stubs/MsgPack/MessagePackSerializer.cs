// Stand-in for MsgPack.Cli's MsgPack.Serialization.MessagePackSerializer<T>, written on the
// MessagePackWriter/MessagePackReader of the MessagePack 2.5.307 package. It keeps MsgPack.Cli's
// default wire form: an object is an array of its [MessagePackMember] fields and properties in id
// order (ids go on across inheritance, a missing id is nil), an enum is its name, byte[] is bin,
// and values typed object are packed by their runtime type and come back as int/long, float,
// double, bool, string, byte[], List<object> and Dictionary<string, object>.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MessagePack;

namespace MsgPack.Serialization
{
	public class MessagePackSerializer<T>
	{
		/// <summary>
		/// The context is stored here but never read, so packing follows only the fixed rules of
		/// ObjectPacker in this stub; MsgPack.Cli's serializers take their settings from their
		/// owner context.
		/// </summary>
		private readonly SerializationContext context;

		internal MessagePackSerializer(SerializationContext context)
		{
			this.context = context;
		}

		public byte[] PackSingleObject(T objectTree)
		{
			var buffer = new ArrayBufferWriter<byte>();
			var writer = new MessagePackWriter(buffer);
			ObjectPacker.Write(ref writer, objectTree, typeof(T));
			writer.Flush();
			return buffer.WrittenSpan.ToArray();
		}

		public T UnpackSingleObject(byte[] buffer)
		{
			var reader = new MessagePackReader(new ReadOnlyMemory<byte>(buffer));
			return (T)ObjectPacker.Read(ref reader, typeof(T));
		}

		public void Pack(Stream stream, T objectTree)
		{
			byte[] bytes = PackSingleObject(objectTree);
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
		}

		public T Unpack(Stream stream)
		{
			using (var memory = new MemoryStream()) {
				stream.CopyTo(memory);
				var reader = new MessagePackReader(new ReadOnlyMemory<byte>(memory.ToArray()));
				return (T)ObjectPacker.Read(ref reader, typeof(T));
			}
		}
	}

	/// <summary>
	/// The reflection walk shared by every serializer.
	/// </summary>
	internal static class ObjectPacker
	{
		private class Member
		{
			public int Id;
			public string Name;
			public Type Type;
			public Func<object, object> Get;
			public Action<object, object> Set;
		}

		private static readonly Dictionary<Type, Member[]> membersByType = new Dictionary<Type, Member[]>();

		/// <summary>
		/// The packed members of a type, indexed by id (null where an id is unused). A type without
		/// [MessagePackMember] packs its public fields and properties in declaration order.
		/// </summary>
		private static Member[] GetMembers(Type type)
		{
			lock (membersByType) {
				Member[] result;
				if (membersByType.TryGetValue(type, out result)) {
					return result;
				}

				var hierarchy = new List<Type>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
					hierarchy.Insert(0, t);
				}

				var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				var members = new List<Member>();
				foreach (Type t in hierarchy) {
					foreach (MemberInfo info in t.GetMembers(flags)) {
						var attribute = info.GetCustomAttribute<MessagePackMemberAttribute>(false);
						if (attribute != null) {
							members.Add(CreateMember(info, attribute.Id, attribute.Name ?? info.Name));
						}
					}
				}

				if (members.Count == 0) {
					foreach (Type t in hierarchy) {
						foreach (MemberInfo info in t.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly)) {
							var property = info as PropertyInfo;
							if (info is FieldInfo || (property != null && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)) {
								members.Add(CreateMember(info, members.Count, info.Name));
							}
						}
					}
				}

				result = new Member[members.Count == 0 ? 0 : members.Max(m => m.Id) + 1];
				foreach (Member member in members) {
					result[member.Id] = member;
				}
				membersByType[type] = result;
				return result;
			}
		}

		private static Member CreateMember(MemberInfo info, int id, string name)
		{
			var member = new Member { Id = id, Name = name };
			var field = info as FieldInfo;
			if (field != null) {
				member.Type = field.FieldType;
				member.Get = field.GetValue;
				member.Set = field.SetValue;
			} else {
				var property = (PropertyInfo)info;
				member.Type = property.PropertyType;
				member.Get = property.GetValue;
				member.Set = property.SetValue;
			}
			return member;
		}

		#region Packing
		public static void Write(ref MessagePackWriter writer, object value, Type type)
		{
			if (value == null) {
				writer.WriteNil();
				return;
			}
			if (type == typeof(object) || type.IsInterface || type.IsAbstract) {
				type = value.GetType();
			}
			type = Nullable.GetUnderlyingType(type) ?? type;

			if (type.IsEnum) {
				writer.Write(value.ToString());
				return;
			}

			switch (Type.GetTypeCode(type)) {
			case TypeCode.Boolean: writer.Write((bool)value); return;
			case TypeCode.Char: writer.Write((char)value); return;
			case TypeCode.SByte: writer.Write((sbyte)value); return;
			case TypeCode.Byte: writer.Write((byte)value); return;
			case TypeCode.Int16: writer.Write((short)value); return;
			case TypeCode.UInt16: writer.Write((ushort)value); return;
			case TypeCode.Int32: writer.Write((int)value); return;
			case TypeCode.UInt32: writer.Write((uint)value); return;
			case TypeCode.Int64: writer.Write((long)value); return;
			case TypeCode.UInt64: writer.Write((ulong)value); return;
			case TypeCode.Single: writer.Write((float)value); return;
			case TypeCode.Double: writer.Write((double)value); return;
			// A decimal goes out as a float64 in this stub, so digits beyond double precision are
			// lost; MsgPack.Cli packs a decimal as its invariant-culture string form.
			case TypeCode.Decimal: writer.Write((double)(decimal)value); return;
			case TypeCode.String: writer.Write((string)value); return;
			case TypeCode.DateTime: writer.Write(((DateTime)value).ToBinary()); return;
			}

			if (type == typeof(byte[])) {
				writer.Write((byte[])value);
				return;
			}

			var dictionary = value as IDictionary;
			if (dictionary != null) {
				Type[] args = GenericArguments(type, typeof(IDictionary<,>));
				writer.WriteMapHeader(dictionary.Count);
				foreach (DictionaryEntry entry in dictionary) {
					Write(ref writer, entry.Key, args != null ? args[0] : typeof(object));
					Write(ref writer, entry.Value, args != null ? args[1] : typeof(object));
				}
				return;
			}

			var enumerable = value as IEnumerable;
			if (enumerable != null) {
				Type itemType = ItemType(type);
				var items = enumerable.Cast<object>().ToList();
				writer.WriteArrayHeader(items.Count);
				foreach (object item in items) {
					Write(ref writer, item, itemType);
				}
				return;
			}

			Member[] members = GetMembers(type);
			writer.WriteArrayHeader(members.Length);
			foreach (Member member in members) {
				if (member == null) {
					writer.WriteNil();
				} else {
					Write(ref writer, member.Get(value), member.Type);
				}
			}
		}
		#endregion

		#region Unpacking
		public static object Read(ref MessagePackReader reader, Type type)
		{
			if (reader.TryReadNil()) {
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			}
			type = Nullable.GetUnderlyingType(type) ?? type;

			if (type == typeof(object)) {
				return ReadDynamic(ref reader);
			}

			if (type.IsEnum) {
				if (reader.NextMessagePackType == MessagePackType.String) {
					return Enum.Parse(type, reader.ReadString());
				}
				return Enum.ToObject(type, reader.ReadInt64());
			}

			switch (Type.GetTypeCode(type)) {
			case TypeCode.String:
				if (reader.NextMessagePackType == MessagePackType.Binary) {
					return System.Text.Encoding.UTF8.GetString(reader.ReadBytes().Value.ToArray());
				}
				return reader.ReadString();
			case TypeCode.DateTime:
				return DateTime.FromBinary(reader.ReadInt64());
			case TypeCode.Boolean:
			case TypeCode.Char:
			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
			case TypeCode.UInt32:
			case TypeCode.Int64:
			case TypeCode.UInt64:
			case TypeCode.Single:
			case TypeCode.Double:
			case TypeCode.Decimal:
				return Convert.ChangeType(ReadDynamic(ref reader), type);
			}

			if (type == typeof(byte[])) {
				if (reader.NextMessagePackType == MessagePackType.String) {
					return reader.ReadStringSequence().Value.ToArray();
				}
				return reader.ReadBytes().Value.ToArray();
			}

			Type[] dictionaryArgs = GenericArguments(type, typeof(IDictionary<,>));
			if (dictionaryArgs != null) {
				Type concrete = type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(dictionaryArgs) : type;
				var dictionary = (IDictionary)Activator.CreateInstance(concrete);
				int count = reader.ReadMapHeader();
				for (int i = 0; i < count; i++) {
					object key = Read(ref reader, dictionaryArgs[0]);
					dictionary[key] = Read(ref reader, dictionaryArgs[1]);
				}
				return dictionary;
			}

			if (type.IsArray) {
				Type elementType = type.GetElementType();
				int count = reader.ReadArrayHeader();
				Array array = Array.CreateInstance(elementType, count);
				for (int i = 0; i < count; i++) {
					array.SetValue(Read(ref reader, elementType), i);
				}
				return array;
			}

			if (typeof(IEnumerable).IsAssignableFrom(type)) {
				Type itemType = ItemType(type);
				Type concrete = type.IsInterface ? typeof(List<>).MakeGenericType(itemType) : type;
				var list = (IList)Activator.CreateInstance(concrete);
				int count = reader.ReadArrayHeader();
				for (int i = 0; i < count; i++) {
					list.Add(Read(ref reader, itemType));
				}
				return list;
			}

			Member[] members = GetMembers(type);
			object result = Activator.CreateInstance(type, true);
			if (reader.NextMessagePackType == MessagePackType.Map) {
				int count = reader.ReadMapHeader();
				for (int i = 0; i < count; i++) {
					string name = reader.ReadString();
					Member member = members.FirstOrDefault(m => m != null && m.Name == name);
					if (member == null) {
						reader.Skip();
					} else {
						member.Set(result, Read(ref reader, member.Type));
					}
				}
			} else {
				int count = reader.ReadArrayHeader();
				for (int i = 0; i < count; i++) {
					if (i < members.Length && members[i] != null) {
						members[i].Set(result, Read(ref reader, members[i].Type));
					} else {
						reader.Skip();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A value read without a target type: integers as int when they fit (else long/ulong),
		/// float32 as float, float64 as double, str as string, bin as byte[], arrays as
		/// List&lt;object&gt; and maps as Dictionary&lt;string, object&gt;.
		/// </summary>
		private static object ReadDynamic(ref MessagePackReader reader)
		{
			switch (reader.NextMessagePackType) {
			case MessagePackType.Nil:
				reader.ReadNil();
				return null;
			case MessagePackType.Boolean:
				return reader.ReadBoolean();
			case MessagePackType.Integer:
				if (reader.NextCode == MessagePackCode.UInt64) {
					ulong unsigned = reader.ReadUInt64();
					if (unsigned > long.MaxValue) {
						return unsigned;
					}
					return NarrowInteger((long)unsigned);
				}
				return NarrowInteger(reader.ReadInt64());
			case MessagePackType.Float:
				if (reader.NextCode == MessagePackCode.Float32) {
					return reader.ReadSingle();
				}
				return reader.ReadDouble();
			case MessagePackType.String:
				return reader.ReadString();
			case MessagePackType.Binary:
				return reader.ReadBytes().Value.ToArray();
			case MessagePackType.Array: {
				int count = reader.ReadArrayHeader();
				var list = new List<object>(count);
				for (int i = 0; i < count; i++) {
					list.Add(ReadDynamic(ref reader));
				}
				return list;
			}
			case MessagePackType.Map: {
				int count = reader.ReadMapHeader();
				var map = new Dictionary<string, object>(count);
				for (int i = 0; i < count; i++) {
					object key = ReadDynamic(ref reader);
					map[Convert.ToString(key, System.Globalization.CultureInfo.InvariantCulture)] = ReadDynamic(ref reader);
				}
				return map;
			}
			default:
				reader.Skip();
				return null;
			}
		}

		private static object NarrowInteger(long value)
		{
			if (value >= int.MinValue && value <= int.MaxValue) {
				return (int)value;
			}
			return value;
		}
		#endregion

		private static Type[] GenericArguments(Type type, Type genericInterface)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface) {
				return type.GetGenericArguments();
			}
			foreach (Type i in type.GetInterfaces()) {
				if (i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface) {
					return i.GetGenericArguments();
				}
			}
			return null;
		}

		private static Type ItemType(Type type)
		{
			if (type.IsArray) {
				return type.GetElementType();
			}
			Type[] args = GenericArguments(type, typeof(IEnumerable<>));
			return args != null ? args[0] : typeof(object);
		}
	}
}
