/*
 * Maps string keys to game objects with a dictionary at run time and a serialized list of key and
 * object parts that Unity can save. Before serialization the list is rebuilt from the dictionary;
 * after deserialization the dictionary is rebuilt from the list, renaming clashing keys. Start
 * collects each mapped object's Button once, so RemoveButtonListeners only reaches buttons present
 * at that time.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using UnityEngine.UI;
using System.Collections.Generic;

public class ObjectMap : MonoBehaviour, ISerializationCallbackReceiver
{
    /// <summary>
    /// Matches a trailing dash and digits, so a key already renamed to name-1 is stripped back to
    /// name before a new suffix is added.
    /// </summary>
    private static readonly Regex regex = new Regex(@"-\d+$");

    [Serializable]
    public class Part
    {
        public GameObject Value;
        public string Key = string.Empty;

        public Part(string key, GameObject value)
        {
            Key = key;
            Value = value;
        }
    }

    [SerializeField]
    private List<Part> Parts = new List<Part>();
	
	Dictionary<string, GameObject> partsDictionary = new Dictionary<string, GameObject>();
    List<Button> allButtons = new List<Button>();

    void Start()
    {
        RegisterAllButtons();
    }

    public void OnBeforeSerialize()
    {
        Parts.Clear();
        foreach (var pair in partsDictionary)
        {
            Parts.Add(new Part(pair.Key, pair.Value));
        }
    }

    public void OnAfterDeserialize()
    {
        partsDictionary.Clear();
        foreach (var part in Parts)
        {
            var counter = 0;
            // Duplicate keys get a numbered suffix, so keys a, a, a become a, a-1, a-2, and the
            // new key is written back into the part.
            while (partsDictionary.ContainsKey(part.Key))
            {
                ++counter;
                part.Key = regex.Replace(part.Key, string.Empty) + "-" + counter;
            }

            partsDictionary.Add(part.Key, part.Value);
        }
    }
	
	public GameObject Get( string key )
	{
		GameObject obj = null;
		
		partsDictionary.TryGetValue(key, out obj);
		
		return obj;
	}

    public T Get<T>(string key)
    {
        GameObject obj = null;
        
        partsDictionary.TryGetValue(key, out obj);

        // Returns default when the key is missing or maps to a null or destroyed object.
        return obj != null ? partsDictionary[key].GetComponent<T>() : default(T);
    }
    
    public void SetObject( string key, GameObject value )
    {
		partsDictionary[key] = value;
    }
    
    public bool HasObject( string key )
    {
		return partsDictionary.ContainsKey(key);
    }
    
    public void RemoveObjectEntry( string key )
    {
		if( partsDictionary.ContainsKey(key) )
        {
			partsDictionary.Remove(key);
        }
	}

    void RegisterAllButtons()
    {
        allButtons.Clear();

        foreach (var value in partsDictionary.Values)
        {
            if (value == null)
            {
                continue;
            }

            var button = value.GetComponent<Button>();

            if (button != null)
            {
                allButtons.Add(button);
            }
        }
    }

    public void RemoveButtonListeners()
    {
        allButtons.ForEach(button => button.onClick.RemoveAllListeners());
    }

    public Dictionary<string, GameObject> AllParts()
    {
        // Returns the live dictionary, so changes made by the caller alter the map.
        return partsDictionary;
    }
}
