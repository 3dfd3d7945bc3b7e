// Stands in for Unity's UnityEngine.Networking.UnityWebRequest and its handlers: a file:// URL is read from disk; no network is used, so any other URL fails with a connection error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbHEAD = "HEAD";
		public const string kHttpVerbPUT = "PUT";

		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
		bool m_Sent;
		bool m_Done;

		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) {
			this.url = url;
			this.method = method;
			this.downloadHandler = downloadHandler;
			this.uploadHandler = uploadHandler;
		}

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public bool disposeUploadHandlerOnDispose { get; set; } = true;

		public string error { get; private set; }
		public bool isDone { get { return m_Done; } }
		public bool isError { get { return isNetworkError || isHttpError; } }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get { return responseCode >= 400; } }
		public long responseCode { get; private set; }
		public ulong downloadedBytes { get; private set; }

		/// <summary>
		/// Headers are only stored and never read. Unity also rejects a null or empty name and a
		/// change after the request is sent; this stub checks neither.
		/// </summary>
		public void SetRequestHeader(string name, string value) { m_Headers[name] = value; }

		public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? string.Empty)); }
		public static UnityWebRequest Put(string uri, byte[] bodyData) {
			return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		}

		public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) {
			return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerAssetBundle(uri, version, crc), null);
		}

		public AsyncOperation Send() { return SendWebRequest(); }

		/// <summary>Done at once: a file:// URL is read, any other address fails without a connection.</summary>
		public AsyncOperation SendWebRequest() {
			if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be sent again.");
			m_Sent = true;
			Uri uri;
			if (url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile) {
				string path = uri.LocalPath;
				if (File.Exists(path)) {
					byte[] data = method == kHttpVerbHEAD ? new byte[0] : File.ReadAllBytes(path);
					responseCode = 200;
					downloadedBytes = (ulong)data.Length;
					if (downloadHandler != null) downloadHandler.Receive(data);
				} else {
					responseCode = 404;
					error = "HTTP/1.1 404 Not Found";
				}
			} else {
				isNetworkError = true;
				responseCode = 0;
				error = "Cannot connect to destination host";
			}
			m_Done = true;
			return new UnityWebRequestAsyncOperation(this);
		}

		public void Dispose() {
			if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
			if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) : base(true) { webRequest = request; }
		public UnityWebRequest webRequest { get; private set; }
	}

	public class DownloadHandler : IDisposable
	{
		protected byte[] m_Data;

		internal virtual void Receive(byte[] data) { m_Data = data; isDone = true; }

		public bool isDone { get; private set; }
		public string text { get { return GetText(); } }

		/// <summary>
		/// Unity exposes these bytes through a public data property. No public member here calls
		/// this, so downloaded bytes are reachable only as text.
		/// </summary>
		protected virtual byte[] GetData() { return m_Data; }
		protected virtual string GetText() { return m_Data != null ? Encoding.UTF8.GetString(m_Data) : null; }

		public virtual void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		public DownloadHandlerBuffer() { }
	}

	/// <summary>Unity bundle data is not read here, so a downloaded bundle file gives no bundle.</summary>
	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		/// <summary>
		/// The URL, version and CRC are ignored. Unity uses the version to cache the bundle and the
		/// CRC to check its data.
		/// </summary>
		public DownloadHandlerAssetBundle(string url, uint version, uint crc) { }

		public AssetBundle assetBundle { get { return null; } }

		protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported for asset bundles"); }
		protected override string GetText() { throw new NotSupportedException("String access is not supported for asset bundles"); }

		public static AssetBundle GetContent(UnityWebRequest www) {
			DownloadHandlerAssetBundle handler = www.downloadHandler as DownloadHandlerAssetBundle;
			return handler != null ? handler.assetBundle : null;
		}
	}

	public class UploadHandler : IDisposable
	{
		protected byte[] m_Data;
		public virtual void Dispose() { }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { m_Data = data; }
	}
}
