using NntpApp.nntp.server;

namespace NntpApp.nntp
{
	/// <summary>
	/// Helpers of the newsgroup wizard (window and web GUI).
	/// </summary>
	public static class NewsgroupWizardUtil
	{
		/// <summary>
		/// The subscribed list's category named like the preset category, created when missing.
		/// </summary>
		public static NewsgroupList.Category GetOrCreateCategory(PresetGroupCategory cat)
		{
			foreach (NewsgroupList.Category c in NewsgroupList.Subscribed.CategoriesUnfiltered)
			{
				if (c.Name == cat.Name)
				{
					return c;
				}
			}
			NewsgroupList.Category category = new NewsgroupList.Category(cat.Name);
			NewsgroupList.Subscribed.AddCategory(category);
			return category;
		}
	}
}
