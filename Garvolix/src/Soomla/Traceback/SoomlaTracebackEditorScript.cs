/*
 * Keeps Traceback settings in a ScriptableObject asset whose string pairs live in a serializable
 * list, adapting the Unity dictionary base to a form Unity can serialize. Static helpers build
 * each setting name as "Soomla.Traceback." + prefix + "." + key, and every write is mirrored into
 * PlayerPrefs. The instance is loaded from Resources on first access, or created in memory when no
 * asset is found. Reads try the in-memory dictionary first and fall back to PlayerPrefs, caching
 * what they get.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml.XPath;
using UnityEngine;
using UnityEngine.Soomla.Traceback;


/*
 * Aggregates Soomla settings.
 */

namespace Soomla.Traceback {
	[Serializable]
	public sealed class ObjectKvp : UnityNameValuePair<string>
	{
		/// <summary>
		/// Unity serializes public fields, not auto-properties, so Value is redirected to this
		/// field, as the base redirects Key to name.
		/// </summary>
		public string value;
		
		public ObjectKvp(string key, string value) : base(key, value)
		{
			
		}
		
		public override string Value { get { return value; } set { this.value = value; } }
	}
	
	
	
	[Serializable]
	public class ObjectDictionary : UnityDictionary<string>
	{
		public List<ObjectKvp> values;
		
		
		/// <summary>
		/// Each read builds a fresh list from values, so edits to the returned list never reach the
		/// stored entries. Stored changes happen only through the setter or SetKeyValuePair.
		/// </summary>
		protected override List<UnityKeyValuePair<string, string>> KeyValuePairs
		{
			get {
				if (values == null)
				{
					values = new List<ObjectKvp>();
				}
				
				List<UnityKeyValuePair<string, string>> lst = new List<UnityKeyValuePair<string, string>>();
				
				foreach (ObjectKvp okvp in values)
				{
					lst.Add(ConvertOkvp(okvp));
				}
				
				return lst;
			}
			set {
				// A null assignment resets the list; any other list is appended to the existing
				// entries rather than replacing them.
				if (value == null) {
					values = new List<ObjectKvp>();
				}
				else
				{
					foreach (UnityKeyValuePair<string,string> kvp in value)
					{
						values.Add(ConvertUkvp(kvp));
					}
				}
			}
		}
		
		public ObjectKvp ConvertUkvp(UnityKeyValuePair<string,string> ukvp) {
			return new ObjectKvp(ukvp.Key, ukvp.Value);
		}
		
		public UnityKeyValuePair<string,string> ConvertOkvp(ObjectKvp okvp) {
			return new UnityKeyValuePair<string, string>(okvp.Key, okvp.Value);
		}
		
		/// <summary>
		/// Finds the first entry with key k. If one exists, it is overwritten in place, or removed
		/// when v is null. For example, setting "a" to "x" with "a" at index 2 replaces index 2. If
		/// no entry exists, a new one is appended.
		/// </summary>
		protected override void SetKeyValuePair(string k, string v)	{
			int index = values.FindIndex (x => x.Key == k);

			if (index != -1)
			{
				if (v == null)
				{
					values.RemoveAt(index);
				}
				else {
					values[index] = new ObjectKvp(k, v);
				}
			}
			else {
				values.Add (new ObjectKvp(k, v));
			}
		}
	}
	
	
	
	public class SoomlaTracebackEditorScript : ScriptableObject {

		const string soomlaTracebackSettingsAssetName = "SoomlaTracebackEditorScript";
		const string soomSettingsPath                 = "SoomlaTraceback/Resources";
		const string soomSettingsAssetExtension       = ".asset";

		[SerializeField]
		public ObjectDictionary TracebackSettings;
		
		private static SoomlaTracebackEditorScript instance;
		
		public static SoomlaTracebackEditorScript Instance
		{
			get
			{
				// The Resources lookup runs only while instance is null. When it finds nothing, a
				// new in-memory instance is used instead.
				if (instance == null)
				{
					instance = Resources.Load(soomlaTracebackSettingsAssetName) as SoomlaTracebackEditorScript;
					if (instance == null)
					{
						// If not found, autocreate the asset object.
						instance = CreateInstance<SoomlaTracebackEditorScript>();
					}
				}
				return instance;
			}
		}
		
		public static void DirtyEditor()
		{
		}


		/// <summary>
		/// Writes PlayerPrefs first, then the in-memory dictionary, and saves PlayerPrefs at once.
		/// For example, prefix "Core" and key "Level" give "Soomla.Traceback.Core.Level".
		/// </summary>
		public static void SetConfigValue(string prefix, string key, string value) {
			PlayerPrefs.SetString("Soomla.Traceback." + prefix + "." + key, value);
			
			Instance.TracebackSettings["Soomla.Traceback." + prefix + "." + key] = value;
			
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// An empty cached value counts as a miss, so PlayerPrefs is consulted. The result, even if
		/// empty, is written back through SetConfigValue, which saves PlayerPrefs again. An empty
		/// result is returned as null.
		/// </summary>
		public static string GetConfigValue(string prefix, string key) {
			string value;
			
			// Try to retrieve from in-memory dict
			if (Instance.TracebackSettings.TryGetValue("Soomla.Traceback." + prefix + "." + key, out value))
			{
				if (value.Length > 0)
				{
					return value;
				}
			}
			
			// PlayerPrefs.GetString returns an empty string for a missing key, which is why the
			// length checks treat empty as unset.
			value = PlayerPrefs.GetString("Soomla.Traceback." + prefix + "." + key);
			
			// Store in memory for next time.
			SetConfigValue(prefix, key, value);

			if (value.Length > 0)
			{
				return value;
			}
			
			return null;
		}
		
    public static JSONObject versionJson = null;
	public static WWW www = null;

		public static GUILayoutOption FieldHeight = GUILayout.Height(16f);
		public static GUILayoutOption FieldWidth = GUILayout.Width(120);
		public static GUILayoutOption SpaceWidth = GUILayout.Width(24f);
		public static GUIContent EmptyContent = new GUIContent( string.Empty );
	}
}
