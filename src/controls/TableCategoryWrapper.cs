/*
 * Declares a bookmark-free table type whose rows are GroupCategoriesForm.CategoryWrapper items.
 */
using NntpApp.forms;

namespace NntpApp.controls {
	public class TableCategoryWrapper : Table<GroupCategoriesForm.CategoryWrapper> {
		public TableCategoryWrapper() {	}
	}
}
