/*
 * A dialog that edits one scheduler task's time and action. The constructor fills the action list
 * and loads an existing task. Each keystroke in the time box goes through textBoxTime_TextChanged,
 * which shapes the input toward HH:MM and then rechecks whether OK may be pressed. OK builds a new
 * SchedulerAction into the public Action field and closes the dialog, so callers read Action
 * rather than the dialog result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NntpApp.forms;
using NntpApp.util;
using NntpApp;
using NntpApp.nntp.server;

namespace NntpApp.nntp.scheduler
{
    public class SchedulerEditForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Static, so every instance shares one resource set keyed "Scheduler".
        /// </summary>
        private static XResource resources = new XResource("Scheduler");

        /// <summary>
        /// Result read after the dialog closes: a new SchedulerAction after a valid OK, otherwise
        /// null.
        /// </summary>
        public SchedulerAction Action;

        private System.Windows.Forms.ComboBox comboBoxAction;
        private System.Windows.Forms.TextBox textBoxTime;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelTime;
        private System.Windows.Forms.Label labelAction;
        private System.Windows.Forms.Label labelTimeFormat;

        private bool enabled;
        private string lastTimeText = "";

        private System.ComponentModel.Container components = null;

        /// <summary>
        /// A null action opens the dialog for a new task. With a null action, the time box is empty
        /// and nothing is selected, so OK starts disabled.
        /// </summary>
        public SchedulerEditForm(SchedulerAction action)
        {
            InitializeComponent();

            Icon = ZalraDor.AppIcon;
            this.Text = resources["edit_title"];
            buttonOK.Text = resources.OK;
            buttonCancel.Text =resources.Cancel;
            labelTime.Text = resources["edit_time"];
            labelAction.Text = resources["edit_action"];

            // setup comboboxes
            foreach (string c in SchedulerAction.Actions)
            {
                // Combo index i stands for Actions[i], so buttonOK_Click maps SelectedIndex
                // straight back to the raw name. It never reverses the localized text.
                comboBoxAction.Items.Add(SchedulerAction.LocalizeAction(c));
            }
            
            if (action != null)
            {
                int i;
                // If the action's name is not in the list, nothing is selected and OK stays
                // disabled until one is chosen.
                for (i = 0; i < SchedulerAction.Actions.Length; i++)
                {
                    // The loop does not stop at a match, so with duplicate names the last one is
                    // selected. Setting SelectedIndex raises SelectedIndexChanged, which reruns
                    // CheckEnabled.
                    if (SchedulerAction.Actions[i] == action.Action)
                        comboBoxAction.SelectedIndex = i;
                }
                
                // Assigning Text runs textBoxTime_TextChanged, which updates lastTimeText and
                // calls CheckEnabled. So a task whose action and time are both valid opens with OK
                // already enabled.
                textBoxTime.Text = SchedulerUtil.FormatTime(action.Time);
                // The enabled flag is not editable here; it is carried over from the edited task,
                // and new tasks start enabled.
                enabled = action.Enabled;
            }
            else
            {
                enabled = true;
            }
            WinUtil.InitColors(this);
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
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
            this.textBoxTime = new System.Windows.Forms.TextBox();
            this.comboBoxAction = new System.Windows.Forms.ComboBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelTime = new System.Windows.Forms.Label();
            this.labelAction = new System.Windows.Forms.Label();
            this.labelTimeFormat = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBoxTime
            // 
            this.textBoxTime.Location = new System.Drawing.Point(64, 20);
            this.textBoxTime.MaxLength = 5;
            this.textBoxTime.Name = "textBoxTime";
            this.textBoxTime.Size = new System.Drawing.Size(48, 20);
            this.textBoxTime.TabIndex = 0;
            this.textBoxTime.Text = "";
            this.textBoxTime.TextChanged += new System.EventHandler(this.textBoxTime_TextChanged);
            // 
            // comboBoxAction
            // 
            this.comboBoxAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxAction.Location = new System.Drawing.Point(64, 52);
            this.comboBoxAction.MaxDropDownItems = 12;
            this.comboBoxAction.Name = "comboBoxAction";
            this.comboBoxAction.Size = new System.Drawing.Size(280, 21);
            this.comboBoxAction.TabIndex = 1;
            this.comboBoxAction.SelectedIndexChanged += new System.EventHandler(this.comboBoxAction_SelectedIndexChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Enabled = false;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(188, 96);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(268, 96);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelTime
            // 
            this.labelTime.Location = new System.Drawing.Point(20, 20);
            this.labelTime.Name = "labelTime";
            this.labelTime.Size = new System.Drawing.Size(40, 23);
            this.labelTime.TabIndex = 4;
            this.labelTime.Text = "Time:";
            this.labelTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelAction
            // 
            this.labelAction.Location = new System.Drawing.Point(20, 52);
            this.labelAction.Name = "labelAction";
            this.labelAction.Size = new System.Drawing.Size(48, 23);
            this.labelAction.TabIndex = 5;
            this.labelAction.Text = "Action:";
            this.labelAction.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelTimeFormat
            // 
            this.labelTimeFormat.Location = new System.Drawing.Point(136, 20);
            this.labelTimeFormat.Name = "labelTimeFormat";
            this.labelTimeFormat.Size = new System.Drawing.Size(72, 24);
            this.labelTimeFormat.TabIndex = 6;
            this.labelTimeFormat.Text = "HH:MM";
            this.labelTimeFormat.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // SchedulerEditForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(354, 128);
            this.Controls.Add(this.labelTimeFormat);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.comboBoxAction);
            this.Controls.Add(this.textBoxTime);
            this.Controls.Add(this.labelAction);
            this.Controls.Add(this.labelTime);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SchedulerEditForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Scheduler Task";
            this.Load += new System.EventHandler(this.SchedulerEditForm_Load);
            this.ResumeLayout(false);
        }
        #endregion
        
        /// <summary>
        /// Action is cleared here as well, so the caller sees null after Cancel.
        /// </summary>
        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            Action = null;
            Close();
        }

        /// <summary>
        /// OK is also the AcceptButton, so Enter lands here. With invalid input the dialog simply
        /// stays open.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            // Checked again so ParseTime cannot yield -1 and SelectedIndex cannot be -1 when
            // building the action.
            if (IsEnabled())
            {
                Action = new SchedulerAction();
                Action.Time = SchedulerUtil.ParseTime(textBoxTime.Text);
                Action.Action = SchedulerAction.Actions[comboBoxAction.SelectedIndex];
                Action.Enabled = enabled;
                Close();
            }
        }
        
        private void SchedulerEditForm_Load(object sender, System.EventArgs e)
        {
            using (Graphics g = this.CreateGraphics())
            {
                // Layout runs on Load, after the constructor has set the localized texts, so the
                // widths match the real strings. The labels are measured before inputLeft is
                // taken, and the format label is placed after textBoxTime has moved.
                WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
                WinUtil.FixButtons(g, buttonOK, buttonCancel);
                WinUtil.FixLayout(g, labelTime);
                WinUtil.FixLayout(g, labelAction);
                // Input fields start 8 px right of the wider label.
                int inputLeft = Math.Max(labelTime.Right, labelAction.Right) + 8;
                textBoxTime.Left = inputLeft;
                comboBoxAction.Left = inputLeft;
                labelTimeFormat.Left = textBoxTime.Right + 8;
                WinUtil.AlignRight(comboBoxAction, buttonCancel.Right);
            }
        }

        /// <summary>
        /// Trace, typing "1" then "2": "12" becomes "12:". The nested call turns that into "12:00"
        /// and selects the minutes. Back in this outer call, text is still "12:", so it builds
        /// "12:00" again. Because Text is unchanged, no further event fires, and the "00" is
        /// reselected.
        /// </summary>
        private void textBoxTime_TextChanged(object sender, EventArgs e)
        {
            string text = textBoxTime.Text;
            // Typing the second digit turns "1" into "12:" and then "12:00". Requiring a
            // one-character previous text keeps this from firing when backspacing from "12:" to
            // "12". Assigning Text raises this handler again when the value changes.
            if (text.Length == 2 && Char.IsDigit(text, 0) && Char.IsDigit(text, 1)
                && lastTimeText.Length == 1)
            {
                // we just typed the last digit => start typing minutes
                text += ":";
                textBoxTime.Text = text;
                textBoxTime.Select(text.Length, 0);
            }
            
            // Typing ":" after the auto-inserted colon would give "12::".
            if (text.EndsWith("::"))
            {
                // another ":" => drop the duplicate
                text = text.Substring(0, text.Length - 1);
                textBoxTime.Text = text;
                textBoxTime.Select(text.Length, 0);
            }
            
            if (text.EndsWith(":"))
            {
                // add minute placeholder '00'
                text += "00";
                textBoxTime.Text = text;
                // Selects the "00" so the next keystrokes replace the minutes; "HH:MM" fits
                // MaxLength 5.
                textBoxTime.Select(text.Length - 2, 2);
            }
            
            // Holds the text after any fixup, so the next call's one-character check compares
            // against what the box really showed.
            lastTimeText = text;
            CheckEnabled();
        }

        private void comboBoxAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckEnabled();
        }

        /// <summary>
        /// Both input handlers call this, so OK follows every change to either field.
        /// </summary>
        private void CheckEnabled()
        {
            buttonOK.Enabled = IsEnabled();
        }
        
        /// <summary>
        /// Valid only when an action is selected and the time text parses.
        /// </summary>
        private bool IsEnabled()
        {
            if (comboBoxAction.SelectedIndex < 0)
                return false;
            int _time = SchedulerUtil.ParseTime(textBoxTime.Text);
            // ParseTime returns -1 for text it cannot read as a time.
            if (_time == -1)
                return false;
            return true;
        }
    }
}
