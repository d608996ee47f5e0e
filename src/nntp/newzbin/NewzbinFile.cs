/*
 * Reads an NZB XML file into a list of NFile records. Load parses the file with DTD processing off
 * and no resolver. For each "file" element under the root it takes poster, subject and date, then
 * looks two levels down, inside the groups and segments wrappers, for group and segment elements.
 * Names are compared by local name, so a namespace prefix makes no difference. Each file's
 * segments are sorted by number, and its Size is the sum of their byte counts.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace NntpApp.nntp.newzbin {
	/// <summary>
	/// An NZB file: the files of a post with their groups and the message IDs of their segments.
	/// </summary>
	public class NewzbinFile {
		public const string Namespace = "http://www.newzbin.com/DTD/2003/nzb";
		public List<NFile> Files = new List<NFile>();

		public class NFile {
			public DateTime Date;
			public List<string> Groups = new List<string>();
			public string Poster;
			public long Size;
			public string Subject;
			public List<Segment> Segments = new List<Segment>();
		}

		public class Segment {
			public int Bytes;
			/// <summary>Without the angle brackets.</summary>
			public string MessageID;
			public int Number;
		}

		public void Load(string path) {
			XmlDocument doc = new XmlDocument();
			// With no resolver, a DTD the document refers to is not fetched.
			doc.XmlResolver = null;
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.DtdProcessing = DtdProcessing.Ignore;
			settings.XmlResolver = null;
			using(XmlReader reader = XmlReader.Create(path, settings)) {
				doc.Load(reader);
			}
			// Each Load replaces the files from any earlier load.
			Files.Clear();
			foreach(XmlNode node in doc.DocumentElement.ChildNodes) {
				if(node.LocalName != "file") {
					continue;
				}
				NFile file = new NFile();
				file.Poster = GetAttribute(node, "poster");
				file.Subject = GetAttribute(node, "subject");
				long date;
				// The date is in Unix seconds; an absent or unparsable value gives 0, which is the
				// epoch itself.
				long.TryParse(GetAttribute(node, "date"), out date);
				file.Date = UnixEpoch.AddSeconds(date).ToLocalTime();
				foreach(XmlNode child in node.ChildNodes) {
					foreach(XmlNode item in child.ChildNodes) {
						if(item.LocalName == "group") {
							file.Groups.Add(item.InnerText.Trim());
						}
						else if(item.LocalName == "segment") {
							Segment seg = new Segment();
							// A segment whose bytes can't be parsed counts as 0 and adds nothing
							// to Size.
							int.TryParse(GetAttribute(item, "bytes"), out seg.Bytes);
							int.TryParse(GetAttribute(item, "number"), out seg.Number);
							seg.MessageID = item.InnerText.Trim().Trim('<', '>');
							file.Size += seg.Bytes;
							file.Segments.Add(seg);
						}
					}
				}
				// Segments are ordered by number, not by their order in the file.
				file.Segments.Sort(delegate(Segment a, Segment b) { return a.Number.CompareTo(b.Number); });
				Files.Add(file);
			}
		}

		private static string GetAttribute(XmlNode node, string name) {
			XmlAttribute attr = node.Attributes[name];
			// An absent attribute gives "", so the TryParse calls fall back to 0.
			return attr == null ? "" : attr.Value;
		}

		public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	}
}
