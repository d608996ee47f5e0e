/*
 * Shows download wizard items as a table with a checkbox, a folder icon, the name, the size and
 * the file count for each item.
 */
namespace NntpApp.web {
  using System.Collections.Generic;

  using util;

  using nntp;
  using nntp.autodl;

  //----

  public class WebTableDownloadItem : WebTable<DownloadWizardSelectLoader.DownloadItem> {

    public WebTableDownloadItem(List<DownloadWizardSelectLoader.DownloadItem> items) : base(items) {
    }

    public override void Print(WebContext ctx) {
      // Each checkbox is keyed by the item Hash, and the second delegate returns true for every
      // row.
      AddColumnCheckbox("", delegate(DownloadWizardSelectLoader.DownloadItem item) {
        return item.Hash;
      }, delegate(DownloadWizardSelectLoader.DownloadItem r) {
        return true;
      });
      AddColumnImage("", "20px", delegate (DownloadWizardSelectLoader.DownloadItem item) {
        return WebImages.Folder;
      });
      // The label's for attribute names the item Hash; only the item name is HTML-escaped.
      AddColumn(ctx.GetResource("Download Wizard Select", "coltasks_name"), delegate (DownloadWizardSelectLoader.DownloadItem item) {
        return "<label for=\"" + item.Hash + "\">" + HttpUtil.Escape(item.Name) + "</label>";
      });
      AddColumn(ctx.GetResource("Download Wizard Select", "coltasks_size"), delegate (DownloadWizardSelectLoader.DownloadItem item) {
        return WebNntpUtil.FormatSize(item.Size);
      });
      // Shows the count of entries in the item's Files list.
      AddColumn(ctx.GetResource("Download Wizard Select", "coltasks_files"), delegate (DownloadWizardSelectLoader.DownloadItem item) {
        return "" + item.Files.Count;
      });
      // The columns are added on each Print, just before the base class renders the rows.
      base.Print(ctx);
    }

  }
}
