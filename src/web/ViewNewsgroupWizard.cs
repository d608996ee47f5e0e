/*
 * Renders a page of preset newsgroup categories and, when posted with import_newsgroups,
 * subscribes to the groups of the chosen categories. Print either imports and redirects to
 * /newsgroups, or builds the toolbar, adds the Main template and stores a CategoryList in the
 * context under "list". CategoryList prints one ListItem per binary preset category, setting icon,
 * name and id in the context before each print. ImportNewsgroups fetches the groups for the posted
 * category IDs over RPC and files them into local categories.
 */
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

			// The import branch runs before the toolbar or content is built, and the WebRedirect
			// exception ends the request; the redirect is thrown even when no ID was posted.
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
			// A new element each call; it reads the template and the categories only when it is
			// printed.
			return new CategoryList();
		}

		class CategoryList : WebElement
		{
			public override void Print(WebContext ctx)
			{
				Template t = ctx.GetTemplate("newsgroup_wizard");

				t.Get("ListBegin").Print(ctx);

				WebElement item = t.Get("ListItem");
				// The single ListItem element is printed once per category, and each print picks
				// up the icon, name and id set just before it. Categories for which
				// IsDifferentLanguageCategory is true are skipped. The name is the "top10"
				// resource text, a space and the category name.
				foreach (PresetGroupCategory cat in PresetGroupCategory.AllBinary) {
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
		/// Matches by reference against the static category instances, so only those exact objects
		/// get an icon and any other category gets null. Binary and text categories map to separate
		/// image sets.
		/// </summary>
		private static string GetIconForCategory(PresetGroupCategory cat)
		{
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryBooks))
				return WebImages.NewsgroupBBooks;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryEroticImage))
				return WebImages.NewsgroupBXXXImages;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryEroticVideo))
				return WebImages.NewsgroupBXXXMovies;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryGames))
				return WebImages.NewsgroupBGames;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryGerman))
				return WebImages.NewsgroupBGerman;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryFrench))
				return WebImages.NewsgroupBFrench;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryDutch))
				return WebImages.NewsgroupBDutch;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryItalian))
				return WebImages.NewsgroupBItalian;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinarySpanish))
				return WebImages.NewsgroupBSpanish;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryMusic))
				return WebImages.NewsgroupBMusic;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinarySoftware))
				return WebImages.NewsgroupBSoftware;
			if (object.ReferenceEquals(cat, PresetGroupCategory.BinaryVideos))
				return WebImages.NewsgroupBMovies;

			if (object.ReferenceEquals(cat, PresetGroupCategory.TextBusiness))
				return WebImages.NewsgroupTEconomy;
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextComputer))
				return WebImages.NewsgroupTComputer;
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextCulture))
				return WebImages.NewsgroupTCulture;
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextGerman))
				return WebImages.NewsgroupTGerman;
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextPolitics))
				return WebImages.NewsgroupTPolitics;
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextRecreation))
				return WebImages.NewsgroupTRecreation;
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextScience))
				return WebImages.NewsgroupTScience;
			if (object.ReferenceEquals(cat, PresetGroupCategory.TextSports))
				return WebImages.NewsgroupTSports;

			return null;
		}

		private void ImportNewsgroups(WebContext ctx)
		{
			// With no IDs posted nothing is fetched or changed.
			List<int> IDs = ctx.GetParamIntList("ID");
			if (IDs.Count == 0)
				return;
			Map<int, List<ServerGroup>> serverGroups;
			// The client is disposed right after the single GetPresetGroups request.
			using (RpcClient client = new RpcClient(RpcClient.ServerType.NntpCache)) {
				serverGroups = client.GetPresetGroups(IDs, 10);
			}
			// Walks All rather than AllBinary, so any posted category ID is imported. A category
			// must be both requested and present in the server reply; IDs missing from the reply
			// are skipped.
			foreach (PresetGroupCategory cat in PresetGroupCategory.All) {
				if (IDs.Contains(cat.ID) && serverGroups.ContainsKey(cat.ID)) {
					NewsgroupList.Category localCat = NewsgroupWizardUtil.GetOrCreateCategory(cat);
					// A null local category skips all groups of that category.
					if (localCat != null) {
						foreach (Newsgroup newsgroup in ServerGroup.ToNewsgroup(serverGroups[cat.ID])) {
							// The Contains check keeps a group from being subscribed twice; the
							// group is then added to the local category whether or not it was
							// already subscribed.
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
