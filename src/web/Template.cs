/*
 * Building blocks for page templates, each a WebElement whose Print writes into a WebContext. Text
 * elements hold a fixed string, and the escaping variant escapes it once when it is built.
 * Resource-string, variable and parameter elements look up their value in the context when they
 * print. TemplateWrapper pushes its named values into the context before printing the element it
 * wraps. TemplateIterator runs a setter delegate for each item and then prints the same element
 * again.
 */
namespace NntpApp.web {
  using System;
  using System.Collections.Generic;

  using util;

  //----------------------------------------------------------------------------

  public class TemplateElementText : WebElement {

    private string text;

    public TemplateElementText(string text) {
      this.text = text;
    }

    public override void Print(WebContext ctx) {
      ctx.Write(text);
    }

  }

  public class TemplateElementTextEsc : TemplateElementText {
    /// <summary>
    /// Escaping happens once here rather than on every Print; null or empty input is stored as null
    /// instead of being escaped.
    /// </summary>
    public TemplateElementTextEsc(string text) : base(Esc(text)) {
    }

    private static string Esc(string str) {
      if (str == null || str.Length == 0) {
        return null;
      }
      return HttpUtil.Escape(str);
    }
  }

  public class TemplateElementResourceString : WebElement {

    private string name;
    private string section;

    /// <summary>
    /// Only the first dot splits the name: "a.b.c" gives section "a" and name "b.c", and with no
    /// dot the section is the empty string.
    /// </summary>
    public TemplateElementResourceString(string name) {
      // section.key
      int i_dot = name.IndexOf('.');
      if (i_dot == -1) {
        this.name = name;
        this.section = "";
      } else {
        this.name = name.Substring(i_dot + 1);
        this.section = name.Substring(0, i_dot);
      }
    }

    public override void Print(WebContext ctx) {
      ctx.Write(ctx.GetResource(section, name));
    }

  }

  public class TemplateElementVar : WebElement {

    private string name;

    public TemplateElementVar(string name) {
      this.name = name;
    }

    public override void Print(WebContext ctx) {
      // An unset variable prints nothing instead of failing.
      WebElement el = ctx.Get(name);
      if (el != null) {
        el.Print(ctx);
      }
    }

  }

  public class TemplateElementParams : WebElement {
    public override void Print(WebContext ctx) {
      ctx.Write(ctx.Params);
    }
  }

  public class TemplateElementEmpty : WebElement {
    public override void Print(WebContext ctx) {
    }
  }

  public class TemplateIterator<T> : WebElement {

    private IEnumerable<T> list;
    private SetVarDlg<T> setVar;
    private WebElement el;

    public TemplateIterator(IEnumerable<T> list, WebElement el, SetVarDlg<T> setVar) {
      this.list = list;
      this.setVar = setVar;
      this.el = el;
    }

    public override void Print(WebContext ctx) {
      // setVar runs before each print so the one shared element sees the current item; the list is
      // enumerated again on every Print.
      foreach (T item in list) {
        setVar(item);
        el.Print(ctx);
      }
    }

  }

  public class TemplateWrapper : WebElement {
    
    private WebElement other;
    private Dictionary<string,WebElement> variables = new Dictionary<string,WebElement>();

    public TemplateWrapper(WebElement other) {
      this.other = other;
    }

    public void Set(string name, WebElement value) {
      variables[name] = value;
    }

    /// <summary>
    /// This overload escapes its value; values that already contain HTML must go through SetNoEsc.
    /// </summary>
    public void Set(string name, string value) {
      Set(name, new TemplateElementTextEsc(value));
    }

    public void SetNoEsc(string name, string value) {
      Set(name, new TemplateElementText(value));
    }

    public void Set(string name, long value) {
      Set(name, new TemplateElementText("" + value));
    }

    public override void Print(WebContext ctx) {
      // All variables are pushed into the context before the wrapped element prints, so variable
      // elements inside it can find them; with a null wrapped element the values are only set.
      foreach (string name in variables.Keys) {
        ctx.Set(name, variables[name]);
      }
      if (other != null) {
        other.Print(ctx);
      }
    }

  }

}
