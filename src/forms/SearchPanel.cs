/*
 * Base control for search views: subclasses override the empty command and search-text methods,
 * and this class supplies tab-title and close handling. Init must give it the hosting control
 * before SetSearch, because the title is set on that parent through ZalraDor.Instance.
 */
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.forms
{
  public class SearchPanel : System.Windows.Forms.UserControl
  {
    private static XResource resources = new XResource("Search");

    private System.Threading.ThreadStart onClose;
    private Control myParent;
    public void Init(Control myParent)
    {
      this.myParent = myParent;
    }

    #region Commands

    public virtual void CmdStartSearch() {}
    public virtual void CmdSelected() {}
    public virtual string GetSearchText()
    {
      return "";
    }
    public virtual void SetSearchText(string text)
    {
    }
    public void SetCloseCommand(System.Threading.ThreadStart onClose)
    {
      this.onClose = onClose;
    }
    private void SetTitle(string title)
    {
      ZalraDor.Instance.SetTabTitle(myParent, title);
    }
    public void SetSearch(string search)
    {
      // The title is the "tab_search" resource text, a space, then the search string.
      SetTitle(resources["tab_search"] + " " + search);
    }
    protected SearchForm GetSearchForm()
    {
      // Yields null when the parent is not a SearchForm, including before Init has run.
      if ( myParent is SearchForm )
      {
        return (SearchForm)myParent;
      }
      return null;
    }

    #endregion Commands

    #region Windows Style Generated Code

    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // SearchPanel
      // 
      this.Name = "SearchPanel";
      this.Size = new System.Drawing.Size(539, 412);
      this.ResumeLayout(false);

    }

    #endregion Windows Style Generated Code

    public void Close()
    {
      // Does nothing until SetCloseCommand has stored a callback.
      if ( onClose != null )
      {
        onClose();
      }
    }
  }//End SearchPanel class
}//End namespace NntpApp.forms
