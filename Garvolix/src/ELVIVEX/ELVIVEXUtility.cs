using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ELVIVEX
{
	/// <summary>
	/// Helpers shared by the bridge, the connection and the requests.
	/// </summary>
	public static class ELVIVEXUtility
	{
		/// <summary>
		/// A new unique request identifier.
		/// </summary>
		public static string GenerateRequestIdentifier()
		{
			return Guid.NewGuid().ToString("N");
		}

		/// <summary>
		/// The server sends save games and profiles gzip-compressed; this inflates them and reads
		/// the text as UTF-8.
		/// </summary>
		public static string DecompressAndDecode(byte[] data)
		{
			using (var input = new MemoryStream(data))
			using (var gzip = new GZipStream(input, CompressionMode.Decompress))
			using (var output = new MemoryStream())
			{
				gzip.CopyTo(output);
				return Encoding.UTF8.GetString(output.ToArray());
			}
		}

		public static void EnsureFolderExists(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
		}

		/// <summary>
		/// Readable text of a data map, nested maps and lists included (for logs).
		/// </summary>
		public static string GetString(Dictionary<string, object> data)
		{
			return ValueToString(data);
		}

		private static string ValueToString(object value)
		{
			if (value == null)
			{
				return "null";
			}
			if (value is string)
			{
				return (string)value;
			}
			if (value is byte[])
			{
				return "byte[" + ((byte[])value).Length + "]";
			}
			IDictionary dictionary = value as IDictionary;
			if (dictionary != null)
			{
				var entries = new List<string>();
				foreach (DictionaryEntry entry in dictionary)
				{
					entries.Add(entry.Key + ": " + ValueToString(entry.Value));
				}
				return "{" + string.Join(", ", entries.ToArray()) + "}";
			}
			IEnumerable enumerable = value as IEnumerable;
			if (enumerable != null)
			{
				var items = new List<string>();
				foreach (object item in enumerable)
				{
					items.Add(ValueToString(item));
				}
				return "[" + string.Join(", ", items.ToArray()) + "]";
			}
			return value.ToString();
		}

		/// <summary>
		/// The device's offset from UTC now, in whole hours.
		/// </summary>
		public static int GetTimeZoneOffsetInHours()
		{
			return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;
		}
	}
}
