/*
 * Keeps a name-sorted list of newsgroups with a name index, plus user categories that refer to
 * groups by name, and persists both to a file under Program.CfgPath. Two shared instances exist:
 * Subscribed, loaded from subscribed.dat, and AllGroups, loaded from groups.dat with a minimum
 * stored version of 7. Adding, removing or replacing groups and categories locks the instance,
 * keeps list and map in step, raises Updated or the global categories-changed event, and schedules
 * a deferred Save through DelayedTask. Saving the subscribed list first drops groups that no
 * category mentions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using NntpApp.util;

namespace NntpApp.nntp
{
	public class NewsgroupList: IEnumerable, SerializeObject
	{
		/// <summary>
		/// Both instances load their files while being constructed; an exception thrown during
		/// construction is logged rather than propagated.
		/// </summary>
		public static readonly NewsgroupList Subscribed = new NewsgroupList(PathSubscribed, 0);
		public static readonly NewsgroupList AllGroups = new NewsgroupList(PathAllGroups, 7);

		private const string PathSubscribed = "subscribed.dat";
		private const string PathAllGroups = "groups.dat";

		private string path;
		private List<Newsgroup> list = new List<Newsgroup>();
		private Map<string, Newsgroup> map = new Map<string,Newsgroup>();
		private List<Category> categories = new List<Category>();
		private DelayedTask saveDelayed;

		private int minVersion;

		private bool isFiltered;
		private bool isSubscribedList; // needed to remove newsgroups on Save() (only for subscribed list)

		public event ListUpdateHandler Updated;
		public delegate void ListUpdateHandler();

		private NewsgroupList(string path, int minVersion)
		{
			try
			{
				saveDelayed = new DelayedTask(PlatformSpecific.Instance.GetDelayedSaveWait(DelayedSaveFile.NewsgroupList), new ThreadStart(Save));
				this.path = path;
				this.isSubscribedList = path == PathSubscribed;
				this.minVersion = minVersion;
				if(path != null)
				{
					SerializeUtil.Load(this, System.IO.Path.Combine(Program.CfgPath, path), true);
				}
				InitEroticFilterChangeListener();
			}
			catch(Exception e)
			{
				AppLog.Log("NewsgroupList", e);			
			}
		}

		private void InitEroticFilterChangeListener()
		{
			isFiltered = AppConfig.Instance.GetFilterErotic();
			// isFiltered only remembers the last seen setting, so the categories-changed event
			// fires when the erotic filter actually flips rather than on every config change.
			AppEvents.ConfigChanged += delegate()
			{
				bool newFilterValue = AppConfig.Instance.GetFilterErotic();
				if(newFilterValue != isFiltered)
				{
					isFiltered = newFilterValue;
					try
					{
						AppEvents.FireGroupCategoriesChanged();
					}
					catch(Exception e)
					{
						AppLog.Log(e);
					}
				}
			};
		}


		/* Accessors ----------------------------------------------------------*/
		public List<Newsgroup> List 
		{
			get 
			{
				return list;
			}
			set
			{
				lock(this)
				{
					// Replacing the list keeps only the first group of each name, sorts by name
					// and rebuilds the map; Updated handlers run while the lock is still held.
					list = RemoveDuplicates(value);
					list.Sort(new Newsgroup.SortName());
					CreateMap();
					SaveDelayed();
					if(Updated != null)
					{
						Updated();
					}
				}
			}
		}

		public List<Category> CategoriesFiltered {
			get {
				// Filtering is decided from the current config on each call rather than from
				// isFiltered; a category is dropped when NntpUtil judges it to hold mainly erotic
				// groups.
				if(AppConfig.Instance.GetFilterErotic())
				{
					lock(this)
					{
						List<Category> list = new List<Category>();
						foreach(Category cat in categories)
						{
							if(!NntpUtil.ContainsMainlyEroticNewsgroups(cat))
							{
								list.Add(cat);
							}
						}
						return list;
					}
				}
				else
				{
					return CategoriesUnfiltered;
				}
			}
		}

		public List<Category> CategoriesUnfiltered {
			get {
				List<Category> list;
				lock(this)
				{
					// Returns a copy so callers can iterate while categories change; the Category
					// objects inside are the same shared instances.
					list = new List<Category>(categories);
				}
				return list;
			}
		}

		public Category FindCategoryByID(int categoryID)
		{
			lock(this) {
				foreach(Category cat in categories)
				{
					if(cat.ID == categoryID)
					{
						return cat;
					}
				}
				return null;
			}
		}


		/* Methods ------------------------------------------------------------*/
		public void Init()
		{
		}

		private List<Newsgroup> RemoveDuplicates(List<Newsgroup> groups) 
		{
			List<Newsgroup> result = new List<Newsgroup>();
			// Keeps the first occurrence of each name in input order, so [a, b, a] yields [a, b].
			Map<string, object> visited = new Map<string,object>();
			object value = new object();

			foreach(Newsgroup grp in groups)
			{
				if(!visited.ContainsKey(grp.Name))
				{
					visited.Add(grp.Name, value);
					result.Add(grp);
				}
			}

			return result;
		}

		public bool Contains(string groupName)
		{
			bool result;
			lock(this)
			{
				result = map.ContainsKey(groupName);
			}
			return result;
		}

		public Newsgroup Find(string groupName)
		{
			if(groupName == null)
			{
				return null;
			}
			Newsgroup result;
			lock(this)
			{
				result = map[groupName];
			}
			return result;
		}

		public bool Contains(Newsgroup group)
		{
			return Contains(group.Name);
		}
		
		public int Count {
			get {
				return list.Count;
			}
		}

		public List<Newsgroup> GetNewsgroupsForCategory(Category category)
		{
			lock(this) 
			{
				List<Newsgroup> result = new List<Newsgroup>();
				// Names with no stored group are skipped, so the result can be shorter than
				// category.Newsgroups.
				foreach(string newsgroupName in category.Newsgroups)
				{
					Newsgroup group = Find(newsgroupName);
					if(group != null)
					{
						result.Add(group);
					}
				}
				return result;
			}
		}

		public List<Newsgroup> GetSubscribedGroupsAssignedToCategory()
		{
			List<Newsgroup> result = new List<Newsgroup>();
			lock(this) 
			{
				Set<String> assignedNewsgroupNames = GetNewsgroupNamesAssignedToCategories();
				foreach(Newsgroup grp in List)
				{
					if(assignedNewsgroupNames.Contains(grp.Name))
					{
						result.Add(grp);
					}
				}
			}
			return result;
		}

		public Set<string> GetNewsgroupNamesAssignedToCategories()
		{
			lock(this) 
			{
				Set<string> result = new Set<string>();
				if(categories != null)
				{
					foreach(Category c in categories)
					{
						if(c.Newsgroups != null)
						{
							foreach(string s in c.Newsgroups)
							{
								if(s != null)
								{
		 							result.Add(s);
		 						}
							}
						}
					}
				}
				return result;
			}
		}

		public void AddCategory(Category category) 
		{
			if(category == null)
			{
				return;
			}
			lock(this)
			{
				categories.Add(category);
				CategoriesChanged();
			}
		}

		public void RemoveCategory(Category category) 
		{
			lock(this)
			{
				categories.Remove(category);
				CategoriesChanged();
			}
		}

		public void RenameCategory(Category category, string newName)
		{
			lock(this)
			{
				category.Name = newName;
				CategoriesChanged();
			}
		}

		public void AddGroupToCategory(Category category, string groupName)
		{
			lock(this) 
			{
				// Always works on the shared Subscribed list, whatever instance this is: a group
				// not yet subscribed is taken from AllGroups when known, otherwise created from
				// the name alone.
				if(!Subscribed.Contains(groupName)) 
				{
					Newsgroup grp = AllGroups.Find(groupName);
					if(grp == null) 
					{
						grp = new Newsgroup(groupName);
					}
					Subscribed.Add(grp);
				}
				// A name already in the category is not added twice and raises no change event.
				if(!category.Newsgroups.Contains(groupName)) 
				{
					category.Newsgroups.Add(groupName);
					CategoriesChanged();
				}
			}
		}

		public void RemoveGroupFromCategory(Category category, string groupName) 
		{
			lock(this)
			{
				category.Newsgroups.Remove(groupName);
				CategoriesChanged();
			}
		}

		private void CategoriesChanged() 
		{
			SaveDelayed();
			AppEvents.FireGroupCategoriesChanged();
		}

		public void Add(Newsgroup group)
		{
			lock(this)
			{
				// An entry with the same name is replaced in list and map without touching the
				// categories, so adding it again does not duplicate it.
				list.RemoveAll(delegate(Newsgroup grp) { return grp.Name.Equals(group.Name); });
				map[group.Name] = group;
				list.Add(group);
				list.Sort(new Newsgroup.SortName());
			}
			// Updated fires after the lock is released, unlike in the List setter.
			if(Updated != null) 
			{
				Updated();
			}
			SaveDelayed();
		}

		public void Remove(Newsgroup group)
		{
			if(group == null) {
				return;
			}
			lock(this)
			{
				// Looks up the stored instance by name, so a different object with the same name
				// removes the stored one; its name is then stripped from every category.
				group = map[group.Name];
				if(group != null)
				{
					map.Remove(group.Name);
					List<Newsgroup> newList = new List<Newsgroup>();
					foreach(Newsgroup grp in list)
					{
						if(!grp.Name.Equals(group.Name))
						{
							newList.Add(grp);
						}
					}
					// A new list replaces the old one instead of editing it, so code still
					// enumerating the previous list, such as RemoveUnsubscribedNewsgroups, is not
					// disturbed.
					list = newList;
				}
				if(group != null)
				{
					foreach(Category cat in CategoriesUnfiltered)
					{
						cat.Newsgroups.Remove(group.Name);
					}
				}
			}
			if(Updated != null)
			{
				Updated();
			}
			SaveDelayed();
		}

		public void Save()
		{
			if(path != null)
			{
				SerializeUtil.Save(this, System.IO.Path.Combine(Program.CfgPath, path), true);
			}
		}

		public void SaveDelayed() 
		{
			if(path != null) 
			{
				saveDelayed.Run();
			}
		}
		
		public System.Collections.IEnumerator GetEnumerator() 
		{
			return list.GetEnumerator();
		}

		private void CreateMap() 
		{
			map.Clear();
			foreach(Newsgroup grp in this) 
			{
				map[grp.Name] = grp;
			}
		}

		public class Category 
		{
			private static object SyncID = new object();
			private static int IDCounter = 1;

			public string Name;
			public int ID;
			public List<string> Newsgroups = new List<string>();

			public Category(string name)
			{
				Name = name;
				InitID();
			}
			public Category()
			{
				Name = null;
				InitID();
			}

			private void InitID()
			{
				lock(SyncID) 
				{
					ID = IDCounter++;
				}
			}

			public override string ToString() 
			{
				return Name;
			}
		}

		/* Serialization ------------------------------------------------------*/
		public void Serialize(BinaryWriter w) 
		{
			lock(this)
			{
				if(isSubscribedList)
				{
					//remove newsgroups, which aren't assigned to a category (cleanup)
					RemoveUnsubscribedNewsgroups();
				}
				
				// Layout: group count, each group, then each category preceded by true and ended
				// by false; a category is its name, then its group names each preceded by true,
				// ended by false.
				w.Write(list.Count);
				foreach(Newsgroup grp in this) 
				{
					grp.Serialize(w);
				}
			
				// serialize categories
				foreach(Category ctg in CategoriesUnfiltered) 
				{
					w.Write(true);
					SerializeCategory(w, ctg);
				}
				w.Write(false);
			}
		}

		private void RemoveUnsubscribedNewsgroups() 
		{
			lock(this)
			{
				Set<string> subscribed = GetNewsgroupNamesAssignedToCategories();
				foreach(Newsgroup grp in List)
				{
					if(!subscribed.Contains(grp.Name))
					{
						// Each removal also fires Updated and calls SaveDelayed.
						Remove(grp);
					}
				}
			}
		}

		private void SerializeCategory(BinaryWriter w, Category cat)
		{
			w.Write(cat.Name);
			foreach(string s in cat.Newsgroups)
			{
				w.Write(true);
				w.Write(s);
			}
			w.Write(false);
		}


		public void Deserialize(BinaryReader r, int version) 
		{
			if(version < minVersion)
			{
				// Files written below minVersion are rejected, so a groups.dat at version 5 fails
				// against the minimum of 7.
				throw new Exception("Version of newsgroup list too old.");
			}

			lock(this)
			{
				int size = r.ReadInt32();
				list.Clear();
				for(int i=0; i<size; i++) 
				{
					Newsgroup grp = new Newsgroup().Deserialize(r, version);

					list.Add(grp);
				}
				CreateMap();
			
				// deserialie categories
				categories.Clear();
				// Files before version 2 hold no category section, so categories stay empty.
				if(version >= 2)
				{
					while(r.ReadBoolean()) 
					{
						categories.Add(DeserializeCategory(r));
					}
				}
			}
		}

		private Category DeserializeCategory(BinaryReader r) 
		{
			// Each loaded category takes a fresh ID from the static counter, so IDs differ between
			// runs and FindCategoryByID works only with IDs handed out in this process.
			Category cat = new Category();
			cat.Name = r.ReadString();
			while(r.ReadBoolean())
			{
				cat.Newsgroups.Add(r.ReadString());
			}
			return cat;
		}

		public int SerializeVersion() 
		{
			// 102 clears both the AllGroups minimum of 7 and the version 2 threshold for reading
			// categories.
			return 102;
		}

		public void SerializeClear() 
		{
			// Empties list, map and categories together so they never disagree.
			lock(this)
			{
				list.Clear();
				map.Clear();
				categories.Clear();
			}
		}
	}
}
