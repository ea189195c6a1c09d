using System;
using System.Collections;

namespace System.Collections.Generic
{
	/// <summary>
	/// A growable array that hands out its rows by index without the checks of List.
	/// Fill makes room for a range of slots and fills them through a Creator.
	/// </summary>
	public class FastArray<T> : IEnumerable<T>
	{
		public delegate T Creator(int idx);

		private T[] items;

		public int Count { get; private set; }

		public FastArray(int capacity)
		{
			items = new T[Math.Max(1, capacity)];
		}

		public FastArray(int capacity, IEnumerable<T> source)
			: this(capacity)
		{
			foreach(T item in source)
			{
				Add(item);
			}
		}

		public T this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		private void Reserve(int size)
		{
			if(size <= items.Length) return;
			Array.Resize(ref items, Math.Max(size, items.Length * 2));
		}

		public void Fill(int start, int count, Creator creator)
		{
			Reserve(start + count);
			for(int i = start; i < start + count; ++i)
			{
				items[i] = creator(i);
			}
			Count = Math.Max(Count, start + count);
		}

		public void Add(T item)
		{
			Reserve(Count + 1);
			items[Count++] = item;
		}

		/// <summary>Sets Count to size: new slots hold default values, dropped ones are cleared.</summary>
		public void Resize(int size)
		{
			Reserve(size);
			if(size < Count) Array.Clear(items, size, Count - size);
			Count = size;
		}

		/// <summary>A new array of count items from start.</summary>
		public T[] Trim(int start, int count)
		{
			T[] array = new T[count];
			Array.Copy(items, start, array, 0, count);
			return array;
		}

		public bool Contains(T item)
		{
			return IndexOf(item) >= 0;
		}

		public void Reverse()
		{
			Array.Reverse(items, 0, Count);
		}

		public int IndexOf(T item)
		{
			return Array.IndexOf(items, item, 0, Count);
		}

		public bool Remove(T item)
		{
			int index = IndexOf(item);
			if(index < 0) return false;
			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			Array.Copy(items, index + 1, items, index, Count - index - 1);
			items[--Count] = default(T);
		}

		public void Clear()
		{
			Array.Clear(items, 0, Count);
			Count = 0;
		}

		public void Sort(Comparison<T> comparison)
		{
			Array.Sort(items, 0, Count, Comparer<T>.Create(comparison));
		}

		public T[] ToArray()
		{
			T[] array = new T[Count];
			Array.Copy(items, array, Count);
			return array;
		}

		public IEnumerator<T> GetEnumerator()
		{
			for(int i = 0; i < Count; ++i)
			{
				yield return items[i];
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
