/*
 * Reads typed values from encoded data, either by integer position or by string key, and every
 * getter returns a bool alongside its value. Nested structures come back as further IDecoder
 * instances, and Count together with GetKey exposes entries by position.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IDecoder
{
    bool Get(int index, out bool value);
    bool Get(int index, out int value);
    bool Get(int index, out long value);
    bool Get(int index, out double value);
    bool Get(int index, out float value);
    bool Get(int index, out string value);

    /// <summary>
    /// The new() constraint lets an implementation construct a T; ref lets the caller pass an
    /// existing instance in.
    /// </summary>
    bool Get<T>(int index, ref T value) where T : class, IDecodable, new();
    /// <summary>
    /// Without new(), an implementation cannot call new T(), so any instance must come from the
    /// caller.
    /// </summary>
    bool GetNullable<T>(int index, ref T value) where T : class, IDecodable;

    bool Get(int index, out Vector3 value);
    bool Get(int index, out Vector2 value);
    bool Get(int index, out Color value);
    bool Get(int index, out Color32 value);
    bool Get(int index, out Rect value);

    bool Get(int index, out IDecoder value);

    /// <summary>
    /// Keyed getters take a fallback, defaulting to false, 0, an empty string or a
    /// default-constructed struct.
    /// </summary>
    bool Get(string key, out bool value, bool fallback = false);
    bool Get(string key, out int value, int fallback = 0);
    bool Get(string key, out long value, long fallback = 0);
    bool Get(string key, out double value, double fallback = 0);
    bool Get(string key, out float value, float fallback = 0);
    bool Get(string key, out string value, string fallback = "");

    bool Get<T>(string key, ref T value) where T : class, IDecodable, new();

    bool Get(string key, out Vector3 value, Vector3 fallback = new Vector3());
    bool Get(string key, out Vector2 value, Vector2 fallback = new Vector2());
    bool Get(string key, out Color value, Color fallback = new Color());
    bool Get(string key, out Color32 value, Color32 fallback = new Color32());
    bool Get(string key, out Rect value, Rect fallback = new Rect());

    bool Get(string key, out IDecoder value);

    bool Get(string key, out Dictionary<int, int> value);
    bool Get(string key, out Dictionary<int, long> value);
    bool Get(string key, out Dictionary<string, int> value);
    bool Get(string key, out Dictionary<int, Dictionary<int, int>> value);

    bool Get(string key, out List<int> value);
    bool Get(string key, out List<long> value);
    bool Get(string key, out List<float> value);
    bool Get(string key, out List<string> value);
    bool Get<T>(string key, out List<T> value) where T : class, IDecodable, new();

    /// <summary>
    /// Used with Count, indices 0 to Count - 1 give each entry's key.
    /// </summary>
    bool GetKey(int index, out string key);

    int Count { get; }
}
