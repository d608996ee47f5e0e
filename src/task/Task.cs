/*
 * Represents one unit of queued work with an ID, display metadata, a status, timestamps, and
 * observable cancel, pause and progress state. The constructor takes the next ID from a
 * process-wide counter. RunInNewThread executes Run, which by default invokes the OnRun delegate,
 * on a worker thread; it stamps DateStarted first and marks the task Finished afterwards. The
 * Canceled, Paused and Progress setters raise their events only when the stored value actually
 * changes, and they do so on the thread that set it. The nested comparers let task lists be
 * ordered by text, size, author, newsgroup or date.
 */
using System;
using System.Threading;
using NntpApp.nntp;
using NntpApp.nntp.autodl;
using NntpApp.util;

namespace NntpApp.task
{
    public class Task
    {
        /// <summary>
        /// Each comparer returns its primary key from Get. The comparers that also override Get2
        /// return QueueText from it as a second key.
        /// </summary>
        public class SortQueueText : DelegateComparer<Task>
        {
            public override IComparable Get(Task task)
            {
                return task.QueueText;
            }
        }
        public class SortName : DelegateComparer<Task>
        {
            public override IComparable Get(Task task)
            {
                return task.QueueText;
            }
        }
        public class SortSize : DelegateComparer<Task>
        {
            public override IComparable Get(Task task)
            {
                return task.Size;
            }
            public override IComparable Get2(Task task)
            {
                return task.QueueText;
            }
        }
        public class SortAuthor : DelegateComparer<Task>
        {
            public override IComparable Get(Task task)
            {
                return task.Author;
            }
            public override IComparable Get2(Task task)
            {
                return task.QueueText;
            }
        }
        public class SortNewsgroup : DelegateComparer<Task>
        {
            public override IComparable Get(Task task)
            {
                return task.Newsgroup;
            }
            public override IComparable Get2(Task task)
            {
                return task.QueueText;
            }
        }
        public class SortDate : DelegateComparer<Task>
        {
            public override IComparable Get(Task task)
            {
                return task.Date;
            }
            public override IComparable Get2(Task task)
            {
                return task.QueueText;
            }
        }

		/// <summary>
		/// Unique per instance within the process, starting at 1 for the first task created.
		/// </summary>
		public long		ID;
        public StatusEnum Status;
		public string	QueueText;
		public bool		CanBeCanceled	= true;
		public string	Newsgroup;
		public string	Author;
		public bool		DontSetFinished	= false;
		public bool		Persistent	    = false;
		public bool		CanBePaused		= false;

		public DownloadTask	DownloadTask;
		
		public System.Threading.ThreadStart	OnRun;
		
		/// <summary>
		/// SortDate orders by this value; it defaults to construction time.
		/// </summary>
		public DateTime	Date			= DateTime.Now;
		public DateTime	DateCreated		= new DateTime();
		public DateTime	DateStarted		= DateTime.MinValue;
		public DateTime	DateFinished	= DateTime.MinValue;

		/// <summary>
		/// A value of -1 means the size or progress is not yet known.
		/// </summary>
		private int			size			= -1;
		private int			progress		= -1;
		private int			activeConnections;
		private bool		canceled;
		private bool		paused;
		
		private System.Threading.ThreadStart		oncanceled;
		private System.Threading.ThreadStart		onpausedChanged;
		private ProgressChangedHandler		onprogressChanged;

		public Task()
		{
			// The static lock keeps concurrent constructors from receiving the same ID.
			lock (SyncID)
			{
				ID = ++IDCounter;
			}
		}
		
#region accessors 
		public bool	Canceled 
		{
			get 
			{
				return canceled;
			}
			set 
			{
				// Assigning the current value does nothing, so OnCanceled fires only on a real
				// transition, including a change back to false.
				if (canceled == value)
					return;

				canceled	= value;
				if (oncanceled != null)
					oncanceled();
			}
		}
		
		public int Size 
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}
		
		public event System.Threading.ThreadStart	OnCanceled
		{ 
			// Synchronized locks the Task instance, so concurrent subscribe and unsubscribe calls
			// do not lose handlers.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{ 
				oncanceled	+= value;
			}
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{ 
				oncanceled	-= value;
			}
		}
		
		public event System.Threading.ThreadStart OnPausedChanged
		{ 
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{ 
				onpausedChanged	+= value;
			}
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{ 
				onpausedChanged	-= value;
			}
		}
		
		public bool	Paused
		{
			get 
			{
				return paused;
			}
			
			set 
			{
				if (paused == value)
					return;
				
				paused	= value;
				if (onpausedChanged != null)
					onpausedChanged();
			}
		}

		
		public int	Progress
		{
			get
			{
				return progress;
			}

			set
			{
				if (progress == value)
					return;

				// Positive values may only move forward. With progress at 40, setting 30 or 40 is
				// ignored, while 0 or a negative value such as -1 is stored whenever it differs,
				// which lets callers reset progress.
				if (value > 0)
				{
					if (value <= progress)
						return;
				}
				
				progress = value;
				// The handler runs synchronously on the setter's thread.
				if (onprogressChanged != null)
					onprogressChanged(this);
			}
		}

		public delegate void ProgressChangedHandler(Task task);

		public event ProgressChangedHandler ProgressChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			add 
			{ 
				onprogressChanged += value;
			}
			
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
			remove 
			{ 
				onprogressChanged -= value;
			}
		}

#endregion

		/// <summary>
		/// Only a task still in the New state may be started.
		/// </summary>
		public virtual bool CanRun()
        {
            if (this.Status != StatusEnum.New)
                return false;
            return true;
        }

        /// <summary>
        /// Subclasses override this; the base version just invokes OnRun if it is set.
        /// </summary>
        public virtual void Run()
        {
            if (this.OnRun != null)
                this.OnRun();
        }

        public void RunInNewThread()
        {
            ThreadUtil.StartThread("Task",
                new ThreadStart(_Run));
        }

        /// <summary>
        /// Entry point of the worker thread started by RunInNewThread.
        /// </summary>
        private void _Run()
        {
            this.DateStarted = DateTime.Now;

            try
            {
                Run();
            }
            catch (Exception e)
            {
                // With DontSetFinished set, the finally block skips SetFinished, so a thrown
                // exception is the only path here that marks such a task finished.
                if (DontSetFinished)
                    SetFinished();
                AppEvents.Error(e);
            }
            finally
            {
                // Ordinary tasks are marked Finished whether Run returned or threw.
                if (DontSetFinished == false)
                    SetFinished();
            }
        }

        protected void SetFinished()
        {
            Status = StatusEnum.Finished;
			DateFinished = DateTime.Now;
        }

        public enum StatusEnum
        {
            New,
            Running,
            Finished
        }


        public virtual XImage GetIcon()
        {
            return XImage.None;
        }
		
		/// <summary>
		/// Base tasks use a single connection; subclasses may allow more.
		/// </summary>
		public virtual int GetMaxConnections()
		{
			return 1;
		}
		
		public virtual int GetActiveConnections()
		{
			return activeConnections;
		}
		
		/// <summary>
		/// Set from outside; GetActiveConnections reports this value unless overridden.
		/// </summary>
		public void SetActiveConnections(int numCons)
		{
			this.activeConnections	= numCons;
		}

		private static object		SyncID		= new object();
		private static long			IDCounter	= 0;

	}
}
