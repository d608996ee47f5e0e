using NntpApp.nntp;

namespace NntpApp.web
{
	/// <summary>
	/// The web GUI's own setting, the theme (as on the window's Web settings page); "save" stores
	/// the chosen one.
	/// </summary>
	public class ViewSettings : WebPage
	{
		public ViewSettings()
		{
			this.SelectedTab = SelectedTabEnum.Settings;
		}

		public override void Print(WebContext ctx)
		{
			if (ctx.IsParam("save")) {
				WebConfig.SetTheme(WebTheme.GetByID(ctx.GetParamInt("theme", -1)));
				AppConfig.Instance.Save();
				throw new WebRedirect("/settings");
			}
			this.Title = ctx.GetResource("Toolbar", "bSettings");
			WebComboBox theme = new WebComboBox("theme");
			foreach (WebTheme th in WebTheme.AllThemes)
				theme.AddEntry(th.ID.ToString(), th.TranslatedName);
			theme.SelectedID = WebConfig.GetTheme().ID.ToString();
			ctx.Set("theme", theme);
			this.Add(ctx.GetTemplate("settings").Get("Main"));
			base.Print(ctx);
		}
	}
}
