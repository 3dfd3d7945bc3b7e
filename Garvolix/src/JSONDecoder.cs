using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// An IDecoder over a JSONObject tree (an object read by key or index, or an array read by index).
/// Each getter checks the JSON type: a bool getter accepts only true/false, a number getter only a
/// number, a string getter only a string, so a caller can probe an entry's type by trying the
/// getters in turn. A missing entry, a null or a value of another type gives false and the
/// fallback. Vectors, rects and colours are read from the objects JSONEncoder writes; a colour may
/// also be an HTML colour string ("#RRGGBB" or "#RRGGBBAA").
/// </summary>
public class JSONDecoder : IDecoder
{
	private static readonly Dictionary<string, Type> classCache = new Dictionary<string, Type>();

	private readonly JSONObject root;

	public JSONDecoder(JSONObject root)
	{
		this.root = root ?? JSONObject.nullJO;
	}

	/// <summary>
	/// Parses the text; text that is not JSON gives an empty decoder.
	/// </summary>
	public JSONDecoder(string json) : this(new JSONObject(json))
	{
	}

	/// <summary>
	/// The number of items of an array or fields of an object; 0 for any other value.
	/// </summary>
	public int Count {
		get { return root.isContainer && root.list != null ? root.list.Count : 0; }
	}

	#region Index getters

	public bool Get(int index, out bool value)
	{
		return ReadBool(At(index), out value, false);
	}

	public bool Get(int index, out int value)
	{
		return ReadInt(At(index), out value, 0);
	}

	public bool Get(int index, out long value)
	{
		return ReadLong(At(index), out value, 0);
	}

	public bool Get(int index, out double value)
	{
		return ReadDouble(At(index), out value, 0);
	}

	public bool Get(int index, out float value)
	{
		double d;
		bool found = ReadDouble(At(index), out d, 0);
		value = (float)d;
		return found;
	}

	public bool Get(int index, out string value)
	{
		return ReadString(At(index), out value, string.Empty);
	}

	public bool Get<T>(int index, ref T value) where T : class, IDecodable, new()
	{
		return ReadDecodable(At(index), ref value, true);
	}

	public bool GetNullable<T>(int index, ref T value) where T : class, IDecodable
	{
		return ReadDecodable(At(index), ref value, false);
	}

	public bool Get(int index, out Vector3 value)
	{
		return ReadVector3(At(index), out value, new Vector3());
	}

	public bool Get(int index, out Vector2 value)
	{
		return ReadVector2(At(index), out value, new Vector2());
	}

	public bool Get(int index, out Color value)
	{
		return ReadColor(At(index), out value, new Color());
	}

	public bool Get(int index, out Color32 value)
	{
		return ReadColor32(At(index), out value, new Color32());
	}

	public bool Get(int index, out Rect value)
	{
		return ReadRect(At(index), out value, new Rect());
	}

	public bool Get(int index, out IDecoder value)
	{
		return ReadDecoder(At(index), out value);
	}

	public bool GetKey(int index, out string key)
	{
		if (root.IsObject && root.keys != null && index >= 0 && index < root.keys.Count) {
			key = root.keys[index];
			return true;
		}
		key = null;
		return false;
	}

	#endregion

	#region Key getters

	public bool Get(string key, out bool value, bool fallback = false)
	{
		return ReadBool(Field(key), out value, fallback);
	}

	public bool Get(string key, out int value, int fallback = 0)
	{
		return ReadInt(Field(key), out value, fallback);
	}

	public bool Get(string key, out long value, long fallback = 0)
	{
		return ReadLong(Field(key), out value, fallback);
	}

	public bool Get(string key, out double value, double fallback = 0)
	{
		return ReadDouble(Field(key), out value, fallback);
	}

	public bool Get(string key, out float value, float fallback = 0)
	{
		double d;
		bool found = ReadDouble(Field(key), out d, fallback);
		value = (float)d;
		return found;
	}

	public bool Get(string key, out string value, string fallback = "")
	{
		return ReadString(Field(key), out value, fallback);
	}

	public bool Get<T>(string key, ref T value) where T : class, IDecodable, new()
	{
		return ReadDecodable(Field(key), ref value, true);
	}

	public bool Get(string key, out Vector3 value, Vector3 fallback = new Vector3())
	{
		return ReadVector3(Field(key), out value, fallback);
	}

	public bool Get(string key, out Vector2 value, Vector2 fallback = new Vector2())
	{
		return ReadVector2(Field(key), out value, fallback);
	}

	public bool Get(string key, out Color value, Color fallback = new Color())
	{
		return ReadColor(Field(key), out value, fallback);
	}

	public bool Get(string key, out Color32 value, Color32 fallback = new Color32())
	{
		return ReadColor32(Field(key), out value, fallback);
	}

	public bool Get(string key, out Rect value, Rect fallback = new Rect())
	{
		return ReadRect(Field(key), out value, fallback);
	}

	public bool Get(string key, out IDecoder value)
	{
		return ReadDecoder(Field(key), out value);
	}

	#endregion

	#region Collections

	/// <summary>
	/// Reads an object whose keys are numbers, e.g. {"15003":2}. Keys that are not numbers and
	/// values that are not numbers are skipped.
	/// </summary>
	public bool Get(string key, out Dictionary<int, int> value)
	{
		return ReadIntDictionary(Field(key), out value);
	}

	public bool Get(string key, out Dictionary<int, long> value)
	{
		value = null;
		JSONObject node = Field(key);
		if (node == null || !node.IsObject) {
			return false;
		}

		value = new Dictionary<int, long>();
		for (int i = 0; i < node.Count; i++) {
			int itemKey;
			long itemValue;
			if (ParseKey(node.keys[i], out itemKey) && ReadLong(node.list[i], out itemValue, 0)) {
				value[itemKey] = itemValue;
			}
		}
		return true;
	}

	public bool Get(string key, out Dictionary<string, int> value)
	{
		value = null;
		JSONObject node = Field(key);
		if (node == null || !node.IsObject) {
			return false;
		}

		value = new Dictionary<string, int>();
		for (int i = 0; i < node.Count; i++) {
			int itemValue;
			if (ReadInt(node.list[i], out itemValue, 0)) {
				value[node.keys[i]] = itemValue;
			}
		}
		return true;
	}

	public bool Get(string key, out Dictionary<int, Dictionary<int, int>> value)
	{
		value = null;
		JSONObject node = Field(key);
		if (node == null || !node.IsObject) {
			return false;
		}

		value = new Dictionary<int, Dictionary<int, int>>();
		for (int i = 0; i < node.Count; i++) {
			int itemKey;
			Dictionary<int, int> itemValue;
			if (ParseKey(node.keys[i], out itemKey) && ReadIntDictionary(node.list[i], out itemValue)) {
				value[itemKey] = itemValue;
			}
		}
		return true;
	}

	/// <summary>
	/// Reads an array; items of another type are skipped.
	/// </summary>
	public bool Get(string key, out List<int> value)
	{
		value = null;
		JSONObject node = Field(key);
		if (node == null || !node.IsArray) {
			return false;
		}

		value = new List<int>();
		foreach (JSONObject item in node.list) {
			int itemValue;
			if (ReadInt(item, out itemValue, 0)) {
				value.Add(itemValue);
			}
		}
		return true;
	}

	public bool Get(string key, out List<long> value)
	{
		value = null;
		JSONObject node = Field(key);
		if (node == null || !node.IsArray) {
			return false;
		}

		value = new List<long>();
		foreach (JSONObject item in node.list) {
			long itemValue;
			if (ReadLong(item, out itemValue, 0)) {
				value.Add(itemValue);
			}
		}
		return true;
	}

	public bool Get(string key, out List<float> value)
	{
		value = null;
		JSONObject node = Field(key);
		if (node == null || !node.IsArray) {
			return false;
		}

		value = new List<float>();
		foreach (JSONObject item in node.list) {
			double itemValue;
			if (ReadDouble(item, out itemValue, 0)) {
				value.Add((float)itemValue);
			}
		}
		return true;
	}

	public bool Get(string key, out List<string> value)
	{
		value = null;
		JSONObject node = Field(key);
		if (node == null || !node.IsArray) {
			return false;
		}

		value = new List<string>();
		foreach (JSONObject item in node.list) {
			string itemValue;
			if (ReadString(item, out itemValue, null)) {
				value.Add(itemValue);
			}
		}
		return true;
	}

	/// <summary>
	/// Reads an array of objects; nulls and items whose Decode fails are left out.
	/// </summary>
	public bool Get<T>(string key, out List<T> value) where T : class, IDecodable, new()
	{
		value = null;
		JSONObject node = Field(key);
		if (node == null || !node.IsArray) {
			return false;
		}

		value = new List<T>();
		foreach (JSONObject item in node.list) {
			T itemValue = null;
			if (ReadDecodable(item, ref itemValue, true)) {
				value.Add(itemValue);
			}
		}
		return true;
	}

	#endregion

	#region Reading

	private JSONObject At(int index)
	{
		if (!root.isContainer || root.list == null || index < 0 || index >= root.list.Count) {
			return null;
		}
		return root.list[index];
	}

	private JSONObject Field(string key)
	{
		return root.GetField(key);
	}

	private static bool ParseKey(string key, out int value)
	{
		return int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
	}

	private static bool ReadBool(JSONObject node, out bool value, bool fallback)
	{
		if (node != null && node.IsBool) {
			value = node.b;
			return true;
		}
		value = fallback;
		return false;
	}

	private static bool ReadLong(JSONObject node, out long value, long fallback)
	{
		if (node != null && node.IsNumber) {
			value = node.useInt ? node.i : (long)node.n;
			return true;
		}
		value = fallback;
		return false;
	}

	private static bool ReadInt(JSONObject node, out int value, int fallback)
	{
		long l;
		if (ReadLong(node, out l, fallback)) {
			value = (int)l;
			return true;
		}
		value = fallback;
		return false;
	}

	private static bool ReadDouble(JSONObject node, out double value, double fallback)
	{
		if (node != null && node.IsNumber) {
			value = node.useInt ? node.i : (double)node.n;
			return true;
		}
		value = fallback;
		return false;
	}

	private static bool ReadString(JSONObject node, out string value, string fallback)
	{
		if (node != null && node.IsString) {
			value = node.str;
			return true;
		}
		value = fallback;
		return false;
	}

	private static bool ReadDecoder(JSONObject node, out IDecoder value)
	{
		if (node != null && node.isContainer) {
			value = new JSONDecoder(node);
			return true;
		}
		value = null;
		return false;
	}

	private static bool ReadIntDictionary(JSONObject node, out Dictionary<int, int> value)
	{
		value = null;
		if (node == null || !node.IsObject) {
			return false;
		}

		value = new Dictionary<int, int>();
		for (int i = 0; i < node.Count; i++) {
			int itemKey;
			int itemValue;
			if (ParseKey(node.keys[i], out itemKey) && ReadInt(node.list[i], out itemValue, 0)) {
				value[itemKey] = itemValue;
			}
		}
		return true;
	}

	/// <summary>
	/// Decodes an object into value. A null value is created first: as the class named under
	/// "CLASS" when that is a concrete subclass of T, otherwise as T itself (only when allowed to
	/// construct T). An existing value is decoded into as it is. Returns the result of Decode.
	/// </summary>
	private static bool ReadDecodable<T>(JSONObject node, ref T value, bool canCreateT) where T : class, IDecodable
	{
		// An array decodes too: QuestProgression reads its steps by index.
		if (node == null || !node.isContainer) {
			return false;
		}

		if (value == null) {
			Type type = ResolveClass(node, typeof(T));
			if (type == null && canCreateT) {
				type = typeof(T);
			}
			if (type == null) {
				return false;
			}
			value = (T)Activator.CreateInstance(type, true);
		}

		return value.Decode(new JSONDecoder(node));
	}

	/// <summary>
	/// The class named under "CLASS", looked up in the assembly of the base type, when it is a
	/// concrete class that derives from the base type; otherwise null.
	/// </summary>
	private static Type ResolveClass(JSONObject node, Type baseType)
	{
		JSONObject classNode = node.GetField(JSONEncoder.CLASS_KEY);
		if (classNode == null || !classNode.IsString || string.IsNullOrEmpty(classNode.str)) {
			return null;
		}

		string name = classNode.str;
		Type type;
		lock (classCache) {
			if (!classCache.TryGetValue(name, out type)) {
				type = baseType.Assembly.GetType(name);
				if (type == null) {
					foreach (Type candidate in baseType.Assembly.GetTypes()) {
						if (candidate.Name == name) {
							type = candidate;
							break;
						}
					}
				}
				classCache[name] = type;
			}
		}

		if (type == null || type.IsAbstract || !baseType.IsAssignableFrom(type)) {
			return null;
		}
		return type;
	}

	private static float Component(JSONObject node, string name, float fallback)
	{
		double value;
		ReadDouble(node.GetField(name), out value, fallback);
		return (float)value;
	}

	private static bool ReadVector2(JSONObject node, out Vector2 value, Vector2 fallback)
	{
		if (node != null && node.IsObject) {
			value = new Vector2(Component(node, "x", 0f), Component(node, "y", 0f));
			return true;
		}
		value = fallback;
		return false;
	}

	private static bool ReadVector3(JSONObject node, out Vector3 value, Vector3 fallback)
	{
		if (node != null && node.IsObject) {
			value = new Vector3(Component(node, "x", 0f), Component(node, "y", 0f), Component(node, "z", 0f));
			return true;
		}
		value = fallback;
		return false;
	}

	private static bool ReadRect(JSONObject node, out Rect value, Rect fallback)
	{
		if (node != null && node.IsObject) {
			value = new Rect(Component(node, "x", 0f), Component(node, "y", 0f), Component(node, "width", 0f), Component(node, "height", 0f));
			return true;
		}
		value = fallback;
		return false;
	}

	/// <summary>
	/// Components 0-1; a missing alpha is opaque.
	/// </summary>
	private static bool ReadColor(JSONObject node, out Color value, Color fallback)
	{
		if (node != null && node.IsObject) {
			value = new Color(Component(node, "r", 0f), Component(node, "g", 0f), Component(node, "b", 0f), Component(node, "a", 1f));
			return true;
		}
		if (node != null && node.IsString) {
			Color parsed;
			if (NanoUtils.Utility.TryParseHTMLColor(node.str, out parsed)) {
				value = parsed;
				return true;
			}
		}
		value = fallback;
		return false;
	}

	/// <summary>
	/// Components 0-255; a missing alpha is opaque.
	/// </summary>
	private static bool ReadColor32(JSONObject node, out Color32 value, Color32 fallback)
	{
		if (node != null && node.IsObject) {
			value = new Color32(
				(byte)Mathf.Clamp(Mathf.RoundToInt(Component(node, "r", 0f)), 0, 255),
				(byte)Mathf.Clamp(Mathf.RoundToInt(Component(node, "g", 0f)), 0, 255),
				(byte)Mathf.Clamp(Mathf.RoundToInt(Component(node, "b", 0f)), 0, 255),
				(byte)Mathf.Clamp(Mathf.RoundToInt(Component(node, "a", 255f)), 0, 255));
			return true;
		}
		Color color;
		if (node != null && node.IsString && NanoUtils.Utility.TryParseHTMLColor(node.str, out color)) {
			value = color;
			return true;
		}
		value = fallback;
		return false;
	}

	#endregion
}
