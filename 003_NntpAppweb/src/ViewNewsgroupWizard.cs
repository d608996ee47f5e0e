using System;
using System.Collections.Generic;


using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;
using NntpApp.web;

namespace NntpApp.web
{
	/// <summary>
	/// Summary description for ViewNewsgroupWizard.
	/// </summary>
	public class ViewNewsgroupWizard : WebPage
	{
		public ViewNewsgroupWizard() : base()
		{
			this.SelectedTab = SelectedTabEnum.Newsgroups;
		}

		public override void Print(WebContext ctx)
		{
			Template t = ctx.GetTemplate("newsgroup_wizard");
			this.Title = ctx.GetResource("Newsgroup Wizard", "title");

			this.InitContentBox(ctx);

			// The import posts back to this page and ends in a redirect, so the list below is not
			// built in that case.
			if (ctx.IsParam("import_newsgroups")) {
				this.ImportNewsgroups(ctx);

				throw new WebRedirect("/newsgroups");
			}

			this.InitToolbar(ctx);
			this.Add(t.Get("Main"));

			ctx.Set("list", this.GetCategoryList(ctx));

			base.Print(ctx);
		}

		private void InitToolbar(WebContext ctx)
		{
			this.Toolbar.Add("toolbar-newsgroups", ctx.GetResource("Toolbar", "bNewsgroups"), "/newsgroups");
		}
		private WebElement GetCategoryList(WebContext ctx)
		{
			return new CategoryList();
		}

		class CategoryList : WebElement
		{
			public override void Print(WebContext ctx)
			{
				Template t = ctx.GetTemplate("newsgroup_wizard");

				t.Get("ListBegin").Print(ctx);

				WebElement item = t.Get("ListItem");
				foreach (PresetGroupCategory cat in PresetGroupCategory.AllBinary) {
					// Categories of a different language are left off the list.
					if (!PresetGroupCategory.IsDifferentLanguageCategory(cat)) {
						ctx.Set("icon", GetIconForCategory(cat));
						ctx.Set("name", ctx.GetResource("Newsgroup Wizard", "top10") + " " + cat.Name);
						ctx.Set("id", cat.ID);

						item.Print(ctx);
					}
				}

				t.Get("ListEnd").Print(ctx);
			}
		}

		/// <summary>
		/// Matches by reference against the preset instances; any other category gets null.
		/// </summary>
		private static string GetIconForCategory(PresetGroupCategory cat)
		{
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryBooks))
				return "nw_b_books.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryEroticImage))
				return "nw_b_xxximages.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryEroticVideo))
				return "nw_b_xxxmovies.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryGames))
				return "nw_b_games.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryGerman))
				return "nw_b_german.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryFrench))
				return "nw_b_french.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryDutch))
				return "nw_b_dutch.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryItalian))
				return "nw_b_italian.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinarySpanish))
				return "nw_b_spanish.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryMusic))
				return "nw_b_music.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinarySoftware))
				return "nw_b_software.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryVideos))
				return "nw_b_movies.gif";

			if (object.ReferenceEquals(cat, PresetGroupCategory.TextBusiness))
				return "nw_t_economy2.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextComputer))
				return "nw_t_computer2.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextCulture))
				return "nw_t_culture.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextGerman))
				return "nw_t_german.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextPolitics))
				return "nw_t_politics.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextRecreation))
				return "nw_t_recreation.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextScience))
				return "nw_t_science2.gif";
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextSports))
				return "nw_t_sports2.gif";

			return null;
		}

		private void ImportNewsgroups(WebContext ctx)
		{
			List<int> IDs = ctx.GetParamIntList("ID");
			// With no IDs selected nothing is requested from the server.
			if (IDs.Count == 0)
				return;
			Map<int, List<ServerGroup>> serverGroups;
			using (RpcClient client = new RpcClient(RpcClient.ServerType.NntpCache)) {
				// At most 10 groups are asked for per category.
				serverGroups = client.GetPresetGroups(IDs, 10);
			}
			foreach (PresetGroupCategory cat in PresetGroupCategory.All) {
				// A category is used only if it was selected and the server returned groups for
				// it.
				if (IDs.Contains(cat.ID) && serverGroups.ContainsKey(cat.ID)) {
					NewsgroupList.Category localCat = NewsgroupWizardUtil.GetOrCreateCategory(cat);
					if (localCat != null) {
						foreach (Newsgroup newsgroup in ServerGroup.ToNewsgroup(serverGroups[cat.ID])) {
							// The group is added only once, but it is tied to the local category
							// every time.
							if (!NewsgroupList.Subscribed.Contains(newsgroup))
								NewsgroupList.Subscribed.Add(newsgroup);
							NewsgroupList.Subscribed.AddGroupToCategory(localCat, newsgroup.Name);
						}
					}
				}
			}
		}
	}
}
