/*
 * Transfer-list table of tasks. Each row has a checkbox keyed by task ID, a state icon, the queue
 * text as a label for that checkbox, then status, size, date and newsgroup. Captions and status
 * words come from the "Transferlist Tab" resources.
 */
using System.Collections.Generic;
using NntpApp.nntp;
using NntpApp.task;
using NntpApp.util;

namespace NntpApp.web
{
    class WebTableTasks: WebTable<Task>
    {
        public WebTableTasks(List<Task> tasks)
            : base(tasks)
        {
        }

        public override void Print(WebContext ctx)
        {
            AddColumnCheckbox("", delegate(Task task) { return task.ID.ToString(); });
            AddColumnImage("", "20px", delegate(Task task)
            {
                // Canceled takes precedence over paused, which takes precedence over the task's
                // own icon.
                return task.Canceled ? WebImages.Delete :
                    (task.Paused ? WebImages.PauseSmall : WebImages.Get(task.GetIcon()));
            });
            AddColumn(GetRes(ctx, "col_queue"), delegate(Task task)
            {
                return "<label for=\"" + task.ID + "\">" + HttpUtil.Escape(task.QueueText) + "</label>";
            });
            AddColumn(GetRes(ctx, "col_status"), delegate(Task task)
            {
                // Status order: paused (the task or the whole app) first, then a non-negative
                // progress as a percentage, then active if started, else waiting. So progress 0
                // shows "0%" even before the task starts.
                if (task.Paused || AppEvents.IsPaused)
                    return GetRes(ctx, "status_paused");
                if (task.Progress >= 0)
                    return task.Progress + "%";
                if (task.DateStarted != System.DateTime.MinValue)
                    return GetRes(ctx, "status_active");
                return GetRes(ctx, "status_wait");
            });
            AddColumn(GetRes(ctx, "col_size"), delegate(Task task)
            {
                long size = task.Size;
                // Zero sizes, and MinValue dates below, render as empty cells.
                return size > 0 ? WebNntpUtil.FormatSize(size) : "";
            });
            AddColumn(GetRes(ctx, "col_date"), delegate(Task task)
            {
                var date = task.Date;
                return date != System.DateTime.MinValue ? WebNntpUtil.FormatDate(date) : "";
            });
            AddColumn(GetRes(ctx, "col_newsgroup"), delegate(Task task)
            {
                return WebNntpUtil.FormatNewsgroup(task.Newsgroup);
            });
            base.Print(ctx);
        }

        private static string GetRes(WebContext ctx, string name)
        {
            return ctx.GetResource("Transferlist Tab", name);
        }
    }
}
