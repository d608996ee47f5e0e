using System.Collections.Generic;
using NntpApp.task;
using NntpApp.util;

namespace NntpApp.web
{
	/// <summary>
	/// The download queue (TaskManager's visible tasks); the toolbar pauses or cancels the
	/// selected ones as the queue panel does.
	/// </summary>
	public class ViewTransferlist : WebPage
	{
		public ViewTransferlist()
		{
			this.SelectedTab = SelectedTabEnum.Transferlist;
			this.ShowProgressInTitle = true;
		}

		public override void Print(WebContext ctx)
		{
			string cmd = ctx.GetParam("cmd");
			if (StringUtil.IsNotEmpty(cmd)) {
				List<Task> tasks = this.FindTasks(ctx);
				if (cmd == "pause") {
					// All selected are paused unless all of them are paused already.
					bool pause = tasks.Exists(delegate(Task t) { return t.CanBePaused && !t.Paused; });
					foreach (Task task in tasks) {
						if (task.CanBePaused)
							task.Paused = pause;
					}
				}
				if (cmd == "cancel") {
					foreach (Task task in tasks) {
						if (task.CanBeCanceled)
							task.Canceled = true;
					}
				}
				TaskDownloadScheduler.Instance.Notify();
				throw new WebRedirect("/transferlist");
			}

			this.Title = ctx.GetResource("Toolbar", "bTransfer");
			this.Toolbar.AddCmd("toolbar-pause", ctx.GetResource("Transferlist Tab", "bPause"), "pause");
			this.Toolbar.AddCmd("toolbar-cancel", ctx.GetResource("Transferlist Tab", "bCancel"), "cancel");
			ctx.Set("list", new WebTableTasks(TaskManager.Instance.GetVisibleTasks()));
			this.Add(ctx.GetTemplate("transferlist").Get("Main"));
			base.Print(ctx);
		}

		private List<Task> FindTasks(WebContext ctx)
		{
			List<long> IDs = ctx.GetParamLongList("ID");
			return TaskManager.Instance.GetVisibleTasks().FindAll(delegate(Task t) { return IDs.Contains(t.ID); });
		}
	}
}
