using System;
using System.IO;
using System.Reflection;

namespace NntpApp.util
{
	/// <summary>
	/// Reads embedded data files by their logical name (their path below a part's res/ folder, e.g.
	/// "tpl/index.tpl"), from the program and then from the other loaded assemblies.
	/// </summary>
	public class ResourceData
	{
		public static readonly ResourceData Instance = new ResourceData();

		private ResourceData()
		{
		}

		/// <summary>
		/// Null when there is no such file.
		/// </summary>
		public byte[] GetData(string name)
		{
			if (name == null)
				return null;
			byte[] data = Read(typeof(ResourceData).Assembly, name);
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (data != null)
					break;
				if (a != typeof(ResourceData).Assembly && !a.IsDynamic)
					data = Read(a, name);
			}
			return data;
		}

		/// <summary>
		/// "theme/name" first, then name.
		/// </summary>
		public byte[] GetData(string name, string theme)
		{
			return GetData(theme + "/" + name) ?? GetData(name);
		}

		private static byte[] Read(Assembly a, string name)
		{
			using (Stream s = a.GetManifestResourceStream(name))
			{
				if (s == null)
					return null;
				MemoryStream ms = new MemoryStream();
				s.CopyTo(ms);
				return ms.ToArray();
			}
		}
	}
}
