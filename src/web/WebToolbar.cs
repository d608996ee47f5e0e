/*
 * Collects toolbar buttons and prints them through the toolbar template's Empty, Begin, Item and
 * End sections. The toolbar_* variables are set once per button, just before its Item section.
 */
namespace NntpApp.web {
  using System.Collections.Generic;

  //----------------------------------------------------------------------------

  public class WebToolbar : WebElement {

    private class Item {
      public string Class;
      public string Text;
      public string Link;
    }

    private List<Item> items = new List<Item>();

    public void Add(string cls, string text, string link) {
      Item item = new Item();
      item.Class = cls;
      item.Text = text;
      item.Link = link;
      items.Add(item);
    }

    public void AddCmd(string cls, string text, string cmd) {
      // The command goes inside single quotes in a javascript: link; e.g. "save" gives
      // javascript:doCmd('save').
      Add(cls, text, "javascript:doCmd('" + cmd + "')");
    }

    public override void Print(WebContext ctx) {
      Template tpl = ctx.GetTemplate("toolbar");
      // With no items only the Empty section prints, and no Begin or End.
      if (items.Count == 0) {
        tpl.Include(ctx, "Empty");
        return;
      }

      tpl.Include(ctx, "Begin");
      foreach (Item item in items) {
        ctx.Set("toolbar_link", item.Link);
        ctx.Set("toolbar_caption", item.Text);
        ctx.Set("toolbar_class", item.Class);
        tpl.Include(ctx, "Item");
      }
      tpl.Include(ctx, "End");
    }

  }

}
