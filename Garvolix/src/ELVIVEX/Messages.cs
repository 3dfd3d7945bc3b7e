/*
 * Defines the MessagePack envelopes the client sends, control and game messages, and the response
 * headers it reads back. Header's typed constructor fills its identity fields from GameBridge
 * statics and from the static SessionIdentifier, so SessionIdentifier must be set before a header
 * is built if that header is to carry a connection id. ControlMessage and GameMessage each wrap a
 * header subclass. Serialize packs the whole object with a serializer taken once from
 * MsgPackContext.Context. Member indices fix the wire layout: subclasses continue numbering after
 * their base's indices.
 */
using System;
using MsgPack.Serialization;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ELVIVEX
{
	#region MESSAGE HEADER
	public abstract class Header
	{
		/// <summary>
		/// Static and not packed. Each header built with the typed constructor copies it into
		/// ConnectionIdentifier, so changing it later leaves existing headers unchanged.
		/// </summary>
		public static string SessionIdentifier;
		
		[MessagePackMember(0, Name = "connection")]
		public string ConnectionIdentifier;
		
		[MessagePackMember(1, Name = "messageType")]
		public MessageType MessageType;			
		
		[MessagePackMember(2, Name = "udid")]
		public string Udid;			
		
		[MessagePackMember(3, Name = "game")]
		public string Game;			
		
		[MessagePackMember(4, Name = "version")]
		public string Version;
		
		[MessagePackMember(5, Name = "platform")]
		public PlatformType Platform;

        [MessagePackMember(6, Name = "advertisingId")]
        public string AdvertisingId;

        [MessagePackMember(7, Name = "buildType")]
        public int BuildType;

		public Header (MessageType mType)
		{
			this.Udid = GameBridge.UDID;
			this.Game = GameBridge.GameIdentifier;
			this.Version = GameBridge.GameVersion;
			this.MessageType = mType;
			this.ConnectionIdentifier = SessionIdentifier;
			this.Platform = GameBridge.GetPlatform();
			this.BuildType = GameBridge.BuildType;

			// check the Advertising Id last when sending header because 
            // a call to get the Advertising Id is asynchronous on mobile platforms
            this.AdvertisingId = GameBridge.AdvertisingId;

            // Null or empty counts as missing, and the fresh id is used instead.
            if (string.IsNullOrEmpty(this.AdvertisingId))
            {
                this.AdvertisingId = GameBridge.FreshAdvertisingId;
            }
		}
		
		/// <summary>
		/// Leaves every field at its default and reads nothing from GameBridge, unlike the typed
		/// constructor.
		/// </summary>
		public Header() {
		}
		
		public override string ToString ()
		{
			// Placeholders are matched by index, not argument order. Platform is printed as its
			// integer value.
			return string.Format ("[Header Conn={2} MessageType={0} Version={3} Udid={1} Platform={4}]", this.MessageType, this.Udid, this.ConnectionIdentifier, this.Version, (int)Platform);
		}
	}
	
	public class GameMessageHeader : Header
	{		
		public GameMessageHeader ()
		: base(MessageType.Game)
		{
		}
	}

	public class ControlMessageHeader : Header
	{
		/// <summary>
		/// Index 8 continues after the base header's indices 0 to 7.
		/// </summary>
		[MessagePackMember(8, Name = "requestType")]
		public RequestType Type;

        /// <summary>
        /// Type stays at its enum default.
        /// </summary>
        public ControlMessageHeader()
		: base(MessageType.Control)
		{
		}

		public ControlMessageHeader(RequestType reqType) 
		: base(MessageType.Control)
		{
			this.Type = reqType;
		}

		public override string ToString ()
		{
			return string.Format ("[ControlHeader RequestType={0} {1}]", Type, base.ToString());
		}
	}
	#endregion

	#region RESPONSE MESSAGE HEADERS
	public abstract class ResponseHeader
	{
		[MessagePackMember(0, Name = "responseType")]
		public ResponseType ResponseType;
		
		[MessagePackMember(1, Name = "messageType")]
		public MessageType MessageType;		

		public ResponseHeader(MessageType mtype)
		{
			this.MessageType = mtype;
		}
		
		/// <summary>
		/// Both fields stay at their defaults.
		/// </summary>
		public ResponseHeader() {			
		}
	}
	
	public class WorkerResponseHeader : ResponseHeader
	{
		[MessagePackMember(2, Name = "requestId")]
		public string Identifier;
		
		public WorkerResponseHeader(ResponseType rType):base(MessageType.WorkerResponse) {
			this.ResponseType = rType;
		}
		
		/// <summary>
		/// MessageType is set, but ResponseType stays at its default.
		/// </summary>
		public WorkerResponseHeader():base(MessageType.WorkerResponse) {
		}
	}
	
	public class WebserverResponseHeader : ResponseHeader
	{
		public WebserverResponseHeader(ResponseType rType):base(MessageType.WebserverResponse) {
			this.ResponseType = rType;
		}
		
		public WebserverResponseHeader():base(MessageType.WebserverResponse) {			
		}
	}
	#endregion
	
	#region MESSAGES
	public abstract class Message
	{
		public abstract byte[] Serialize ();
	}

	public class ControlMessage : Message {
		/// <summary>
		/// Static, so it is fetched once per message type from the shared context and reused by
		/// every Serialize call.
		/// </summary>
		private static MessagePackSerializer<ControlMessage> serializer = MsgPackContext.Context.GetSerializer<ControlMessage>(); 

		public ControlMessage() {
			this.Header = new ControlMessageHeader();			
		}

		public ControlMessage(RequestType type) {
			this.Header = new ControlMessageHeader(type);
		}

		[MessagePackMember(0, Name = "header")]
    	public ControlMessageHeader Header { get; set; }

		public override byte[] Serialize ()
		{
			try {
				return serializer.PackSingleObject(this);
			} catch (Exception e) {
				Debug.Log (e);
			}
			// Null signals a packing failure after the exception is logged, so callers must check
			// for it before sending.
			return null;
		}
		
		public override string ToString ()
		{
			return string.Format ("---- ControlMessage ----\nHeader={0}]", this.Header);
		}
	}

	public class GameMessage : Message
	{		
		private static MessagePackSerializer<GameMessage> serializer = MsgPackContext.Context.GetSerializer<GameMessage>();
		
		/// <summary>
		/// Header and Requests stay null here.
		/// </summary>
		public GameMessage ()
		{
			
		}
		
		/// <summary>
		/// With no arguments Requests becomes an empty list. Passing a null array makes AddRange
		/// throw ArgumentNullException.
		/// </summary>
		public GameMessage (params Request[] reqs)
		{
			this.Header = new GameMessageHeader();
			this.Requests = new List<Request>();
			this.Requests.AddRange(reqs);
		}			
		
		[MessagePackMember(0, Name = "header")]
    	public GameMessageHeader Header { get; set; }
    	
		[MessagePackMember(1, Name = "requests")]
    	public List<Request> Requests { get; private set; }
    	
		public override byte[] Serialize ()
		{
			try {
				return serializer.PackSingleObject(this);
			} catch (Exception e) {
				Debug.Log (e);
			}
			return null;
		}
		
		public override string ToString ()
		{
			// Each request's text goes on its own line, followed by the header.
			return string.Format ("---- GameMessage ----\nRequests={0}\nHeader={1}]", string.Join ("\n", Requests.Select (req => req.ToString ()).ToArray ()), this.Header);
		}
	}
	#endregion	
}
