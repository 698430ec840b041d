using System;
using System.Collections.Generic;

/// <summary>
/// A queue of keyed values that gives the lowest priority first; equal priorities come out in the
/// order they went in. Remove takes a value out by its key.
/// </summary>
public class KeyedPriorityQueue<K, V, P> where P : IComparable<P>
{
    private readonly List<KeyValuePair<K, KeyValuePair<V, P>>> _items = new List<KeyValuePair<K, KeyValuePair<V, P>>>();

    public int Count { get { return _items.Count; } }

    public void Enqueue(K key, V value, P priority)
    {
        var index = _items.FindLastIndex(i => i.Value.Value.CompareTo(priority) <= 0) + 1;
        _items.Insert(index, new KeyValuePair<K, KeyValuePair<V, P>>(key, new KeyValuePair<V, P>(value, priority)));
    }

    public V Dequeue()
    {
        var value = Peek();
        _items.RemoveAt(0);
        return value;
    }

    public V Peek()
    {
        if (_items.Count == 0)
        {
            throw new InvalidOperationException("Queue is empty");
        }

        return _items[0].Value.Key;
    }

    public V Remove(K key)
    {
        var index = _items.FindIndex(i => EqualityComparer<K>.Default.Equals(i.Key, key));
        if (index < 0)
        {
            return default(V);
        }

        var value = _items[index].Value.Key;
        _items.RemoveAt(index);
        return value;
    }
}
