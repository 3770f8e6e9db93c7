// Stand-in for the Godot engine's C# API: a plain replacement, not the engine (see README).
using System.Collections;
using System.Collections.Generic;

namespace Godot.Collections
{
	/// <summary>
	/// The engine's untyped array: a list of values of any type.
	/// </summary>
	public sealed class Array : IList<object>, IReadOnlyList<object>
	{
		/// <summary>
		/// Values are kept as plain objects, with a Variant unwrapped to its Obj on Add and on set.
		/// The engine's Array is an IList of Variant and stores only what a Variant can hold.
		/// </summary>
		readonly List<object> items;

		public Array()
		{
			items = new List<object>();
		}

		public Array(IEnumerable<object> collection)
		{
			items = new List<object>(collection);
		}

		public object this[int index]
		{
			get => items[index];
			set => items[index] = value is Variant v ? v.Obj : value;
		}

		public int Count => items.Count;
		public bool IsReadOnly => false;

		public void Add(object item) => items.Add(item is Variant v ? v.Obj : item);
		public void Clear() => items.Clear();
		public bool Contains(object item) => items.Contains(item);
		public int IndexOf(object item) => items.IndexOf(item);
		public void Insert(int index, object item) => items.Insert(index, item);
		public bool Remove(object item) => items.Remove(item);
		public void RemoveAt(int index) => items.RemoveAt(index);
		public void CopyTo(object[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

		/// <summary>
		/// Grows with nulls or shrinks to the size; returns Error.Ok as the engine does.
		/// </summary>
		public Error Resize(int newSize)
		{
			if (newSize < 0) return Error.InvalidParameter;
			if (newSize < items.Count) items.RemoveRange(newSize, items.Count - newSize);
			while (items.Count < newSize) items.Add(null);
			return Error.Ok;
		}

		public IEnumerator<object> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

		public override string ToString() => "[" + string.Join(", ", items) + "]";
	}

	/// <summary>
	/// The engine's typed array.
	/// </summary>
	public sealed class Array<T> : IList<T>, IReadOnlyList<T>
	{
		/// <summary>
		/// Any T is accepted here, whereas the engine's Array&lt;T&gt; only takes types that a
		/// Variant can hold.
		/// </summary>
		readonly List<T> items;

		public Array()
		{
			items = new List<T>();
		}

		public Array(IEnumerable<T> collection)
		{
			items = new List<T>(collection);
		}

		public T this[int index]
		{
			get => items[index];
			set => items[index] = value;
		}

		public int Count => items.Count;
		public bool IsReadOnly => false;

		public void Add(T item) => items.Add(item);
		public void AddRange(IEnumerable<T> collection) => items.AddRange(collection);
		public void Clear() => items.Clear();
		public bool Contains(T item) => items.Contains(item);
		public int IndexOf(T item) => items.IndexOf(item);
		public void Insert(int index, T item) => items.Insert(index, item);
		public bool Remove(T item) => items.Remove(item);
		public void RemoveAt(int index) => items.RemoveAt(index);
		public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

		public Error Resize(int newSize)
		{
			if (newSize < 0) return Error.InvalidParameter;
			if (newSize < items.Count) items.RemoveRange(newSize, items.Count - newSize);
			while (items.Count < newSize) items.Add(default);
			return Error.Ok;
		}

		public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

		public override string ToString() => "[" + string.Join(", ", items) + "]";
	}
}
