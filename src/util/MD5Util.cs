using System.Security.Cryptography;
using System.Text;

namespace NntpApp.util
{
	/// <summary>
	/// MD5 as a lower case hex string; strings are hashed as UTF-8.
	/// </summary>
	public class MD5Util
	{
		private MD5Util()
		{
		}

		public static string GetMD5String(string str)
		{
			return GetMD5String(Encoding.UTF8.GetBytes(str));
		}

		public static string GetMD5String(byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in MD5.Create().ComputeHash(data))
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}
	}
}
