/*
 * An immutable key-to-value map that wraps an F# persistent map, so every change returns a new Map
 * and leaves the receiver untouched. Nearly every read and update goes through At, which pairs a
 * lookup with a setter that rebuilds the map. Setting Nothing removes the key and setting a value
 * adds or replaces it. Each new instance records its own creation time as its LastModified.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Microsoft.FSharp.Collections;
using WelmeVio.Functional;

namespace WelmeVio.BA.WebServices
	{
	internal class Map<Key, Value> : IEnumerable<KeyValuePair<Key, Value>>, IHasLastModified, ICloneable<Map<Key, Value>>
		{
		FSharpMap<Key, Value> _map;

		/// <summary>
		/// Sharing the wrapped map is sound because an F# map is never changed in place.
		/// </summary>
		Map<Key, Value> ICloneable<Map<Key, Value>>.Clone()
			{
			return new Map<Key, Value>(_map);
			}

		/// <summary>
		/// Set once per instance; since every update builds a new Map, each result carries the time
		/// it was made.
		/// </summary>
		DateTime mapLastModified = WelmeVio.DateTimeEx.UtcNow;

		public virtual DateTime LastModified
			{
			get
				{
				return mapLastModified;
				}
			}

		public Map()
			:
			this(MapModule.Empty<Key, Value>())
			{
			}

		public Map(IEnumerable<Value> values, Func<Value, Key> f)
			:
			this(from v in values select Tuple.Create(f(v), v))
			{
			}

		public Map(IEnumerable<KeyValuePair<Key, Value>> pairs)
			:
			this(from p in pairs select p.ToTuple())
			{
			}
		
		Map(IEnumerable<Tuple<Key, Value>> pairs)
			: 
			this(new FSharpMap<Key, Value>(pairs))
			{
			}

		Map(FSharpMap<Key, Value> map)
			{
			this._map = map;
			}

		public bool ContainsKey(Key key)
			{
			return _map.ContainsKey(key);
			}

		public IEnumerable<Value> Values
			{
			get
				{
				return ((IDictionary<Key, Value>)_map).Values;
				}
			}
				
		public IEnumerable<Key> Keys
			{
			get
				{
				return ((IDictionary<Key, Value>)_map).Keys;
				}
			}
			
		public IEnumerator<KeyValuePair<Key, Value>> GetEnumerator()
			{
			return ((IEnumerable<KeyValuePair<Key, Value>>)_map).GetEnumerator();
			}

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
			{
			return GetEnumerator();
			}

		#endregion

		/// <summary>
		/// The getter reads the current entry as a Maybe, and the setter builds a new Map from this
		/// one, so the Store never alters the map it came from.
		/// </summary>
		public Store<Map<Key, Value>, Maybe<Value>> At(Key key)
			{
			return Store.Create<Map<Key, Value>, Maybe<Value>>(
				() => _map.Lookup(key),
				v => new Map<Key, Value>(
					v.Match(
						() => _map.Remove(key),
						val => _map.Add(key, val)
						)
					)
				);
			}

		public Map<Key, Value> Add(Key key, Value value)
			{
			return At(key).Set(value);
			}

		public Map<Key, Value> Remove(Key key)
			{
			return At(key).Set(Maybe<Value>.Nothing);
			}

		/// <summary>
		/// The Store from At converts implicitly to the looked-up Maybe value.
		/// </summary>
		public Maybe<Value> Lookup(Key key)
			{
			return At(key);
			}

		public Map<Key, Value> ModifyValue(Key key, Func<Value, Value> f)
			{
			// Mapping over the Maybe means an absent key stays absent: Nothing is written back,
			// which removes nothing.
			return At(key).Modify(mv => mv.Select(f));
			}

		public Tuple<Maybe<Value>, Map<Key, Value>> LookupAndReplace(Key key, Value value)
			{
			return At(key).GetAndSet(value);
			}
		
		public Tuple<Maybe<Value>, Map<Key, Value>> LookupAndModify(Key key, Func<Value, Value> f)
			{
			return At(key).GetAndModify(mv => mv.Select(f));
			}

		public Tuple<Maybe<Value>, Map<Key, Value>> LookupAndRemove(Key key)
			{
			return At(key).GetAndSet(Maybe<Value>.Nothing);
			}

		/// <summary>
		/// Folds the pairs in order onto one F# map, so when a key repeats the later pair wins,
		/// e.g. (a,1),(a,2) leaves a→2.
		/// </summary>
		public Map<Key, Value> AddRange(IEnumerable<KeyValuePair<Key,Value>> pairs)
			{
			return new Map<Key, Value>(
				pairs.Aggregate(_map, (m, p) => m.Add(p.Key, p.Value))
				);
			}

		public int Count
			{
			get
				{
				return _map.Count;
				}
			}
		}
	}
