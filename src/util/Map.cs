using System;
using System.Collections.Generic;

namespace NntpApp.util
{
	/// <summary>
	/// A Dictionary whose indexer gives default for a missing or null key.
	/// </summary>
	public class Map<K, V> : Dictionary<K, V>
	{
		public Map()
		{
		}

		public Map(IDictionary<K, V> map) : base(map)
		{
		}

		public new V this[K key]
		{
			get
			{
				V val;
				if (key == null || !TryGetValue(key, out val))
					return default(V);
				return val;
			}
			set
			{
				base[key] = value;
			}
		}
	}
}
