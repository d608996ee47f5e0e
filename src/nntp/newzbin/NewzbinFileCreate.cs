/*
 * Writes NFile records as an NZB document that NewzbinFile.Load can read back. It writes a doctype
 * and an "nzb" root, and for each file a "file" element with poster, date and subject attributes
 * plus "groups" and "segments" children, all in NewzbinFile.Namespace. Size is not written,
 * because Load recomputes it from the segment bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace NntpApp.nntp.newzbin {
	/// <summary>
	/// Writes an NZB file (the format NewzbinFile reads).
	/// </summary>
	public class NewzbinFileCreate {
		public void Export(List<NewzbinFile.NFile> files, string path) {
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// UTF-8 without a byte order mark.
			settings.Encoding = new UTF8Encoding(false);
			using(XmlWriter w = XmlWriter.Create(path, settings)) {
				w.WriteStartDocument();
				w.WriteDocType("nzb", "-//newzBin//DTD NZB 1.0//EN", "http://www.newzbin.com/DTD/nzb/nzb-1.0.dtd", null);
				w.WriteStartElement("nzb", NewzbinFile.Namespace);
				foreach(NewzbinFile.NFile file in files) {
					w.WriteStartElement("file", NewzbinFile.Namespace);
					w.WriteAttributeString("poster", file.Poster ?? "");
					// The date goes back to Unix seconds in UTC; any date before 1970 is written
					// as 0.
					long date = (long)(file.Date.ToUniversalTime() - NewzbinFile.UnixEpoch).TotalSeconds;
					w.WriteAttributeString("date", Math.Max(0, date).ToString());
					w.WriteAttributeString("subject", file.Subject ?? "");
					w.WriteStartElement("groups", NewzbinFile.Namespace);
					foreach(string group in file.Groups) {
						w.WriteElementString("group", NewzbinFile.Namespace, group);
					}
					w.WriteEndElement();
					w.WriteStartElement("segments", NewzbinFile.Namespace);
					foreach(NewzbinFile.Segment seg in file.Segments) {
						w.WriteStartElement("segment", NewzbinFile.Namespace);
						w.WriteAttributeString("bytes", seg.Bytes.ToString());
						w.WriteAttributeString("number", seg.Number.ToString());
						// Angle brackets are stripped here as well, so IDs with or without them
						// are written the same way.
						w.WriteString(seg.MessageID.Trim('<', '>'));
						w.WriteEndElement();
					}
					w.WriteEndElement();
					w.WriteEndElement();
				}
				w.WriteEndElement();
			}
		}
	}
}
