using System.Collections.Generic;
using MsgPack.Serialization;

namespace ELVIVEX
{
	/// <summary>
	/// A reply from the web server itself (session init, other device...), naming the request ids
	/// it answers in Identifiers.
	/// </summary>
	public class WebserverResponse : Response
	{
		[MessagePackMember(0, Name = "header")]
		public WebserverResponseHeader Header { get; set; }

		[MessagePackMember(3, Name = "requestIds")]
		public List<string> Identifiers = new List<string>();

		/// <summary>
		/// For the deserializer.
		/// </summary>
		public WebserverResponse()
		{
			Header = new WebserverResponseHeader();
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
			return string.Format("[WebserverResponse: ResponseType={0}, Identifiers={1}, Status={2}, Data={3}]", ResponseType, string.Join(",", Identifiers.ToArray()), Status, ELVIVEXUtility.GetString(Data));
		}
	}
}
