/// <summary>
/// A handle on one value: either shared through a PoolDictionary (Add, Commit) or held alone
/// (ForceSet). Close lets the dictionary drop the value once no other handle holds it.
/// </summary>
public class PoolDictionaryAutoObj<K, V>
	where V : class
{
	public K Key { get; private set; }
	public V Value { get; private set; }
	public PoolDictionary<K, V> Dictionary { get; set; }

	public void Add(K key, V value, int weight, PoolDictionary<K, V> dictionary)
	{
		Close();
		dictionary.Add(key, value, weight);
		Key = key;
		Value = value;
		Dictionary = dictionary;
	}

	/// <summary>Shares the value the dictionary already holds under key; false if it holds none.</summary>
	public bool Commit(K key, PoolDictionary<K, V> dictionary)
	{
		V value;
		if(!dictionary.Acquire(key, out value)) return false;
		Close();
		Key = key;
		Value = value;
		Dictionary = dictionary;
		return true;
	}

	public void ForceSet(K key, V value)
	{
		Close();
		Key = key;
		Value = value;
	}

	public void ModifyWeight(int weight)
	{
		if(Dictionary != null) Dictionary.ModifyWeight(Key, weight);
	}

	public void Close()
	{
		if(Dictionary != null) Dictionary.Release(Key, Value);
		Dictionary = null;
	}
}
