/*
 * A dialog that lets the user choose preset newsgroup categories and then subscribes to their
 * groups. The constructor builds one row per category in the binary and text group boxes: an Edit
 * button, a checkbox and an optional icon. Each category has an Info record that holds its checked
 * state and the groups picked for it. The control-to-category maps let the shared click handlers
 * update that record. On OK, a worker thread fetches groups from the server for checked categories
 * that were never edited, adds every checked category's groups to the subscribed list, and then
 * returns to the UI thread to close the dialog or report the error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

using NntpApp.nntp;
using NntpApp.nntp.server;

using NntpApp.util;

namespace NntpApp.forms
{
    /// <summary>
    /// Each row's controls are created at runtime in Add, so the designer only supplies the two
    /// hidden placeholder labels whose position and size set where rows start and how tall each row
    /// is.
    /// </summary>
    public class NewsgroupWizardForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label labelInfo;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelBinary;
        private System.Windows.Forms.Label labelText;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The constructor builds the rows before translating and coloring, so the rows added at
        /// runtime exist when WinUtil.InitColors walks the form.
        /// </summary>
        public NewsgroupWizardForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // ZalraDor.AppIcon is assigned as the window icon.
            this.Icon = ZalraDor.AppIcon;

            // Categories start checked until an import has once succeeded, because _Import sets
            // this flag only after ImportNewsgroups returns without throwing; on later runs every
            // row starts unchecked.
            defaultSelected = !AppConfig.Instance.GetBool("NGWizard.Imported", false);

            #region load cats

            // Both group boxes are anchored to the top and bottom, so growing the form by the
            // taller column's extra height stretches both boxes to fit their rows.
            int heightDiff = 0;

            // Binary
            heightDiff = Add(PresetGroupCategory.AllBinary, labelBinary, groupBox1, -2);

            // Text
            int heightDiffText = Add(PresetGroupCategory.AllText, labelText, groupBox2, 0);

            // Example: with a label height of 32, five binary rows and three text rows return 128
            // and 64, so the form grows by 128.
            this.Height += Math.Max(heightDiff, heightDiffText);

            #endregion

            #region xlat

            this.Text = resources.Title;

            WinUtil.Translate(resources, new Control[] { labelInfo, groupBox1, groupBox2 });
            this.buttonOK.Text = resources.OK;
            this.buttonCancel.Text = resources.Cancel;

            #endregion

            WinUtil.InitColors(this);
        }

        #region Helper: Create Category

        /// <summary>
        /// Adds one row per shown category, starting at the placeholder label's top and stepping
        /// down by its height. It returns the extra height beyond the first row, label.Height * (ct
        /// - 1). That is 0 for one row and minus one label height when no row is shown. imgOff
        /// shifts the icon vertically relative to its checkbox.
        /// </summary>
        private int Add(PresetGroupCategory[] categories, Label label, GroupBox groupBox, int imgOff)
        {
            int top = label.Top;
            int ct = 0;

            int width = 0;
            using (Graphics g = this.CreateGraphics())
            {
                // The Edit button width is the measured caption plus 16 pixels of padding, never
                // less than 60, and the same width is used on every row.
                width = GraphicsUtil.MeasureString(g, buttonOK.Font, resources["edit"]) + 16;
            }
            width = Math.Max(width, 60);

            bool german = NntpApp.nntp.Settings.IsLanguageGerman;

            bool filterEro = AppConfig.Instance.GetFilterErotic();

            foreach (PresetGroupCategory cat in categories)
            {
                // The Info is registered before the skip checks. A category that is skipped keeps
                // Checked false, so ImportNewsgroups never imports it even though it has an entry.
                Info info = new Info();
                info.Category = cat;
                info.Checked = false;
                categoryToInfo[cat] = info;

                if (PresetGroupCategory.IsDifferentLanguageCategory(cat)) continue;

                if (filterEro && (cat == PresetGroupCategory.BinaryEroticImage || cat == PresetGroupCategory.BinaryEroticVideo))
                    continue;

                // the Edit button
                Button buttonEdit = new Button();
                buttonEdit.Text = resources["edit"];
                buttonEdit.FlatStyle = FlatStyle.System;
                buttonEdit.Width = width;
                // The button is right-aligned to the placeholder label, and the checkbox fills the
                // space to its left less a 10-pixel gap.
                buttonEdit.Left = label.Right - buttonEdit.Width;
                buttonEdit.Top = top;
                buttonEdit.Click += new EventHandler(button_Click);
                buttonToCategory[buttonEdit] = cat;
                groupBox.Controls.Add(buttonEdit);

                // the top NG checkbox
                CheckBox chk = new CheckBox();
                chk.Text = resources["top10"] + " " + cat.Name;
                // Setting Checked here, before the CheckedChanged handler is attached, fires no
                // handler, so info.Checked is set explicitly at the end of the loop.
                chk.Checked = defaultSelected;
                chk.FlatStyle = FlatStyle.System;
                chk.Width = buttonEdit.Left - label.Left - 10;
                chk.Left = label.Left;
                chk.Top = top;
                chk.Font = label.Font;
                chk.CheckedChanged += new EventHandler(check_CheckedChanged);
                checkboxToCategory[chk] = cat;
                categoryToCheckbox[cat] = chk;

                groupBox.Controls.Add(chk);

                // image
                Image img = GetIconForCategory(cat);
                if (img != null)
                {
                    PictureBox pb = new PictureBox();
                    pb.Image = img;
                    // The icon sits 8 pixels to the left of the checkbox, in the margin between
                    // the group box edge and the label's left side.
                    pb.Left = chk.Left - img.Width - 8;
                    pb.Top = chk.Top + imgOff;
                    pb.Width = img.Width;
                    pb.Height = img.Height;
                    pb.Click += new EventHandler(pb_Click);
                    groupBox.Controls.Add(pb);
                    iconToCategory[pb] = cat;
                }

                // go on
                info.Checked = defaultSelected;
                // ct counts only the rows actually shown, so skipped categories take no vertical
                // space.
                top += label.Height;
                ct++;
            }

            return (label.Height * (ct - 1));
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelInfo = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelBinary = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.labelText = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelInfo
            // 
            this.labelInfo.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                    | System.Windows.Forms.AnchorStyles.Right;
            this.labelInfo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelInfo.Location = new System.Drawing.Point(16, 16);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(621, 23);
            this.labelInfo.TabIndex = 0;
            this.labelInfo.Text = "Bitte konfigurieren Sie, welche Newsgroups Sie abonnieren möchten:";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                                      | System.Windows.Forms.AnchorStyles.Left));
            this.groupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {this.labelBinary});
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Location = new System.Drawing.Point(16, 44);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(310, 74);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Binary Newsgroups";
            // 
            // labelBinary
            // 
            this.labelBinary.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelBinary.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelBinary.Location = new System.Drawing.Point(40, 32);
            this.labelBinary.Name = "labelBinary";
            this.labelBinary.Size = new System.Drawing.Size(264, 32);
            this.labelBinary.TabIndex = 0;
            this.labelBinary.Text = "labelBinary";
            this.labelBinary.Visible = false; // hide all this
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                                      | System.Windows.Forms.AnchorStyles.Left));
            this.groupBox2.BackColor = System.Drawing.SystemColors.Control;
            this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {this.labelText});
            this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox2.Location = new System.Drawing.Point(334, 44);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(310, 74);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Text Newsgroups";
            // 
            // labelText
            // 
            this.labelText.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.labelText.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.labelText.Location = new System.Drawing.Point(40, 32);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(263, 32);
            this.labelText.TabIndex = 1;
            this.labelText.Text = "label2";
            this.labelText.Visible = false; // hide all this
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonOK.Location = new System.Drawing.Point(485, 140);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 3;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonCancel.Location = new System.Drawing.Point(565, 140);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 4;
            this.buttonCancel.Text = "Abbrechen";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // NewsgroupWizardForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(653, 176);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                           this.buttonCancel,
                                                                           this.buttonOK,
                                                                           this.groupBox2,
                                                                           this.groupBox1,
                                                                           this.labelInfo});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewsgroupWizardForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Newsgroup Wizard";
            this.Load += new System.EventHandler(this.NewsgroupWizardForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Categs

        /// <summary>
        /// Initial checked state for every shown row; the constructor sets it before Add runs.
        /// </summary>
        bool defaultSelected = false;

        #endregion

        #region Edit Button

        /// <summary>
        /// These three maps are keyed by the sender control, so one shared handler per control kind
        /// can find its category.
        /// </summary>
        Map<object, PresetGroupCategory> buttonToCategory = new Map<object, PresetGroupCategory>();
        Map<object, PresetGroupCategory> checkboxToCategory = new Map<object, PresetGroupCategory>();
        Map<object, PresetGroupCategory> iconToCategory = new Map<object, PresetGroupCategory>();

        Map<PresetGroupCategory, CheckBox> categoryToCheckbox = new Map<PresetGroupCategory, CheckBox>();

        /// <summary>
        /// This map holds an entry for every category passed to Add, including skipped ones. The
        /// lookups in ImportNewsgroups still test each entry for null.
        /// </summary>
        Map<PresetGroupCategory, Info> categoryToInfo = new Map<PresetGroupCategory, Info>();

        /// <summary>
        /// Subscribed stays null until the user confirms the edit dialog or the server fetch fills
        /// it. ImportNewsgroups uses null to decide which categories to fetch.
        /// </summary>
        private class Info
        {
            public PresetGroupCategory Category;
            public Set<Newsgroup> Subscribed;
            public bool Checked;
        }

        /// <summary>
        /// Opens the edit dialog with the groups chosen so far, null on the first edit. On OK it
        /// stores the returned set and checks the row, which through check_CheckedChanged also sets
        /// info.Checked. Once Subscribed is set, the category is no longer fetched from the server
        /// on import.
        /// </summary>
        private void button_Click(object sender, EventArgs ea)
        {
            PresetGroupCategory cat = buttonToCategory[sender];

            if (cat == null)
                return;

            Info info = categoryToInfo[cat];
            if (info == null)
                return;

            try
            {
                using (NewsgroupWizardEditForm dlg = new NewsgroupWizardEditForm(GetIconForCategory(cat),
                                   cat.Name, cat.ID, true, info.Subscribed))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        info.Subscribed = dlg.GetSubscribed();

                        // set at least the top catecory to checked
                        CheckBox chk = categoryToCheckbox[cat];
                        if (chk != null)
                            chk.Checked = true;
                    }
                }
            }
            catch (Exception ex) { AppLog.Log(ex); }
        }

        /// <summary>
        /// Keeps Info.Checked in step with the checkbox, whether it was clicked directly or toggled
        /// by pb_Click or button_Click.
        /// </summary>
        private void check_CheckedChanged(object sender, EventArgs e)
        {
            PresetGroupCategory cat = checkboxToCategory[sender];

            if (cat != null)
            {
                bool chk = ((CheckBox) sender).Checked;

                Info info = categoryToInfo[cat];
                if (info != null)
                    info.Checked = chk;
            }
        }

        #endregion

        #region Helper: Icons/Categs

        /// <summary>
        /// Returns null for any category not matched here, and Add then shows that row without an
        /// icon.
        /// </summary>
        private Image GetIconForCategory(PresetGroupCategory cat)
        {
            if (cat == PresetGroupCategory.BinaryBooks)
                return ImageBBooks;

            if (cat == PresetGroupCategory.BinaryEroticImage)
                return ImageBXXXImages;

            if (cat == PresetGroupCategory.BinaryEroticVideo)
                return ImageBXXXMovies;

            if (cat == PresetGroupCategory.BinaryGames)
                return ImageBGames;

            if (cat == PresetGroupCategory.BinaryGerman)
                return ImageBGerman;

            if (cat == PresetGroupCategory.BinaryMusic)
                return ImageBMusic;

            if (cat == PresetGroupCategory.BinarySoftware)
                return ImageBSoftware;

            if (cat == PresetGroupCategory.BinaryVideos)
                return ImageBMovies;

            if (cat == PresetGroupCategory.BinaryFrench)
                return ImageBFrench;

            if (cat == PresetGroupCategory.BinaryDutch)
                return ImageBDutch;

            if (cat == PresetGroupCategory.BinaryItalian)
                return ImageBItalian;

            if (cat == PresetGroupCategory.BinarySpanish)
                return ImageBSpanish;

            if (cat == PresetGroupCategory.TextBusiness)
                return ImageTEconomy;

            if (cat == PresetGroupCategory.TextComputer)
                return ImageTComputer;

            if (cat == PresetGroupCategory.TextCulture)
                return ImageTCulture;

            if (cat == PresetGroupCategory.TextGerman)
                return ImageTGerman;

            if (cat == PresetGroupCategory.TextPolitics)
                return ImageTPolitics;

            if (cat == PresetGroupCategory.TextRecreation)
                return ImageTRecreation;

            if (cat == PresetGroupCategory.TextScience)
                return ImageTScience;

            if (cat == PresetGroupCategory.TextSports)
                return ImageTSports;

            return null;
        }

        /// <summary>
        /// Clicking an icon toggles its row's checkbox, which in turn raises check_CheckedChanged.
        /// </summary>
        private void pb_Click(object sender, EventArgs e)
        {
            PresetGroupCategory cat = iconToCategory[sender];

            if (cat != null)
            {
                CheckBox chk = categoryToCheckbox[cat];

                if (chk != null)
                    chk.Checked = !chk.Checked;
            }
        }

        #endregion

        #region OK/Cancel

        /// <summary>
        /// The import runs on a separate thread so the dialog stays responsive during the server
        /// call. _Import reports back through Invoke.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs ea)
        {
            WinUtil.SetBusy(this, true);

            ThreadUtil.StartThread("NewsgroupWizard", new ThreadStart(_Import));
        }

        /// <summary>
        /// Runs on the worker thread. Any exception from the import is captured rather than thrown,
        /// so _ImportFinished always runs and clears the busy state.
        /// </summary>
        private void _Import()
        {
            Exception error = null;

            try
            {
                ImportNewsgroups();

                // The flag is written only after the whole import succeeds, so a failed attempt
                // leaves the next wizard run defaulting to all categories checked.
                AppConfig.Instance.SetBool("NGWizard.Imported", true);
            }
            catch (Exception ex)
            {
                error = ex;
            }

            try
            {
                // Invoke marshals the result back to the UI thread, because closing the form and
                // showing a message box must happen there.
                this.Invoke(new ImportFinishedDlg(_ImportFinished), new object[] { error });
            }
            catch (Exception ex) { AppLog.Log(ex); }
        }

        delegate void ImportFinishedDlg(Exception error);

        /// <summary>
        /// On success the dialog closes. On failure it stays open with the user's choices kept, so
        /// OK can be pressed again.
        /// </summary>
        private void _ImportFinished(Exception error)
        {
            try
            {
                WinUtil.SetBusy(this, false);

                if (error == null)
                {
                    this.Close();
                }
                else
                {
                    AppLog.Log(error);

                    MessageBox.Show(this, error.Message, resources["error"]);
                }
            }
            catch (Exception ex) { AppLog.Log(ex); }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Works in three passes over PresetGroupCategory.All: choose what to fetch, fetch, then
        /// subscribe. All passes read the Info records filled on the UI thread.
        /// </summary>
        private void ImportNewsgroups()
        {
            #region 1. create a list of selected groups

            // Only categories that are checked and were never edited are fetched; groups picked in
            // the edit dialog are used as they are.
            List<int> categoryIds = new List<int>();
            
            foreach (PresetGroupCategory cat in PresetGroupCategory.All)
            {
                Info info = categoryToInfo[cat];
                
                if (info != null && info.Checked && info.Subscribed == null)
                    categoryIds.Add(cat.ID);
            }

            #endregion

            // only invoke if we have things to do
            if (categoryIds.Count > 0)
            {
                #region 2. get newsgroups from server

                Map<int, List<ServerGroup>> groups;

                using (RpcClient client = new RpcClient(RpcClient.ServerType.Channel))
                {
                    // One call requests all selected category IDs at once and returns a map from
                    // category ID to that category's groups.
                    groups = client.GetPresetGroups(categoryIds, 10);
                }

                foreach (PresetGroupCategory cat in PresetGroupCategory.All)
                {
                    Info info = categoryToInfo[cat];

                    List<ServerGroup> l = groups[cat.ID];

                    // When the result has a list for a category, it replaces that category's
                    // Subscribed set.
                    if (info != null && l != null)
                    {
                        info.Subscribed = new Set<Newsgroup>(ServerGroup.ToNewsgroup(l));
                    }
                }

                #endregion
            }

            #region 3. assign groups

            foreach (PresetGroupCategory cat in PresetGroupCategory.All)
            {
                Info info = categoryToInfo[cat];

                // Categories that are unchecked, or whose set is null or empty, are left out, so
                // checking a row has no effect unless groups exist for it.
                if (info != null && info.Checked && info.Subscribed != null && info.Subscribed.Count > 0)
                {
                    NewsgroupList.Category myNGCateg = NewsgroupWizardUtil.GetOrCreateCategory(cat);

                    if (myNGCateg != null)
                    {
                        foreach (Newsgroup ng in info.Subscribed)
                        {
                            // The Contains test keeps a group that is already subscribed from
                            // being added twice. The group is still placed in the category in
                            // either case.
                            if (!NewsgroupList.Subscribed.Contains(ng))
                                NewsgroupList.Subscribed.Add(ng);

                            NewsgroupList.Subscribed.AddGroupToCategory(myNGCateg, ng.Name);
                        }
                    }
                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Runs after the constructor has laid out the rows, and adjusts only the OK and Cancel
        /// buttons.
        /// </summary>
        private void NewsgroupWizardForm_Load(object sender, EventArgs e)
        {
            using (Graphics g = this.CreateGraphics())
            {
                WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
                WinUtil.FixButtons(g, new Button[] { buttonOK, buttonCancel });
            }
        }

        #region Images

        /// <summary>
        /// Shared translation source; its keys supply the title, button captions, row captions and
        /// the error caption.
        /// </summary>
        static readonly XResource resources = new XResource("Newsgroup Wizard");

        static NntpApp.util.ImageObject ImageBBooks = Img("nw_b_books.gif");
        static NntpApp.util.ImageObject ImageBXXXImages = Img("nw_b_xxximages.gif");
        static NntpApp.util.ImageObject ImageBXXXMovies = Img("nw_b_xxxmovies.gif");
        static NntpApp.util.ImageObject ImageBGames = Img("nw_b_games.gif");
        static NntpApp.util.ImageObject ImageBMusic = Img("nw_b_music.gif");
        static NntpApp.util.ImageObject ImageBSoftware = Img("nw_b_software.gif");
        static NntpApp.util.ImageObject ImageBMovies = Img("nw_b_movies.gif");

        static NntpApp.util.ImageObject ImageBGerman = Img("nw_b_german.gif");
        static NntpApp.util.ImageObject ImageBFrench = Img("nw_b_french.gif");
        static NntpApp.util.ImageObject ImageBDutch = Img("nw_b_dutch.gif");
        static NntpApp.util.ImageObject ImageBItalian = Img("nw_b_italian.gif");
        static NntpApp.util.ImageObject ImageBSpanish = Img("nw_b_spanish.gif");

        static NntpApp.util.ImageObject ImageTEconomy = Img("nw_t_economy2.gif");
        static NntpApp.util.ImageObject ImageTComputer = Img("nw_t_computer2.gif");
        static NntpApp.util.ImageObject ImageTCulture = Img("nw_t_culture.gif");
        static NntpApp.util.ImageObject ImageTGerman = Img("nw_t_german.gif");
        static NntpApp.util.ImageObject ImageTPolitics = Img("nw_t_politics.gif");
        static NntpApp.util.ImageObject ImageTRecreation = Img("nw_t_recreation.gif");
        static NntpApp.util.ImageObject ImageTScience = Img("nw_t_science2.gif");
        static NntpApp.util.ImageObject ImageTSports = Img("nw_t_sports2.gif");

        /// <summary>
        /// Wraps a file name in an ImageObject; every static image field above is created through
        /// it when the class is first used.
        /// </summary>
        static NntpApp.util.ImageObject Img(string name)
        {
            return new NntpApp.util.ImageObject(name);
        }

        #endregion
    }
}
