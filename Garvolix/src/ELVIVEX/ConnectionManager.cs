/*
 * Runs a client session over an IWebSocket as a state machine. StartConnection opens the socket,
 * and Active is reached through session init, server flush (joining queues), client flush of
 * cached requests and first communication; EndConnection or failures lead back to Closed. Socket
 * events are only delivered inside Update, which also drives batching, retries, pings and
 * scheduled reconnects, so Update must be called regularly. Outgoing requests are sent directly
 * when Active or held by the CacheManager until a worker response with the same identifier removes
 * them. Responses the game waits for go to GameBridge or are parked in an in-queue, and connection
 * problems get up to four reconnect attempts before the connection is declared lost.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace ELVIVEX
{
	public class ConnectionManager
	{
		/// <summary>
		/// The numeric order is part of the logic: Reconnect treats states below Active as needing
		/// a full reconnect, OnOpen rejoins queues for ServerFlush up to (not including)
		/// SessionEnd, and HandleConnectionProblem acts only below SessionEnd.
		/// </summary>
		private enum ConnectionState
		{
			Closed = 0,

			WebSocketConnecting = 10,

			SessionInit = 11,
			ServerFlush = 12,
			ClientFlush = 13,
			FirstCommunication = 14,
			Active = 15,

			ReconnectingWebSocket = 16,
			ReconnectingFull = 17,

			SessionEnd = 18,
			Closing = 19
		}

		private static readonly NanoLog logger = NanoLog.CreateLogger("ELVIVEX.ConMan", new UnityEngine.Color(1f, 0.61f, 0.17f), true); 
		private const double batchSendingInterval = 5.0; // Seconds
		private const double requestsRetryCheckInterval = 1.0;
		private const int batchSize = 20;
		private const int numberOfReconnectTries = 4; // Try this many times sequentially before returning error.
		private const double reconnectIntervalSec = 4.0; // Waiting time between reconnecting attempts.
		private const double pingInterval = 7.5; // Seconds. 15 is the cutoff value for connection to be considered alive.

		private GameBridge gameBridge;
		private IWebSocket webSocket;
		private CacheManager cacheManager;

		/// <summary>
		/// Reset to numberOfReconnectTries by StartConnection and by each successful OnOpen, and
		/// decremented once per Reconnect; when a problem arrives with 0 left, the connection is
		/// declared lost instead.
		/// </summary>
		private int connectionRetriesLeft;
		/// <summary>
		/// Set by HandleConnectionProblem; while true, Update skips batching, retries and pings and
		/// only waits reconnectIntervalSec before calling Reconnect.
		/// </summary>
		private bool shouldReconnect;
		/// <summary>
		/// Once a non-null push token has been seen this stays true, and nothing here resets it, so
		/// the token check runs until the first token appears.
		/// </summary>
		private bool pushTokenUpdated;
		/// <summary>
		/// A soft connection keeps the current Header.SessionIdentifier, skips first communication
		/// and the identity updates, and drains the in-queue instead. FirstCommunicationDone resets
		/// it to false.
		/// </summary>
		private bool soft;

		private ConnectionState connectionState = ConnectionState.Closed;
		/// <summary>
		/// The state to return to once a socket-only reconnect reopens the socket.
		/// </summary>
		private ConnectionState backupConnectionState = ConnectionState.Active;

		/// <summary>
		/// All measured on Time.CurrentTimeServer, which jumps when a SessionInit response sets the
		/// server time.
		/// </summary>
		private double lastPingTimestamp;
		private double lastServerResponseTimestamp;
		private double lastReconnectTimestamp;
		private double lastBatchSendTimestamp;
		private double lastRequestsRetrySendTimestamp;

		/// <summary>
		/// Identifiers of the pending handshake requests; responses are matched against them and
		/// they are cleared to string.Empty once used or when the connection closes.
		/// </summary>
		private string sessionInitIdentifier;
		private string firstCommIdentifier;
		private string sessionEndIdentifier;

		/// <summary>
		/// Subscribing here is enough for the manager's lifetime, because the same IWebSocket is
		/// reused across reconnects.
		/// </summary>
		public ConnectionManager(GameBridge gBridge, IWebSocket wSocket)
		{
			// Make sure we have a folder in which we can save cache and crash reports.
			ELVIVEXUtility.EnsureFolderExists(GameBridge.ELVIVEXPath);

			gameBridge = gBridge;
			webSocket = wSocket;
			webSocket.OnOpen += OnOpen;
			webSocket.OnMessage += OnMessage;
			webSocket.OnClose += OnClose;
			webSocket.OnError += OnError;

			// Events are not raised directly by the socket but replayed from webSocket.Update,
			// which only this class's Update calls.
			InitCache();
		}

		#region Web Socket

		private void InitCache()
		{
			cacheManager = new CacheManager();
		}

		private void StartWebSocket()
		{
			// Only the two connecting states may open the socket, so a late close event in another
			// state cannot restart it.
			if ((connectionState != ConnectionState.ReconnectingWebSocket
				&& connectionState != ConnectionState.WebSocketConnecting)
				|| null == webSocket)
			{
				return;
			}

			if (GameBridge.IsReachable)
			{
				// Cleared before connecting so Update does not schedule a second reconnect while
				// this attempt is in flight.
				shouldReconnect = false;
				logger.I("Starting web socket");
				webSocket.ConnectAsync();
			}
			else
			{
				logger.I("Server not reachable");
				// An unreachable server skips the retry budget and goes straight to
				// ConnectionLost.
				ConnectionLost();
			}
		}

		private void CloseWebSocket()
		{
			// IsClosed is true when no socket exists yet.
			if (!webSocket.IsClosed())
			{
				logger.I("Closing web socket");
				webSocket.CloseAsync();
			}
			else
			{
				// An already closed socket will raise no close event, so the close handling runs
				// directly to keep the state machine moving.
				HandleWebSocketClose();
			}
		}

		/// <summary>
		/// Called when web socket is open and connected.
		/// </summary>
		private void OnOpen()
		{
			ConnectionAlive();
			// A successful open refills the retry budget, so four more failures are needed before
			// the connection counts as lost.
			connectionRetriesLeft = numberOfReconnectTries;
			// A first open starts the session handshake; a reopen during a session only rejoins
			// the queues and, after a socket-only reconnect, restores the saved state.
			if (connectionState == ConnectionState.WebSocketConnecting)
			{
				InitSession();
			}
			else if (connectionState >= ConnectionState.ServerFlush
				&& connectionState < ConnectionState.SessionEnd)
			{
				ConnectToQueues();
				if (connectionState == ConnectionState.ReconnectingWebSocket)
				{
					connectionState = backupConnectionState;
				}
			}
			gameBridge.ConnectionEstablished();
		}

		/// <summary>
		/// Called when web socket message is received.
		/// </summary>
		/// <param name="response">
		/// Deserialized response.
		/// </param>
		private void OnMessage(Response response)
		{
			// Any incoming message counts as proof of life and also postpones the next ping.
			ConnectionAlive();
			if (response.MessageType == MessageType.WebserverResponse)
			{
				HandleWebServerResponse(response as WebserverResponse);
			}
			else if (response.MessageType == MessageType.WorkerResponse)
			{
				HandleWorkerResponse(response as WorkerResponse);
			}
		}

		/// <summary>
		/// Called when web socket connection is closed.
		/// </summary>
		private void OnClose()
		{
			HandleWebSocketClose();
		}

		/// <summary>
		/// Called when web socket connection encounters an error.
		/// </summary>
		private void OnError()
		{
			HandleConnectionProblem();
		}

		/// <summary>
		/// Attempts to reconnect.
		/// Will try to reconnect fully or partial depending on the connection state.
		/// </summary>
		private void Reconnect()
		{
			lastReconnectTimestamp = Time.CurrentTimeServer;
			connectionRetriesLeft--;
			logger.I("Reconnecting, current state: " + connectionState);
			shouldReconnect = false;

			// Before Active the handshake is redone from scratch. From Active onwards, including
			// both reconnecting states, only the socket is reopened.
			if (connectionState < ConnectionState.Active)
			{
				ReconnectFull();
			}
			else
			{
				ReconnectWebSocket();
			}
		}

		private void ReconnectFull()
		{
			// CloseConnection keeps ReconnectingFull, so the close event reaches the
			// ReconnectingFull case and calls OpenConnection.
			connectionState = ConnectionState.ReconnectingFull;
			CloseConnection();
		}

		private void ReconnectWebSocket()
		{
			// Only the first socket-only reconnect saves the state; a repeated call would
			// otherwise save ReconnectingWebSocket itself.
			if (connectionState != ConnectionState.ReconnectingWebSocket)
			{
				backupConnectionState = connectionState;
				connectionState = ConnectionState.ReconnectingWebSocket;
			}
			CloseWebSocket();
		}

		private void HandleWebSocketClose()
		{
			switch (connectionState)
			{
			case ConnectionState.Closing:
				connectionState = ConnectionState.Closed;
				gameBridge.ConnectionClose();
				logger.I("Connection closed.");
				break;

			case ConnectionState.ReconnectingWebSocket:
				StartWebSocket();
				break;

			case ConnectionState.ReconnectingFull:
				OpenConnection();
				break;

			// Any close that was not requested (Closing or a reconnect) is treated as a connection
			// problem.
			default:
				HandleConnectionProblem();
				break;
			}
		}

		private void HandleConnectionProblem()
		{
			// Problems during session end or closing are ignored.
			if (connectionState < ConnectionState.SessionEnd)
			{
				// For example, with 1 retry left a problem schedules a reconnect; Reconnect lowers
				// it to 0, and if that attempt fails too, the next problem calls ConnectionLost.
				if (connectionRetriesLeft > 0)
				{
					logger.I("Handling connection problem by requesting a reconnect.");
					shouldReconnect = true;
					// Starts the reconnectIntervalSec wait measured in Update.
					lastReconnectTimestamp = Time.CurrentTimeServer;
					gameBridge.ConnectionProblems();
				}
				else
				{
					ConnectionLost();
				}
			}
		}

		private void SendPing()
		{
			Send(new ControlMessage(RequestType.WSPing));
			lastPingTimestamp = Time.CurrentTimeServer;
		}

		/// <summary>
		/// Both timestamps move together, so a message delays the next ping as well as the 15
		/// second timeout.
		/// </summary>
		private void ConnectionAlive()
		{
			lastPingTimestamp = lastServerResponseTimestamp = Time.CurrentTimeServer;
		}

		private void ConnectionLost()
		{
			logger.W("Connection lost.");
			shouldReconnect = false;

			// A close while already Closed would enter Closing with no close event to finish it.
			if (connectionState != ConnectionState.Closed)
			{
				CloseConnection();
			}

			gameBridge.ConnectionLost();
		}

		private void SendTimeoutNotification(string identifier)
		{
			// The game receives a synthesized timeout response with the failed request's
			// identifier, as if the worker had answered.
			WorkerResponse timeoutResponse = Response.CreateTimeoutResponse(identifier);							
			gameBridge.ResponseReceived(timeoutResponse);
		}

		/// <summary>
		/// Sends requests from the cache.
		/// </summary>
		/// <param name='size'>
		/// Size of the batch.
		/// </param>
		private void SendCacheBatch(int size = 20)
		{
			// Cached and queued requests are fetched together, at most size of them. They stay
			// cached until a worker response with their identifier calls RemoveMessage, so a batch
			// can be sent again on the next interval.
			List<Request> requests = cacheManager.GetCachedAndQueued(size);
			if (requests.Count > 0)
			{
				logger.I("Sending caches batch (" + requests.Count + ").");
				GameMessage message = new GameMessage(requests.ToArray());

				// Check the version in case of client flush.
				if (connectionState == ConnectionState.ClientFlush)
				{
					// Cached requests sent during client flush carry the game version stored by
					// the last FirstCommunicationDone, so the server sees the version they were
					// created under.
					string lastVersion = NanoPrefs.GetString(PreferenceParameters.ELVIVEX_LastGameVersion, null);
					if (!string.IsNullOrEmpty(lastVersion))
					{
						message.Header.Version = lastVersion;
					}
				}

				Send(message);
			}
			else if (connectionState == ConnectionState.ClientFlush)
			{
				// An empty cache at client flush means there is nothing to wait for, so the flush
				// finishes at once.
				ClientFlushDone();
			}

			// Updated even when nothing was sent, so the next check waits the full
			// batchSendingInterval.
			lastBatchSendTimestamp = Time.CurrentTimeServer;
		}

		/// <summary>
		/// Resend requests that have failed on the worker side. 
		/// </summary>
		private void ResendRequests()
		{
			// Notify the game about the failed requests
			List<Request> failedRequests = cacheManager.GetAndClearFailedRequests();
			// Requests that failed on the worker side are reported to the game as timeouts, not
			// resent.
			foreach (Request request in failedRequests)
			{
				SendTimeoutNotification(request.Identifier);
			}

			// Resend the requests
			List<Request> requestsToReSend = cacheManager.GetRequestsForRetry(batchSize);
			// At most batchSize retry requests go out per check.
			if (requestsToReSend.Count > 0)
			{
				logger.I("Resend requests (" + requestsToReSend.Count + ").");
				var message = new GameMessage(requestsToReSend.ToArray());
				Send(message);
			}

			lastRequestsRetrySendTimestamp = Time.CurrentTimeServer;
		}

		public void ProcessInQueue()
		{
			// Responses parked by HandleWorkerResponse while the game could not take them yet are
			// delivered in one go and then cleared.
			List<WorkerResponse> responses = cacheManager.GetInQueue();
			foreach (WorkerResponse response in responses)
			{
				gameBridge.ResponseReceived(response);
			}

			cacheManager.ClearInQueue();
		}

		public void StartConnection(bool soft)
		{
			// A new start refills the retry budget and records whether the session is soft before
			// the handshake begins.
			connectionRetriesLeft = numberOfReconnectTries;
			this.soft = soft;
			OpenConnection();
		}

		public void EndConnection()
		{
			// Only an Active session sends a session end; any other non-Closed state just closes
			// the connection.
			if (connectionState == ConnectionState.Active)
			{
				CloseSession();
			}
			else if (connectionState != ConnectionState.Closed)
			{
				CloseConnection();
			}
		}

		public void Reset()
		{
			// The folder is deleted even though the socket close is only requested here, not yet
			// finished.
			if (connectionState != ConnectionState.Closed)
			{
				CloseConnection();
			}

			// Delete disk cache
			if (Directory.Exists(GameBridge.ELVIVEXPath))
			{
				Directory.Delete(GameBridge.ELVIVEXPath, true);
			}
			ELVIVEXUtility.EnsureFolderExists(GameBridge.ELVIVEXPath);

			// A fresh CacheManager replaces the old one after the folder is recreated.
			InitCache();
		}

		public bool SendRequest(Request request)
		{
			// Outside Active the request is dropped and false returned; nothing is cached.
			if (connectionState == ConnectionState.Active)
			{
				Send(new GameMessage(request));
				return true;
			}
			return false;
		}

		public bool SendMessage(Message message)
		{
			if (connectionState == ConnectionState.Active)
			{
				Send(message);
				return true;
			}
			return false;
		}

		public void QueueRequest(Request req)
		{
			// Queued requests are sent later by SendCacheBatch, which reads cached and queued
			// requests together.
			cacheManager.AddToQueue(req);
		}			

		public void SendRequestWithRetry(Request request)
		{
			SendMessageWithRetry(new GameMessage(request));
		}

		public void SendMessageWithRetry(GameMessage message)
		{
			// Each request is recorded for retry before any send, so an inactive connection does
			// not lose it at this point.
			for (int i = 0; i < message.Requests.Count; i++)
			{
				Request request = message.Requests[i];
				cacheManager.AddToRetryRequests(request);
			}

			if (connectionState == ConnectionState.Active)
			{
				Send(message);
			}
		}

		public void SendRequestCached(Request request)
		{
			SendMessageCached(new GameMessage(request));
		}

		public void SendMessageCached(GameMessage message)
		{
			// Requests are cached first and sent directly only when Active; otherwise the periodic
			// SendCacheBatch sends them from the cache.
			for (int i = 0; i < message.Requests.Count; i++)
			{
				Request request = message.Requests[i];
				cacheManager.AddToCache(request);
			}

			if (connectionState == ConnectionState.Active)
			{
				Send(message);
			}
		}

		private void Send(Message message)
		{
			byte[] byteMsg = message.Serialize();
			if (byteMsg != null)
			{
				// The completion callback runs on a thread-pool task, not inside Update, so it
				// only logs.
				webSocket.SendAsync(byteMsg, (bool result) =>
					{
						if (!result)
						{
							logger.W("Message sending failed.");
						}
					});
			}
			else
			{
				logger.W("Message sending failed, message null.");
			}
		}

		private void OpenConnection()
		{
			// Also used for a full reconnect, so every full reconnect repeats the whole handshake.
			connectionState = ConnectionState.WebSocketConnecting;
			StartWebSocket();
		}

		private void InitSession()
		{
			logger.I("Preparing to initialize session.");
			connectionState = ConnectionState.SessionInit;
			// A hard start drops the old session identifier; SessionStarted fills it from the
			// server.
			if (!soft)
			{
				Header.SessionIdentifier = null;
			}
			// No need to wait for a callback that the session was acknowledged to send the first request.
			// Latter on we will block the serve flush until then.
			SendSessionInit();
		}

		private void SendSessionInit()
		{
			logger.I("Sending session init.");
			Request req = Request.CreateSessionInitRequest();
			// Kept so the webserver SessionInit and the worker SessionStart replies can be matched
			// to this request.
			sessionInitIdentifier = req.Identifier;
			Send(new GameMessage(req));
		}

		private void ConnectToQueues()
		{
			// Sent when the session is acknowledged and again after each socket reopen during a
			// session.
			ControlMessage connectToQueues = new ControlMessage(RequestType.WSQueues);
			Send(connectToQueues);
		}

		private void SessionStarted(string connectionIdentifier)
		{
			logger.I("Starting session #" + connectionIdentifier);
			// This message is sent only first time.
			if (connectionState == ConnectionState.ServerFlush)
			{
				// Clearing the identifier stops later SessionStart responses from matching in
				// HandleServerFlushResponse.
				sessionInitIdentifier = string.Empty;
				if (!soft)
				{
					Header.SessionIdentifier = connectionIdentifier;
				}
				StartClientFlush();
			}
		}

		private void StartClientFlush()
		{
			connectionState = ConnectionState.ClientFlush;
			// Sends the first batch right away; later batches come from Update every
			// batchSendingInterval until the cache is empty.
			SendCacheBatch(batchSize);
		}

		/// <summary>
		/// Client flush done, either from the responses or from the cache.
		/// </summary>
		private void ClientFlushDone()
		{
			logger.I("Client flush done.");
			// A soft session goes straight to Active without sending first communication.
			if (soft)
			{
				FirstCommunicationDone();
			}
			else
			{
				connectionState = ConnectionState.FirstCommunication;
				SendFirstCommunication();
			}
		}

		private void SendFirstCommunication()
		{
			logger.I("Sending first communication.");
			Request req = Request.CreateFirstCommunicationRequest(GameBridge.GamecenterId, GameBridge.FacebookId, GameBridge.GoogleplayId, gameBridge.GetHashes());
			// UserLogin, SaveGame, Profiles and FirstCommunicationEnd replies are accepted only
			// with this identifier.
			firstCommIdentifier = req.Identifier;
			Send(new GameMessage(req));
		}

		private void FirstCommunicationDone()
		{
			connectionState = ConnectionState.Active;
			firstCommIdentifier = string.Empty;

			// The stored version is what SendCacheBatch stamps on cached requests during the next
			// client flush.
			NanoPrefs.SetString(PreferenceParameters.ELVIVEX_LastGameVersion, GameBridge.GameVersion);
			if (!soft)
			{
				gameBridge.FirstCommunicationFinished();
				// Each update sends a change request only if the fresh value differs; the stored
				// value is replaced only when the matching *Updated response arrives in
				// HandleActiveStateResponse.
				UpdateUdidIfChanged();
				UpdateAdvertisingIdIfChanged();
				UpdateCountryCodeIfChanged();
				UpdateLanguageCodeIfChanged();
				UpdateTimeZoneOffsetIfChanged();
			}
			else
			{
				// Responses parked during a soft handshake are handed to the game now that it is
				// Active.
				ProcessInQueue();
			}
			soft = false;
		}

		private void UpdateUdidIfChanged()
		{
			string udid = GameBridge.FreshUDID;

			if (!string.IsNullOrEmpty(udid)
				&& udid != GameBridge.UDID)
			{
				var message = new GameMessage(Request.CreateChangeUdidRequest(udid, GameBridge.AdvertisingId));
				Send(message);
			}
		}

		private void UpdateAdvertisingIdIfChanged()
		{
			string adId = GameBridge.FreshAdvertisingId;
			if (!string.IsNullOrEmpty(adId)
				&& adId != GameBridge.AdvertisingId)
			{
				var message = new GameMessage(Request.CreateChangeAdvertisingIdRequest(adId));
				Send(message);
			}
		}

		private void UpdateCountryCodeIfChanged()
		{
			string countryCode = GameBridge.FreshCountryCode;
			if (!string.IsNullOrEmpty(countryCode)
				&& countryCode != GameBridge.CountryCode)
			{
				var message = new GameMessage(Request.CreateChangeCountryCodeRequest(countryCode));
				Send(message);
			}
		}

		private void UpdateTimeZoneOffsetIfChanged()
		{
			int tzOffset = GameBridge.FreshTimeZoneOffset();
			// Unlike the string checks, there is no empty test, so any difference triggers a
			// request.
			if (tzOffset != GameBridge.TimeZoneOffset)
			{
				var message = new GameMessage(Request.CreateChangeTimeZoneOffsetRequest(tzOffset));
				Send(message);
			}
		}

		private void UpdateLanguageCodeIfChanged()
		{
			string langCode = GameBridge.FreshLanguageCode;
			if (!string.IsNullOrEmpty(langCode)
				&& langCode != GameBridge.LanguageCode)
			{
				var message = new GameMessage(Request.CreateChangeLanguageCodeRequest(langCode));
				Send(message);
			}
		}

		public void UpdatePushNotificationTokenIfChanged()
		{
			if (pushTokenUpdated)
			{
				return;
			}

			string token = GameBridge.FreshPushNotificationsToken;
			if (token != null)
			{
				// A changed token is stored at once and its request queued for the next cache
				// batch; an unchanged token just ends the checks.
				if (token != GameBridge.PushNotificationToken)
				{
					GameBridge.PushNotificationToken = token;
					QueueRequest(Request.CreatePushTokenRequest(token));
				}
				pushTokenUpdated = true;
			}
		}

		private void CloseSession()
		{
			// SessionEnd state lets SendCacheBatch run without triggering ClientFlushDone. Both
			// sends are only queued; the socket's CloseAsync waits for pending sends before
			// closing.
			connectionState = ConnectionState.SessionEnd;
			SendCacheBatch(batchSize);
			SendSessionEnd();
			CloseConnection();
		}

		private void SendSessionEnd()
		{
			// A locally generated identifier is used so HandleSessionEndResponse can match the
			// reply.
			sessionEndIdentifier = ELVIVEXUtility.GenerateRequestIdentifier();
			Send(new GameMessage(Request.CreateSessionEndRequest(sessionEndIdentifier)));
			logger.I("Sending session end.");
		}

		private void SessionClosed()
		{
			// Acts only while still in SessionEnd; in any other state the response changes
			// nothing.
			if (connectionState == ConnectionState.SessionEnd)
			{
				logger.I("Session ended.");
				CloseConnection();
			}
		}

		private void CloseConnection()
		{
			// Keeping ReconnectingFull makes the close event reopen the connection instead of
			// finishing at Closed.
			if (connectionState != ConnectionState.ReconnectingFull)
			{
				connectionState = ConnectionState.Closing;
			}

			// Clearing the identifiers stops responses to the old handshake from matching after
			// the close.
			sessionInitIdentifier = string.Empty;
			firstCommIdentifier = string.Empty;
			sessionEndIdentifier = string.Empty;
			CloseWebSocket();
		}

		#endregion

		#region Responses

		private void HandleWebServerResponse(WebserverResponse response)
		{
			bool handled = true;
			switch (response.ResponseType)
			{
			case ResponseType.SessionInit:
				if (response.Identifiers[0] == sessionInitIdentifier)
				{
					// A missing serverTime sets the clock to 0.0.
					double serverTime = response.GetOrDefault<double>("serverTime", 0.0);
					Time.CurrentTimeServer = serverTime;
					// The reconnect timer is restarted on the new clock so the jump in server time
					// does not trigger an immediate reconnect.
					lastReconnectTimestamp = Time.CurrentTimeServer;
					gameBridge.ServerTimeReceived = true;

					// Later SessionInit replies, for example after a socket reopen, only resync
					// the clock.
					if (connectionState == ConnectionState.SessionInit)
					{
						logger.I("Session acknowledged (not initialized), connecting to queues.");
						connectionState = ConnectionState.ServerFlush;
						ConnectToQueues();
					}
				}
				break;

			case ResponseType.SessionEndAccepted:
				// Not used.
				break;

			case ResponseType.EventsAdded:
				// Not used.
				break;

			case ResponseType.OtherDevice:							
				// Another device taking over closes this connection before the game is told.
				CloseConnection();					
				gameBridge.OtherDevice();
				break;

			default:
				handled = false;
				break;
			}

			if (!handled)
			{
				logger.WR("Webserver response was not handled:\n" + response);
			}
		}

		private void HandleWorkerResponse(WorkerResponse response)
		{
			bool removedFromCache = false;
			// Any answered request is removed from the cache first, even a duplicate, so it is not
			// sent again.
			if (response.Identifier != null)
			{
				removedFromCache = cacheManager.RemoveMessage(response.Identifier);				
			}

			if (response.ResponseType == ResponseType.ConnectionFailed)
			{
				ConnectionLost();
				return;
			}
			// Duplicates are dropped after the cache removal and reach neither the state handlers
			// nor the game.
			if (response.Status == StatusType.Duplicate)
			{
				return; //duplicate, don't pass to game anything.
			}

			if (response.ResponseType == ResponseType.Rejected)
			{
				logger.ER(response.ToString());
			}

			bool responseHandled = false;

			// Each state has its own handler; in states without one, the response goes straight to
			// the fallbacks below.
			switch (connectionState)
			{
			case ConnectionState.ServerFlush:
				responseHandled = HandleServerFlushResponse(response);
				break;

			case ConnectionState.ClientFlush:
				responseHandled = HandleClientFlushResponse(response, removedFromCache);
				break;

			case ConnectionState.FirstCommunication:
				responseHandled = HandleFirstCommunicationResponse(response);
				break;

			case ConnectionState.Active:
				responseHandled = HandleActiveStateResponse(response, removedFromCache);
				break;

			case ConnectionState.SessionEnd:
				responseHandled = HandleSessionEndResponse(response);
				break;

			default:
				break;
			}

			// Game server (sometimes) uses some control requests
			if (!responseHandled)
			{
				// Handshake response types count as handled even when the current state ignored
				// them, so they are never parked or logged as unhandled.
				responseHandled = IsELVIVEXControlMessage(response.ResponseType);
			}
			// A response is parked only if it has an identifier and the game might want it: it
			// answered a cached request, or the game waits for its type or identifier.
			bool sendResponseToQueue = !responseHandled
				&& null != response.Identifier
				&& (removedFromCache || gameBridge.IsWaitingForResponseType(response.ResponseType) 
					|| gameBridge.IsWaitingForResponse(response.Identifier));
			if (sendResponseToQueue)
			{
				responseHandled = cacheManager.AddMessageToInQueue(response);
			}

			if (!responseHandled)
			{
				logger.WR("Worker response was not handled\nConnection manager state: " + connectionState + "\n" + response.ToString());
			}
		}

		private bool HandleServerFlushResponse(WorkerResponse response)
		{
			// A SessionStart with a foreign identifier still returns true, so it is dropped rather
			// than parked.
			switch (response.ResponseType)
			{
			case ResponseType.SessionStart:
				if (response.Identifier == sessionInitIdentifier)
				{
					// The server exposes what is the latest game version on the back-end.
					gameBridge.LatestVersion = response.GetOrDefault<string>("latestVersion", string.Empty);

					// latestVersion is stored before the status is checked, so it is set even when
					// the game must update.
					switch (response.Status)
					{
					case StatusType.OK:
						string connIdentifier = response.GetOrDefault<string>("connection", string.Empty);
						SessionStarted(connIdentifier);
						break;

					case StatusType.Disallowed:
						CloseConnection();
						gameBridge.GameMustUpdate();
						break;

					default:
						logger.ER("Unknown status: " + response.Status); 
						break;
					}
				}					
				break;

			case ResponseType.FyberWatched:
				// Swallowed only in a hard session; in a soft one it can be parked for the game.
				return !soft;

			default:
				return false;
			}
			return true;
		}

		private bool HandleClientFlushResponse(WorkerResponse response, bool removedFromCache)
		{
			// Only responses that cleared a cached request count toward the flush; when the
			// outgoing count reaches 0, the flush is done.
			if (removedFromCache)
			{
				if (cacheManager.OutgoingCount == 0)
				{
					ClientFlushDone();
				}
				return true;
			}
			return false;
		}

		private bool HandleFirstCommunicationResponse(WorkerResponse response)
		{
			// Responses with a foreign identifier still return true for these four types, so they
			// are dropped.
			switch (response.ResponseType)
			{
			case ResponseType.UserLogin:										
				if (response.Identifier == firstCommIdentifier)
				{
					if (response.Status == StatusType.OK)
					{
						gameBridge.Username = (string)response.Data["username"];
						NanoPrefs.SetString(PreferenceParameters.LastUsernameReceived, gameBridge.Username);
					}
					else if (response.Status == StatusType.NewLogin)
					{
						gameBridge.Username = (string)response.Data["username"];
						NanoPrefs.SetString(PreferenceParameters.LastUsernameReceived, gameBridge.Username);
						string newUsername = (string)response.Data["username"];
						logger.I("Username created ({0}), reconnecting.", newUsername);
						// The new user is used after a socket reconnect; FirstCommunication is
						// saved and restored by OnOpen.
						ReconnectWebSocket();
					}
					else if (response.Status == StatusType.Disallowed)
					{
						CloseConnection();
						gameBridge.GameMustUpdate();
					}
				}
				break;

			case ResponseType.SaveGame:
				if (response.Identifier == firstCommIdentifier)
				{
					// The blacklist flag follows the presence of the key whatever the status is.
					gameBridge.Blacklisted = response.Data.ContainsKey("blacklisted");
					if (response.Status == StatusType.OK)
					{
						byte[] temp = (byte[])response.Data["savegame"];
						string decodedSaveGame = ELVIVEXUtility.DecompressAndDecode(temp);
						gameBridge.SaveGameLoader.LoadSaveGame(decodedSaveGame);
					}
				}
				break;

			case ResponseType.Profiles:										
				if (response.Identifier == firstCommIdentifier && response.Status == StatusType.OK)
				{
					// Decompress profiles
					var temp = (Dictionary<string, object>)response.Data["profiles"];
					var profiles = new Dictionary<string, string>();
					foreach (KeyValuePair<string, object> entry in temp)
					{
						profiles.Add(entry.Key, ELVIVEXUtility.DecompressAndDecode(entry.Value as byte[]));
					}

					// Game data still gets UpdateProfiles, but with an empty dictionary.
					if (GameBridge.ShouldIgnoreProfiles)
					{
						logger.W("Ignoring profiles received from ELVIVEX. If you wish to turn this feature off uncheck the box in the game config.");
						profiles.Clear();
					}

					foreach (IGameData gameData in gameBridge.GameDataList)
					{
						gameData.UpdateProfiles(profiles);
					}
				}
				break;

			case ResponseType.FirstCommunicationEnd:
				if (response.Identifier == firstCommIdentifier)
				{
					FirstCommunicationDone();
				}
				break;

			default:
				return false;// All other response types are not expected here.
			}
			return true;
		}

		private bool HandleActiveStateResponse(WorkerResponse response, bool removedFromCache)
		{
			switch (response.ResponseType)
			{
			// Proof of life was already recorded in OnMessage, so a pong needs no work.
			case ResponseType.WSPong:
				break;

			case ResponseType.UDIDUpdated:
				if (response.Status == StatusType.OK)
				{
					GameBridge.UDID = (string)response.Data["udid"];
					// The socket is reopened after a UDID change; the session state is kept
					// through backupConnectionState.
					ReconnectWebSocket();
				}
				break;

			case ResponseType.CountryCodeUpdated:
				if (response.Status == StatusType.OK)
				{
					GameBridge.CountryCode = (string)response.Data["countryCode"];
				}
				break;

			case ResponseType.AdIdUpdated:
				if (response.Status == StatusType.OK)
				{
					GameBridge.AdvertisingId = (string)response.Data["advertisingId"];
				}
				break;

			case ResponseType.TimeZoneOffsetUpdated:
				if (response.Status == StatusType.OK)
				{
					GameBridge.TimeZoneOffset = (int)response.Data["timeZoneOffset"];
				}
				break;

			case ResponseType.LanguageCodeUpdated:
				if (response.Status == StatusType.OK)
				{
					GameBridge.LanguageCode = (string)response.Data["languageCode"];
				}
				break;

			default:
				// Anything else is delivered directly when Active, using the same test as the
				// parking rule in HandleWorkerResponse.
				if (removedFromCache
					|| gameBridge.IsWaitingForResponseType(response.ResponseType) 
					|| gameBridge.IsWaitingForResponse(response.Identifier))
				{
					gameBridge.ResponseReceived(response);
					if (response.ResponseType == ResponseType.Rejected)
					{
						gameBridge.RequestRejected();
					}
				}
				else
				{
					return false;
				}
				break;
			}
			return true;
		}

		private bool HandleSessionEndResponse(WorkerResponse response)
		{
			switch (response.ResponseType)
			{
			// Only the reply to this manager's session end request closes the connection; other
			// responses fall through to the fallbacks.
			case ResponseType.SessionEnd:
				if (response.Identifier == sessionEndIdentifier)
				{
					SessionClosed();
					return true;
				}
				break;

			case ResponseType.WSPong:
				return true;
			}

			return false;
		}

		private static bool IsELVIVEXControlMessage(ResponseType requestType)
		{
			switch (requestType)
			{
			case ResponseType.SessionStart:
			case ResponseType.FirstCommunicationEnd:
			case ResponseType.SaveGame:
			case ResponseType.Profiles:
			case ResponseType.SessionEnd:
			case ResponseType.UserLogin:
				return true;

			default:
				return false;
			}

		}

		#endregion

		#region Update

		public void Update()
		{
			// Called before the Closed check so queued socket events, including the final close,
			// are still delivered.
			webSocket.Update();

			if (connectionState == ConnectionState.Closed)
			{
				return;
			}

			double currentTimestamp = Time.CurrentTimeServer;

			// Timers

			if (shouldReconnect)
			{
				// While a reconnect is pending, nothing else runs; for example, a problem at t=100
				// reconnects on the first Update at or after t=104.
				if (currentTimestamp - lastReconnectTimestamp >= reconnectIntervalSec)
				{
					Reconnect();
				}
			}
			else
			{
				// Cache batches also flow during client flush, which is how the flush drains.
				if (connectionState == ConnectionState.Active || connectionState == ConnectionState.ClientFlush)
				{
					if (currentTimestamp - lastBatchSendTimestamp > batchSendingInterval)
					{
						SendCacheBatch(batchSize);
					}
				}

				if (connectionState == ConnectionState.Active)
				{
					if (currentTimestamp - lastRequestsRetrySendTimestamp > requestsRetryCheckInterval)
					{
						ResendRequests();
					}

					UpdatePushNotificationTokenIfChanged();
				}

				// Connection Check
				if (connectionState == ConnectionState.Active)
				{
					// For example, with the last response at t=100, a ping goes out at 107.5 and
					// another is due at 115.0, but the 15 second check fires first at 115.0.
					if (currentTimestamp - lastServerResponseTimestamp >= 15.0)
					{
						logger.W("No ping response in " + (currentTimestamp - lastServerResponseTimestamp) + "s, signalling connection problem.");
						HandleConnectionProblem();
					}
					else if (currentTimestamp - lastPingTimestamp >= pingInterval)
					{
						SendPing();
					}
				}
			}
		}

		#endregion
	}
}
