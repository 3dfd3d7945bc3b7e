using System.Collections.Generic;
using MsgPack.Serialization;

namespace ELVIVEX
{
	/// <summary>
	/// An ordered queue of messages, packed to bytes with MsgPack for CacheManager's files.
	/// </summary>
	public class Cache<T> where T : IMessageData
	{
		private static MessagePackSerializer<List<T>> serializer = MsgPackContext.Context.GetSerializer<List<T>>();

		/// <summary>
		/// When set, a message whose identifier is already held is not added again.
		/// </summary>
		private bool unique;

		public List<T> Data { get; private set; }

		public int Count
		{
			get { return Data.Count; }
		}

		public Cache(bool unique)
		{
			this.unique = unique;
			Data = new List<T>();
		}

		/// <summary>
		/// False when the message was not added (its identifier is already held).
		/// </summary>
		public bool AddMessageData(T data)
		{
			if (unique && Data.Exists(d => d.Identifier == data.Identifier))
			{
				return false;
			}
			Data.Add(data);
			return true;
		}

		/// <summary>
		/// True when a message with this identifier was held and is now removed.
		/// </summary>
		public bool RemoveMessageData(string identifier)
		{
			return Data.RemoveAll(d => d.Identifier == identifier) > 0;
		}

		public void Clear()
		{
			Data.Clear();
		}

		/// <summary>
		/// Adds the first count messages to target; they stay here until the caller removes them.
		/// </summary>
		public void Flush(ref Cache<T> target, int count)
		{
			if (target == null)
			{
				target = new Cache<T>(unique);
			}
			for (int i = 0; i < count && i < Data.Count; i++)
			{
				target.AddMessageData(Data[i]);
			}
		}

		public byte[] Serialize()
		{
			return serializer.PackSingleObject(Data);
		}

		/// <summary>
		/// Replaces the held messages with those packed in data.
		/// </summary>
		public void Deserialize(byte[] data)
		{
			Data = serializer.UnpackSingleObject(data) ?? new List<T>();
		}
	}
}
