using System;
using System.Collections.Generic;

namespace WelmeVio.Collections
{
	/// <summary>
	/// A thread-safe map of at most capacity entries; adding one more drops the least recently
	/// used entry and raises CaheEntryRemoved for it.
	/// </summary>
	public class LruCache<K, V>
	{
		private readonly int _capacity;
		private readonly Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> _map = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>();
		private readonly LinkedList<KeyValuePair<K, V>> _order = new LinkedList<KeyValuePair<K, V>>();
		private readonly object _sync = new object();

		public event EventHandler<CacheEntryEventArgs<K, V>> CaheEntryRemoved;

		public LruCache(int capacity)
		{
			if (capacity < 1)
			{
				throw new ArgumentOutOfRangeException(nameof(capacity));
			}
			_capacity = capacity;
		}

		/// <summary>
		/// The value held for key (now the most recently used), or value, added.
		/// </summary>
		public V GetOrAdd(K key, V value)
		{
			KeyValuePair<K, V>? evicted = null;
			V result;
			lock (_sync)
			{
				if (_map.TryGetValue(key, out var node))
				{
					_order.Remove(node);
					_order.AddFirst(node);
					return node.Value.Value;
				}

				_map[key] = _order.AddFirst(new KeyValuePair<K, V>(key, value));
				result = value;
				if (_map.Count > _capacity)
				{
					var last = _order.Last;
					_order.RemoveLast();
					_map.Remove(last.Value.Key);
					evicted = last.Value;
				}
			}

			if (evicted.HasValue)
			{
				CaheEntryRemoved?.Invoke(this, new CacheEntryEventArgs<K, V>(evicted.Value.Key, evicted.Value.Value));
			}
			return result;
		}

		public bool TryRemove(K key, out V value)
		{
			lock (_sync)
			{
				if (_map.TryGetValue(key, out var node))
				{
					_map.Remove(key);
					_order.Remove(node);
					value = node.Value.Value;
					return true;
				}
			}
			value = default(V);
			return false;
		}
	}

	/// <summary>
	/// The cache entry affected, with its value.
	/// </summary>
	public class CacheEntryEventArgs<K, V> : CacheEntryEventArgs<K>
	{
		public CacheEntryEventArgs(K key, V value)
			: base(key)
		{
			Value = value;
		}

		public V Value { get; private set; }
	}
}
