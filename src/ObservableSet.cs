/*
 * Wraps a caller-supplied HashSet and raises Added, Removed or Cleared only when a call really
 * changes the set. Reads pass straight through to it. Because the same instance is kept, changes
 * made to it directly raise no events.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ObservableSet<T> : ICollection<T>, IEnumerable<T>, IEnumerable
{
	private HashSet<T> _set;

	public int Count => _set.Count;

	public bool IsReadOnly => false;

	public event Action<T> Added;

	public event Action<T> Removed;

	public event Action Cleared;

	public ObservableSet(HashSet<T> set)
	{
		_set = set;
	}

	public bool Add(T item)
	{
		bool added = _set.Add(item);
		if (added && Added != null)
		{
			Added(item);
		}
		return added;
	}

	/// <summary>
	/// The interface version drops the bool result but still raises Added.
	/// </summary>
	void ICollection<T>.Add(T item)
	{
		Add(item);
	}

	public void Clear()
	{
		// Checked before clearing, so clearing an already empty set raises no Cleared event.
		bool wasEmpty = _set.Count == 0;
		_set.Clear();
		if (!wasEmpty && Cleared != null)
		{
			Cleared();
		}
	}

	public bool Contains(T item)
	{
		return _set.Contains(item);
	}

	public void CopyTo(T[] array, int arrayIndex)
	{
		_set.CopyTo(array, arrayIndex);
	}

	public bool Remove(T item)
	{
		bool removed = _set.Remove(item);
		if (removed && Removed != null)
		{
			Removed(item);
		}
		return removed;
	}

	public IEnumerator<T> GetEnumerator()
	{
		return _set.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
