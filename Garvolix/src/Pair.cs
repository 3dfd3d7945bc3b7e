/// <summary>
/// A key and a value held together, as a class so a missing pair can be null (quest steps, guide
/// actions with their parameters, cost ranges).
/// </summary>
public class Pair<K, V>
{
	public K Key { get; set; }
	public V Value { get; set; }

	public Pair(K key, V value)
	{
		Key = key;
		Value = value;
	}
}
