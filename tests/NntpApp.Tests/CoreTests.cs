/*
 * Checks three core pieces: zalrador: links parsed and written back, language resource sections
 * looked up under a chosen language, and SerializeUtil saving and loading a data file with a
 * fallback to its backup. Only the resource test changes the language, so only it runs through
 * SupportCore.InDomain.
 */
using System;
using System.IO;
using NntpApp;
using NntpApp.nntp;
using NntpApp.util;
using Xunit;

/// <summary>
/// The core: zalrador: links, language files, versioned files. What changes static state (the
/// language) runs in its own AppDomain (SupportCore.InDomain).
/// </summary>
public class CoreTests
{
	[Fact]
	public void ZalraDorLinkParsesAndWritesBack()
	{
		// The text is written back exactly as given, so parsing and ToString are checked as a
		// round trip.
		ZalraDorLink link = ZalraDorLink.ParseLink("zalrador:?f=f.2bb.&dl");
		Assert.True(link.IsFileLink && link.StartDownload);
		Assert.Equal(new long[] { 5, 7, 40 }, link.IDs);
		Assert.Equal("zalrador:?f=f.2bb.&dl", link.ToString());

		// Spaces around the link are accepted, and + and %26 in q read as a space and an
		// ampersand; parsing the written form again must give the same text and category, so
		// ToString has to escape them again.
		link = ZalraDorLink.ParseLink(" zalrador:?q=a+b%26c&qt=t&c=MUSIC ");
		Assert.True(link.IsSearchThread);
		Assert.Equal("a b&c", link.SearchText);
		ZalraDorLink back = ZalraDorLink.ParseLink(link.ToString());
		Assert.Equal("a b&c", back.SearchText);
		Assert.Equal("MUSIC", back.SearchCategory);

		// Flags with no value, such as img, set a boolean, and title is URL-decoded, so %20
		// becomes a space.
		link = ZalraDorLink.ParseLink("zalrador:?t=bb.&img&ng=alt.test&title=a%20b");
		Assert.True(link.IsThreadLink && link.Thumbnails);
		Assert.Equal(33, link.ID);
		Assert.Equal("a b", link.Title);

		// Null is expected for another scheme, for an unknown key, and for an f value that holds
		// no IDs it can read.
		Assert.Null(ZalraDorLink.ParseLink("http://example.org/?t=bb."));
		Assert.Null(ZalraDorLink.ParseLink("zalrador:?x=1"));
		Assert.Null(ZalraDorLink.ParseLink("zalrador:?f=!"));
	}

	[Fact]
	public void XResourceReadsSectionsAndReferences()
	{
		// ReadResources sets Settings.Language in its own AppDomain, so the language does not
		// carry over to other tests; its SupportCore.Result comes back here as the array.
		string[] got = (string[])SupportCore.InDomain(ReadResources, null);
		// data/core/res/lang/it.txt, embedded as "lang/it.txt"
		Assert.Equal(new[] { "Titolo", "OK-it", "Ciao", "missing", "title", "ok" }, got);
	}

	static void ReadResources()
	{
		Settings.Language = "it-IT";
		XResource res = new XResource("CoreTest");
		XResource other = XResource.Section("Other");
		// A key with no entry comes back as the key itself, as "missing" shows; the resources
		// built under it-IT keep their Italian texts after the switch.
		Settings.Language = "xx-XX";
		SupportCore.Result(new[] { res.Title, res["ok"], res["hello"], res["missing"], other["title"], new XResource("CoreTest")["ok"] });
	}

	/// <summary>
	/// All of the object's content is one Map, so the test exercises SerializeUtil's map writing
	/// for string, int and DateTime values.
	/// </summary>
	class Data : SerializeObject
	{
		public Map<string, object> Values = new Map<string, object>();
		public int SerializeVersion() { return 3; }
		public void Serialize(BinaryWriter w) { SerializeUtil.WriteMap(w, Values); }
		public void Deserialize(BinaryReader r, int version) { Values = SerializeUtil.ReadMap(r); }
		public void SerializeClear() { Values = new Map<string, object>(); }
	}

	[Fact]
	public void SerializeUtilReadsBackAndFallsBackToBackup()
	{
		// The folder in this path does not exist yet; the save is expected to create it.
		string path = Path.Combine(Path.GetTempPath(), "core-" + Guid.NewGuid().ToString("N"), "data.dat");
		Data data = new Data();
		data.Values["s"] = "text";
		data.Values["i"] = 7;
		data.Values["d"] = new DateTime(2020, 1, 2);
		// The fallback below reads path + ".bak", which this save is expected to leave.
		SerializeUtil.Save(data, path, true);

		Data read = new Data();
		SerializeUtil.Load(read, path, false);
		Assert.Equal("text", read.Values["s"]);
		Assert.Equal(new DateTime(2020, 1, 2), read.Values["d"]);

		// a broken file (no end mark) is read from its .bak copy
		File.WriteAllBytes(path, new byte[] { 3, 0, 0, 0, 1 });
		// A new object each time, so the values can only come from the file read.
		read = new Data();
		SerializeUtil.Load(read, path, false);
		Assert.Equal(7, read.Values["i"]);

		// With no backup and a broken file, Load must leave an empty map even though x was set
		// before, so a failed load keeps no old values.
		File.Delete(path + ".bak");
		read.Values["x"] = 1;
		SerializeUtil.Load(read, path, false);
		Assert.Empty(read.Values);
	}
}
