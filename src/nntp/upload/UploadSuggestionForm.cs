/*
 * Dialog that sends a website suggestion (link, comment and email) to the upload-suggestion RPC
 * service. All visible texts come from a shared XResource. Send is enabled only while
 * UploadUtil.IsValidUploadLink accepts the link, and the form closes only after a successful send.
 */
using System;
using System.Windows.Forms;
using NntpApp.util;
using NntpApp.forms;
using NntpApp.nntp.server;

namespace NntpApp.nntp.upload
{
    public partial class UploadSuggestionForm : Form
    {
        /// <summary>
        /// Shared by every instance; its keys and titles supply the labels and messages.
        /// </summary>
        private static XResource resources = new XResource("Upload Suggestion");

        public UploadSuggestionForm()
        {
            InitializeComponent();
            WinUtil.InitColors(this);
            this.Icon = ZalraDor.Instance.Icon;
            this.Text = resources.Title;
            buttonCancel.Text = resources.Cancel;
            buttonSend.Text = resources.OK;
            labelLink.Text = resources["label_link"];
            labelComment.Text = resources["label_comment"];
            labelEMail.Text = resources["label_email"];
        }

        private void UploadSuggestion_Load(object sender, EventArgs e)
        {
            // Setting the text here raises TextChanged, so Send starts enabled or disabled
            // according to the prefilled value.
            textBoxLink.Text = "http://";

            using (System.Drawing.Graphics g = this.CreateGraphics())
            {
                WinUtil.FixButtons(g, buttonSend, buttonCancel);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonSend_Click(object sender, EventArgs e)
        {
            if(SendSuggestion())
                Close();
        }

        /// <summary>
        /// Any exception clears the busy state, logs it, shows the error text and returns false, so
        /// the form stays open with the input kept. On success an information message is shown and
        /// true closes the form.
        /// </summary>
        private bool SendSuggestion()
        {
            string link = textBoxLink.Text;
            string comment = textBoxComment.Text;
            string email = textBoxEMail.Text;
            WinUtil.SetBusy(this, true);
            try
            {
                using (RpcClient client = new RpcClient(RpcClient.ServerType.UploadSuggestion))
                {
                    UploadWishlistRpc.CreateUploadWishlist(client, link, comment, email);
                }
            }
            catch (Exception ex)
            {
                WinUtil.SetBusy(this, false);
                AppLog.Log(ex);
                MessageBox.Show(this, resources["msg_error"], resources.Title,
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            WinUtil.SetBusy(this, false);
            MessageBox.Show(this, resources.TranslateAppName(resources["msg_ok"], false), 
                resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return true;
        }

        private void UploadSuggestion_Activated(object sender, EventArgs e)
        {
            textBoxLink.Focus();
            // Places the caret after the prefilled text so typing continues the URL.
            textBoxLink.Select(textBoxLink.Text.Length, 0);
        }

        private void textBoxLink_TextChanged(object sender, EventArgs e)
        {
            // Re-evaluated on every edit, so Send follows the current link text.
            buttonSend.Enabled = UploadUtil.IsValidUploadLink(textBoxLink.Text, false);
        }
    }
}
