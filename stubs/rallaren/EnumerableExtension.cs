// Stands in for the rallaren utility library: its LINQ-like extension methods on sequences, as the
// family-tree code calls them (Map, BatchMap, Flatten, Each, Cast<A, B>, First, ToList).
using System;
using System.Collections.Generic;

namespace rallaren
{
	public static class EnumerableExtension
	{
		// Each item through selector, lazily.
		public static IEnumerable<R> Map<T, R>(this IEnumerable<T> source, Func<T, R> selector)
		{
			foreach (T item in source) yield return selector(item);
		}

		// Each item through selector, at once, into a new list.
		public static List<R> BatchMap<T, R>(this IEnumerable<T> source, Func<T, R> selector)
		{
			List<R> result = new List<R>();
			foreach (T item in source) result.Add(selector(item));
			return result;
		}

		// The items of every inner sequence, in order.
		public static IEnumerable<T> Flatten<T>(this IEnumerable<IEnumerable<T>> source)
		{
			foreach (IEnumerable<T> inner in source)
				foreach (T item in inner) yield return item;
		}

		// Runs action on each item in enumeration order (a Stack from its top).
		public static void Each<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (T item in source) action(item);
		}

		// Each item cast from A to B.
		public static IEnumerable<B> Cast<A, B>(this IEnumerable<A> source)
		{
			foreach (A item in source) yield return (B)(object)item;
		}

		// The first item; an empty sequence throws.
		public static T First<T>(this IEnumerable<T> source)
		{
			foreach (T item in source) return item;
			throw new InvalidOperationException("Sequence contains no elements");
		}

		public static List<T> ToList<T>(this IEnumerable<T> source)
		{
			return new List<T>(source);
		}
	}
}
