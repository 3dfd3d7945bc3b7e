/*
 * Adapts a websocket-sharp socket to IWebSocket for ConnectionManager: socket callbacks only
 * enqueue events, with messages already deserialized, and Update replays them in arrival order. A
 * counter of pending sends lets a close wait until queued sends finish. Each connect builds a
 * fresh socket, and events from older sockets are ignored by comparing the sender.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ELVIVEX
{
	/// <summary>
	/// Wraps websocket-sharp, whose events fire on other threads, and queues them so that
	/// subscribers only run inside Update on the caller's thread. websocket-sharp's own Async members start their
	/// work with delegate BeginInvoke, which .NET does not run, so its blocking calls run on the thread pool instead,
	/// the sends one after another in order.
	/// </summary>
	internal class WebSocket : IWebSocket
	{
		private static NanoLog logger = NanoLog.CreateLogger("ELVIVEX.WS", new UnityEngine.Color(0.61f, 0.32f, 0.45f), true); 

		public event Action OnOpen;
		public event Action<Response> OnMessage;
		public event Action OnError;
		public event Action OnClose;

		private WebSocketSharp.WebSocket webSocket;
		/// <summary>
		/// Number of sends started but not yet completed; changed with Interlocked because
		/// completions happen on pool threads.
		/// </summary>
		private int sending;
		/// <summary>
		/// Tail of the send chain; each send continues from the previous one.
		/// </summary>
		private Task sends = Task.CompletedTask;
		private bool shouldCloseAfterSend;
		private string webServerURL;

		private object lockQueue = new object();
		private List<WebSocketEvent> webSocketEventsQueue = new List<WebSocketEvent>();

		public WebSocket(string webServerURL)
		{
			this.webServerURL = webServerURL;
		}

		public void ConnectAsync()
		{
			// Stale open, close and error events from an earlier socket are dropped, but queued
			// messages are kept.
			CleanQueue();

			webSocket = new WebSocketSharp.WebSocket(webServerURL);
			webSocket.OnOpen += OnWebSocketOpen;
			webSocket.OnMessage += OnWebSocketMessage;
			webSocket.OnClose += OnWebSocketClose;
			webSocket.OnError += OnWebSocketError;

			sending = 0;
			shouldCloseAfterSend = false;
			// The lambda captures this socket, so a later ConnectAsync that replaces the field
			// cannot redirect it.
			WebSocketSharp.WebSocket socket = webSocket;
			Task.Run(() => socket.Connect());
		}

		public bool IsAlive()
		{
			if (null == webSocket)
			{
				return false;
			}
			return webSocket.IsAlive;
		}

		public bool IsClosed()
		{
			if (null == webSocket)
			{
				return true;
			}
			return webSocket.ReadyState == WebSocketSharp.WebSocketState.Closed;
		}

		public void CloseAsync()
		{
			if (null == webSocket)
			{
				return;
			}

			// For example, with two sends pending, the close is deferred; the second completion
			// brings the count to 0 and calls CloseAsync again.
			if (sending > 0)
			{
				// Delay closing until all pending sends have completed.
				shouldCloseAfterSend = true;
			}
			else
			{
				// Pending open, close and error events are dropped before closing; the socket's
				// own close event is queued later.
				CleanQueue();
				WebSocketSharp.WebSocket socket = webSocket;
				Task.Run(() => socket.Close());
			}
		}

		public void SendAsync(byte[] data, Action<bool> completed)
		{
			if (null == webSocket)
			{
				return;
			}

			Interlocked.Increment(ref sending);

			WebSocketSharp.WebSocket socket = webSocket;
			Action<bool> sent = (bool result) =>
				{
					int remaining = Interlocked.Decrement(ref sending);
					completed.Invoke(result);
					if (shouldCloseAfterSend && remaining == 0)
					{
						shouldCloseAfterSend = false;
						CloseAsync();
					}
				};
			sends = sends.ContinueWith(previous =>
				{
					socket.Send(data);
					// The result is whether the socket is still open after Send, which
					// ConnectionManager only logs.
					sent(socket.ReadyState == WebSocketSharp.WebSocketState.Open);
				});
		}

		public void Update()
		{
			lock (lockQueue)
			{
				if (webSocketEventsQueue.Count > 0)
				{
					// Dispatch iterates a detached list, so CleanQueue or new events during a
					// handler change only the fresh list, and those events wait for the next
					// Update.
					var localEventsQueue = webSocketEventsQueue;
					webSocketEventsQueue = new List<WebSocketEvent>();

					foreach (var webSocketEvent in localEventsQueue)
					{
						switch (webSocketEvent.type)
						{
						case WebSocketEvent.Type.OPEN:
							if (null != OnOpen)
							{
								OnOpen.Invoke();
							}
							break;

						case WebSocketEvent.Type.MESSAGE:
							Response response = (Response)webSocketEvent.data;
							if (null != OnMessage)
							{
								OnMessage.Invoke(response);
							}
							break;

						case WebSocketEvent.Type.ERROR:
							if (null != OnError)
							{
								OnError.Invoke();
							}
							break;

						case WebSocketEvent.Type.CLOSE:
							if (null != OnClose)
							{
								OnClose.Invoke();
							}
							break;
						}
					}
				}
			}
		}

		private void CleanQueue()
		{
			// Takes the lock, which is reentrant, so it can also be reached from CloseAsync
			// inside Update, which already holds it.
			lock (lockQueue)
			{
				webSocketEventsQueue.RemoveAll(ev => ev.type == WebSocketEvent.Type.OPEN
					|| ev.type == WebSocketEvent.Type.CLOSE
					|| ev.type == WebSocketEvent.Type.ERROR);
			}
		}

		#region WebSocket Sharp Events

		private void OnWebSocketOpen(Object sender, EventArgs openArgs)
		{
			// Events from a socket replaced by a later ConnectAsync are ignored.
			if (webSocket != sender)
			{
				return;
			}
			lock (lockQueue)
			{
				webSocketEventsQueue.Add(new WebSocketEvent(WebSocketEvent.Type.OPEN));
			}
		}

		private void OnWebSocketMessage(Object sender, WebSocketSharp.MessageEventArgs messageArgs)
		{
			if (webSocket != sender)
			{
				return;
			}
			var data = messageArgs.RawData;

			// Event queue:
			try
			{
				// Runs on the socket's thread; null results are dropped and exceptions only
				// logged, so a bad message raises no event.
				Response response = Response.Deserialize(data);
				if (response != null)
				{
					lock (lockQueue)
					{
						webSocketEventsQueue.Add(new WebSocketEvent(WebSocketEvent.Type.MESSAGE, response));
					}
				}
			}
			catch (Exception ex)
			{
				logger.X(ex);
			}
		}

		private void OnWebSocketClose(Object sender, WebSocketSharp.CloseEventArgs e)
		{
			if (webSocket != sender)
			{
				return;
			}
			lock (lockQueue)
			{
				webSocketEventsQueue.Add(new WebSocketEvent(WebSocketEvent.Type.CLOSE));
			}
		}

		private void OnWebSocketError(Object sender, WebSocketSharp.ErrorEventArgs e)
		{
			if (webSocket != sender)
			{
				return;
			}
			lock (lockQueue)
			{
				webSocketEventsQueue.Add(new WebSocketEvent(WebSocketEvent.Type.ERROR));
			}
		}

		#endregion

		#region Private Classes

		/// <summary>
		/// One queued socket event; data holds the Response for MESSAGE and is null otherwise.
		/// </summary>
		private class WebSocketEvent
		{
			public enum Type
			{
				OPEN,
				MESSAGE,
				ERROR,
				CLOSE
			}

			public WebSocketEvent(Type type)
			{
				this.type = type;
			}

			public WebSocketEvent(Type type, object data)
			{
				this.type = type;
				this.data = data;
			}

			public Type type;
			public object data;
		}

		#endregion
	}
}
