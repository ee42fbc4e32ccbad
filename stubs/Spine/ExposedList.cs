// Stand-in for the Spine runtime's ExposedList<T>: a list whose backing array (Items) is open to callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
	public class ExposedList<T> : IEnumerable<T>
	{
		public T[] Items;
		public int Count;

		public ExposedList()
		{
			Items = new T[4];
		}

		public ExposedList(IEnumerable<T> collection)
		{
			Items = new List<T>(collection).ToArray();
			Count = Items.Length;
		}

		public void Add(T item)
		{
			if (Count == Items.Length)
				Array.Resize(ref Items, Math.Max(4, Count * 2));
			Items[Count++] = item;
		}

		public void RemoveAt(int index)
		{
			if (index < 0 || index >= Count)
				throw new ArgumentOutOfRangeException("index");
			Count--;
			Array.Copy(Items, index + 1, Items, index, Count - index);
			Items[Count] = default(T);
		}

		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return Items[i];
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
