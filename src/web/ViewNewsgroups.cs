using System.Collections.Generic;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.web
{
	/// <summary>
	/// The subscribed newsgroups and categories, each linked to its page. With view=subscribe it
	/// lists all groups with the subscribed ones checked; "subscribe" saves the checks.
	/// </summary>
	public class ViewNewsgroups : WebPage
	{
		public ViewNewsgroups()
		{
			this.SelectedTab = SelectedTabEnum.Newsgroups;
		}

		public override void Print(WebContext ctx)
		{
			// The changes are saved, and the thrown redirect ends Print before anything is
			// written. ZalraDorServlet turns it into a 302 to the plain list, so reloading that
			// page does not post the checks again.
			if (ctx.IsParam("subscribe")) {
				this.Subscribe(ctx);
				throw new WebRedirect("/newsgroups");
			}
			this.Title = ctx.GetResource("Toolbar", "bNewsgroups");
			this.Toolbar.Add("toolbar-wizard", ctx.GetResource("Newsgroup Wizard", "title"), "/newsgroup_wizard");
			this.Toolbar.Add("toolbar-subscribe", ctx.GetResource("Newsgroup Tab", "bSubscribe"), "/newsgroups?view=subscribe");
			Template t = ctx.GetTemplate("newsgroups");
			if (ctx.GetParam("view") == "subscribe") {
				WebTableSubscribeNewsgroups table = new WebTableSubscribeNewsgroups(NewsgroupList.AllGroups.List);
				// Checkboxes are pre-checked from current membership, so saving an unchanged form
				// subscribes and unsubscribes nothing.
				table.IsSelected = delegate(Newsgroup ng) { return NewsgroupList.Subscribed.Contains(ng); };
				ctx.Set("list", table);
				this.Add(t.Get("Subscribe"));
			} else {
				// Categories go first, wrapped as CategoryNewsgroup so that they share one table
				// with the groups.
				List<Newsgroup> list = new List<Newsgroup>();
				foreach (NewsgroupList.Category cat in NewsgroupList.Subscribed.CategoriesFiltered)
					list.Add(new CategoryNewsgroup(cat));
				list.AddRange(NewsgroupList.Subscribed.List);
				WebTableNewsgroups table = new WebTableNewsgroups(list);
				table.GetLink = delegate(Newsgroup ng) {
					CategoryNewsgroup cat = ng as CategoryNewsgroup;
					// These prefixes are the ones ZalraDorServlet dispatches on: categories by
					// numeric ID, groups by their URL-encoded name.
					return cat != null ? "/category/" + cat.Category.ID : "/newsgroup/" + URLEncoding.Encode(ng.Name);
				};
				ctx.Set("list", table);
				this.Add(t.Get("Main"));
			}
			base.Print(ctx);
		}

		/// <summary>
		/// Checked groups are subscribed, unchecked ones of the list unsubscribed.
		/// </summary>
		private void Subscribe(WebContext ctx)
		{
			// Without an ID parameter this holds a single empty name, so the loop treats every
			// group as unchecked.
			List<string> names = new List<string>(ctx.GetParam("ID", "").Split(','));
			// Only groups of AllGroups are compared; a subscribed group missing from it keeps its
			// subscription.
			foreach (Newsgroup ng in NewsgroupList.AllGroups.List) {
				bool subscribed = NewsgroupList.Subscribed.Contains(ng);
				if (names.Contains(ng.Name) && !subscribed)
					NewsgroupList.Subscribed.Add(ng);
				else if (!names.Contains(ng.Name) && subscribed)
					NewsgroupList.Subscribed.Remove(ng);
			}
			// This is fired once after all changes, not once per group.
			AppEvents.FireSubscribedChanged();
		}
	}
}
