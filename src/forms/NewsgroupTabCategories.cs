/*
 * A user control that lists the filtered subscribed newsgroup categories in a two-column table and
 * raises OnCategorySelected when the user picks one. On Load it fills the table and subscribes to
 * AppEvents.GroupCategoriesChanged. Each later notification goes through a DelayedTask that
 * rebuilds the list on the main thread and restores the current selection. The chosen category is
 * kept in a field so the icon column can highlight it. Dispose removes the event subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using NntpApp.util;
using NntpApp.controls;
using NntpApp.nntp;
using NntpApp.nntp.server;
using static NntpApp.nntp.NewsgroupList;

namespace NntpApp.forms
{
	public class NewsgroupTabCategories : UserControl
	{
        private static XResource resources = new XResource("Newsgroup Tab");

        private Category selectedCategory = null;
        /// <summary>
        /// MinValue means no category has been chosen yet, which disables the one-second repeat
        /// check in SelectCategory.
        /// </summary>
        private DateTime timeSelectedCategory = DateTime.MinValue;

        // events
        public delegate void CategorySelectedDlg(Category category);
        /// <summary>
        /// Backing delegate for the custom event accessors; SelectCategory checks it for null and
        /// then invokes it directly.
        /// </summary>
        private CategorySelectedDlg categorySelectedHandlers = null;
        public event CategorySelectedDlg OnCategorySelected
        {
            add { categorySelectedHandlers += value; }
            remove { categorySelectedHandlers -= value; }
        }

        // members
        private GroupCategoriesChangedHandler myGroupCategoriesChangedHandler = null;
        /// <summary>
        /// Built with 400 and UpdateCategoryList; AppEvents_GroupCategoriesChanged calls Run on it
        /// instead of rebuilding the list directly.
        /// </summary>
        private DelayedTask delayedGroupCategoriesChanged = null;

        private NntpApp.controls.TableNewsgroupCategory table;
        private System.Windows.Forms.ContextMenuStrip ctxMenu;
        private System.Windows.Forms.ToolStripMenuItem miManageCategories;
        private System.ComponentModel.IContainer components;

	    public NewsgroupTabCategories()
		{
			InitializeComponent();

            this.miManageCategories.Text = NewsgroupTabCategories.resources["manage_newsgroups"];

            this.delayedGroupCategoriesChanged = new DelayedTask(400, new ThreadStart(this.UpdateCategoryList));

            this.InitTable();
            this.InitContextMenu();
            WinUtil.InitColors(this);
		}

        private void InitTable()
        {
            {
                Table<Category>.Column col = this.table.AddColumn("icon", "", 20);
                col.CanResize = false;
                col.CanSort = false;
                col.CanMove = false;
                col.MaxWidth = 20;
                col.AddImage((Category category) =>
                {
                    // The currently selected category gets the requested variant of the folder
                    // icon, so the table must be refreshed whenever selectedCategory changes.
                    return this.selectedCategory == category ? Images.GetRequested(Images.Folder) : Images.Folder;
                }, 20);
            }
            {
                Table<Category>.Column col = this.table.AddColumn("title", resources["category_title"], 200);
                col.CanSort = false;
                col.CanMove = false;
                col.AddText((Category category) =>
                {
                    return category.Name;
                });
            }
            this.table.CaptureFocus = false;
        } 

        private void InitContextMenu()
        {
            this.miManageCategories.Image = Images.ManageNewsgroups;
        }

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
                // The handler is null if Load never ran, so the control unsubscribes only after it
                // has subscribed; otherwise the app event would keep calling into a disposed
                // control.
                if (this.myGroupCategoriesChangedHandler != null)
                {
                    AppEvents.GroupCategoriesChanged -= this.myGroupCategoriesChangedHandler;
                }

				if(components != null)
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
			this.components = new System.ComponentModel.Container();
			this.table = new NntpApp.controls.TableNewsgroupCategory();
			this.ctxMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.miManageCategories = new System.Windows.Forms.ToolStripMenuItem();
			this.ctxMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// table
			// 
			this.table.BackColor = System.Drawing.SystemColors.Control;
			this.table.CanChangeSelection = true;
			this.table.ContextMenuStrip = this.ctxMenu;
			this.table.Dock = System.Windows.Forms.DockStyle.Fill;
			this.table.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.table.HeaderHeight = 18;
			this.table.ItemHeight = 16;
			this.table.Location = new System.Drawing.Point(0, 0);
			this.table.Name = "table";
			this.table.ScrollBarAlwaysVisible = false;
			this.table.SelectionMode = System.Windows.Forms.SelectionMode.One;
			this.table.Size = new System.Drawing.Size(368, 208);
			this.table.TabIndex = 0;
			this.table.SelectionChanged += new NntpApp.controls.Table<NntpApp.nntp.NewsgroupList.Category>.SelectionChangedHandler(this.table_SelectionChanged);
			// 
			// ctxMenu
			// 
			this.ctxMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miManageCategories});
			this.ctxMenu.Name = "ctxMenu";
			this.ctxMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.ctxMenu.Size = new System.Drawing.Size(186, 48);
			// 
			// miManageCategories
			// 
			this.miManageCategories.Name = "miManageCategories";
			this.miManageCategories.Size = new System.Drawing.Size(185, 22);
			this.miManageCategories.Text = "Manage Newsgroups";
			this.miManageCategories.Click += new System.EventHandler(this.miManageCategories_Click);
			// 
			// NewsgroupTabCategories
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.table);
			this.Name = "NewsgroupTabCategories";
			this.Size = new System.Drawing.Size(368, 208);
			this.Load += new System.EventHandler(this.NewsgroupTabCategories_Load);
			this.ctxMenu.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        private void AppEvents_GroupCategoriesChanged()
        {
            this.delayedGroupCategoriesChanged.Run();
        }

        private void UpdateCategoryList()
        {
            // The update is marshalled to the main thread because it may run from the delayed
            // task; the caller does not wait for it.
            ThreadUtilWindows.RunInMainThreadNoWait(this, new ThreadStart(delegate()
            {
                List<Category> categories = new List<Category>();
                categories.AddRange(Subscribed.CategoriesFiltered);
                this.table.Items = categories;

                if (this.selectedCategory != null)
                {
                    // Replacing Items does not keep the previous choice, so the stored category is
                    // selected again here.
                    this.table.SetSelectedItem(this.selectedCategory);
                }
                this.table.Refresh();
                // The visible row count is clamped to 5..12; with ItemHeight 16, 3 categories give
                // 23 + 5*16 = 103 and 20 categories give 23 + 12*16 = 215.
                this.Height = 23 + Math.Min(Math.Max(categories.Count, 5), 12) * this.table.ItemHeight;
            }));
        }

        private void NewsgroupTabCategories_Load(object sender, EventArgs e)
        {
            this.UpdateCategoryList();

            // The handler is kept in a field so Dispose can remove the same delegate.
            this.myGroupCategoriesChangedHandler = new GroupCategoriesChangedHandler(this.AppEvents_GroupCategoriesChanged);
            AppEvents.GroupCategoriesChanged += this.myGroupCategoriesChangedHandler;
        }

        private void miManageCategories_Click(object sender, EventArgs e)
        {
            // Passes the current selection, which is null if nothing has been chosen yet.
            AppCommandsWindows.Instance.ManageGroupCategories(this.selectedCategory);
        }       
		
        private void table_SelectionChanged(List<Category> selectedItems)
        {
           	// Empty or multiple selections are ignored.
           	if (selectedItems.Count != 1)
            {
                return;
            }
            this.SelectCategory(selectedItems[0]);
        }

        private void SelectCategory(Category category)
        {
            // Re-selecting the same category within one second only moves the timestamp, so
            // handlers fire once; for clicks at 0.0s, 0.6s and 1.2s, the second and third clicks
            // both return here.
            if (this.selectedCategory == category && this.timeSelectedCategory != DateTime.MinValue)
            {
                if ((DateTime.Now - this.timeSelectedCategory).TotalSeconds < 1)
                {
                    this.timeSelectedCategory = DateTime.Now;
                    return;
                }       
            }            
            
            // If DoShow returns false, the stored selection and timestamp stay unchanged and no
            // handler is raised.
            if (NntpUtil.ContainsMainlyEroticNewsgroups(category))
            {
                if (!FSKInfoForm.DoShow())
                {
                    return;
                }
            }

            // The category is stored before Refresh so the icon column draws the new highlight.
            this.selectedCategory = category;
            this.timeSelectedCategory = DateTime.Now;
            this.table.Refresh();

            if (this.categorySelectedHandlers != null)
            {
                this.categorySelectedHandlers(category);
            }
        }
	}
}
