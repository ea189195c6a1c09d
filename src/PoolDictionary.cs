/*
 * Keeps shared values by key, each with a holder count, a weight and a place in the use order. Add
 * and Acquire count one holder and make the entry the most recent; Release takes one away. Add,
 * Release and ModifyWeight each end in Shrink, which drops unheld entries oldest first until both
 * limits hold.
 */
using System.Collections.Generic;

/// <summary>
/// A cache of shared values. Each entry counts the handles (PoolDictionaryAutoObj) that hold it and
/// carries a weight; when there are more than Capacity entries or their weights pass
/// WeightCapacity, the least recently used entries that no handle holds are dropped.
/// </summary>
public class PoolDictionary<K, V>
	where V : class
{
	private class Entry
	{
		public V Value;
		public int Weight;
		public int ReferenceCount;
		public LinkedListNode<K> Node;
	}

	private readonly Dictionary<K, Entry> Map;
	private readonly LinkedList<K> UseOrder = new LinkedList<K>();	// least recently used first
	private int TotalWeight;

	public int Capacity { get; private set; }
	public int WeightCapacity { get; private set; }

	public PoolDictionary(int capacity, int weightCapacity)
	{
		Capacity = capacity;
		WeightCapacity = weightCapacity;
		Map = new Dictionary<K, Entry>(capacity);
	}

	public int Count { get { return Map.Count; } }

	internal void Add(K key, V value, int weight)
	{
		// Replacing a key drops its old entry even while handles hold it. Their later Release no
		// longer matches by value, so it changes nothing.
		Remove(key);
		Entry e = new Entry { Value = value, Weight = weight, ReferenceCount = 1 };
		e.Node = UseOrder.AddLast(key);
		Map.Add(key, e);
		TotalWeight += weight;
		Shrink();
	}

	internal bool Acquire(K key, out V value)
	{
		Entry e;
		if(!Map.TryGetValue(key, out e))
		{
			value = null;
			return false;
		}
		e.ReferenceCount++;
		// Moving the node to the end puts the entry last in line to be dropped.
		UseOrder.Remove(e.Node);
		UseOrder.AddLast(e.Node);
		value = e.Value;
		return true;
	}

	internal void Release(K key, V value)
	{
		Entry e;
		if(Map.TryGetValue(key, out e) && e.Value == value && 0 < e.ReferenceCount)
		{
			e.ReferenceCount--;
			// The entry may now be unheld, so Shrink runs again.
			Shrink();
		}
	}

	internal void ModifyWeight(K key, int weight)
	{
		Entry e;
		if(Map.TryGetValue(key, out e))
		{
			TotalWeight += weight - e.Weight;
			e.Weight = weight;
			Shrink();
		}
	}

	public int GetReferenceCount(K key)
	{
		Entry e;
		return Map.TryGetValue(key, out e) ? e.ReferenceCount : 0;
	}

	public bool Remove(K key)
	{
		Entry e;
		if(!Map.TryGetValue(key, out e)) return false;
		Map.Remove(key);
		UseOrder.Remove(e.Node);
		TotalWeight -= e.Weight;
		return true;
	}

	public void RemoveUnusedAll()
	{
		// The list is copied first because Remove changes UseOrder during the loop.
		foreach(K key in new List<K>(UseOrder))
		{
			if(Map[key].ReferenceCount == 0) Remove(key);
		}
	}

	public void Purge()
	{
		Map.Clear();
		UseOrder.Clear();
		TotalWeight = 0;
	}

	private void Shrink()
	{
		LinkedListNode<K> node = UseOrder.First;
		// Held entries are skipped, so both limits can stay exceeded. Example: Capacity 2 with
		// unheld A, then held B; adding C makes three entries, and A goes.
		while(node != null && (Capacity < Map.Count || WeightCapacity < TotalWeight))
		{
			LinkedListNode<K> next = node.Next;
			if(Map[node.Value].ReferenceCount == 0) Remove(node.Value);
			node = next;
		}
	}
}
