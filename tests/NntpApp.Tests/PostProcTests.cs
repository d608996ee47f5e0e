/*
 * Checks post-processing of downloads: PAR2 and PAR1 repair through ParRepair, SFV checks through
 * VerifyManager, RAR listing and extraction through Unrar with UnRarPassword, the extract and
 * progress forms, and joining split files through JoinFilesForm. Each test works in a fresh temp
 * folder from Folder(), and input sets are either made there with the par2 program or copied from
 * the data folder beside this source file. Watch keeps the last status a repair reported, so each
 * assertion sees the state after the preceding call. Extract repeats the steps the progress form
 * takes, so the password handling is checked as the program uses it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.nntp.rar;
using NntpApp.nntp.server;
using NntpApp.nntp.verify;
using NntpApp.par;
using NntpApp.util;
using Xunit;

/// <summary>
/// PAR2/PAR1/SFV verify and repair, RAR extraction with passwords, joining split files. PAR2 sets
/// are made here with Debian's par2; the RAR and PAR1 sets are kept under data/.
/// </summary>
[Collection("global")]
public class PostProcTests
{
	/// <summary>
	/// CallerFilePath fills in the path of this source file at compile time, so data files are
	/// found beside the sources and not in the build output.
	/// </summary>
	static string Data(string name, [CallerFilePath] string src = "")
	{
		return Path.Combine(Path.GetDirectoryName(src), "data", name);
	}

	static string Folder()
	{
		// A new GUID in 32-digit form per call gives every test a folder of its own.
		string dir = Path.Combine(Path.GetTempPath(), "zalrador-pp-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>
	/// A fixed seed makes the same bytes on every run, so a failure can be repeated.
	/// </summary>
	static byte[] RandomBytes(int length, int seed)
	{
		byte[] b = new byte[length];
		new Random(seed).NextBytes(b);
		return b;
	}

	static void Par2(string folder, string args)
	{
		// The working folder lets par2 take the plain file names in args; a nonzero exit fails the
		// test at once.
		Process p = Process.Start(new ProcessStartInfo("par2", args) { WorkingDirectory = folder, UseShellExecute = false });
		p.WaitForExit();
		Assert.Equal(0, p.ExitCode);
	}

	/// <summary>
	/// The last status the repair reported, and its files.
	/// </summary>
	class Watch
	{
		/// <summary>
		/// Each StatusChanged overwrites these fields, so only the last report is kept.
		/// </summary>
		public RepairStatus Status;
		public long Needed;
		public List<FileDescription> Files;
		public Watch(ParRepair repair)
		{
			repair.StatusChanged += (status, needed, files, recovery) => { Status = status; Needed = needed; Files = files; };
		}
		/// <summary>
		/// Single throws if the name is missing or listed twice, which fails the test.
		/// </summary>
		public FileDescription this[string name] { get { return Files.Single(f => f.FileName == name); } }
	}

	[Fact]
	public void Par2SetFindsDamagedAndMissingFilesAndRepairsThem()
	{
		// A Linux platform is set only when no earlier test has set one.
		if (PlatformSpecific.Instance == null)
			PlatformSpecific.Instance = new PlatformSpecificLinux();
		string dir = Folder();
		Dictionary<string, byte[]> data = new Dictionary<string, byte[]> {
			{ "a.bin", RandomBytes(20000, 1) }, { "b.bin", RandomBytes(15000, 2) }, { "c.bin", RandomBytes(9000, 3) } };
		foreach (var f in data)
			File.WriteAllBytes(Path.Combine(dir, f.Key), f.Value);
		// Slices of 4096 bytes and four recovery blocks: a.bin takes 5 slices, b.bin 4 and c.bin
		// 3.
		Par2(dir, "create -q -q -s4096 -c4 set.par2 a.bin b.bin c.bin");
		// b.bin loses ten bytes in its first slice, so the slices after it are found shifted
		File.WriteAllBytes(Path.Combine(dir, "b.bin"), data["b.bin"].Take(100).Concat(data["b.bin"].Skip(110)).ToArray());
		// Missing c.bin needs its 3 slices and b.bin its one damaged first slice, 4 in all, hence
		// the 4 × 4096 expected below.
		File.Delete(Path.Combine(dir, "c.bin"));

		// the recovery volumes come in later, as downloads
		string[] volumes = Directory.GetFiles(dir, "set.vol*.par2");
		// Moving the volumes away leaves only the index file, so the first scan has no recovery
		// blocks and reports MissingFiles.
		string later = Folder();
		foreach (string v in volumes)
			File.Move(v, Path.Combine(later, Path.GetFileName(v)));

		ParRepair repair = new Par2Repair(Path.Combine(dir, "set.par2"));
		Watch watch = new Watch(repair);
		repair.InitialScan();
		Assert.Equal(RepairStatus.MissingFiles, watch.Status);
		Assert.Equal(4 * 4096, watch.Needed);
		foreach (string v in volumes)
			File.Move(Path.Combine(later, Path.GetFileName(v)), v);
		// With the four recovery blocks now found, they cover the four missing slices, so repair
		// becomes possible.
		repair.ScanNewFiles(volumes.ToList(), false);
		Assert.Equal(RepairStatus.RepairNeeded, watch.Status);
		Assert.Equal(FileStatus.Complete, watch["a.bin"].Status);
		Assert.Equal(FileStatus.Incomplete, watch["b.bin"].Status);
		// b.bin's last three slices are still found, even though the lost bytes shift them by ten.
		Assert.Equal(3, watch["b.bin"].NumFoundSlices);
		Assert.Equal(FileStatus.Missing, watch["c.bin"].Status);

		repair.Repair();
		Assert.Equal(RepairStatus.Repaired, watch.Status);
		foreach (var f in data)
			Assert.Equal(f.Value, File.ReadAllBytes(Path.Combine(dir, f.Key)));
	}

	[Fact]
	public void SfvFileListsAndChecksItsFiles()
	{
		string dir = Folder();
		// The CRC-32 of "123456789" is CBF43926, so check.txt matches; 00000000 is not the CRC of
		// "abc", so other.txt fails.
		File.WriteAllText(Path.Combine(dir, "check.txt"), "123456789");
		File.WriteAllText(Path.Combine(dir, "other.txt"), "abc");
		string sfv = Path.Combine(dir, "set.sfv");
		File.WriteAllText(sfv, "; comment\r\ncheck.txt CBF43926\r\nother.txt 00000000\r\nmissing.txt 12345678\r\n");

		Assert.True(VerifyUtil.IsVerifyFile(sfv));
		List<VerifyFileInfo> infos = VerifyManager.ListFiles(sfv);
		// The comment line is not listed, and the files keep the order of the SFV file.
		Assert.Equal(new[] { "check.txt", "other.txt", "missing.txt" }, infos.Select(i => i.Filename));
		Assert.Equal(new[] { VerifyStatus.OK, VerifyStatus.Error, VerifyStatus.NotFound },
			infos.Select(i => VerifyManager.Verify(i, Path.Combine(dir, i.Filename))).ToArray());
	}

	/// <summary>
	/// As UnRarProgressForm.UnRar drives it.
	/// </summary>
	static void Extract(string rar, string dest, UnRarPassword pwd, ExtractionProgressHandler progress)
	{
		Unrar unrar = new Unrar();
		unrar.ExtractionProgress += progress;
		// The password handler is hooked up before Open, so a password request during the run
		// reaches it.
		pwd.AddHandler(unrar);
		unrar.Open(rar, Unrar.OpenMode.Extract);
		try
		{
			unrar.DestinationPath = dest;
			// ReadHeader moves to the next file and returns false after the last; Extract writes
			// the current one.
			while (unrar.ReadHeader())
				unrar.Extract();
		}
		finally
		{
			// Close runs even when extraction throws, so the archive is not left open.
			unrar.Close();
		}
		// Only reached when the loop did not throw.
		pwd.OnUncompressSuccess();
	}

	[Fact]
	public void TwoVolumeRarIsListedAndExtracted()
	{
		string dir = Folder();
		foreach (string f in new[] { "set.part1.rar", "set.part2.rar" })
			File.Copy(Data("rar/" + f), Path.Combine(dir, f));
		// Given the second volume, the first part is found from it.
		string first = UnRarUtil.FindFirstPart(Path.Combine(dir, "set.part2.rar"));
		Assert.Empty(UnRarUtil.GetMissingParts(first));

		// the listing of UnRarForm.GetFilesInRar
		UnRarPassword pwd = new UnRarPassword(first, true);
		List<string> names = new List<string>();
		Unrar unrar = new Unrar();
		pwd.AddHandler(unrar);
		unrar.Open(first, Unrar.OpenMode.List);
		try
		{
			while (unrar.ReadHeader())
			{
				names.Add(unrar.CurrentFile.FileName + ":" + unrar.CurrentFile.UnpackedSize);
				// In list mode each file's data is skipped, not unpacked.
				unrar.Skip();
			}
		}
		finally
		{
			unrar.Close();
		}
		Assert.Equal(new[] { "a.txt:117", Path.Combine("sub", "b.bin") + ":300" }, names);

		string dest = UnRarUtil.SuggestFolder(first, names.Count);
		double percent = 0;
		Extract(first, dest, pwd, (s, e) => percent = e.PercentComplete);
		Assert.Equal(100, percent);
		// The suggested folder is named after the set without its .partN.rar ending, with a
		// trailing separator.
		Assert.Equal(Path.Combine(dir, "set") + Path.DirectorySeparatorChar, dest);
		Assert.Equal(string.Concat(Enumerable.Repeat("First file of the two-volume test set.\n", 3)), File.ReadAllText(Path.Combine(dest, "a.txt")));
		// Byte i is i × 7 + 3 cut to a byte, e.g. i = 40 gives 283, stored as 27.
		Assert.Equal(Enumerable.Range(0, 300).Select(i => (byte)(i * 7 + 3)), File.ReadAllBytes(Path.Combine(dest, "sub", "b.bin")));

		// UnRarForm's progress window, on a set so small that it is done before the window shows
		bool? finished = null;
		UnRarProgressForm progress = new UnRarProgressForm(first, Path.Combine(dir, "again"), false, pwd);
		progress.Finished += completed => finished = completed;
		// Waits up to 250 × 20 ms = 5 s for the job to finish before the form is shown.
		for (int i = 0; i < 250 && !progress.HasCompleted(); i++)
			Thread.Sleep(20);
		Thread.Sleep(200);
		progress.Show();
		// DoEvents lets the shown form run its handlers and close itself; up to 5 s is allowed.
		for (int i = 0; i < 250 && !progress.IsDisposed; i++)
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
		Assert.True(finished);
		Assert.True(File.Exists(Path.Combine(dir, "again", "a.txt")));

		// without the second volume the file that goes on there fails, after MissingVolume
		File.Delete(Path.Combine(dir, "set.part2.rar"));
		string missing = null;
		unrar = new Unrar();
		// The missing volume's name is recorded as it is asked for.
		unrar.MissingVolume += (s, e) => missing = e.VolumeName;
		unrar.Open(first, Unrar.OpenMode.Extract);
		unrar.DestinationPath = dest;
		// a.txt is in part 1 alone, so only the file that goes on into part 2 can make this throw.
		Assert.ThrowsAny<Exception>(() => { while (unrar.ReadHeader()) unrar.Extract(); });
		unrar.Close();
		Assert.Equal(Path.Combine(dir, "set.part2.rar"), missing);
	}

	class AskUser : AppCommands
	{
		/// <summary>
		/// Answers are given in order; a third question would dequeue from an empty queue and
		/// throw.
		/// </summary>
		Queue<string> answers;
		public int Asked;
		public AskUser(params string[] answers) { this.answers = new Queue<string>(answers); }
		public override string AskRarArchivePassword(out bool allowSubmitPassword)
		{
			Asked++;
			// Not allowing the password to be sent is what the backend query at the end checks.
			allowSubmitPassword = false;
			return answers.Dequeue();
		}
		/// <summary>
		/// The other commands do nothing, so whatever else the code asks for during the test has no
		/// effect.
		/// </summary>
		public override void ShowProviderInfo() { }
		public override void ShowFlatrateInfo() { }
		public override void ShowFlatrateNotAvailable() { }
		public override void ShowDownloadLimitInfo() { }
		public override void ShowFilegroupFiles(string groupName, Filegroup thread, string title, FilegroupView view) { }
		public override void ShowAccountInvalidInfo() { }
		public override void RunUpdateCheck() { }
		public override bool OpenFile(string path, bool inExternalApp, List<string> allFiles, List<Article> articles) { return false; }
		public override void InstallSetup(string setupPath) { }
		public override void OpenNewsgroup(string groupname) { }
		public override void RunSchedulerAction(NntpApp.nntp.scheduler.SchedulerAction action) { }
		public override void UpdateGUI() { }
		public override void ShowConfigForm(NntpApp.nntp.config.ConfigTarget target) { }
	}

	[Fact]
	public void PasswordedRarAsksForItsPasswordAndKeepsIt()
	{
		// The backend must be up because UnRarPassword asks it for a known password.
		Assert.NotNull(SupportBackend.Server);
		string dir = Folder();
		string rar = Path.Combine(dir, "secret.rar");
		File.Copy(Data("rar/secret.rar"), rar);
		string secret = Path.Combine(dir, "secret.txt");
		AppCommands old = AppCommands.Instance;
		// "wrong" fails and the second answer fits, so exactly two questions are expected.
		AskUser user = new AskUser("wrong", "zalra");
		AppCommands.Instance = user;
		try
		{
			// nothing cached, the backend knows none, so the user is asked until one fits
			Extract(rar, dir, new UnRarPassword(rar, true), null);
		}
		finally
		{
			// The real AppCommands comes back even when extraction throws.
			AppCommands.Instance = old;
		}
		Assert.Equal(2, user.Asked);
		Assert.Equal("The password was taken.\n", File.ReadAllText(secret));

		File.Delete(secret);
		// Runs with AskUser no longer installed, yet the same file must come out, so the password
		// found before is reused.
		Extract(rar, dir, new UnRarPassword(rar, false), null);
		Assert.Equal("The password was taken.\n", File.ReadAllText(secret));

		// the user did not agree to send it, so the backend gets it neither then nor from the cache
		string hash = MD5Util.GetMD5String(MD5Util.GetMD5String(File.ReadAllBytes(rar)) + "|" + new FileInfo(rar).Length);
		using (RpcClient rpc = new RpcClient())
			Assert.Empty(rpc.QueryRarPassword(hash));
	}

	[Fact]
	public void SplitFilesAreJoinedIntoTheOriginal()
	{
		string dir = Folder();
		byte[] data = RandomBytes(250000, 4);
		// 250000 bytes in 100000-byte chunks make .001 and .002 of 100000 bytes and .003 of the
		// last 50000.
		for (int i = 0; i < 3; i++)
			File.WriteAllBytes(Path.Combine(dir, "movie.avi.00" + (i + 1)), data.Skip(i * 100000).Take(100000).ToArray());
		// a split file of another set whose name begins alike
		File.WriteAllBytes(Path.Combine(dir, "movie.avix.004"), new byte[10]);
		string first = Path.Combine(dir, "movie.avi.001");
		// what makes AppCommandsWindows.OpenArchive join instead of unpacking
		Assert.True(JoinFileUtil.IsSplitFile(first) && !UnRarUtil.FileHasRarHeader(first));

		JoinFilesForm form = new JoinFilesForm(first);
		// Clicking the accept button starts the join; the loop allows up to 500 × 20 ms = 10 s for
		// the form to close.
		form.AcceptButton.PerformClick();
		for (int i = 0; i < 500 && !form.IsDisposed; i++)
		{
			Application.DoEvents();
			Thread.Sleep(20);
		}
		Assert.True(form.IsDisposed);
		Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "movie.avi")));
	}

	[Fact]
	public void ExtractFormAnswersABlankFolderWithThePathErrorAndStays()
	{
		string first = Path.Combine(Folder(), "set.part1.rar");
		File.Copy(Data("rar/set.part1.rar"), first);
		string error = null;
		using (UnRarExtractForm form = new UnRarExtractForm(first, 2))
		using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
		{
			// closes the error box, then the form, as a user would
			timer.Tick += delegate {
				// The box is found by its type name, and its text is read from the non-public
				// field msgbox_text by reflection.
				Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
				if (box == null)
				{
					// With no box left open, the error was shown and closed, so the form is closed
					// as a user would.
					form.Close();
					return;
				}
				error = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
				box.Close();
			};
			form.Shown += delegate {
				form.Controls["textFolder"].Text = " ";
				// The timer is started before the click, because the modal error box blocks
				// PerformClick until closed while the timer still ticks.
				timer.Start();
				form.AcceptButton.PerformClick();
			};
			// Cancel shows that the form stayed open after the error and was only closed by the
			// timer.
			Assert.Equal(DialogResult.Cancel, form.ShowDialog());
		}
		Assert.EndsWith("\nPath is empty", error);
	}

	[Fact]
	public async Task Par1SetIsRepairedAndAZeroLengthPar2PacketEndsTheScan()
	{
		string dir = Folder();
		foreach (string f in Directory.GetFiles(Data("par")))
			File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
		byte[] two = File.ReadAllBytes(Path.Combine(dir, "two.txt"));
		byte[] three = File.ReadAllBytes(Path.Combine(dir, "three.dat"));
		File.Delete(Path.Combine(dir, "two.txt"));
		// two.txt is deleted and three.dat renamed, so the scan must report one file Missing and
		// one Renamed.
		File.Move(Path.Combine(dir, "three.dat"), Path.Combine(dir, "renamed.dat"));

		ParRepair repair = new Par1Repair(Path.Combine(dir, "set.par"));
		Watch watch = new Watch(repair);
		repair.InitialScan();
		Assert.Equal(RepairStatus.RepairNeeded, watch.Status);
		Assert.Equal(FileStatus.Missing, watch["two.txt"].Status);
		Assert.Equal(FileStatus.Renamed, watch["three.dat"].Status);
		repair.Repair();
		Assert.Equal(RepairStatus.Repaired, watch.Status);
		Assert.Equal(two, File.ReadAllBytes(Path.Combine(dir, "two.txt")));
		// The renamed file is restored under its listed name.
		Assert.Equal(three, File.ReadAllBytes(Path.Combine(dir, "three.dat")));

		// a packet header with length 0 after the packets of a real PAR2 file
		Par2(dir, "create -q -q -n1 -c1 z.par2 one.bin");
		string par2 = Path.Combine(dir, "z.par2");
		// "PAR2\0PKT" and 56 zero bytes make a 64-byte packet header whose length field is 0.
		File.WriteAllBytes(par2, File.ReadAllBytes(par2).Concat(Encoding.ASCII.GetBytes("PAR2\0PKT")).Concat(new byte[56]).ToArray());
		// Both readers run as tasks so a scan that never ends shows as a timeout, not a hung test.
		Task<int> files = Task.Run(() => VerifyManager.ListFiles(par2).Count);
		Task<MD5Hash> setID = Task.Run(() => { using (Stream s = File.OpenRead(par2)) return new Par2Reader(s).ReadPackets().Last().RecoverySetID; });
		Task both = Task.WhenAll(files, setID);
		// Same holds only if both readers finished before the 10-second delay.
		Assert.Same(both, await Task.WhenAny(both, Task.Delay(10000)));
		Assert.Equal(1, await files);
		// The last packet read must be a real one, carrying the set's recovery set ID.
		Assert.Equal(Par2Util.GetRecoverySetID(par2), await setID);
	}
}
