/*
 * Shows the auto-download task list with toolbar commands that act on the checked tasks. Print
 * first runs ProcessCommands, which for any non-empty cmd performs the matching action and then
 * redirects back to /wizard, so the table is built only on a request without a command. Table rows
 * come from AutoDownloadManager's current tasks. Each command resolves the posted ID values
 * against a fresh task list through FindTasks.
 */
using System;
using System.Collections.Generic;


using NntpApp.nntp;
using NntpApp.nntp.autodl;
using NntpApp.util;
using NntpApp.web;

namespace NntpApp.web
{
	/// <summary>
	/// Summary description for ViewWizard.
	/// </summary>
	public class ViewWizard : WebPage
	{
		public ViewWizard() : base()
		{
			this.SelectedTab = SelectedTabEnum.Wizard;
			this.ShowProgressInTitle = true;
		}

		public override void Print(WebContext ctx)
		{
			// This must come first: commands end by throwing a redirect, so a command request
			// never renders the page.
			this.ProcessCommands(ctx);

			this.Title = ctx.GetResource("Application", "tab_wizard");
			Template t = ctx.GetTemplate("wizard");

			this.InitToolbar(ctx);

			List<DownloadTask> tasks = AutoDownloadManager.Instance.GetTasks();

			ctx.Set("list", this.GetTaskList(ctx, tasks));

			this.Add(t.Get("Main"));
			base.Print(ctx);
		}

		private WebElement GetTaskList(WebContext ctx, List<DownloadTask> tasks)
		{
			WebTable<DownloadTask> table = new WebTable<DownloadTask>(tasks);
			table.AddColumnCheckbox("",
				delegate(DownloadTask task) {
					return task.ID.ToString();
				});
			table.AddColumnImage("", "20px",
				delegate(DownloadTask task) {
					return this.GetIcon(task);
				});
			table.AddColumn(this.GetRes(ctx, "col_name"),
				delegate(DownloadTask task) {
					// The label's for attribute uses the task ID, the same value given by the
					// checkbox column.
					return "<label for=\"" + task.ID + "\">" + HttpUtil.Escape(task.Name) + "</label>";
				});
			table.AddColumn(this.GetRes(ctx, "col_size"),
				delegate(DownloadTask task) {
					long size = task.Size;
					// A zero or negative size leaves the cell blank.
					if (size <= 0) {
						return "";
					}
					return WebNntpUtil.FormatSize(size);
				});
			table.AddColumn(this.GetRes(ctx, "col_found"),
				delegate(DownloadTask task) {
					int percent = task.AvailablePercent;
					// Values above 100 are split, so 130 shows "100% / 30%".
					if (percent > 100) {
						return "100% / " + (percent - 100) + "%";
					}
					return percent + "%";
				});
			table.AddColumn(this.GetRes(ctx, "col_status"),
				delegate(DownloadTask task) {
					string msg;
					XColor color;
					DownloadWizardUtil.GetDownloadTaskStatus(task, out msg, out color);
					// Black status text is escaped plainly; any other color goes through
					// FormatColor.
					if (color != XColor.Black) {
						return WebNntpUtil.FormatColor(msg, color);
					} else {
						return HttpUtil.Escape(msg);
					}
				});
			table.AddColumn(this.GetRes(ctx, "col_complete"),
				delegate(DownloadTask task) {
					int progress = task.Progress;
					// Progress is capped at 100, and negative values such as -1 give an empty
					// cell.
					progress = Math.Min(100, progress);
					if (progress >= 0) {
						return progress + "%";
					}
					return "";
				});
			return table;
		}
		private string GetRes(WebContext ctx, string entry)
		{
			return ctx.GetResource("Download Wizard", entry);
		}

		private void ProcessCommands(WebContext ctx)
		{
			string cmd = ctx.GetParam("cmd");
			// An unknown cmd value performs nothing but still redirects.
			if (!StringUtil.IsEmpty(cmd)) {
				if (cmd == "pause") {
					this.CmdPause(ctx);
				}
				if (cmd == "cancel") {
					this.CmdCancel(ctx);
				}
				if (cmd == "comments") {
					this.CmdComments(ctx);
				}
				if (cmd == "restart") {
					this.CmdRestart(ctx);
				}
				throw new WebRedirect("/wizard");
			}
		}

		private void InitToolbar(WebContext ctx)
		{
			// The last argument of each button is the cmd value matched in ProcessCommands.
			this.Toolbar.AddCmd("toolbar-pause", ctx.GetResource("Download Wizard", "bPause"), "pause");
			this.Toolbar.AddCmd("toolbar-cancel", ctx.GetResource("Download Wizard", "bCancel"), "cancel");
			this.Toolbar.AddCmd("toolbar-comment", ctx.GetResource("Download Wizard", "bComments"), "comments");
			this.Toolbar.AddCmd("toolbar-refresh", ctx.GetResource("Download Wizard", "miRestart"), "restart");
		}

		private string GetIcon(DownloadTask task)
		{
			DownloadState state = task.State;
			// Pause is checked before state, so a paused task shows the pause icon whatever its
			// state; states not listed give null.
			if (task.Pause) {
				return WebImages.PauseSmall;
			}
			if (state == DownloadState.Incomplete) {
				return WebImages.Incomplete;
			}
			if (state == DownloadState.Requested || state == DownloadState.Started || state == DownloadState.Downloading) {
				return WebImages.Requested;
			}
			if (state == DownloadState.Complete) {
				return WebImages.Folder;
			}
			if (state == DownloadState.Searching || state == DownloadState.Error || state == DownloadState.Unknown) {
				return WebImages.SearchSmall;
			}
			return null;
		}

		private void CmdPause(WebContext ctx)
		{
			// Toggle rule: if any selected task is unpaused, the selection is paused; only when
			// all are already paused are they resumed. With nothing selected the loops do nothing.
			bool pause = false;
			List<DownloadTask> tasks = this.FindTasks(ctx);
			foreach (DownloadTask task in tasks) {
				if (!task.Pause) {
					pause = true;
					break;
				}
			}

			foreach (DownloadTask task in tasks) {
				// When pausing, completed tasks are skipped; when resuming, every selected task is
				// unpaused.
				if (((!pause) || (task.State != DownloadState.Complete))) {
					AutoDownloadManager.Instance.PauseTask(task, pause);
				}
			}
		}
		private void CmdCancel(WebContext ctx)
		{
			foreach (DownloadTask task in this.FindTasks(ctx)) {
				AutoDownloadManager.Instance.RemoveTask(task, false);
			}
		}
		private void CmdComments(WebContext ctx)
		{
			foreach (DownloadTask task in this.FindTasks(ctx)) {
				// Redirects to the comments of the first selected task with a thread ID above 0;
				// if none has one, the caller's /wizard redirect follows.
				if (task.KnownThreadID > 0) {
					throw new WebRedirect("/filegroup/" + task.KnownThreadID + "?view=comments");
				}
			}
		}
		private void CmdRestart(WebContext ctx)
		{
			foreach (DownloadTask task in this.FindTasks(ctx)) {
				// Completed tasks are not restarted.
				if (task.State != DownloadState.Complete) {
					AutoDownloadManager.Instance.RestartTask(task);
				}
			}
		}
		private List<DownloadTask> FindTasks(WebContext ctx)
		{
			// Maps IDs to the manager's current tasks. Posted IDs not found are dropped, and the
			// result follows the posted order, so an ID posted twice appears twice.
			Dictionary<long, DownloadTask> map = new Dictionary<long, DownloadTask>();
			foreach (DownloadTask task in AutoDownloadManager.Instance.GetTasks()) {
				map[task.ID] = task;
			}
			List<DownloadTask> ret = new List<DownloadTask>();
			foreach (long ID in ctx.GetParamLongList("ID")) {
				if (map.ContainsKey(ID)) {
					ret.Add(map[ID]);
				}
			}
			return ret;
		}
	}
}
