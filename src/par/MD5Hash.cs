/*
 * Wraps a 16-byte digest so it can serve as a dictionary key. A 32-bit hash is computed once in
 * the constructor, and Equals compares that hash first, then the length, then every byte. Data is
 * therefore expected to stay unchanged after construction. ToString prints the 32-bit hash in hex,
 * not the full digest.
 */
using System;

namespace NntpApp.par
{
	public class MD5Hash
	{
		public byte[] Data;
		private int hash;

		public MD5Hash(byte[] data)
		{
			this.Data = data;
			this.hash = CalcHash(this.Data);
		}

		public override string ToString()
		{
			return Convert.ToString(GetHashCode(), 16);
		}

		public override int GetHashCode()
		{
			return hash;
		}

		/// <summary>
		/// XORs each byte into one of four byte lanes chosen by index mod 4. For example,
		/// {1,2,3,4,5} gives 0x04030201 ^ 0x05 = 0x04030204.
		/// </summary>
		private int CalcHash(byte[] data)
		{
			int hash = 0;
			for (int i = 0; i < data.Length; i++)
			{
				int shift = (i % 4) * 8;
				hash ^= (data[i] & 0xFF) << shift;
			}
			return hash;
		}

		public override bool Equals(object obj)
		{
			MD5Hash other = (obj as MD5Hash);
			if (other == null || other.GetHashCode() != GetHashCode())
			{
				return false;
			}

			if (this.Data.Length != other.Data.Length)
			{
				return false;
			}

			for (int i = 0; i < this.Data.Length; i++)
			{
				if (this.Data[i] != other.Data[i])
				{
					return false;
				}
			}
			return true;
		}

		public static bool operator ==(MD5Hash a, MD5Hash b)
		{
			return (EqualsNull(a, b));
		}

		public static bool operator !=(MD5Hash a, MD5Hash b)
		{
			return !(EqualsNull(a, b));
		}

		/// <summary>
		/// The parameters are typed object, so the null checks use reference comparison instead of
		/// calling the overloaded operator again.
		/// </summary>
		private static bool EqualsNull(object a, object b)
		{
			if (a == null)
			{
				return b == null;
			}
			else if (b == null)
			{
				return false;
			}
			return a.Equals(b);
		}
	}
} // ns
