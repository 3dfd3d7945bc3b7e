using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// An IEncoder that builds a JSONObject tree. Numbers are written as JSON numbers (doubles with
/// float precision), vectors as {"x","y"[,"z"]}, Color32 as {"r","g","b","a"} (0-255), in the forms
/// JSONDecoder reads. An object whose class derives from another encodable class carries its class
/// name under "CLASS"; JSONDecoder uses it to create that class again (for example a BuildingState
/// read as a LevelObjectState, or a contract list read as the abstract ContractList).
/// </summary>
public class JSONEncoder : IEncoder
{
	/// <summary>
	/// The key of the class name in an encoded object.
	/// </summary>
	internal const string CLASS_KEY = "CLASS";

	private readonly JSONObject root;

	/// <summary>
	/// An encoder with an empty object as its root.
	/// </summary>
	public JSONEncoder() : this(new JSONObject(JSONObject.Type.OBJECT))
	{
	}

	/// <summary>
	/// An encoder that writes into the given node. A null node (JSONObject.nullJO) becomes an object
	/// or an array with the first add.
	/// </summary>
	public JSONEncoder(JSONObject root)
	{
		this.root = root;
	}

	#region Keyed values

	public void Add(string key, bool value)
	{
		root.AddField(key, value);
	}

	public void Add(string key, int value)
	{
		root.AddField(key, value);
	}

	public void Add(string key, long value)
	{
		root.AddField(key, value);
	}

	public void Add(string key, float value)
	{
		root.AddField(key, value);
	}

	public void Add(string key, double value)
	{
		root.AddField(key, (float)value);
	}

	public void Add(string key, string value)
	{
		root.AddField(key, value == null ? JSONObject.nullJO : JSONObject.CreateStringObject(value));
	}

	public void Add(string key, Vector2 value)
	{
		root.AddField(key, FromVector2(value));
	}

	public void Add(string key, Vector3 value)
	{
		root.AddField(key, FromVector3(value));
	}

	public void Add(string key, Color32 value)
	{
		root.AddField(key, FromColor32(value));
	}

	public void Add(string key, IEncodable value)
	{
		root.AddField(key, FromEncodable(value));
	}

	public void Add(string key, IEncoder value)
	{
		root.AddField(key, FromEncoder(value));
	}

	#endregion

	#region Keyed collections

	public void Add(string key, Dictionary<int, int> value)
	{
		root.AddField(key, FromDictionary(value));
	}

	public void Add(string key, Dictionary<int, long> value)
	{
		JSONObject node = JSONObject.nullJO;
		if (value != null) {
			node = new JSONObject(JSONObject.Type.OBJECT);
			foreach (KeyValuePair<int, long> pair in value) {
				node.AddField(pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value);
			}
		}
		root.AddField(key, node);
	}

	public void Add(string key, Dictionary<string, int> value)
	{
		JSONObject node = JSONObject.nullJO;
		if (value != null) {
			node = new JSONObject(JSONObject.Type.OBJECT);
			foreach (KeyValuePair<string, int> pair in value) {
				node.AddField(pair.Key, pair.Value);
			}
		}
		root.AddField(key, node);
	}

	public void Add(string key, Dictionary<int, Dictionary<int, int>> value)
	{
		JSONObject node = JSONObject.nullJO;
		if (value != null) {
			node = new JSONObject(JSONObject.Type.OBJECT);
			foreach (KeyValuePair<int, Dictionary<int, int>> pair in value) {
				node.AddField(pair.Key.ToString(CultureInfo.InvariantCulture), FromDictionary(pair.Value));
			}
		}
		root.AddField(key, node);
	}

	public void Add(string key, List<int> value)
	{
		JSONObject node = JSONObject.nullJO;
		if (value != null) {
			node = new JSONObject(JSONObject.Type.ARRAY);
			foreach (int item in value) {
				node.Add(item);
			}
		}
		root.AddField(key, node);
	}

	public void Add(string key, List<long> value)
	{
		JSONObject node = JSONObject.nullJO;
		if (value != null) {
			node = new JSONObject(JSONObject.Type.ARRAY);
			foreach (long item in value) {
				node.Add(item);
			}
		}
		root.AddField(key, node);
	}

	public void Add(string key, List<string> value)
	{
		JSONObject node = JSONObject.nullJO;
		if (value != null) {
			node = new JSONObject(JSONObject.Type.ARRAY);
			foreach (string item in value) {
				node.Add(item == null ? JSONObject.nullJO : JSONObject.CreateStringObject(item));
			}
		}
		root.AddField(key, node);
	}

	public void Add<T>(string key, List<T> value) where T : IEncodable
	{
		JSONObject node = JSONObject.nullJO;
		if (value != null) {
			node = new JSONObject(JSONObject.Type.ARRAY);
			foreach (T item in value) {
				node.Add(FromEncodable(item));
			}
		}
		root.AddField(key, node);
	}

	#endregion

	#region Array items

	public void Add(int value)
	{
		root.Add(value);
	}

	public void Add(long value)
	{
		root.Add(value);
	}

	public void Add(IEncodable value)
	{
		root.Add(FromEncodable(value));
	}

	#endregion

	#region Nesting and output

	public IEncoder CreateObject()
	{
		return new JSONEncoder(new JSONObject(JSONObject.Type.OBJECT));
	}

	public IEncoder CreateArray()
	{
		return new JSONEncoder(new JSONObject(JSONObject.Type.ARRAY));
	}

	public IEncoder CreateEmpty()
	{
		return new JSONEncoder(new JSONObject(JSONObject.Type.OBJECT));
	}

	public string GetString(bool pretty = false)
	{
		return root.Print(pretty);
	}

	#endregion

	#region Conversions

	/// <summary>
	/// True when the object's class derives from another class that is itself encodable, so a
	/// decoder asked for the base class needs the name to create the right one.
	/// </summary>
	private static bool NeedsClassName(Type type)
	{
		return type.BaseType != null && typeof(IEncodable).IsAssignableFrom(type.BaseType);
	}

	private static JSONObject FromEncodable(IEncodable value)
	{
		if (value == null) {
			return JSONObject.nullJO;
		}

		JSONObject node = new JSONObject(JSONObject.Type.OBJECT);
		Type type = value.GetType();
		if (NeedsClassName(type)) {
			node.AddField(CLASS_KEY, type.FullName);
		}
		value.Encode(new JSONEncoder(node));
		return node;
	}

	private static JSONObject FromEncoder(IEncoder value)
	{
		if (value == null) {
			return JSONObject.nullJO;
		}
		return ((JSONEncoder)value).root;
	}

	private static JSONObject FromDictionary(Dictionary<int, int> value)
	{
		if (value == null) {
			return JSONObject.nullJO;
		}

		JSONObject node = new JSONObject(JSONObject.Type.OBJECT);
		foreach (KeyValuePair<int, int> pair in value) {
			node.AddField(pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value);
		}
		return node;
	}

	private static JSONObject FromVector2(Vector2 value)
	{
		JSONObject node = new JSONObject(JSONObject.Type.OBJECT);
		node.AddField("x", value.x);
		node.AddField("y", value.y);
		return node;
	}

	private static JSONObject FromVector3(Vector3 value)
	{
		JSONObject node = new JSONObject(JSONObject.Type.OBJECT);
		node.AddField("x", value.x);
		node.AddField("y", value.y);
		node.AddField("z", value.z);
		return node;
	}

	private static JSONObject FromColor32(Color32 value)
	{
		JSONObject node = new JSONObject(JSONObject.Type.OBJECT);
		node.AddField("r", (int)value.r);
		node.AddField("g", (int)value.g);
		node.AddField("b", (int)value.b);
		node.AddField("a", (int)value.a);
		return node;
	}

	#endregion
}
