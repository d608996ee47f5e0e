using System;
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp {
	/// <summary>
	/// Looks at the articles of a filegroup to tell what can be done with it: download its one
	/// file or the list, show its images, read its text posts, and which of these a double-click
	/// does.
	/// </summary>
	public class ThreadAnalyser {
		public enum Action {
			None, DownloadList, Slideshow, Discussion
		}

		public Action SuggestedAction = Action.None;
		public bool DiscussionEnabled;
		public bool DownloadListEnabled;
		public bool DownloadSingleEnabled;
		public bool SlideshowEnabled;
		/// <summary>The file of a filegroup that holds exactly one.</summary>
		public Article DownloadFile;

		public void Analyse(List<Article> articles) {
			List<Article> files = new List<Article>();
			int images = 0;
			int texts = 0;
			if(articles != null) {
				foreach(Article article in articles) {
					if(NntpUtil.IsMaybeTextMessage(article)) {
						texts++;
					}
					else {
						files.Add(article);
						if(NntpUtil.IsMaybeImageMessage(article)) {
							images++;
						}
					}
				}
			}
			DownloadFile = files.Count == 1 ? files[0] : null;
			DownloadSingleEnabled = DownloadFile != null;
			DownloadListEnabled = files.Count >= 2;
			SlideshowEnabled = images > 0;
			DiscussionEnabled = texts > 0;
			if(images > 0 && images * 2 >= files.Count) {
				SuggestedAction = Action.Slideshow;
			}
			else if(DownloadSingleEnabled) {
				SuggestedAction = Action.DownloadList;
			}
			else if(files.Count == 0 && texts > 0) {
				SuggestedAction = Action.Discussion;
			}
			else {
				SuggestedAction = Action.None;
			}
		}
	}
}
