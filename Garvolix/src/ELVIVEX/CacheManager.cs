/*
 * Holds outgoing requests in a persisted cache and queue, an in-memory retry list, and a persisted
 * list of inbound worker responses. The constructor reloads the cache file and the queue file, and
 * the add and remove methods rewrite both files whenever they change something. GetCachedAndQueued
 * moves requests from the queue into the cache as it returns them. The retry list tracks attempts
 * against server time and is never written to disk.
 */
#define LOG_ERROR
#define LOG_EXCEPTION

using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace ELVIVEX
{
	public class CacheManager
	{
		/// <summary>
		/// Wraps a request with retry bookkeeping. Identifier and Timestamp come from Request, so
		/// Request must be set before this object is stored.
		/// </summary>
		public class RequestData : IMessageData
		{
			public double LastTimestamp;
			public int AttemptsNumber;
			public Request Request;

			public RequestData()
			{
				LastTimestamp = Time.CurrentTimeServer;
			}

			public void AddRequestAttempt()
			{
				LastTimestamp = Time.CurrentTimeServer;
				AttemptsNumber++;
			}

			#region IMessageData implementation

			public string Identifier { get { return Request.Identifier; } }
			
			public double Timestamp { get { return Request.Timestamp; } }

			#endregion
		}
		private static NanoLog logger = NanoLog.CreateLogger("ELVIVEX.CacheMan", new Color(0.61f, 0.31f, 0.06f), true);

		private static string cachePath = GameBridge.ELVIVEXPath + "cache.elvivex";
		private static string queuePath = GameBridge.ELVIVEXPath + "queue.elvivex";

		private Cache<Request> cache = new Cache<Request>(true);
		private Cache<Request> queue = new Cache<Request>(true);
		private Cache<RequestData> requests = new Cache<RequestData>(true);

		private Cache<WorkerResponse> inQueue = new Cache<WorkerResponse>(true);

		public CacheManager()
		{
			InitializeCaches();
		}

		/// <summary>
		/// A missing file leaves that collection as constructed, and read or parse errors are only
		/// logged, so construction always completes. Index 0 of the queue file is the queue and
		/// index 1 is the inbound list, matching SaveCaches.
		/// </summary>
		private void InitializeCaches()
		{
			var cacheListSerializer = MsgPackContext.Context.GetSerializer<List<byte[]>>();
			try
			{
				if (System.IO.File.Exists(cachePath))
				{
					using (var file = new System.IO.FileStream(cachePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
					{
						var data = cacheListSerializer.Unpack(file);
						cache.Deserialize(data[0]);
					}
				}
			}
			catch (System.IO.FileNotFoundException fnfe)
			{
				logger.ER(fnfe.Message);
			}
			catch (System.Exception e)
			{
				logger.X(e, null);
			}

			try
			{
				if (System.IO.File.Exists(queuePath))
				{
					using (var file = new System.IO.FileStream(queuePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
					{
						var list = cacheListSerializer.Unpack(file);
						queue.Deserialize(list[0]);
						inQueue.Deserialize(list[1]);
					}
				}
			}
			catch (System.IO.FileNotFoundException fnfe)
			{
				logger.ER(fnfe.Message);
			}
			catch (System.Exception e)
			{
				logger.X(e, null);
			}
		}

		/// <summary>
		/// Nothing here catches exceptions. The list order must stay in step with InitializeCaches.
		/// </summary>
		public void SaveCaches()
		{
			var cacheListSerializer = MsgPackContext.Context.GetSerializer<List<byte[]>>();
			using (var file = new System.IO.FileStream(cachePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
			{
				var list = new List<byte[]>();
				list.Add(cache.Serialize());
				cacheListSerializer.Pack(file, list);
			}

			using (var file = new System.IO.FileStream(queuePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
			{
				var list = new List<byte[]>();
				list.Add(queue.Serialize());
				list.Add(inQueue.Serialize());
				cacheListSerializer.Pack(file, list);
			}
		}

		public List<WorkerResponse> GetInQueue()
		{
			return inQueue.Data;
		}

		public void ClearInQueue()
		{
			inQueue.Clear();
		}

		public bool AddMessageToInQueue(WorkerResponse response)
		{
			bool result = inQueue.AddMessageData(response);
			if (result) SaveCaches();
			return result;
		}

		public bool AddToQueue(Request request)
		{
			bool result = queue.AddMessageData(request);
			if (result) SaveCaches();
			return result;
		}

		public bool AddToCache(Request request)
		{
			bool result = cache.AddMessageData(request);
			if (result) SaveCaches();
			return result;
		}

		/// <summary>
		/// Cached requests fill the result first and queued ones fill the rest. For limit 5, three
		/// cached and four queued: left is 2, so two queued requests are returned, handed to Flush
		/// with 2, and removed from the queue front. Cached entries stay in the cache.
		/// </summary>
		public List<Request> GetCachedAndQueued(int limit = int.MaxValue)
		{
			var result = new List<Request>();
			int left = limit;
			result.AddRange(cache.Data.Take(left));
			left -= result.Count;

			if (left > 0 && queue.Count > 0)
			{
				result.AddRange(queue.Data.Take(left));
				queue.Flush(ref cache, left);
				queue.Data.RemoveRange(0, Mathf.Min(left, queue.Count));
				SaveCaches();
			}

			return result;
		}

		/// <summary>
		/// Counts only the cache and queue, not retries or inbound responses.
		/// </summary>
		public int OutgoingCount { get { return cache.Count + queue.Count;  } }

		public bool AddToRetryRequests(Request request)
		{
			var data = new RequestData();
			data.Request = request;
			data.AddRequestAttempt();
			// The add result is ignored, so this always reports true.
			requests.AddMessageData(data);
			return true;
		}

		/// <summary>
		/// A request is due when it has fewer than 3 attempts and its last attempt is more than 20
		/// older than server time. Returning it counts another attempt. Added at 100 (attempt 1),
		/// it is due after 120 and again after 140, and then never again.
		/// </summary>
		public List<Request> GetRequestsForRetry(int limit = int.MaxValue)
		{
			List<Request> result = new List<Request>();
			if (requests.Count > 0)
			{
				var currentTimestamp = Time.CurrentTimeServer;
				int allowed = limit;
				foreach (var data in requests.Data)
				{
					if (allowed <= 0) break;
					if (data.AttemptsNumber < 3 && data.LastTimestamp + 20d < currentTimestamp)
					{
						data.AddRequestAttempt();
						result.Add(data.Request);
						allowed--;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Entries are removed in a second pass so that requests.Data is not changed while it is
		/// being enumerated.
		/// </summary>
		public List<Request> GetAndClearFailedRequests()
		{
			var failedRequests = new List<Request>();
			foreach (var data in requests.Data)
			{
				if (data.AttemptsNumber >= 3)
				{
					failedRequests.Add(data.Request);
				}
			}
			foreach (var failed in failedRequests)
			{
				requests.RemoveMessageData(failed.Identifier);
			}

			return failedRequests;
		}

		public void ClearRequests()
		{
			requests.Clear();
		}

		/// <summary>
		/// The |= lets every collection be tried even after an earlier one matched.
		/// </summary>
		public bool RemoveMessage(string identifier)
		{
			bool removed = false;
			removed |= requests.RemoveMessageData(identifier);
			removed |= cache.RemoveMessageData(identifier);
			removed |= queue.RemoveMessageData(identifier);
			if (removed)
			{
				SaveCaches();
			}
			return removed;
		}
	}
}
