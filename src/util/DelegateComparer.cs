/*
 * Orders items by a primary key from Get and breaks ties with a secondary key from Get2. Get2
 * returns 0 unless overridden, which leaves ties equal. Both comparisons go through a null-aware
 * helper.
 */
using System;
using System.Collections.Generic;

namespace NntpApp.util
{
	public abstract class DelegateComparer<T> : IComparer<T>
	{
		public abstract IComparable Get(T obj);
		public virtual IComparable Get2(T obj)
		{
			return 0;
		}
		public int Compare(T x, T y)
		{
			int num = DelegateComparer<T>.CompareNull(this.Get(x), this.Get(y));
			if (num != 0)
			{
				return num;
			}
			return DelegateComparer<T>.CompareNull(this.Get2(x), this.Get2(y));
		}
		/// <summary>
		/// Nulls sort before any non-null value, and two nulls count as equal. Non-null keys use
		/// CompareTo, so both keys must be comparable with each other.
		/// </summary>
		private static int CompareNull(IComparable a, IComparable b)
		{
			if (a == null)
			{
				if (b != null)
				{
					return -1;
				}
				return 0;
			}
			else
			{
				if (b == null)
				{
					return 1;
				}
				return a.CompareTo(b);
			}
		}
	}
}
