/*
 * Process-wide holder of the scheduler actions. GetActions reads scheduler.dat on its first call,
 * and SetActions saves it on every call. Both lock on the instance, since the scheduler thread and
 * the form use it. Serialize and Deserialize use the same layout: the count, then Sort, Enabled,
 * Action and Time for each action.
 */
using System.Collections.Generic;
using System.IO;
using NntpApp.util;

namespace NntpApp.nntp.scheduler
{
	/**
	 * Stores the scheduler actions in scheduler.dat, in the order of their time.
	 */
	public class SchedulerManager : SerializeObject
	{
		public static readonly SchedulerManager Instance = new SchedulerManager();

		const string CfgFile = "scheduler.dat";

		List<SchedulerAction> actions = new List<SchedulerAction>();

		/// <summary>
		/// SetActions also sets this, so GetActions never loads the file over a list that
		/// SetActions has already set.
		/// </summary>
		bool loaded;

		private SchedulerManager()
		{
		}

		/** a sorted copy */
		public List<SchedulerAction> GetActions()
		{
			lock (this)
			{
				if (!loaded)
				{
					loaded = true;
					SerializeUtil.Load(this, GetPath(), false);
				}
				// Callers get their own list to sort or change, but the actions in it are the same
				// objects as the stored ones.
				List<SchedulerAction> list = new List<SchedulerAction>(actions);
				list.Sort();
				return list;
			}
		}

		/** replaces all actions; the list order becomes the order of actions with the same time */
		public void SetActions(List<SchedulerAction> list)
		{
			lock (this)
			{
				loaded = true;
				actions = new List<SchedulerAction>(list);
				for (int i = 0; i < actions.Count; i++)
				{
					// Sort stores each action's position in the given list; for example, the third
					// entry gets 2.
					actions[i].Sort = i;
				}
				SerializeUtil.Save(this, GetPath(), true);
			}
		}

		static string GetPath()
		{
			return Path.Combine(Program.CfgPath, CfgFile);
		}

		public void Serialize(BinaryWriter w)
		{
			w.Write(actions.Count);
			foreach (SchedulerAction a in actions)
			{
				w.Write(a.Sort);
				w.Write(a.Enabled);
				w.Write(a.Action);
				w.Write(a.Time);
			}
		}

		public void Deserialize(BinaryReader r, int version)
		{
			// Appends to the current list, and a count of zero or less reads no actions.
			for (int n = r.ReadInt32(); n > 0; n--)
			{
				SchedulerAction a = new SchedulerAction();
				a.Sort = r.ReadInt32();
				a.Enabled = r.ReadBoolean();
				a.Action = r.ReadString();
				a.Time = r.ReadInt32();
				actions.Add(a);
			}
		}

		public int SerializeVersion()
		{
			return 100;
		}

		public void SerializeClear()
		{
			actions.Clear();
		}
	} // class
} // ns
