using System;
using System.Collections.Generic;

namespace NntpApp.util
{
	public class XResource
	{
		private Map<String, String> valuesGlobal;
		private Map<String, String> valuesLocal;
		
		public XResource() : this(null)
		{
		}
		
		public XResource(String section)
		{
			//--- Only load if a section is specifed
			if (section != null)
			{
				valuesLocal = XResourceLoader.Instance.Get(section);
			}
			
			// The empty-section key loads the shared global table used as a fallback for every
			// section.
			valuesGlobal = XResourceLoader.Instance.Get("");
			
			// Missing tables are replaced with empty maps so lookups never have to check for null.
			if (valuesLocal == null)
			{
				valuesLocal = new Map<String, String>();
			}
			
			if (valuesGlobal == null)
			{
				valuesGlobal = new Map<String, String>();
			}
		}
		
		//--- Shared resource
		
		/* Attributes */
		public String OK
		{
			get
			{
				return GetString("ok");
			}
		}
		
		public String Cancel
		{
			get
			{
				return GetString("cancel");
			}
		}
		
		public String Title
		{
			get
			{
				return GetString("title");
			}
		}
		
		public String Yes
		{
			get
			{
				return GetString("yes");
			}
		}
		
		public String No
		{
			get
			{
				return GetString("no");
			}
		}
		
		public String Delete
		{
			get
			{
				return GetString("delete");
			}
		}
		
		/* Methods */
		
		/// <summary>
		/// If key not defined, return key string
		/// </summary>
		public String GetString(String key)
		{
			return _Get(key, key);
		}
		
		/// <summary>
		/// Return null if key not defined
		/// </summary>
		public String GetStringNull(String key)
		{
			return _Get(key, null);
		}
		
		/// <summary>
		/// Return def if key not defined
		/// </summary>
		public int GetInt(String key, int def)
		{
			return StringUtil.ToInt(_Get(key, null), def);
		}
		
		/// <summary>
		/// If key not defined, return key string
		/// </summary>
		public String Get(String key)
		{
			return _Get(key, key);
		}
		
		/// <summary>
		/// Return def if key not defined
		/// </summary>
		public String Get(String key, String def)
		{
			return _Get(key, def);
		}
		
		/// <summary>
		/// Return true if key is defined in resource file
		/// </summary>
		public bool Contains(String key)
		{
			return (_Get(key, null) != null);
		}
		
		/// <summary>
		/// If key not defined, return key string
		/// </summary>
		public String GetStringFormat(String key, Object p1)
		{
			// The key itself is used as the format string when missing, so a key containing braces
			// can make String.Format throw.
			return String.Format(GetString(key), p1);
		}
		
		/// <summary>
		/// If key not defined, return key string
		/// </summary>
		public String GetStringFormat(String key, Object p1, Object p2)
		{
			return String.Format(GetString(key), p1, p2);
		}
		
		/// <summary>
		/// If key not defined, return key string
		/// </summary>
		public String GetStringFormat(String key, Object p1, Object p2, Object p3)
		{
			return String.Format(GetString(key), p1, p2, p3);
		}
		
		/// <summary>
		/// Replace all {appname} tags in text with the appname of the partner
		/// </summary>
		public String TranslateAppName(String str)
		{
			return TranslateAppName(str, false);
		}
		
		public String TranslateAppName(String str, bool removeName)
		{
			return nntp.server.Partner.Instance.TranslateAppName(str, removeName);
		}
		
		/// <summary>
		///     Indexer that calls Get(string).</summary>
		public String this[String key]
		{
			get { return Get(key); }
		}
		
		/// <summary>
		///     Indexer that formats the value of Get(string) with a single
		///     argument.</summary>
		public String this[String key, Object param0]
		{
			get { return String.Format(Get(key), param0); }
		}
		
		/// <summary>
		///     Indexer that formats the value of Get(string) with
		///     two arguments.</summary>
		public String this[String key, Object param0, Object param1]
		{
			get { return String.Format(Get(key), param0, param1); }
		}
		
		/// <summary>
		///     Indexer that formats the value of Get(string)
		///     with three arguments.</summary>
		public String this[String key, Object param0, Object param1, Object param2]
		{
			get { return String.Format(Get(key), param0, param1, param2); }
		}
		
		/// <summary>
		/// Shared instances
		/// </summary>
		private static Dictionary<String, XResource> Instances = new Dictionary<String, XResource>();
		
		/// <summary>
		/// Create a shared instance of an XResource
		/// </summary>
		/// <param name="section">Section</param>
		public static XResource Section(String section)
		{
			// Instances are cached per section for the process lifetime; a null section throws in
			// TryGetValue.
			XResource inst;
			
			lock (Instances)
			{
				if (Instances.TryGetValue(section, out inst) == false)
				{
					// Create new section
					Instances[section] = 
						inst = new XResource(section);
				}
			}
			
			return inst;
		}
		
		/// <summary>
		/// Get a resource value
		/// </summary>
		/// <param name="key">Key</param>
		/// <param name="def">If key not found, return this</param>
		private String _Get(String key, String def)
		{
			String val;
			
			// Section-specific values win over global ones; this relies on the Map indexer
			// returning null for missing keys.
			val = valuesLocal[key];
			if (val != null) return val;
			
			val = valuesGlobal[key];
			if (val != null) return val;
			
			return def;
		}
		
	}
}
