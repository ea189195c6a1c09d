using System.Collections.Generic;

/// <summary>
/// A linked list that keeps its removed nodes for reuse, so adding notes while a song plays does
/// not allocate.
/// </summary>
public class CachedList<T>
{
	private readonly LinkedList<T> list = new LinkedList<T>();
	private readonly Stack<LinkedListNode<T>> spare;

	public CachedList(int capacity)
	{
		spare = new Stack<LinkedListNode<T>>(capacity);
		for(int i = 0; i < capacity; ++i) spare.Push(new LinkedListNode<T>(default(T)));
	}

	public int Count { get { return list.Count; } }
	public LinkedListNode<T> First { get { return list.First; } }

	public void AddLast(T item)
	{
		if(spare.Count == 0)
		{
			list.AddLast(item);
			return;
		}
		LinkedListNode<T> node = spare.Pop();
		node.Value = item;
		list.AddLast(node);
	}

	public void Remove(LinkedListNode<T> node)
	{
		list.Remove(node);
		node.Value = default(T);
		spare.Push(node);
	}

	public void Clear()
	{
		while(list.First != null) Remove(list.First);
	}
}
