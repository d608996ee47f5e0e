/*
 * Keeps download tasks in two lists, queue for waiting tasks and running for started ones, and
 * changes both only under a lock on the scheduler. One loop thread moves canceled tasks out of the
 * queue, starts as many unpaused tasks as free connections allow, and then waits up to one second.
 * Add, Notify, MoveTasks, Sort, Exit and every finishing task pulse the loop awake. Each started
 * task runs on its own thread through RunTask, which frees its slot and fires the finish events.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.task
{
    /// <summary>
    /// Runs the queued file downloads in queue order, up to Settings.MaxConnections at a time,
    /// each on its own thread. Paused tasks are passed over, nothing starts while downloads are
    /// paused (AppEvents.IsPaused), and canceled tasks leave the queue. The order is changed by
    /// MoveTasks and Sort.
    /// </summary>
    public class TaskDownloadScheduler
    {
        public static readonly TaskDownloadScheduler Instance = new TaskDownloadScheduler();

        private List<TaskDownload> queue = new List<TaskDownload>();
        private List<TaskDownload> running = new List<TaskDownload>();
        /// <summary>
        /// True while the loop thread exists. Loop clears it when it sees stop, so a later Init can
        /// start a new loop.
        /// </summary>
        private bool started;
        private bool stop;

        private TaskDownloadScheduler()
        {
        }

        public void Init()
        {
            lock (this)
            {
                stop = false;
                // If Exit was called but the loop has not yet seen stop, clearing stop keeps the
                // old loop running and no second loop starts.
                if (!started)
                {
                    started = true;
                    ThreadUtil.StartThread("TaskDownloadScheduler", new ThreadStart(Loop));
                }
            }
        }

        /// <summary>
        /// Stops starting downloads and cancels the running ones.
        /// </summary>
        public void Exit()
        {
            List<TaskDownload> tasks;
            lock (this)
            {
                stop = true;
                // Only running tasks are marked canceled; queued tasks stay in the queue. The
                // flags are set outside the lock, on a copy of the list.
                tasks = new List<TaskDownload>(running);
                Monitor.PulseAll(this);
            }
            foreach (TaskDownload task in tasks)
                task.Canceled = true;
        }

        internal void Add(List<TaskDownload> tasks)
        {
            lock (this)
            {
                queue.AddRange(tasks);
                Monitor.PulseAll(this);
            }
            AppEvents.FireQueueUpdated();
        }

        /// <summary>
        /// Wakes the scheduler after a change of pause, cancel or order.
        /// </summary>
        public void Notify()
        {
            lock (this)
            {
                Monitor.PulseAll(this);
            }
        }

        public bool NoTasksRunning()
        {
            lock (this)
            {
                return queue.Count == 0 && running.Count == 0;
            }
        }

        /// <summary>
        /// Moves the given queued tasks to the front or the end, keeping their order.
        /// </summary>
        public void MoveTasks(List<Task> tasks, bool up)
        {
            // FindAll keeps queue order. For example, queue A, B, C, D with D and B moved up
            // becomes B, D, A, C. Running tasks are not in the queue and do not move.
            Set<Task> set = new Set<Task>(tasks);
            lock (this)
            {
                List<TaskDownload> moved = queue.FindAll(delegate(TaskDownload t) { return set.Contains(t); });
                queue.RemoveAll(delegate(TaskDownload t) { return set.Contains(t); });
                queue.InsertRange(up ? 0 : queue.Count, moved);
                Monitor.PulseAll(this);
            }
            TaskManager.Instance.MoveTasks(tasks, up);
        }

        /// <summary>
        /// Sorts the queue (reversed unless down) and returns its new order.
        /// </summary>
        public List<Task> Sort(IComparer<Task> comparer, bool down)
        {
            lock (this)
            {
                queue.Sort(delegate(TaskDownload a, TaskDownload b) { return comparer.Compare(a, b); });
                // With down false the sorted order is reversed, so an ascending comparer yields
                // descending order.
                if (!down)
                    queue.Reverse();
                Monitor.PulseAll(this);
                return new List<Task>(queue);
            }
        }

        public List<Task> FindAllTasksByMessageIDs(Set<string> messageIDs)
        {
            List<Task> result = new List<Task>();
            lock (this)
            {
                // Both lists are searched, so tasks that are already running are found too.
                foreach (TaskDownload task in queue)
                    if (messageIDs.Contains(task.GetArticle().MessageID))
                        result.Add(task);
                foreach (TaskDownload task in running)
                    if (messageIDs.Contains(task.GetArticle().MessageID))
                        result.Add(task);
            }
            return result;
        }

        private void Loop()
        {
            while (true)
            {
                List<TaskDownload> start = new List<TaskDownload>();
                List<TaskDownload> canceled;
                lock (this)
                {
                    if (stop)
                    {
                        started = false;
                        return;
                    }
                    // Canceled tasks are taken out while the lock is held, but they are finished
                    // outside it, below.
                    canceled = queue.FindAll(delegate(TaskDownload t) { return t.Canceled; });
                    queue.RemoveAll(delegate(TaskDownload t) { return t.Canceled; });
                    if (!AppEvents.IsPaused)
                    {
                        foreach (TaskDownload task in queue)
                        {
                            // The limit counts running tasks plus those picked in this pass, and
                            // Math.Max keeps at least one slot. With a limit of 3 and 2 running,
                            // only the first unpaused queued task starts. A MaxConnections of 0
                            // still allows one download.
                            if (running.Count + start.Count >= Math.Max(1, Settings.MaxConnections))
                                break;
                            // A paused task is passed over without blocking the tasks behind it.
                            if (!task.Paused)
                                start.Add(task);
                        }
                    }
                    queue.RemoveAll(delegate(TaskDownload t) { return start.Contains(t); });
                    running.AddRange(start);
                    // Wait releases the lock and returns on a pulse or after 1000 ms. When
                    // something was started or canceled, the loop goes round again at once.
                    if (start.Count == 0 && canceled.Count == 0)
                        Monitor.Wait(this, 1000);
                }
                foreach (TaskDownload task in canceled)
                {
                    task.CancelQueued();
                    TaskManager.Instance.FireTaskFinished(task);
                }
                foreach (TaskDownload task in start)
                {
                    // Each delegate captures its own copy of the task variable.
                    TaskDownload t = task;
                    t.Status = Task.StatusEnum.Running;
                    ThreadUtil.StartThread("Download", delegate { RunTask(t); });
                }
                if (start.Count > 0 || canceled.Count > 0)
                    AppEvents.FireQueueUpdated();
            }
        }

        private void RunTask(TaskDownload task)
        {
            try
            {
                task.Run();
            }
            finally
            {
                lock (this)
                {
                    // Removing the task and pulsing frees its slot for the loop's next pass.
                    running.Remove(task);
                    Monitor.PulseAll(this);
                }
                TaskManager.Instance.FireTaskFinished(task);
                // Error is set only by a failure in Download that was not a cancel.
                if (task.Error != null)
                    AppEvents.FireFailedDownload(task);
                AppEvents.FireQueueUpdated();
            }
        }
    }
}
