// Stands in for Unity's UnityEngine.WWW: a file:// URL is read from disk at once; no network is used, so any other URL fails with an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly byte[] m_Bytes;
		readonly string m_Error;

		public WWW(string url) : this(url, (byte[])null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			this.url = url;
			Uri uri;
			if (url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile) {
				if (File.Exists(uri.LocalPath)) m_Bytes = File.ReadAllBytes(uri.LocalPath);
				else m_Error = "404 Not Found";
			} else {
				m_Error = "Cannot connect to destination host";
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get { return m_Error; } }
		public byte[] bytes { get { return m_Bytes ?? new byte[0]; } }
		public int bytesDownloaded { get { return m_Bytes != null ? m_Bytes.Length : 0; } }
		public string text { get { return m_Bytes != null ? Encoding.UTF8.GetString(m_Bytes) : string.Empty; } }
		public Dictionary<string, string> responseHeaders { get { return new Dictionary<string, string>(); } }

		/// <summary>A texture for the downloaded image; image data is not decoded here, so it is a blank 8x8 texture (as Unity gives on failure).</summary>
		public Texture2D texture { get { return new Texture2D(8, 8); } }

		public AssetBundle assetBundle { get { return null; } }

		public override bool keepWaiting { get { return false; } }

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }

		public void Dispose() { }
	}
}
