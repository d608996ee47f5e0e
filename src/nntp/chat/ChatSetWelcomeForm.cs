/*
 * Dialog for viewing and editing the chat welcome message on the chat RPC server. On load, a
 * worker thread fetches the message into welcomeMsg, then marshals LoadWelcomeMsg2 to the UI
 * thread. That method fills and enables the text box, or closes the form if the fetch failed. OK
 * copies the edited text into the same field and starts a second worker that saves it. The worker
 * then marshals SaveWelcome2, which closes the form on success or re-enables OK on failure. The
 * text box and OK start disabled, so nothing can be edited or submitted before loading finishes.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.nntp.server;
using NntpApp.util;

namespace NntpApp.nntp.chat {
    public class ChatSetWelcomeForm : System.Windows.Forms.Form {
        private static XResource resources = new XResource("Chat Tab");

        
        private System.Windows.Forms.TextBox textBoxMsg;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public ChatSetWelcomeForm() {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Button and title texts come from the resource table and replace the designer's
            // literal strings.
            buttonOK.Text = resources.OK;
            buttonCancel.Text = resources.Cancel;
            this.Text =resources["welcome_msg"];

            WinUtil.InitColors(this);

            this.Icon = WinUtil.MainWindow.GetIcon();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.textBoxMsg = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxMsg
            // 
            this.textBoxMsg.AcceptsReturn = true;
            this.textBoxMsg.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxMsg.Enabled = false;
            this.textBoxMsg.Location = new System.Drawing.Point(8, 8);
            this.textBoxMsg.Multiline = true;
            this.textBoxMsg.Name = "textBoxMsg";
            this.textBoxMsg.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxMsg.Size = new System.Drawing.Size(468, 152);
            this.textBoxMsg.TabIndex = 0;
            this.textBoxMsg.Text = "";
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Enabled = false;
            this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOK.Location = new System.Drawing.Point(318, 168);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(398, 168);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // ChatSetWelcomeForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(486, 200);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxMsg);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChatSetWelcomeForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Change Welcome Message";
            this.Load += new System.EventHandler(this.ChatSetWelcomeForm_Load);
            this.Closed += new System.EventHandler(this.ChatSetWelcomeForm_Closed);
            this.Activated += new System.EventHandler(this.ChatSetWelcomeForm_Activated);
            this.ResumeLayout(false);

        }
        #endregion

        private void ChatSetWelcomeForm_Load(object sender, System.EventArgs e) {

            using (Graphics g = this.CreateGraphics()) {
                
                WinUtil.FixOKCancel(this, buttonOK, buttonCancel);
                WinUtil.FixButtons(g, new Button[] { buttonCancel, buttonOK });
            }

            // The fetch runs on a named background thread, and its result reaches the controls
            // only through LoadWelcomeMsg2.
            ThreadUtil.StartThread("LoadWelcomeMsg", new ThreadStart(LoadWelcomeMsg));
        }

        /// <summary>
        /// This field is shared across threads. LoadWelcomeMsg writes it and LoadWelcomeMsg2 reads
        /// it. buttonOK_Click also writes it, and SaveWelcome reads it.
        /// </summary>
        private string welcomeMsg;

        private void LoadWelcomeMsg() {
            // Disable whole form from here until welcomeMsg is loaded
            WinUtil.SetBusy(this, true);

            try
            {
                // Cleared first, so any failure leaves null, which LoadWelcomeMsg2 treats as a
                // signal to close the form.
                welcomeMsg = null;

                using (RpcClient client = new RpcClient(RpcClient.ServerType.Chat))
                {
                    welcomeMsg = client.ChatGetWelcomeMessage();
                }
            }
            catch (Exception e)
            {
                AppLog.Log(e);
            }

            // The busy state is cleared whether or not the fetch succeeded.
            WinUtil.SetBusy(this, false);

            try
            {
                // Invoke blocks this worker until the UI update has run. If the form is already
                // disposed, Invoke throws and the exception is only logged.
                this.Invoke(new ThreadStart(LoadWelcomeMsg2));
            }
            catch (Exception e)
            {
                AppLog.Log(e);
            }
        }

        private void LoadWelcomeMsg2() {
            try {
                // The form may have been closed while the fetch was still running.
                if (this.IsDisposed) return;

                if (welcomeMsg == null)
                {
                    this.Close();
                    return;
                }

                textBoxMsg.Enabled = true;
                textBoxMsg.Text = welcomeMsg;
                buttonOK.Enabled = true;

                textBoxMsg.Focus();
                // Puts the caret at the start instead of leaving the whole message selected.
                textBoxMsg.Select(0, 0);
            }
            catch (Exception e) {
                AppLog.Log(e);
            }
        }

        private void ChatSetWelcomeForm_Closed(object sender, System.EventArgs e) {
            // The form disposes itself on close, so an instance cannot be shown again afterwards.
            this.Dispose();
        }

        private void buttonOK_Click(object sender, System.EventArgs e) {
            welcomeMsg = textBoxMsg.Text;
            // OK stays disabled during the save, so a second save cannot start. SaveWelcome2
            // re-enables it only on failure.
            buttonOK.Enabled = false;
            ThreadUtil.StartThread("SaveWelcomeMsg", new ThreadStart(SaveWelcome));
        }

        /// <summary>
        /// Set by the save worker and read by SaveWelcome2 on the UI thread. It is true only if the
        /// RPC call returned without throwing.
        /// </summary>
        private bool saved = false;

        private void SaveWelcome() {
            // Disable whole form from here until welcomeMsg is saved
            WinUtil.SetBusy(this, true);

            try
            {
                saved = false;

                using (RpcClient client = new RpcClient(RpcClient.ServerType.Chat))
                {
                    client.ChatSetWelcomeMessage(welcomeMsg);
                }

                saved = true;
            }
            catch (Exception e)
            {
                AppLog.Log(e);
            }

            WinUtil.SetBusy(this, false);

            try
            {
                this.Invoke(new ThreadStart(SaveWelcome2));
            }
            catch (Exception e)
            {
                AppLog.Log(e);
            }
        }

        private void SaveWelcome2() {
            if (saved) {
                this.Close();
            } else {
                buttonOK.Enabled = true;
            }
        }

        private void buttonCancel_Click(object sender, System.EventArgs e) {
            this.Close();
        }

        private void ChatSetWelcomeForm_Activated(object sender, EventArgs e) {
            textBoxMsg.Focus();
        }
    }
}
