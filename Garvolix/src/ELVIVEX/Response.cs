using System;
using System.Collections.Generic;
using System.Globalization;
using MsgPack.Serialization;

namespace ELVIVEX
{
	/// <summary>
	/// A message from the server: an array of header (key 0, its type depends on the subclass),
	/// status (1) and data (2). Deserialize reads the header's MessageType first and unpacks the
	/// whole message as the class it names.
	/// </summary>
	public abstract class Response
	{
		private static MessagePackSerializer<ResponseProbe> probeSerializer = MsgPackContext.Context.GetSerializer<ResponseProbe>();
		private static MessagePackSerializer<WorkerResponse> workerSerializer = MsgPackContext.Context.GetSerializer<WorkerResponse>();
		private static MessagePackSerializer<WebserverResponse> webserverSerializer = MsgPackContext.Context.GetSerializer<WebserverResponse>();

		[MessagePackMember(1, Name = "status")]
		public StatusType Status;

		/// <summary>
		/// Values come back as int/long, float, double, bool, string, byte[], List&lt;object&gt;
		/// and nested Dictionary&lt;string, object&gt;.
		/// </summary>
		[MessagePackMember(2, Name = "data")]
		public Dictionary<string, object> Data = new Dictionary<string, object>();

		/// <summary>
		/// Server time at which this reply was made or received; not sent.
		/// </summary>
		public double Timestamp { get; private set; }

		public abstract MessageType MessageType { get; }

		protected Response()
		{
			Timestamp = Time.CurrentTimeServer;
		}

		/// <summary>
		/// The Data entry under key as T (numbers converted), or def when absent or of another kind.
		/// </summary>
		public T GetOrDefault<T>(string key, T def)
		{
			object value;
			if (Data == null || !Data.TryGetValue(key, out value) || value == null)
			{
				return def;
			}
			if (value is T)
			{
				return (T)value;
			}
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
			{
				try
				{
					return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
				}
				catch (FormatException)
				{
				}
				catch (InvalidCastException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			return def;
		}

		/// <summary>
		/// Unpacks a message received on the socket. Null when it is neither a worker nor a
		/// webserver response.
		/// </summary>
		public static Response Deserialize(byte[] data)
		{
			ResponseProbe probe = probeSerializer.UnpackSingleObject(data);
			if (probe == null || probe.Header == null)
			{
				return null;
			}
			switch (probe.Header.MessageType)
			{
			case MessageType.WorkerResponse:
				return workerSerializer.UnpackSingleObject(data);
			case MessageType.WebserverResponse:
				return webserverSerializer.UnpackSingleObject(data);
			default:
				return null;
			}
		}

		/// <summary>
		/// The reply the game gets in place of one that never came: Failed, for the request id.
		/// </summary>
		public static WorkerResponse CreateTimeoutResponse(string id)
		{
			return new WorkerResponse(ResponseType.ConnectionFailed, id, StatusType.Failed);
		}

		public override string ToString()
		{
			return string.Format("[{0}: Status={1}, Data={2}]", GetType().Name, Status, ELVIVEXUtility.GetString(Data));
		}

		#region Probe
		/// <summary>
		/// Reads only the common header fields (response type, message type) of a message.
		/// </summary>
		private class ResponseProbe
		{
			[MessagePackMember(0, Name = "header")]
			public ProbeHeader Header;
		}

		private class ProbeHeader : ResponseHeader
		{
		}
		#endregion
	}
}
