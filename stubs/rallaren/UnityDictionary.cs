// Stands in for the rallaren utility library: UnityDictionary, a dictionary kept as a serializable list of
// KeyAndValue entries (Unity serializes no Dictionary), read by key.
using System;
using System.Collections.Generic;

namespace rallaren
{
	[Serializable]
	public class UnityDictionary<K, V, KV> where KV : KeyAndValue<K, V>
	{
		public List<KV> list = new List<KV>();

		// The value of the first entry with key; default(V) when there is none.
		public V GetValue(K key)
		{
			EqualityComparer<K> comparer = EqualityComparer<K>.Default;
			foreach (KV entry in list)
			{
				if (entry != null && comparer.Equals(entry.key, key)) return entry.value;
			}
			return default(V);
		}
	}
}
