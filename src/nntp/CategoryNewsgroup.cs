namespace NntpApp.nntp {
	/// <summary>
	/// A category of the subscribed list shown where a newsgroup is expected.
	/// </summary>
	public class CategoryNewsgroup : Newsgroup {
		public NewsgroupList.Category Category;

		public CategoryNewsgroup(NewsgroupList.Category category) : base(category.Name) {
			Category = category;
		}
	}
}
