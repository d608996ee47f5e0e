/*
 * Declares a table type whose rows are UnRarForm.RarItem entries.
 */
using NntpApp.nntp.rar;

namespace NntpApp.controls {
	public class TableRarItem : Table<UnRarForm.RarItem> {
		public TableRarItem() {	}
	}
}
