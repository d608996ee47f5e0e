/*
 * Table of verify file entries showing an icon chosen from the file name, the escaped file name
 * and the size, with columns added in Print before the base table renders.
 */
using System.Collections.Generic;

using NntpApp.util;
using NntpApp.nntp.verify;

namespace NntpApp.web
{
	class WebTableVerifyFile : WebTable<VerifyFileInfo>
	{
		public WebTableVerifyFile(List<VerifyFileInfo> files) : base(files)
		{
		}

		public override void Print(WebContext ctx)
		{
			this.AddColumnImage("", "20px", 
				delegate(VerifyFileInfo info) {
					return WebNntpUtil.GetFileIcon(info.Filename);
				});
			this.AddColumn(ctx.GetResource("PAR", "col_filename"), 
				delegate(VerifyFileInfo info) {
					return HttpUtil.Escape(info.Filename);
				});
			this.AddColumn(ctx.GetResource("PAR", "col_size"), 
				delegate(VerifyFileInfo info) {
					// A zero or negative size leaves the cell blank.
					return (info.Size > 0) ? WebNntpUtil.FormatSize(info.Size) : "";
				});
			base.Print (ctx);
		}
	}
}
