// Stands in for Unity IAP's UnityEngine.Purchasing.MiniJSON (MiniJson, MiniJsonExtensions): JSON read into dictionaries and lists, parsed with Newtonsoft.Json.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing.MiniJSON
{
	public static class MiniJson
	{
		/// <summary>Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, integers long, other numbers double; bad JSON gives null.</summary>
		public static object JsonDecode(string json) {
			if (json == null) return null;
			try {
				return Convert(JToken.Parse(json));
			} catch (JsonException) {
				return null;
			}
		}

		static object Convert(JToken token) {
			switch (token.Type) {
				case JTokenType.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject)token).Properties()) dict[p.Name] = Convert(p.Value);
					return dict;
				case JTokenType.Array:
					List<object> list = new List<object>();
					foreach (JToken t in (JArray)token) list.Add(Convert(t));
					return list;
				case JTokenType.Integer: return token.Value<long>();
				case JTokenType.Float: return token.Value<double>();
				case JTokenType.Boolean: return token.Value<bool>();
				case JTokenType.Null: return null;
				default: return token.ToString();
			}
		}
	}

	public static class MiniJsonExtensions
	{
		public static Dictionary<string, object> HashtableFromJson(this string json) { return MiniJson.JsonDecode(json) as Dictionary<string, object>; }

		/// <summary>The value under the key as a string, or the default when the key is absent.</summary>
		public static string GetString(this Dictionary<string, object> dic, string key, string defaultValue = "") {
			object v;
			if (dic.TryGetValue(key, out v)) return v as string ?? (v != null ? v.ToString() : defaultValue);
			return defaultValue;
		}
	}
}
