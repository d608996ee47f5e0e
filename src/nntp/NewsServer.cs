/*
 * Describes one news server account and builds the NntpProtocol.Config used to connect to it.
 * GetConfig takes its host from SelectAddress; with several addresses the choice is made once by
 * PingAddresses and cached in chosenAddress under syncPing. PingAddresses prefers an address whose
 * time-zone range covers the local standard UTC offset, then the fastest non-SSL ping, then the
 * first SSL entry, then the first entry. Login values come from AppConfig and PlatformSpecific,
 * shaped by the server's prefix, postfix and LoginAvi setting.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace NntpApp.nntp
{
	public class NewsServer
	{
		public long ID;
		public string Name = null;
		public bool LimitError = false;
		public bool AccountTest = false;
		public bool LoginAvi = false;
		public string LoginPrefix;
		public string LoginPostfix;

		public List<Address> Addresses = new List<Address>();
		public bool SelectGroup = false;
		public bool Flatrate = false;
		public bool ClientHeaders = false;
		public bool ClientPosting = false;
		public bool ClientStreaming = false;
		public bool UploadServer = false;

		public int Weight = 0;
		public int WeightSpeed = 0;

		private Address chosenAddress = null;

		public string ConnectionID = "";

		public int[] DistIndex = new int[64];

		private object syncPing = new object();

		public NewsServer()
		{
		}

		public bool NormalServer {
			get {
				return !Flatrate && !UploadServer;
			}
		}

		public override bool Equals(object obj)
		{ 
			NewsServer o = (NewsServer)obj;
			return o.ID == ID;
		}

		public override int GetHashCode()
		{
			return (int)ID;
		}

		public override string ToString()
		{
			return Name;
		}

		public NntpProtocol.Config GetConfig()
		{
			NntpProtocol.Config cfg = new NntpProtocol.Config();
			Address adr = SelectAddress();
			cfg.Server = adr.Host;
			cfg.Port = adr.Port;
			cfg.SSL = adr.SSL;
			cfg.SSLName = adr.SSLName;
			cfg.SSLFlags = adr.SSLFlags;
			// Upload servers use the "*" login with an empty password only while no account is
			// configured in AppConfig.
			if(UploadServer && !AppConfig.Instance.IsAccountConfigured())
			{
				cfg.Login = "*";
				cfg.Password = "";
			}
			else
			{
				string login = AppConfig.Instance.GetLogin();
				// Unless LoginAvi is set, a leading "avi" in any letter case is cut before prefix
				// and postfix are added, so "AVI123" with prefix "p" and no postfix becomes
				// "p123".
				if(login != null && !LoginAvi && login.ToLower().StartsWith("avi"))
				{
					login = login.Substring("avi".Length);
				}
				cfg.Login = LoginPrefix + login + LoginPostfix;
				cfg.Password = util.PlatformSpecific.Instance.GetUser();
			}
			cfg.UploadNewsserver = UploadServer;
			return cfg;
		}

		private Address SelectAddress()
		{
			if(Addresses.Count == 0)
			{
				return null;
			}
			if(Addresses.Count == 1)
			{
				return Addresses[0];
			}
			else
			{
				// The lock makes the choice run at most once per server object, even when several
				// connections start together; later calls reuse the cached address.
				lock(syncPing)
				{
					if(chosenAddress == null)
					{
						chosenAddress = PingAddresses();
					}
				}
				return chosenAddress;
			}
	}

		private Address PingAddresses()
		{
			try
			{
				// Rounds to whole hours before range matching, so an offset of +5:30 becomes 6.
				int currentTimeZone = (int)Math.Round(GetCurrentTimeZone().TotalHours);
				foreach(Address adr in Addresses)
				{
					if(adr.MatchesTimeZone(currentTimeZone))
					{
						AppLog.Log("Address " + adr.Host + " matches the current timezone (" + currentTimeZone + ")");
						return adr;
					}
				}
			}
			catch(Exception e)
			{
				AppLog.Log(e);
			}

			Address best = null;
			int bestTime = int.MaxValue;
			foreach(Address adr in Addresses)
			{
				if(!adr.SSL)
				{
					int time = TcpPing.Ping(adr.Host, adr.Port);
					AppLog.Log("Ping " + adr.Host + " -> " + ((time != -1)?(time + " ms"):"failed"));
					// A failed ping counts as int.MaxValue, which loses to any reply but still
					// sets best while best is empty, so best is null after this loop only if no
					// address is non-SSL.
					if(time == -1)
					{
						time = int.MaxValue;
					}
					if(best == null || time < bestTime)
					{
						best = adr;
						bestTime = time;
					}
				}
			}
			if(best == null)
			{
				// if every test failed -> select SSL servers
				foreach(Address adr in Addresses)
				{
					if(adr.SSL)
					{
						best = adr;
						break;
					}
				}
			}

			if(best == null && Addresses.Count >= 1)
			{
				best = Addresses[0];
			}

			return best;
		}

		public void UpdateConnectionID()
		{
			if(Addresses == null || Addresses.Count == 0)
			{
				ConnectionID = ID.ToString();
			}
			else
			{
				Address adr = Addresses[0];
				// Only the first address enters the key, so ID 5 on port 119 without SSL gives
				// "5|host|119|False".
				ConnectionID = ID + "|" + adr.Host + "|" + adr.Port + "|" + adr.SSL;
			}
		}


		private static TimeSpan GetCurrentTimeZone()
		{
			TimeZone tz = TimeZone.CurrentTimeZone;
			// Checks this month and up to eleven earlier ones for a date outside daylight saving
			// time, so the standard offset is returned even in summer.
			for(int i=0; i<12; i++)
			{
				DateTime d = DateTime.Now.AddMonths(-i);
				if(!tz.IsDaylightSavingTime(d))
				{
					return tz.GetUtcOffset(d);
				}
			}
			return tz.GetUtcOffset(DateTime.Now);
		}

		public class Address
		{
			public string Host;
			public int Port;

			public bool SSL;
			public string SSLName;
			public SSLFlagsEnum SSLFlags;

			// time zone-depending server
			public bool IsTimeZone;
			public int TimeZoneStart;
			public int TimeZoneEnd; 

			public Address(string host, int port)
			{
				Host = host;
				Port = port;
			}

			public override string ToString()
			{
				return Host + ":" + Port + (SSL?" (SSL)":"");
			}

			public bool MatchesTimeZone(int timeZone)
			{
				if(!IsTimeZone)
				{
					return false;
				}
				// An end below the start means a wrapping range: Start 10, End -10 matches 12 and
				// -11 but not 0; otherwise both bounds are inclusive.
				if(TimeZoneEnd >= TimeZoneStart)
				{
					return timeZone >= TimeZoneStart && timeZone <= TimeZoneEnd;
				}
				else
				{
					return timeZone >= TimeZoneStart || timeZone <= TimeZoneEnd;
				}
			}
		}
	}
}
