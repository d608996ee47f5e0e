/*
 * Holds a singleton scheduler whose background thread starts runnable tasks and retires finished
 * ones, plus a separate display-ordered list of tasks. AddTask puts a task in the pending list
 * under the instance lock and pulses the loop. Each pass of the loop collects tasks whose CanRun
 * is true and removes Finished ones, raising TaskFinished. It then releases the lock and marks the
 * collected tasks Running and starts them. The visible list has its own lock and changes only
 * through the Fire methods and MoveTasks, independently of the pending list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.task
{
    public class TaskManager
    {
        /// <summary>
        /// Creating the instance starts the loop thread, so the first reference to TaskManager
        /// begins scheduling.
        /// </summary>
        public static readonly TaskManager Instance = new TaskManager();

        /// <summary>
        /// Pending, running and not-yet-retired tasks, guarded by lock(this), which is also the
        /// monitor for Wait and PulseAll.
        /// </summary>
        private List<Task> tasks = new List<Task>();

        /// <summary>
        /// Display order of tasks, guarded by locking the list itself.
        /// </summary>
        private List<Task> visibleTasks = new List<Task>();

        public delegate void TaskCreatedHandler(Task task);

        public event TaskCreatedHandler TaskCreated;

        public delegate void TaskCreatedListHandler(List<Task> taskList);

        public event TaskCreatedListHandler TaskCreatedList;

        public delegate void TaskErrorHandler(Task task, Exception error);

        public delegate void TaskFinishedHandler(Task task);

        public event TaskFinishedHandler TaskFinished;

        private TaskManager()
        {
            ThreadUtil.StartThread("TaskManager", new ThreadStart(this.ManageTasksLoop));
        }
        
        public void Init()
        {
        }

        public void AddTask(Task task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }
            task.Status = Task.StatusEnum.New;
            lock (this)
            {
                this.tasks.Add(task);
                if (this.TaskCreated != null)
                {
                    // The handler runs while the instance lock is held, so the loop thread is
                    // blocked until it returns.
                    this.TaskCreated(task);
                }
                // Ends the loop's current 500 ms wait so the new task is seen promptly.
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Raises TaskCreated and shows the task, but does not queue it to run; only AddTask does
        /// that.
        /// </summary>
        public void FireTaskCreated(Task task)
        {
            if (task != null)
            {
                if (this.TaskCreated != null)
                {
                    this.TaskCreated(task);
                }
                lock (this.visibleTasks)
                {
                    this.visibleTasks.Add(task);
                }
            }
        }

        public void FireTaskCreatedList(List<Task> taskList)
        {
            if (taskList != null && taskList.Count > 0)
            {
                if (this.TaskCreatedList != null)
                {
                    this.TaskCreatedList(taskList);
                }
                lock (this.visibleTasks)
                {
                    this.visibleTasks.AddRange(taskList);
                }
            }
        }

        public void FireTaskFinished(Task task)
        {
            if (task != null)
            {
                if (this.TaskFinished != null)
                {
                    this.TaskFinished(task);
                }
                lock (this.visibleTasks)
                {
                    this.visibleTasks.Remove(task);
                }
            }
        }

        public List<Task> GetVisibleTasks()
        {
            List<Task> list;
            lock (this.visibleTasks)
            {
                // Returns a copy so callers can iterate while other threads change the list.
                list = new List<Task>(this.visibleTasks);
            }
            return list;
        }

        public bool NoTasksRunning()
        {
            bool result;
            lock (this)
            {
                result = (this.tasks.Count == 0);
            }
            return result;
        }

        private void RunTask(Task task)
        {
            try
            {
                task.RunInNewThread();
            }
            catch (Exception x)
            {
                AppLog.Log(x);
            }
        }

        private void ManageTasksLoop()
        {
            // Each pass is wrapped in its own catch, so an exception is logged and the loop keeps
            // running.
            Program.SetLanguage();
            while (true)
            {
                try
                {
                    this.ManageTasks();
                }
                catch (Exception x)
                {
                    AppLog.Log(x);
                }
            }
        }

        private void ManageTasks()
        {
            List<Task> queue = new List<Task>();
            lock (this)
            {
                // Wait releases the lock while sleeping, so AddTask can enter and pulse.
                while (this.tasks.Count == 0)
                {
                    Monitor.Wait(this, 500);
                }
                for (int i = 0; i < this.tasks.Count; i++)
                {
                    Task task = this.tasks[i];
                    if (task.CanRun())
                    {
                        queue.Add(task);
                    }
                    else if (task.Status == Task.StatusEnum.Finished)
                    {
                        this.tasks.RemoveAt(i);
                        // Steps back so the element shifted into slot i is not skipped.
                        i--;
                        if (this.TaskFinished != null)
                        {
                            this.TaskFinished(task);
                        }
                    }
                }
            }
            if (queue.Count > 0)
            {
                foreach (Task task2 in queue)
                {
                    // Checked again because the lock was released after collecting, and tasks are
                    // started outside it so a slow start does not block AddTask.
                    if (task2.CanRun())
                    {
                        task2.Status = Task.StatusEnum.Running;
                        this.RunTask(task2);
                    }
                }
            }
            lock (this)
            {
                // Pause between passes; tasks still Running stay in the list and are rechecked
                // every pass.
                Monitor.Wait(this, 500);
            }
        }

        public void MoveTasks(List<Task> tasks, bool up)
        {
            lock (this.visibleTasks)
            {
                List<Task> selectedTasks = new List<Task>();
                Set<Task> set = new Set<Task>(tasks);
                // Selected tasks are gathered in their current visible order and moved as one
                // block, so visible [A,B,C,D] with {D,B} moved up gives [B,D,A,C]; tasks not in
                // the visible list are ignored.
                foreach (Task task in this.visibleTasks)
                {
                    if (set.Contains(task))
                    {
                        selectedTasks.Add(task);
                    }
                }
                foreach (Task task2 in selectedTasks)
                {
                    this.visibleTasks.Remove(task2);
                }
                if (up)
                {
                    this.visibleTasks.InsertRange(0, selectedTasks);
                }
                else
                {
                    this.visibleTasks.AddRange(selectedTasks);
                }
            }
        }
    }
}
