/*
 * Runs the program's features against a news server and the backend: scheduled pause and resume,
 * bookmarks stored and reloaded, auto-download and repair of a par2 set, the watch check, image
 * preloading and thumbnail paging. It then checks the rules under them: time parsing, matching
 * search results to a set, search back-off and series finding. The class is in the "global"
 * collection, so xunit does not run it alongside other classes in that collection; its tests
 * change shared singletons such as SchedulerManager, AppEvents and BookmarkList. Posts carry a
 * SupportBackend.Unique tag so one run's data does not match another's, and WaitFor polls for work
 * done on other threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NntpApp;
using NntpApp.nntp;
using NntpApp.nntp.autodl;
using NntpApp.nntp.bookmark;
using NntpApp.nntp.scheduler;
using NntpApp.nntp.server;
using NntpApp.nntp.thumbnail;
using NntpApp.nntp.watch;
using NntpApp.par;
using Xunit;

/// <summary>
/// Scheduler, bookmarks, auto-download, watch, image viewer list and thumbnails, against inn2 and
/// the backend stand-in; then the rules they rest on.
/// </summary>
[Collection("global")]
public class FeaturesTests
{
	/// <summary>
	/// xunit builds a new instance for each test, so this runs before every test in the class.
	/// </summary>
	public FeaturesTests()
	{
		SupportUsenet.Start();
	}

	/// <summary>
	/// Polls every 200 ms and throws TimeoutException once the given seconds have passed, so a test
	/// that never gets its result fails instead of hanging.
	/// </summary>
	static void WaitFor(Func<bool> condition, int seconds)
	{
		DateTime end = DateTime.Now.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.Now > end)
				throw new TimeoutException();
			Thread.Sleep(200);
		}
	}

	[Fact]
	public void SchedulerActionsDueNowPauseAndThenResumeDownloads()
	{
		// Starts unpaused, so the first pause action is a real change that raises PauseChanged.
		AppEvents.SetPauseDownloads(false);
		// When fewer than ten seconds of the minute are left, it waits into the next minute so
		// that now is still the current minute when the timer runs; at second 55 it sleeps 6 s and
		// lands at second 1.
		if (DateTime.Now.Second > 50)
			Thread.Sleep((61 - DateTime.Now.Second) * 1000);
		int now = DateTime.Now.Hour * 60 + DateTime.Now.Minute;
		List<bool> seen = new List<bool>();
		PauseChangedHandler handler = delegate(bool pause) { lock (seen) seen.Add(pause); };
		AppEvents.PauseChanged += handler;
		try
		{
			// Only the two enabled actions for this minute should fire, pause before resume; the
			// disabled one and the one five minutes on, wrapped at 1440 minutes so 1437 becomes 2,
			// must add nothing.
			SchedulerManager.Instance.SetActions(new List<SchedulerAction> {
				new SchedulerAction { Enabled = true, Action = SchedulerAction.ActionPause, Time = now },
				new SchedulerAction { Enabled = true, Action = SchedulerAction.ActionResume, Time = now },
				new SchedulerAction { Enabled = false, Action = SchedulerAction.ActionPause, Time = now },
				new SchedulerAction { Enabled = true, Action = SchedulerAction.ActionPause, Time = (now + 5) % 1440 } });
			SchedulerTimer.Instance.Init();
			// After two events it waits half a second more, so that an extra event would be caught
			// by the exact comparison.
			WaitFor(() => { lock (seen) return seen.Count >= 2; }, 30);
			Thread.Sleep(500);
			Assert.Equal(new[] { true, false }, seen);
		}
		finally
		{
			// Cleanup runs even on failure, so later tests find no actions and downloads unpaused.
			AppEvents.PauseChanged -= handler;
			SchedulerManager.Instance.SetActions(new List<SchedulerAction>());
			AppEvents.SetPauseDownloads(false);
		}
	}

	[Fact]
	public void BookmarkAddedIsThereWhenTheListIsLoadedAgain()
	{
		string tag = SupportBackend.Unique("bookmark");
		Filegroup fg = new Filegroup { MessageID = "<" + tag + "@features.test>", Title = tag };
		BookmarkList.Instance.AddBookmark(new Bookmark { Link = "zalrador:filegroup/" + tag, Name = tag,
			TargetType = BookmarkType.Filegroup, Filegroup = fg });

		// A new BookmarkList is a separate object from Instance, so the bookmark must come back
		// through what AddBookmark stored; Single also checks that it was stored once.
		Bookmark loaded = new BookmarkList().GetList(BookmarkType.Filegroup).Single(b => b.Name == tag);

		Assert.Equal("zalrador:filegroup/" + tag, loaded.Link);
		Assert.Equal(fg.MessageID, loaded.Filegroup.MessageID);
		Assert.Equal(tag, loaded.Filegroup.Title);
	}

	/// <summary>
	/// Two data files and a recovery volume made with Debian's par2; the index file stays local in
	/// its own folder (as the wizard leaves it), the others are posted unless left out.
	/// </summary>
	static Dictionary<string, byte[]> PostParSet(string tag, string setFolder, params string[] leaveOut)
	{
		// The work folder lies under the config path, and each file is posted as number i+1 of
		// posted.Length under the same tag.
		string work = Path.Combine(Program.CfgPath, "par-" + tag);
		Directory.CreateDirectory(work);
		// Fixed seeds give the same bytes each run, which lets the tests compare the downloaded
		// files with this data.
		Dictionary<string, byte[]> data = new Dictionary<string, byte[]> {
			{ tag + "-a.bin", SupportUsenet.RandomBytes(30000, 11) }, { tag + "-b.bin", SupportUsenet.RandomBytes(20000, 12) } };
		foreach (var file in data)
			File.WriteAllBytes(Path.Combine(work, file.Key), file.Value);
		// par2 uses 4000-byte blocks, 60 % redundancy and one recovery file, enough to rebuild the
		// 20000-byte b file (5 blocks) when it is never posted.
		Process par2 = Process.Start(new ProcessStartInfo("par2", "create -q -q -s4000 -r60 -n1 " + tag + ".par2 " + string.Join(" ", data.Keys))
			{ WorkingDirectory = work, UseShellExecute = false });
		par2.WaitForExit();
		Assert.Equal(0, par2.ExitCode);
		// Everything par2 wrote except the index file, that is, the two data files and the
		// recovery volume, minus what leaveOut names.
		string[] posted = Directory.GetFiles(work).Select(Path.GetFileName).Where(n => n != tag + ".par2" && !leaveOut.Contains(n)).ToArray();
		for (int i = 0; i < posted.Length; i++)
			SupportBackend.PostFile(SupportUsenet.Group, tag, i + 1, posted.Length, posted[i], File.ReadAllBytes(Path.Combine(work, posted[i])), 16000);
		// Only the index goes into setFolder; the download is expected to put the other files
		// there.
		Directory.CreateDirectory(setFolder);
		File.Copy(Path.Combine(work, tag + ".par2"), Path.Combine(setFolder, tag + ".par2"));
		return data;
	}

	static DownloadTask RunAutoDownload(string par)
	{
		AutoDownloadManager.Instance.Init();
		DownloadTask task;
		// Waits up to 180 s for either end state; when the task aborted, the assert message shows
		// its log.
		Assert.True(AutoDownloadManager.Instance.AddTask(par, 0, null, null, false, out task));
		WaitFor(() => task.State == DownloadState.FINISHED || task.State == DownloadState.ABORTED, 180);
		Assert.True(task.State == DownloadState.FINISHED, string.Join("\n", task.LogMessages));
		return task;
	}

	[Fact]
	public void AutoDownloadOfAPostedPar2SetDownloadsVerifiesAndFinishes()
	{
		string tag = SupportBackend.Unique("autodl");
		string setFolder = Path.Combine(SupportUsenet.DownloadFolder, tag + "-set");
		Dictionary<string, byte[]> data = PostParSet(tag, setFolder);

		DownloadTask task = RunAutoDownload(Path.Combine(setFolder, tag + ".par2"));

		foreach (var file in data)
			Assert.Equal(file.Value, File.ReadAllBytes(Path.Combine(setFolder, file.Key)));
		Assert.Equal(100, task.CompletePercent);
		Assert.Equal(setFolder, task.OutFolder);
		// The task's items name only the two data files, not the recovery volume.
		Assert.Equal(data.Keys.OrderBy(n => n), task.FileItems.Select(i => i.Name).OrderBy(n => n));
	}

	[Fact]
	public void AutoDownloadRepairsAFileTheServerLacksFromTheRecoveryVolume()
	{
		string tag = SupportBackend.Unique("autorep");
		string setFolder = Path.Combine(SupportUsenet.DownloadFolder, tag + "-set");
		// b is never posted, so it can only come back through the recovery volume.
		Dictionary<string, byte[]> data = PostParSet(tag, setFolder, tag + "-b.bin");

		DownloadTask task = RunAutoDownload(Path.Combine(setFolder, tag + ".par2"));

		Assert.Equal(data[tag + "-b.bin"], File.ReadAllBytes(Path.Combine(setFolder, tag + "-b.bin")));
		// The figure counts recovery data too, so it reaches 100 although b was never on the
		// server.
		Assert.True(task.AvailablePercent >= 100);
		Assert.Contains(task.LogMessages, m => m.Contains("log_repair"));
	}

	[Fact]
	public void WatchCheckReadsTheNewResultsOfTheBackend()
	{
		// The query is the unique tag, so only the post below can match it.
		string tag = SupportBackend.Unique("watch");
		using (RpcClient rpc = new RpcClient())
			rpc.WatchSetList(new List<Watch> { new Watch { Name = tag, QueryStr = tag, Category = "ALL", Enabled = true,
				MaxResults = 10, ValidUntil = DateTime.Now.AddDays(1) } });
		SupportBackend.PostFile(SupportUsenet.Group, tag, 1, 1, tag + ".jpg", SupportUsenet.RandomBytes(20000, 3), 20000);

		// The hourly check, run now; it marks the results it reads as seen on the backend.
		typeof(WatchCheckThread).GetMethod("CheckNewResults", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(WatchCheckThread.Instance, null);

		using (RpcClient rpc = new RpcClient())
		{
			// With true the tag's result is expected to be gone, since the check marked it seen;
			// with false it is still listed, with a thread title holding the tag.
			Assert.DoesNotContain(rpc.WatchResults(true, false), r => r.Watch.Name == tag);
			Assert.Contains(rpc.WatchResults(false, false), r => r.Watch.Name == tag && r.Thread.Title.Contains(tag));
		}
	}

	/// <summary>
	/// Posts a single-part 20000-byte image and builds the Article by hand in the subject form the
	/// program reads: [1/1], the quoted name, yEnc (1/1).
	/// </summary>
	static Article PostImage(string tag, int seed)
	{
		string name = tag + ".jpg";
		string id = SupportBackend.PostFile(SupportUsenet.Group, tag, 1, 1, name, SupportUsenet.RandomBytes(20000, seed), 20000)[0];
		return new Article { MessageID = id, Subject = tag + " [1/1] - \"" + name + "\" yEnc (1/1)", Newsgroup = SupportUsenet.Group, Size = 20000 };
	}

	[Fact]
	public void ImageViewerListPreloadsTheSelectedImageAndKeepsItWhenANeighbourFails()
	{
		string tag = SupportBackend.Unique("image");
		// The message ID is in the .invalid domain, so no server holds it and its fetch fails.
		Article missing = new Article { MessageID = "<" + tag + "@nowhere.invalid>", Subject = tag + "c [1/1] - \"" + tag + "c.jpg\" yEnc (1/1)",
			Newsgroup = SupportUsenet.Group, Size = 20000 };
		ImageViewerList list = new ImageViewerList();
		List<string> opened = new List<string>();
		// Each image opened adds its path; the test expects exactly one, the first one.
		list.OnOpen += delegate(string path, int idx, int total) { lock (opened) opened.Add(path); };
		Article b = PostImage(tag + "b", 22);
		// a and the missing one are fetched first (two threads), b after the missing one failed.
		list.AddArticles(new List<Article> { PostImage(tag + "a", 21), missing, b });
		list.PreloadingStart();
		try
		{
			// b is fetched only after the missing one failed, so once b has its file the failure
			// has been handled; the half second lets a late OnOpen show up.
			WaitFor(() => b.DownloadFile != null, 60);
			Thread.Sleep(500);
			// The opened file holds a's bytes (seed 21), so the failed neighbour did not change
			// what is shown.
			Assert.Equal(SupportUsenet.RandomBytes(20000, 21), File.ReadAllBytes(opened.Single()));
			Assert.False(list.IsPrevious());
			Assert.True(list.IsNext());
		}
		finally
		{
			// Stops the preloading threads even when an assert failed.
			list.PreloadingCancel();
		}
	}

	/// <summary>
	/// Records each SetupPages call as [curPage, numPages, totalCount] and ignores thumbnails.
	/// </summary>
	class Panel : IThumbnailPanel
	{
		public List<int[]> Pages = new List<int[]>();
		Control control = new Control();
		public void SetupPages(int curPage, int numPages, int totalCount) { Pages.Add(new[] { curPage, numPages, totalCount }); }
		public void AddThumbnails(List<Thumbnail> thumbnails) { }
		public Control GetControl() { return control; }
	}

	[Fact]
	public void ThumbnailSearchWithoutResultsSetsUpNoPagesAndFinishes()
	{
		Panel panel = new Panel();
		bool finished = false;
		// A unique text matches no post, so the search for page 1 finds nothing.
		ThumbnailLoader loader = new ThumbnailSearchLoader(panel, 1, SupportBackend.Unique("nothumbs"));
		// Only a finish that was not canceled counts.
		loader.Finished += delegate(ThumbnailLoader l, bool canceled) { finished = !canceled; };
		WaitFor(() => finished, 30);
		// One call is expected: page 1, no pages and no results.
		Assert.Equal(new[] { 1, 0, 0 }, panel.Pages.Single());
	}

	// ---------------------------------------------------------------- rules

	[Fact]
	public void SchedulerTimesAreHoursAndMinutesOfOneDay()
	{
		// Times are minutes since midnight: 7*60+5 = 425 and 23*60+59 = 1439.
		Assert.Equal(425, SchedulerUtil.ParseTime("7:05"));
		Assert.Equal(1439, SchedulerUtil.ParseTime("23:59"));
		// Rejected with -1: hour 24, minute 60, no colon, a one-digit minute, empty text, a
		// letter, and a three-digit hour.
		foreach (string bad in new[] { "24:00", "12:60", "1205", "12:5", "", "a:00", "123:00" })
			Assert.Equal(-1, SchedulerUtil.ParseTime(bad));
		Assert.Equal("07:05", SchedulerUtil.FormatTime(425));
	}

	[Fact]
	public void SearchResultsLocateEachFileOnceByItsLongestNameAndCollectTheRecoveryVolumes()
	{
		// Two described files of 1000 bytes each, set.bin missing and set.bin.001 complete; every
		// test article is 600 bytes.
		DownloadTask task = new DownloadTask { BaseName = "set" };
		task.ParRepairStatus.FileDescriptions.AddRange(new[] {
			new FileDescription { FileName = "set.bin", FileLength = 1000, Status = FileStatus.Missing },
			new FileDescription { FileName = "set.bin.001", FileLength = 1000, Status = FileStatus.Complete } });
		SearchResultDatabase db = task.SearchDatabase = new SearchResultDatabase(task);
		Func<string, string, Article> article = (id, subject) => new Article { MessageID = id, Subject = subject, Size = 600 };

		// set.bin.001 starts with set.bin; the article goes to the longer name and does not locate
		// set.bin.
		Assert.True(db.ProcessArticle(article("<1>", "x [1/3] - \"set.bin.001\" yEnc (1/1)")));
		Assert.False(db.IsFileLocated(task.ParRepairStatus.FileDescriptions[0]));
		Assert.True(db.ProcessArticle(article("<2>", "x [2/3] - \"set.bin\" yEnc (1/1)")));
		// Once set.bin is located, a repost of it and the same message ID again are both refused.
		Assert.False(db.ProcessArticle(article("<3>", "x repost - \"set.bin\" yEnc (1/1)")));
		Assert.False(db.ProcessArticle(article("<2>", "x [2/3] - \"set.bin\" yEnc (1/1)")));
		// A recovery volume of this set is taken; one with another base name is not.
		Assert.True(db.ProcessArticle(article("<4>", "x [3/3] - \"set.vol00+02.par2\" yEnc (1/1)")));
		Assert.False(db.ProcessArticle(article("<5>", "other - \"other.vol00+02.par2\" yEnc (1/1)")));

		task.UpdateProgress();
		// The figures fit 2000 described bytes: 1000 complete gives 50, and 2000 located plus the
		// 600-byte volume gives 130.
		Assert.Equal(130, task.AvailablePercent);
		Assert.Equal(50, task.CompletePercent);
		// Once the volume is marked requested, its bytes are no longer counted as recovery bytes.
		Assert.True(db.SetRequested(db.GetRecoveryArticles()[0]));
		Assert.Equal(0, db.GetRecoveryBytes());
		// Removing the article that located set.bin makes it unlocated again.
		Assert.True(db.Remove("<2>"));
		Assert.False(db.IsFileLocated(task.ParRepairStatus.FileDescriptions[0]));
	}

	[Fact]
	public void SearchBackOffGrowsToFiveDaysAfterFiftySearches()
	{
		// 55 searches is past fifty, so the next search should be about five days away; the range
		// allows for the time Run takes.
		DownloadTask task = new DownloadTask { BaseName = SupportBackend.Unique("backoff"), NumSearches = 55 };
		task.ParRepairStatus.FileDescriptions.Add(new FileDescription { FileName = task.BaseName + ".bin",
			FileNameOriginal = task.BaseName + ".bin", FileLength = 1000, Status = FileStatus.Missing });

		new DownloadFileSearch(task).Run();

		Assert.Equal(56, task.NumSearches);
		Assert.InRange((task.SearchNextTime - DateTime.Now).TotalDays, 4.9, 5.0);
	}

	[Fact]
	public void SeriesFinderFollowsTheCounterAndNamesTheMissingNumbers()
	{
		// Beach images 01, 02 and 04 of 05 with 02 posted twice, plus a town image and one with no
		// counter.
		List<Article> articles = new[] { "pics 01 of 05 - beach.jpg", "pics 02 of 05 - beach.jpg", "pics 04 of 05 - beach.jpg",
			"pics 02 of 05 - beach.jpg", "pics 01 of 05 - town.jpg", "other 7.jpg" }.Select(s => new Article { Subject = s }).ToList();
		SeriesFinder finder = new SeriesFinder();

		Assert.True(finder.Find(articles, articles[1], false));

		// Only the first copy of 02 is kept and the town image is left out; the missing numbers 03
		// and 05 are named with the same padding and text.
		Assert.Equal(new[] { articles[0], articles[1], articles[2] }, finder.FoundArticles);
		Assert.Equal(new[] { "pics 03 of 05 - beach.jpg", "pics 05 of 05 - beach.jpg" }, finder.MissingInfo);
		// A subject with no "of" counter finds no series.
		Assert.False(new SeriesFinder().Find(articles, articles[5], true));
	}
}
