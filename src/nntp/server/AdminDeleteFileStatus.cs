/*
 * Keeps a process-wide record of files, file groups and uploaders marked as deleted by an admin.
 * File and group marks are keyed by ID and store the time they were made; they stop counting after
 * DeleteTimeout, while uploader marks never expire. Every lookup returns false unless
 * Program.IsAdmin is set, but the setters record marks regardless. Each collection is locked on
 * itself for every access.
 */
using System;
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp.server
{
	public class AdminDeleteFileStatus
	{
		public static readonly AdminDeleteFileStatus Instance = new AdminDeleteFileStatus();

		private class DeleteEntry
		{
			public DateTime DeleteTime = DateTime.Now;
		}
		
		private Dictionary<long, DeleteEntry> deletedFiles = new Dictionary<long, DeleteEntry>();
		private Dictionary<long, DeleteEntry> deletedFilegroups = new Dictionary<long, DeleteEntry>();
		private Set<string> deletedUploaders = new Set<string>();

		/// <summary>
		/// IsDeleted treats marks older than five hours as not deleted. The entries themselves stay
		/// in the dictionaries.
		/// </summary>
		private TimeSpan DeleteTimeout = TimeSpan.FromHours(5);

		public AdminDeleteFileStatus()
		{
		}

		public bool IsFileDeleted(Article article)
		{
			if (!Program.IsAdmin || !(article is ServerArticle))
				return false;
			
			// An uploader mark hides every ServerArticle by that Author, with no time limit,
			// before the per-file check runs.
			if (IsDeletedUploader(article.Author))
				return true;

			return IsDeleted(this.deletedFiles, ((ServerArticle) article).FileID);
		}

		public bool IsFilegroupDeleted(Filegroup filegroup)
		{
			if (!Program.IsAdmin || filegroup == null || filegroup.FilegroupID <= 0)
				return false;

			return IsDeleted(this.deletedFilegroups, filegroup.FilegroupID);
		}

		public void SetFileDeleted(Article article)
		{
			if (!(article is ServerArticle))
				return;

			SetFileDeleted(((ServerArticle) article).FileID);
		}

		public void SetFileDeleted(long fileID)
		{
			lock (this.deletedFiles)
			{
				// Marking an ID again replaces its entry, which restarts its five-hour window.
				deletedFiles[fileID] = new DeleteEntry();
			}
		}

		public void SetFilegroupDeleted(Filegroup filegroup)
		{
			if (filegroup == null || filegroup.FilegroupID <= 0)
				return;

			lock (this.deletedFilegroups)
			{
				deletedFilegroups[filegroup.FilegroupID] = new DeleteEntry();
			}
		}

		public void SetUploaderDeleted(string uploader)
		{
			lock (this.deletedUploaders)
			{
				deletedUploaders.Add(uploader);
			}
		}

		private bool IsDeleted(Dictionary<long, DeleteEntry> idToEntry, long ID)
		{
			DeleteEntry entry;
			lock (idToEntry)
			{
				if (!idToEntry.TryGetValue(ID, out entry))
					return false;
			}
			// The age check runs outside the lock, using the entry that was read inside it.
			if (DateTime.Now - entry.DeleteTime >= DeleteTimeout)
				return false;

			return true;
		}

		private bool IsDeletedUploader(string author)
		{
			lock (deletedUploaders)
			{
				return deletedUploaders.Contains(author);
			}
		}
	}
}
