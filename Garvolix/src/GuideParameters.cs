using System.Collections.Generic;
using NanoUtils;
using UnityEngine;

/// <summary>
/// The data container for the Tutorial Parameters.
/// </summary>
public class GuideParameters
{
	/// <summary>
	/// The dictionary containing the parameters of the Guide Action.
	/// </summary>
	private Dictionary<string, object> parameterDictionary;
	
	/// <summary>
	/// Contructor.
	/// </summary>
	public GuideParameters()
	{
	}
	
	/// <summary>
	/// Return the internal parameter dictionary.
	/// </summary>
	/// <value>The dictionary.</value>
	public Dictionary<string, object> Dictionary
	{
		get { return parameterDictionary; }
	}
	
	/// <summary>
	/// The unique id the call can be recognized by.
	/// </summary>
	public int UniqueGuideCallID;

	/// <summary>
	/// Static method to create a GuideParameter instance.
	/// </summary>
	/// <returns>The create.</returns>
	public static GuideParameters Create(int id = 0)
	{
		// The dictionary is only allocated here; an instance made with the plain constructor has a
		// null dictionary and every accessor on it throws.
		GuideParameters _param = new GuideParameters();
		
		_param.parameterDictionary = new Dictionary<string, object>();
		_param.UniqueGuideCallID = id;
		
		return _param;
	}
	
	/// <summary>
	/// Loads GuideParameters from a Decoder.
	/// </summary>
	/// <param name="decoder">
	/// A <see cref="IDecoder"/>
	/// </param>
	public GuideParameters Load(IDecoder decoder)
	{
		if (decoder != null)
		{
			// Each entry is stored as the first type the decoder accepts, tried as bool, double,
			// string, then nested object; numbers therefore always land as double.
			for (int i = 0; i < decoder.Count; ++i)
			{
				string key;
				decoder.GetKey(i, out key);
				
				bool boolVal;
				double doubleVal;
				string stringVal;
				IDecoder objVal;
				decoder.Get(i, out objVal);
				
				decoder.Get(i, out objVal);
				if (decoder.Get(i, out boolVal))
				{
					// Add throws on a duplicate key, so a decoder repeating a key aborts the whole
					// load.
					parameterDictionary.Add(key, boolVal);
				}
				else if (decoder.Get(i, out doubleVal))
				{
					parameterDictionary.Add(key, doubleVal);
				}
				else if (decoder.Get(i, out stringVal))
				{
					parameterDictionary.Add(key, stringVal);
				}
				else if (decoder.Get(i, out objVal))
				{
					// Nested objects inherit this call's id and become child GuideParameters,
					// which Get later turns into vectors.
					GuideParameters param = GuideParameters.Create(UniqueGuideCallID);
					param.Load(objVal);
					parameterDictionary.Add(key, param);
				}
			}
		}
		
		return this;
	}
	
	/// <summary>
	/// Load the parameters from the specified GuideParameters object in the dotObject bag.
	/// </summary>
	/// <param name="other">The object to load the action params from.</param>
	public GuideParameters Load(GuideParameters other)
	{
		// All the already present key-value pairs take the precedence.
		
		if (other != null)
		{
			foreach (var item in other.parameterDictionary)
			{
				// Existing keys win: loading step values first and sequence values second lets
				// per-step values override the shared ones.
				if (!parameterDictionary.ContainsKey(item.Key))
				{
					parameterDictionary.Add(item.Key, item.Value);
				}
			}
		}
		
		return this;
	}
	
	/// <summary>
	/// Add the specified key and value to the internal dictionary.
	/// Throws when there already is a key with the same name.
	/// </summary>
	public GuideParameters Add(string key, object value)
	{
		parameterDictionary.Add(key, value);
		
		return this;
	}
	
	/// <summary>
	/// Tries to set the specified value for the given key.
	/// Behaves as Add if there is no key.
	/// </summary>
	public GuideParameters Replace(string key, object value)
	{
		if (parameterDictionary.ContainsKey(key))
		{
			parameterDictionary[key] = value;
		}
		else
		{
			Add(key, value);
		}
		
		return this;
	}
	
	/// <summary>
	/// Tries to retrieve the given key from the dictionary, and attempts to convert it to typeof(T).
	/// Returns default(T), which is null for refence types, when it fails.
	/// </summary>
	public T Get<T>(string key)
	{
		object value; 
		parameterDictionary.TryGetValue(key, out value);
		// Stored vectors are nested parameter sets with "x", "y", "z" keys; they are converted
		// only when T asks for a vector.
		if (value is GuideParameters)
		{
			if (typeof(T) == typeof(Vector2))
			{
				value = ((GuideParameters)value).ToVector2();
			}
			else if (typeof(T) == typeof(Vector3))
			{
				GuideParameters vector = (GuideParameters)value;
				value = new Vector3(vector.GetFloat("x", 0f), vector.GetFloat("y", 0f), vector.GetFloat("z", 0f));
			}
		}
		// A type mismatch is not converted, so asking for int on a stored double yields the
		// default; use GetInt instead.
		if (value is T)
		{
			return (T) value;
		}
		
		return default(T);
	}
	
	/// <summary>
	/// Tries to retrieve the given key from the dictionary, and attempts to convert it to typeof(T).
	/// Returns the supplied fallback value when it fails.
	/// </summary>
	public T Get<T>(string key, T fallback)
	{
		object value; 
		parameterDictionary.TryGetValue(key, out value);
		if (value is GuideParameters)
		{
			if (typeof(T) == typeof(Vector2))
			{
				value = ((GuideParameters)value).ToVector2();
			}
			else if (typeof(T) == typeof(Vector3))
			{
				GuideParameters vector = (GuideParameters)value;
				value = new Vector3(vector.GetFloat("x", 0f), vector.GetFloat("y", 0f), vector.GetFloat("z", 0f));
			}
		}
		if (value is T)
		{
			return (T) value;
		}
		
		return fallback;
	}
	
	/// <summary>
	/// Checks if the parameter set contains a cerain key.
	/// </summary>
	public bool ContainsKey(string key)
	{
		return parameterDictionary.ContainsKey(key);
	}
	
	public override string ToString ()
	{
		string str = string.Empty;
		foreach (var item in this.Dictionary)
		{
			str += string.Format(" | <i>{0}</i>: {1}", item.Key, item.Value);
		}
		return str;
	}
	
	// Helpers for all levels of precision
	
	// Integers
	public int GetInt(string parameterName, int fallback)
	{
		// Numbers are held as double, so this truncates toward zero: 2.9 becomes 2, -2.9 becomes
		// -2.
		return (int)Get<double>(parameterName, fallback);
	}
	
	// Floating point values
	public float GetFloat(string parameterName, float fallback)
	{
		return (float)Get<double>(parameterName, fallback);
	}
	
	// Enums
	public T GetEnum<T>(string parameterName, T fallback)
	{
		// A missing or unparsable name falls back to the given value, round-tripped through its
		// own name.
		return Utility.EnumFromString<T>(Get<string>(parameterName, fallback.ToString()), fallback);
	}
	
	// Custom, synthetic, types
	public Vector2 ToVector2()
	{
		float x = (float)Get("x", 0.0);
		float y = (float)Get("y", 0.0);
		
		return new Vector2(x, y);
	}
	
	public Vector3 ToVector3()
	{
		float x = (float)Get("x", 0.0);
		float y = (float)Get("y", 0.0);
		float z = (float)Get("z", 0.0);
		
		return new Vector3(x, y, z);
	}
}
