/*
 * A dictionary backed by a Unity-serialized list of items that carry their own keys, with reads
 * going through a map built from that list. While the application is playing, the map is built
 * once and cached, and writes change the map but not the serialized list. Outside play mode the
 * map is rebuilt on every access and writes go to the list, so inspector edits are seen at once. A
 * lookup that misses can fall back to a serialized Default item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fox.Helpers
{
	[Serializable]
	public class FieldDictionary<TValue, TKey> : IDictionary<TKey, TValue> where TValue : IFieldDictionaryItem<TKey>
	{
		/// <summary>
		/// Source of truth outside play mode; each item supplies its own key.
		/// </summary>
		[SerializeField] private List<TValue> _items;
		[SerializeField] private TValue _default;

		public TValue Default { get { return _default; } }
		
		public List<TValue> Items { get { return _items; } }

		private IDictionary<TKey, TValue> _internalDictionary;
		
		public int Count => InternalDictionary.Count;

		public bool IsReadOnly => InternalDictionary.IsReadOnly;

		public TValue this[TKey key]
		{
			get
			{
				return InternalDictionary[ key ];
			}
			set
			{
				if(!Application.isPlaying)
				{
					var existingItem = GetInternalItem(key);
					if( existingItem != null)
					{
						// Replaces in place, so list order is kept.
						_items[_items.IndexOf(existingItem)] = value;
					}
					else
					{
						_items.Add(value);
					}
					return;
				}
				InternalDictionary[ key ] = value;
			}
		}
		
		public ICollection<TKey> Keys => InternalDictionary.Keys;

		public ICollection<TValue> Values => InternalDictionary.Values;
		
		private IDictionary<TKey, TValue> InternalDictionary
		{
			get
			{
				if(!Application.isPlaying)
				{
					// Dropping the cache means editor reads see list edits, at the cost of
					// rebuilding the whole map on each read.
					_internalDictionary = null;
				}
        
				return _internalDictionary ?? (_internalDictionary = BuildDictionary());
			}
		}
		
		private IDictionary<TKey, TValue> BuildDictionary()
		{
			if( _items != null )
				return _items.ToDictionary(k => k.Key, v => v);
			
			return new Dictionary<TKey, TValue>();
		}

		private TValue GetInternalItem(TKey key)
		{
			// Linear search using Equals; gives the default value when no item matches.
			return _items.FirstOrDefault(i => i.Key.Equals(key));
		}

		private TKey GetKeyForItem(TValue item)
		{
			return item.Key;
		}

		public void ReplaceItems(IEnumerable<TValue> items)
		{
			// Copies into a new list; during play the map already cached is not rebuilt from it.
			_items = new List<TValue>( items );
		}
		
		public void Add( KeyValuePair<TKey, TValue> item )
		{
			if(!Application.isPlaying)
			{
				Add(item.Key, item.Value);
				return;
			}
			InternalDictionary.Add(item);
		}

		public void Clear()
		{
			if(Application.isPlaying)
			{
				InternalDictionary.Clear();
			}
			else
			{
				Items?.Clear();
			}
		}

		public bool Contains( KeyValuePair<TKey, TValue> item )
		{
			return InternalDictionary.Contains(item);
		}

		public void CopyTo( KeyValuePair<TKey, TValue>[] array, int arrayIndex )
		{
			InternalDictionary.CopyTo(array, arrayIndex);
		}

		public bool Remove( KeyValuePair<TKey, TValue> item )
		{
			if(!Application.isPlaying)
			{
				// Removes only when both the key and the value match the map built from the list.
				return Contains(item) && Remove(item.Key);
			}
			return InternalDictionary.Remove(item);
		}

		public TValue GetValueOrDefault(TKey key)
		{
			if(!InternalDictionary.ContainsKey(key))
			{
				// A missing key yields the serialized Default instead of throwing.
				return this.Default;
			}
			
			return InternalDictionary[key];
		}
		
		/// <summary>
		/// During play only the map changes. In the editor the item goes into the list; a key already
		/// in the list throws.
		/// </summary>
		public void Add( TKey key, TValue value )
		{
			if(Application.isPlaying)
			{
				InternalDictionary.Add( key, value );
			}
			else
			{
				var existingItem = GetInternalItem(key);
				
				if( existingItem != null)
				{
					throw new ArgumentException("An item with the same key has already been added.");
				}
				else
				{
					// The key argument is not stored; the item's own Key is used when the map is
					// next built.
					_items.Add(value);
				}
			}
		}

		public bool ContainsKey( TKey key )
		{
			return InternalDictionary.ContainsKey(key);
		}

		/// <summary>
		/// In the editor the item is removed from the list, and the result tells whether it was there.
		/// </summary>
		public bool Remove( TKey key )
		{
			if(Application.isPlaying)
			{ 
				return InternalDictionary.Remove(key);
			}
			
			var item = GetInternalItem(key);
			
			if( item != null)
			{
				_items.Remove(item);
			}
			
			return item != null;
		}

		public bool TryGetValue( TKey key, out TValue value )
		{
			return InternalDictionary.TryGetValue(key, out value);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			// Order follows the map, not the serialized list.
			return InternalDictionary.GetEnumerator();
		}
	}
}
