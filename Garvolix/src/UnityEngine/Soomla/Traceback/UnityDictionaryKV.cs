using System.Collections.Generic;
using UnityEngine;



namespace UnityEngine.Soomla.Traceback {
	/// <summary>
	/// A dictionary kept as a serializable list of key/value pairs. The subclass says how the list
	/// is read and written (KeyValuePairs) and how one pair is set (SetKeyValuePair).
	/// </summary>
	public abstract class UnityDictionary<K, V>
	{
		protected abstract List<UnityKeyValuePair<K, V>> KeyValuePairs { get; set; }
		
		protected abstract void SetKeyValuePair(K k, V v);
		
		/// <summary>
		/// Reads give the value of the first pair with the key, or the default when there is none.
		/// Writes go through SetKeyValuePair; a null key is ignored.
		/// </summary>
		public virtual V this[K key]
		{
			get {
				UnityKeyValuePair<K, V> result = KeyValuePairs.Find(x => x.Key.Equals(key));
				return result == null ? default(V) : result.Value;
			}
			set {
				if (key == null) {
					return;
				}
				SetKeyValuePair(key, value);
			}
		}
		
		public bool TryGetValue(K key, out V value)
		{
			UnityKeyValuePair<K, V> result = KeyValuePairs.Find(x => x.Key.Equals(key));
			value = result == null ? default(V) : result.Value;
			return result != null;
		}
	}
}
