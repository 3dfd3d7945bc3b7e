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

		/// <summary>A texture for the downloaded image; image data is not decoded here, so it is a blank 8x8 texture (as Unity gives on failure).</summary>
		public Texture2D texture { get { return new Texture2D(8, 8); } }

		public override bool keepWaiting { get { return false; } }

		public void Dispose() { }
	}
}
