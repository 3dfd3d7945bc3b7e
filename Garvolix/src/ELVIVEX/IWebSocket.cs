using System;

namespace ELVIVEX
{
	/// <summary>
	/// The socket ConnectionManager drives. Events are raised from Update, on the caller's thread.
	/// </summary>
	public interface IWebSocket
	{
		event Action OnOpen;
		event Action<Response> OnMessage;
		event Action OnError;
		event Action OnClose;

		void ConnectAsync();

		void CloseAsync();

		bool IsClosed();

		void SendAsync(byte[] data, Action<bool> completed);

		void Update();
	}
}
