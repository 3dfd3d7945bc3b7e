using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Writes values by string key (into an object) or without a key (appended to an array). It is
/// the counterpart of IDecoder: what is added under a key is read back with the Get of the same
/// type. Nested objects and arrays are made with CreateObject, CreateArray or CreateEmpty, filled,
/// then added under their key. A null value is written as null and reads back as missing.
/// </summary>
public interface IEncoder
{
	void Add(string key, bool value);
	void Add(string key, int value);
	void Add(string key, long value);
	void Add(string key, float value);
	void Add(string key, double value);
	void Add(string key, string value);

	void Add(string key, Vector2 value);
	void Add(string key, Vector3 value);
	void Add(string key, Color32 value);

	/// <summary>
	/// Writes the object's own keys under the key. An object whose class derives from another
	/// encodable class also gets its class name, so the decoder can rebuild the same class.
	/// </summary>
	void Add(string key, IEncodable value);
	/// <summary>
	/// Adds a nested object or array made with CreateObject, CreateArray or CreateEmpty.
	/// </summary>
	void Add(string key, IEncoder value);

	/// <summary>
	/// Dictionaries are written as objects with the keys as text, e.g. {"15003":2}.
	/// </summary>
	void Add(string key, Dictionary<int, int> value);
	void Add(string key, Dictionary<int, long> value);
	void Add(string key, Dictionary<string, int> value);
	void Add(string key, Dictionary<int, Dictionary<int, int>> value);

	void Add(string key, List<int> value);
	void Add(string key, List<long> value);
	void Add(string key, List<string> value);
	void Add<T>(string key, List<T> value) where T : IEncodable;

	/// <summary>
	/// Keyless adds append an item to an array.
	/// </summary>
	void Add(int value);
	void Add(long value);
	void Add(IEncodable value);

	/// <summary>
	/// A new, empty nested object to fill and add under a key.
	/// </summary>
	IEncoder CreateObject();
	/// <summary>
	/// A new, empty nested array to fill and add under a key.
	/// </summary>
	IEncoder CreateArray();
	/// <summary>
	/// A new, empty nested value: an object unless items are added without keys, which makes it an
	/// array.
	/// </summary>
	IEncoder CreateEmpty();

	/// <summary>
	/// The text of everything added, optionally indented for reading.
	/// </summary>
	string GetString(bool pretty = false);
}
