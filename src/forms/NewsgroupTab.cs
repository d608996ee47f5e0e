/*
 * Shows one newsgroup as a tab page: a bold title label above a GroupContentSwitchPanel that fills
 * the rest of the control. Open stores the group, sets the title and passes the group to the
 * panel. Tab selection and bookmark requests are forwarded to the same panel, so the panel holds
 * the view's working state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;
using NntpApp.nntp;
using NntpApp.nntp.bookmark;
using NntpApp.controls;

namespace NntpApp.forms
{
  public class NewsgroupTab : System.Windows.Forms.UserControl, XTabControl.TabSelectedListener, BookmarkTab
  {
    private Newsgroup group;
    
    public NewsgroupTab()
    {
      InitializeComponent();

      group = null;
      // Clears the designer placeholder text so a tab that has not been opened shows no title.
      labelTitle.Text = "";
      WinUtil.InitColors(this);
    }
    public void Open(Newsgroup group)
    {
      this.group = group;
      // A null group blanks the title instead of reading Name; the panel still receives the null.
      labelTitle.Text = group == null ? "" : group.Name;
      groupContentPanel.Open(group);
    }
    public Newsgroup GetNewsgroup()
    {
      return group;
    }
    ////////////////////////////////////////////////////////////////////////////
    // XTabControl.TabSelectedListener
    void XTabControl.TabSelectedListener.TabSelected()
    {
      groupContentPanel.TabSelected();
    }
    Bookmark BookmarkTab.GetBookmark()
    {
      // The bookmark comes from the panel's current view, not from the stored group field.
      return groupContentPanel.GetBookmark();
    }
    ////////////////////////////////////////////////////////////////////////////
    // Dispose
    protected override void Dispose( bool disposing )
    {
      if ( disposing )
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.labelTitle = new System.Windows.Forms.Label();
      this.groupContentPanel = new GroupContentSwitchPanel();
      this.SuspendLayout();
      // 
      // labelTitle
      // 
      this.labelTitle.AutoSize = true;
      this.labelTitle.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
      this.labelTitle.Location = new System.Drawing.Point(11, 11);
      this.labelTitle.Name = "labelTitle";
      this.labelTitle.Size = new System.Drawing.Size(35, 16);
      this.labelTitle.TabIndex = 2;
      this.labelTitle.Text = "Title";
      this.labelTitle.UseMnemonic = false;
      // 
      // groupContentPanel
      // 
      this.groupContentPanel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        | System.Windows.Forms.AnchorStyles.Left) 
        | System.Windows.Forms.AnchorStyles.Right;
      this.groupContentPanel.BackColor = System.Drawing.SystemColors.Control;
      this.groupContentPanel.Location = new System.Drawing.Point(11, 36);
      this.groupContentPanel.Name = "groupContentPanel";
      this.groupContentPanel.Size = new System.Drawing.Size(969, 486);
      this.groupContentPanel.TabIndex = 0;
      // 
      // NewsgroupTab
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.labelTitle);
      this.Controls.Add(this.groupContentPanel);
      this.Name = "NewsgroupTab";
      this.Size = new System.Drawing.Size(994, 533);
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion

    #region Designer Elements

    private IContainer components;
    private GroupContentSwitchPanel groupContentPanel;
    private System.Windows.Forms.Label labelTitle;

    #endregion

  }//End NewsgroupTab
}//End namespace NntpApp.forms
