using System.Collections.Generic;

/// <summary>
/// An ordered list of pairs that keeps insertion order (so it can be indexed and sorted like a
/// list) and can also be searched by key. Keys are not required to be unique; lookups return the
/// first match.
/// </summary>
public class PairList<K, V> : List<Pair<K, V>>
{
	public PairList()
	{
	}

	public void Add(K key, V value)
	{
		Add(new Pair<K, V>(key, value));
	}

	/// <summary>
	/// The first pair with the key, or null when there is none.
	/// </summary>
	public Pair<K, V> GetByKey(K key)
	{
		EqualityComparer<K> comparer = EqualityComparer<K>.Default;
		for (int i = 0; i < Count; i++) {
			if (comparer.Equals(this[i].Key, key)) {
				return this[i];
			}
		}
		return null;
	}
}
