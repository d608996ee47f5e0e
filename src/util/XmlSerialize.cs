using System;
using System.IO;
using System.Xml.Serialization;
using NntpApp.nntp;

namespace NntpApp.util
{
	/// <summary>
	/// Reads objects that XmlSerializer wrote.
	/// </summary>
	public static class XmlSerialize
	{
		/// <summary>
		/// Null when the file can't be read as type.
		/// </summary>
		public static object Load(string path, Type type)
		{
			try
			{
				using (FileStream fs = File.OpenRead(path))
					return new XmlSerializer(type).Deserialize(fs);
			}
			catch (Exception e)
			{
				AppLog.Log(path, e);
				return null;
			}
		}
	}
}
