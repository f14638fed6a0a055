// Stands in for the rallaren utility library: KeyAndValue, one serializable key and value pair, the
// entry type of UnityDictionary (a concrete subclass makes it serializable, as FamilyRecord.cs does).
using System;

namespace rallaren
{
	[Serializable]
	public class KeyAndValue<K, V>
	{
		public K key;
		public V value;
	}
}
