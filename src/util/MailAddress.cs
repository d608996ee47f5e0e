/*
 * Splits a mail header address into an address and a display name. It accepts the forms "Name
 * <address>", "address (Name)" and a bare address. Double quotes enclosing the name are stripped,
 * and \" escapes are unescaped.
 */
using System;

namespace NntpApp.util
{
	public class MailAddress
	{
		public string	EMail;
		public string	Username;

		public MailAddress(string email, string username)
		{
			this.EMail	= email;
			this.Username	= username;
		}

		public static MailAddress	Parse(string strAddress)
		{
			strAddress	= strAddress.Trim();
			if (strAddress.EndsWith(">"))
			{
				int	index	= strAddress.LastIndexOf('<');
				if (index != -1)
				{
					// The length Length-index-2 drops the closing '>' after skipping the '<'. For
					// "A <b>", index is 2, which gives Substring(3, 1) = "b".
					string	email	= strAddress.Substring(index+1, strAddress.Length-index-2).Trim();
					string	name	= strAddress.Substring(0, index).Trim();
					name = removeQuotes(name);
					if (name.Length == 0)
						name = null;
					return new MailAddress(email, name);
				}
			}
			else if (strAddress.EndsWith(")"))
			{
				int	index	= strAddress.IndexOf('(');
				if (index != -1)
				{
					string	email	= strAddress.Substring(0, index).Trim();
					string	name	= strAddress.Substring(index+1, strAddress.Length-index-2).Trim();
					name = removeQuotes(name);
					if (name.Length == 0)
						name = null;
					return new MailAddress(email, name);
				}
			}

			// Input that ends in neither bracket, or lacks the opening one, is kept whole as the
			// address.
			return new MailAddress(strAddress, null);
		}

		private static string	removeQuotes(string str)
		{
			if (str.StartsWith("\"") && str.EndsWith("\""))
				str	= str.Substring(1, str.Length-2);
			str	= str.Replace("\\\"", "\"");
			return str;
		}


		/// <summary>
		/// Falls back to the address when no name was parsed.
		/// </summary>
		public string	DisplayName
		{
			get
			{
				if (Username != null && Username.Length > 0)
					return Username;
				return EMail;
			}
		}

		public string Normalized
		{
			get
			{
				if (Username != null && Username.Length > 0)
					return Username + " <" + EMail + ">";
				return EMail;
			}
		}
		
		
	}
}
