using MsgPack.Serialization;

namespace ELVIVEX
{
	/// <summary>
	/// A worker's reply to one request, matched to it by Identifier (the request id).
	/// </summary>
	public class WorkerResponse : Response, IMessageData
	{
		/// <summary>
		/// The status names the online bridge tests; they are StatusType values.
		/// </summary>
		public static class WorkerResponseStatus
		{
			public const StatusType OK = StatusType.OK;
		}

		[MessagePackMember(0, Name = "header")]
		public WorkerResponseHeader Header { get; set; }

		/// <summary>
		/// For the deserializer.
		/// </summary>
		public WorkerResponse()
		{
			Header = new WorkerResponseHeader();
		}

		public WorkerResponse(ResponseType responseType, string id, StatusType status)
		{
			Header = new WorkerResponseHeader(responseType);
			Header.Identifier = id;
			Status = status;
		}

		public string Identifier
		{
			get { return Header.Identifier; }
		}

		public ResponseType ResponseType
		{
			get { return Header.ResponseType; }
		}

		public override MessageType MessageType
		{
			get { return Header.MessageType; }
		}

		public override string ToString()
		{
			return string.Format("[WorkerResponse: ResponseType={0}, Identifier={1}, Status={2}, Data={3}]", ResponseType, Identifier, Status, ELVIVEXUtility.GetString(Data));
		}
	}
}
