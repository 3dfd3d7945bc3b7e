using System.Collections.Generic;
using System.Globalization;
using System.Text;

using UnityEngine;

/// <summary>
/// Values kept on the device through PlayerPrefs, keyed by PreferenceParameters (the key is the
/// value's name). PlayerPrefs has no bool or set type: a bool is stored as the int 1 or 0 and a set
/// of ints as a comma separated string.
/// </summary>
public static class NanoPrefs
{
	#region Bool

	public static bool GetBool(PreferenceParameters key, bool fallback = false)
	{
		return PlayerPrefs.GetInt(key.ToString(), fallback ? 1 : 0) != 0;
	}

	public static void SetBool(PreferenceParameters key, bool value)
	{
		PlayerPrefs.SetInt(key.ToString(), value ? 1 : 0);
	}

	#endregion

	#region Int

	public static int GetInt(PreferenceParameters key, int fallback = 0)
	{
		return PlayerPrefs.GetInt(key.ToString(), fallback);
	}

	public static void SetInt(PreferenceParameters key, int value)
	{
		PlayerPrefs.SetInt(key.ToString(), value);
	}

	#endregion

	#region Float

	public static float GetFloat(PreferenceParameters key, float fallback = 0f)
	{
		return PlayerPrefs.GetFloat(key.ToString(), fallback);
	}

	public static void SetFloat(PreferenceParameters key, float value)
	{
		PlayerPrefs.SetFloat(key.ToString(), value);
	}

	#endregion

	#region String

	public static string GetString(PreferenceParameters key, string fallback = "")
	{
		return PlayerPrefs.GetString(key.ToString(), fallback);
	}

	/// <summary>
	/// A null value deletes the key, so a later Get returns its fallback again.
	/// </summary>
	public static void SetString(PreferenceParameters key, string value)
	{
		if (value == null) {
			PlayerPrefs.DeleteKey(key.ToString());
			return;
		}
		PlayerPrefs.SetString(key.ToString(), value);
	}

	#endregion

	#region Int set

	/// <summary>
	/// A new set each call: empty when nothing is stored. Entries that are not numbers are skipped.
	/// </summary>
	public static HashSet<int> GetIntHashSet(PreferenceParameters key)
	{
		HashSet<int> set = new HashSet<int>();
		string stored = PlayerPrefs.GetString(key.ToString(), string.Empty);
		if (string.IsNullOrEmpty(stored)) {
			return set;
		}

		foreach (string entry in stored.Split(',')) {
			int value;
			if (int.TryParse(entry, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
				set.Add(value);
			}
		}
		return set;
	}

	/// <summary>
	/// Stores the set as "1,2,3"; a null or empty set is stored as an empty string.
	/// </summary>
	public static void SetIntHashSet(PreferenceParameters key, HashSet<int> set)
	{
		StringBuilder builder = new StringBuilder();
		if (set != null) {
			foreach (int value in set) {
				if (builder.Length > 0) {
					builder.Append(',');
				}
				builder.Append(value.ToString(CultureInfo.InvariantCulture));
			}
		}
		PlayerPrefs.SetString(key.ToString(), builder.ToString());
	}

	#endregion

	public static bool HasKey(PreferenceParameters key)
	{
		return PlayerPrefs.HasKey(key.ToString());
	}

	/// <summary>
	/// Wipes every stored preference, including those not written through NanoPrefs.
	/// </summary>
	public static void DeleteAll()
	{
		PlayerPrefs.DeleteAll();
	}
}
