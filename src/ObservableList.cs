using System;
using System.Collections;
using System.Collections.Generic;

/*
	A plain list (not a node) that tells its listeners when items are added, inserted or removed.
	Used for static lists of instances, e.g. SBMFR_Bonus.all_instances.
*/

public class ObservableList<T> : IEnumerable<T>
{
	private List<T> items = new List<T>();

	/// <summary>
	/// Raised after every change of the items.
	/// </summary>
	public event Action OnUpdate;

	public T this[int index]
	{
		get { return items[index]; }
	}

	public int Count
	{
		get { return items.Count; }
	}

	public void Add(T item)
	{
		items.Add(item);
		OnUpdate?.Invoke();
	}

	public void Insert(int index, T item)
	{
		items.Insert(index, item);
		OnUpdate?.Invoke();
	}

	/// <summary>
	/// Listeners are told only when an item was actually removed.
	/// </summary>
	public bool Remove(T item)
	{
		bool removed = items.Remove(item);
		if (removed)
		{
			OnUpdate?.Invoke();
		}
		return removed;
	}

	public int IndexOf(T item)
	{
		return items.IndexOf(item);
	}

	public IEnumerator<T> GetEnumerator()
	{
		return items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return items.GetEnumerator();
	}
}
