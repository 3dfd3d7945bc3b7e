// Stand-in for JSONObject v1.4 (Defective Studios; global namespace): a JSON tree with the v1.4
// fields and methods the game calls. Parsing hands on to Newtonsoft.Json (JToken); printing is
// done here in v1.4's compact or tabbed form, with key order kept.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
	public enum Type
	{
		NULL,
		STRING,
		NUMBER,
		OBJECT,
		ARRAY,
		BOOL,
		BAKED
	}

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public float n;
	public bool useInt;
	public long i;
	public bool b;

	public bool isContainer {
		get { return type == Type.ARRAY || type == Type.OBJECT; }
	}

	/// <summary>Number of items or fields; -1 for a value that is not a container.</summary>
	public int Count {
		get { return list == null ? -1 : list.Count; }
	}

	public float f {
		get { return n; }
	}

	public bool IsString { get { return type == Type.STRING; } }
	public bool IsNumber { get { return type == Type.NUMBER; } }
	public bool IsObject { get { return type == Type.OBJECT || type == Type.BAKED; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool IsBool { get { return type == Type.BOOL; } }

	public static JSONObject nullJO { get { return Create(Type.NULL); } }
	public static JSONObject obj { get { return Create(Type.OBJECT); } }
	public static JSONObject arr { get { return Create(Type.ARRAY); } }

	#region Constructors

	public JSONObject()
	{
	}

	public JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY) {
			list = new List<JSONObject>();
		} else if (t == Type.OBJECT) {
			list = new List<JSONObject>();
			keys = new List<string>();
		}
	}

	public JSONObject(bool b)
	{
		type = Type.BOOL;
		this.b = b;
	}

	public JSONObject(float f)
	{
		type = Type.NUMBER;
		n = f;
		i = (long)f;
	}

	public JSONObject(int i)
	{
		type = Type.NUMBER;
		this.i = i;
		useInt = true;
		n = i;
	}

	public JSONObject(long l)
	{
		type = Type.NUMBER;
		i = l;
		useInt = true;
		n = l;
	}

	public JSONObject(Dictionary<string, JSONObject> dic)
	{
		type = Type.OBJECT;
		keys = new List<string>();
		list = new List<JSONObject>();
		foreach (KeyValuePair<string, JSONObject> kvp in dic) {
			keys.Add(kvp.Key);
			list.Add(kvp.Value);
		}
	}

	/// <summary>Parses <paramref name="str"/>. Levels deeper than <paramref name="maxDepth"/> (when not below -1) are dropped, or kept unparsed as BAKED with <paramref name="storeExcessLevels"/>.</summary>
	public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		Parse(str, maxDepth, storeExcessLevels, strict);
	}

	#endregion

	#region Create

	public static JSONObject Create(Type t)
	{
		return new JSONObject(t);
	}

	public static JSONObject Create(bool val)
	{
		return new JSONObject(val);
	}

	public static JSONObject Create(float val)
	{
		return new JSONObject(val);
	}

	public static JSONObject Create(int val)
	{
		return new JSONObject(val);
	}

	public static JSONObject Create(long val)
	{
		return new JSONObject(val);
	}

	public static JSONObject CreateStringObject(string val)
	{
		JSONObject o = new JSONObject();
		o.type = Type.STRING;
		o.str = val;
		return o;
	}

	public static JSONObject Create(string val, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
	{
		return new JSONObject(val, maxDepth, storeExcessLevels, strict);
	}

	#endregion

	#region Parsing

	void Parse(string text, int maxDepth, bool storeExcessLevels, bool strict)
	{
		// The strict argument is ignored in this stub, so a top-level value that is neither an
		// object nor an array still parses. JSONObject with strict set rejects such text: it logs
		// a warning and leaves the value NULL.
		if (string.IsNullOrEmpty(text)) return;
		JToken token;
		try {
			using (JsonTextReader reader = new JsonTextReader(new StringReader(text))) {
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				token = JToken.ReadFrom(reader);
			}
		} catch (JsonException e) {
			UnityEngine.Debug.LogWarning("JSONObject: improper JSON formatting: " + e.Message);
			return;
		}
		FromToken(token, maxDepth, storeExcessLevels, 0);
	}

	void FromToken(JToken token, int maxDepth, bool storeExcessLevels, int depth)
	{
		switch (token.Type) {
		case JTokenType.Object:
			type = Type.OBJECT;
			keys = new List<string>();
			list = new List<JSONObject>();
			foreach (JProperty p in ((JObject)token).Properties()) {
				JSONObject child = Child(p.Value, maxDepth, storeExcessLevels, depth);
				if (child == null) continue;
				keys.Add(p.Name);
				list.Add(child);
			}
			break;
		case JTokenType.Array:
			type = Type.ARRAY;
			list = new List<JSONObject>();
			foreach (JToken item in (JArray)token) {
				JSONObject child = Child(item, maxDepth, storeExcessLevels, depth);
				if (child != null) list.Add(child);
			}
			break;
		case JTokenType.Integer:
			type = Type.NUMBER;
			useInt = true;
			object raw = ((JValue)token).Value;
			if (raw is long || raw is int) {
				i = Convert.ToInt64(raw);
				n = i;
			} else {
				n = (float)(double)token;
				i = (long)n;
			}
			break;
		case JTokenType.Float:
			type = Type.NUMBER;
			n = (float)(double)token;
			i = (long)n;
			break;
		case JTokenType.String:
			type = Type.STRING;
			str = (string)token;
			break;
		case JTokenType.Boolean:
			type = Type.BOOL;
			b = (bool)token;
			break;
		default:
			type = Type.NULL;
			break;
		}
	}

	static JSONObject Child(JToken token, int maxDepth, bool storeExcessLevels, int depth)
	{
		bool container = token.Type == JTokenType.Object || token.Type == JTokenType.Array;
		if (container && maxDepth >= -1 && depth + 1 > maxDepth) {
			if (!storeExcessLevels) return null;
			JSONObject baked = new JSONObject();
			baked.type = Type.BAKED;
			baked.str = token.ToString(Formatting.None);
			return baked;
		}
		JSONObject child = new JSONObject();
		child.FromToken(token, maxDepth, storeExcessLevels, depth + 1);
		return child;
	}

	#endregion

	#region Array and object building

	public void Add(int val)
	{
		Add(Create(val));
	}

	public void Add(long val)
	{
		Add(Create(val));
	}

	public void Add(string str)
	{
		Add(CreateStringObject(str));
	}

	/// <summary>Appends an item; a value that is not an array becomes one.</summary>
	public void Add(JSONObject obj)
	{
		if (!obj) return;
		if (type != Type.ARRAY) {
			type = Type.ARRAY;
			if (list == null) list = new List<JSONObject>();
		}
		list.Add(obj);
	}

	public void AddField(string name, bool val)
	{
		AddField(name, Create(val));
	}

	public void AddField(string name, float val)
	{
		AddField(name, Create(val));
	}

	public void AddField(string name, int val)
	{
		AddField(name, Create(val));
	}

	public void AddField(string name, long val)
	{
		AddField(name, Create(val));
	}

	public void AddField(string name, string val)
	{
		AddField(name, CreateStringObject(val));
	}

	/// <summary>Adds a field; a value that is not an object becomes one (an array's items keyed by index).</summary>
	public void AddField(string name, JSONObject obj)
	{
		if (!obj) return;
		if (type != Type.OBJECT) {
			if (keys == null) keys = new List<string>();
			if (type == Type.ARRAY) {
				for (int index = 0; index < list.Count; index++) keys.Add(index.ToString(CultureInfo.InvariantCulture));
			} else if (list == null) {
				list = new List<JSONObject>();
			}
			type = Type.OBJECT;
		}
		keys.Add(name);
		list.Add(obj);
	}

	public void SetField(string name, JSONObject obj)
	{
		if (HasField(name)) {
			list.Remove(this[name]);
			keys.Remove(name);
		}
		AddField(name, obj);
	}

	public void RemoveField(string name)
	{
		if (keys == null) return;
		int index = keys.IndexOf(name);
		if (index > -1) {
			list.RemoveAt(index);
			keys.RemoveAt(index);
		}
	}

	#endregion

	#region Fields

	/// <summary>The field <paramref name="name"/> of an object, or null.</summary>
	public JSONObject GetField(string name)
	{
		if (IsObject && keys != null) {
			for (int index = 0; index < keys.Count; index++) {
				if (keys[index] == name) return list[index];
			}
		}
		return null;
	}

	public bool HasField(string name)
	{
		return IsObject && keys != null && keys.IndexOf(name) > -1;
	}

	public bool GetField(out int field, string name, int fallback)
	{
		JSONObject o = GetField(name);
		field = o != null ? (int)o.i : fallback;
		return o != null;
	}

	public bool GetField(out string field, string name, string fallback)
	{
		JSONObject o = GetField(name);
		field = o != null ? o.str : fallback;
		return o != null;
	}

	public JSONObject this[int index] {
		get { return list != null && list.Count > index ? list[index] : null; }
		set {
			if (list != null && list.Count > index) list[index] = value;
		}
	}

	public JSONObject this[string index] {
		get { return GetField(index); }
		set { SetField(index, value); }
	}

	#endregion

	#region Printing

	public string Print(bool pretty = false)
	{
		StringBuilder builder = new StringBuilder();
		Stringify(0, builder, pretty);
		return builder.ToString();
	}

	public override string ToString()
	{
		return Print();
	}

	void Stringify(int depth, StringBuilder builder, bool pretty)
	{
		switch (type) {
		case Type.BAKED:
			builder.Append(str);
			break;
		case Type.STRING:
			builder.Append(JsonConvert.ToString(str ?? string.Empty));
			break;
		case Type.NUMBER:
			if (useInt) builder.Append(i.ToString(CultureInfo.InvariantCulture));
			else if (float.IsPositiveInfinity(n)) builder.Append("INFINITY");
			else if (float.IsNegativeInfinity(n)) builder.Append("NEGINFINITY");
			else if (float.IsNaN(n)) builder.Append("NaN");
			else builder.Append(n.ToString("R", CultureInfo.InvariantCulture));
			break;
		case Type.OBJECT:
			builder.Append("{");
			if (list.Count > 0) {
				if (pretty) builder.Append("\n");
				for (int index = 0; index < list.Count; index++) {
					if (pretty) builder.Append('\t', depth + 1);
					builder.Append(JsonConvert.ToString(keys[index]));
					builder.Append(":");
					list[index].Stringify(depth + 1, builder, pretty);
					if (index < list.Count - 1) builder.Append(",");
					if (pretty) builder.Append("\n");
				}
				if (pretty) builder.Append('\t', depth);
			}
			builder.Append("}");
			break;
		case Type.ARRAY:
			builder.Append("[");
			if (list.Count > 0) {
				if (pretty) builder.Append("\n");
				for (int index = 0; index < list.Count; index++) {
					if (pretty) builder.Append('\t', depth + 1);
					list[index].Stringify(depth + 1, builder, pretty);
					if (index < list.Count - 1) builder.Append(",");
					if (pretty) builder.Append("\n");
				}
				if (pretty) builder.Append('\t', depth);
			}
			builder.Append("]");
			break;
		case Type.BOOL:
			builder.Append(b ? "true" : "false");
			break;
		default:
			builder.Append("null");
			break;
		}
	}

	#endregion

	public static implicit operator bool(JSONObject o)
	{
		return !ReferenceEquals(o, null);
	}
}
