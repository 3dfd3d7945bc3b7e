/*
 * A generic pair with virtual Key and Value, plus a string-keyed variant that keeps its key in the
 * public name field so Unity can serialize it. ObjectKvp redirects Value the same way.
 */
using UnityEngine;



namespace UnityEngine.Soomla.Traceback {
	public class UnityNameValuePair<V> : UnityKeyValuePair<string, V>
	{
		public string name;
		
		public UnityNameValuePair() : base() {}
		
		public UnityNameValuePair(string key, V value) : base(key, value) {}
		
		public override string Key { get { return name; } set { name = value; } }
	}
	
	public class UnityKeyValuePair<K, V>
	{
		/// <summary>
		/// The constructors assign through the virtual setters, so subclass overrides receive the
		/// values.
		/// </summary>
		public UnityKeyValuePair()
		{
			Key = default(K);
			Value = default(V);
		}
		
		public UnityKeyValuePair(K key, V value)
		{
			Key = key;
			Value = value;
		}

		public virtual K Key { get; set; }
		
		public virtual V Value { get; set; }
	}
}
