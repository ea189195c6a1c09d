using System;
using System.Collections.Generic;

/// <summary>
/// The counterpart of FastArray for value types: a growable array handing out its items by index.
/// </summary>
public class FastValueArray<T>
	where T : struct
{
	private T[] items;

	public int Count { get; private set; }

	public FastValueArray(int capacity)
	{
		items = new T[Math.Max(1, capacity)];
	}

	public T this[int index]
	{
		get { return items[index]; }
		set { items[index] = value; }
	}

	public void Add(T item)
	{
		Resize(Count + 1);
		items[Count - 1] = item;
	}

	/// <summary>Sets Count to size; new items hold default values.</summary>
	public void Resize(int size)
	{
		if(items.Length < size) Array.Resize(ref items, Math.Max(size, items.Length * 2));
		if(size < Count) Array.Clear(items, size, Count - size);
		Count = size;
	}

	public void RemoveAt(int index)
	{
		Array.Copy(items, index + 1, items, index, Count - index - 1);
		Resize(Count - 1);
	}

	public void Clear()
	{
		Resize(0);
	}

	public void Sort(Comparison<T> comparison)
	{
		Array.Sort(items, 0, Count, Comparer<T>.Create(comparison));
	}
}
