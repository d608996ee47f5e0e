using System;
using System.IO;

namespace NntpApp.util
{
	/// <summary>
	/// An object that SerializeUtil writes and reads in a versioned binary file.
	/// </summary>
	public interface SerializeObject
	{
		int SerializeVersion();
		void Serialize(BinaryWriter w);
		void Deserialize(BinaryReader r, int version);
		void SerializeClear();
	}
}
