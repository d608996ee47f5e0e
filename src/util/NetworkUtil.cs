/*
 * Returns the local machine's address, cached for a minute. The first call, and any call after the
 * interval has passed, resolves the host name and keeps the first address found. A null result
 * from a failed lookup is cached in the same way.
 */
using System;
using System.Net;
using NntpApp.nntp;

namespace NntpApp.util
{
	public class NetworkUtil
	{
		private static bool isIPAddress = false;
		private static string ipAddress = null;

		private static EachInterval checkIPAddress = new EachInterval(new TimeSpan(0, 1, 0));

		/**
		 * @return local IP address, must not be called too often
		 */
		public static string GetIPAddress()
		{
			if (checkIPAddress.Check() || !isIPAddress)
			{
				ipAddress = _GetIPAddress();
				isIPAddress = true;
			}
			return ipAddress;
		}

		private static string _GetIPAddress()
		{
			try
			{
				IPHostEntry host;
				// Null is returned when the host has no address or the lookup throws; the
				// exception is logged.
				host = Dns.GetHostEntry(Dns.GetHostName());
				if (host == null)
				{
					return null;
				}

				if (host.AddressList.Length == 0)
				{
					return null;
				}
				return host.AddressList[0].ToString();
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
			return null;
		}
	}
} // ns
