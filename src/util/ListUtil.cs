using System;
using System.Collections.Generic;

namespace NntpApp.util
{
	/// <summary>
	/// List helpers.
	/// </summary>
	public static class ListUtil
	{
		private static readonly Random random = new Random();

		public static bool IsEmpty<T>(ICollection<T> list)
		{
			return list == null || list.Count == 0;
		}

		public static List<T> Filter<T>(IEnumerable<T> list, Predicate<T> match)
		{
			List<T> result = new List<T>();
			foreach (T item in list)
			{
				if (match(item))
					result.Add(item);
			}
			return result;
		}

		public static bool ContainsAny<T>(IEnumerable<T> list, Predicate<T> match)
		{
			foreach (T item in list)
			{
				if (match(item))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The first n entries (all when there are fewer).
		/// </summary>
		public static List<T> First<T>(int n, List<T> list)
		{
			return list.GetRange(0, Math.Min(n, list.Count));
		}

		/// <summary>
		/// Parts of at most size entries, in order.
		/// </summary>
		public static List<List<T>> Split<T>(List<T> list, int size)
		{
			List<List<T>> parts = new List<List<T>>();
			for (int i = 0; i < list.Count; i += size)
				parts.Add(list.GetRange(i, Math.Min(size, list.Count - i)));
			return parts;
		}

		public static T SelectRandom<T>(List<T> list)
		{
			lock (random)
			{
				return list[random.Next(list.Count)];
			}
		}

		/// <summary>
		/// The entries in their first order, each once.
		/// </summary>
		public static List<T> RemoveDuplicates<T>(List<T> list)
		{
			return Filter(list, new Set<T>().Add);
		}

		/// <summary>
		/// The entries of list that are not in remove.
		/// </summary>
		public static List<T> RemoveAll<T>(List<T> list, IEnumerable<T> remove)
		{
			Set<T> set = new Set<T>(remove);
			return Filter(list, delegate(T item) { return !set.Contains(item); });
		}

		public static string Join(IEnumerable<string> list, string separator)
		{
			return string.Join(separator, new List<string>(list).ToArray());
		}
	}
}
