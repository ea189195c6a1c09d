using System.Collections.Generic;

/// <summary>
/// At most Capacity objects in use; Alloc hands out a spare one (made by the Creator) and
/// RemoveAt gives it back.
/// </summary>
public class FixedPool<T>
	where T : class
{
	public delegate T Creator(FixedPool<T> pool);

	private readonly List<T> used;
	private readonly Stack<T> free;
	private readonly Creator creator;

	public int Capacity { get; private set; }

	public FixedPool(int capacity, int preallocate, Creator creator)
	{
		Capacity = capacity;
		this.creator = creator;
		used = new List<T>(capacity);
		free = new Stack<T>(capacity);
		for(int i = 0; i < preallocate && i < capacity; ++i) free.Push(creator(this));
	}

	public int Count { get { return used.Count; } }
	public int FreeCount { get { return Capacity - used.Count; } }
	public T this[int index] { get { return used[index]; } }

	/// <summary>null when all Capacity objects are in use.</summary>
	public T Alloc()
	{
		if(FreeCount <= 0) return null;
		T item = free.Count > 0 ? free.Pop() : creator(this);
		used.Add(item);
		return item;
	}

	public void RemoveAt(int index)
	{
		free.Push(used[index]);
		used.RemoveAt(index);
	}
}
