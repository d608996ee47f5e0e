/*
 * Marks the chat tab as selected, takes the page title from a resource and adds the chat
 * template's main section.
 */
namespace NntpApp.web
{
	public class ViewChat : WebPage
	{
		public  ViewChat()
		{
			SelectedTab = SelectedTabEnum.Chat;
		}
		public override void Print(WebContext ctx)
		{
			Title = ctx.GetResource("Application", "tab_chat");

			Template template = ctx.GetTemplate("chat");
			Add(template.Get("Main"));
			
			base.Print(ctx);
		}

	}
}
