/*
 * Holds the saved state of one newsgroup: its name, its Filegroup threads, two update times and
 * two message indexes, which are written and read in one fixed binary field order. Serialize
 * always writes FirstMessageIndex last, but Deserialize reads it only when the stored version is
 * above 1. SerializeClear restores the same defaults that the field initializers give.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using NntpApp.util;
using NntpApp.nntp;

namespace NntpApp.nntp {
public class GroupSummary : SerializeObject {
	public String GroupName;
	public int SizeOf;
	public List<Filegroup> Threads = new List<Filegroup>();
	public DateTime LastUpdateNew = DateTime.Now;
	public DateTime LastUpdateDeleted = DateTime.Now;
	/// <summary>
	/// -1 marks an index that is not yet known, and SerializeClear resets both indexes to it.
	/// </summary>
	public long CurMessageIndex = -1;
	public long FirstMessageIndex = -1;
	public bool IsNew = true;

	public GroupSummary() {
	}

	public void Deserialize(BinaryReader r, int version) {
		GroupName = r.ReadString();
		LastUpdateNew = SerializeUtil.ReadDate(r);
		LastUpdateDeleted = SerializeUtil.ReadDate(r);
		int ct = r.ReadInt32();
		for (int i = 0; i < ct; i++) {
			// Each Filegroup gets the group name that was just read, so GroupName must come before
			// the threads in the stream.
			Threads.Add(new Filegroup(r, version, GroupName));
		}
		CurMessageIndex = r.ReadInt64();
		IsNew = r.ReadBoolean();
		if (version > 1) {
			FirstMessageIndex = r.ReadInt64();
		}
	}

	public void Serialize(BinaryWriter wr) {
		wr.Write(GroupName);
		SerializeUtil.WriteDate(wr, LastUpdateNew);
		SerializeUtil.WriteDate(wr, LastUpdateDeleted);
		wr.Write(Threads.Count);
		foreach (Filegroup g in Threads) {
			g.Serialize(wr);
		}
		wr.Write(CurMessageIndex);
		wr.Write(IsNew);
		wr.Write(FirstMessageIndex);
	}

	public int SerializeVersion() {
		return 102;
	}

	public void SerializeClear() {
		GroupName = null;
		LastUpdateNew = DateTime.Now;
		LastUpdateDeleted = DateTime.Now;
		Threads.Clear();
		CurMessageIndex = -1;
		FirstMessageIndex = -1;
		IsNew = true;
	}
}
}
