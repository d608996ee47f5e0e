/*
 * Admin dialog that looks up an account by login over the admin RPC service and shows its fields
 * as key/value rows. Query fills the table and enables the ban and upload buttons according to the
 * account's state. currentLogin and uploadEnabled keep that result so the button handlers can act
 * on it, and editing the login text clears them. Every RPC call runs synchronously on the UI
 * thread through Run, which shows a busy state and reports failures in a message box.
 */
using System;
using NntpApp.forms;
using NntpApp.controls;
using System.Collections.Generic;
using NntpApp.util;
using System.Threading;
using System.Windows.Forms;

namespace NntpApp.nntp.server
{
    public partial class AdminAccountForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Null means no account is loaded; every action handler returns early in that case.
        /// </summary>
        private string currentLogin;
        /// <summary>
        /// Upload state as of the last query; the toggle sends its negation.
        /// </summary>
        private bool uploadEnabled;

        public AdminAccountForm()
        {
            InitializeComponent();
            InitTable();

            Icon = ZalraDor.AppIcon;
            WinUtil.InitColors(this);
        }

        /// <summary>
        /// Two unsortable columns, 125 and 200 wide, so rows keep the order in which Query adds
        /// them.
        /// </summary>
        private void InitTable()
        {
            Table<KeyValue>.Column col = tableInfo.AddColumn("key", "", 125);
            col.AddText(delegate(KeyValue k) { return k.Key; });
            col.CanSort = false;
            col = tableInfo.AddColumn("value", "", 200);
            col.AddText(delegate(KeyValue k) { return k.Value; });
            col.CanSort = false;
        }

        private void AdminAccountForm_FormClosed(object sender, EventArgs e)
        {
            Dispose();
        }

        /// <summary>
        /// The upload button is not disabled here, but its handler does nothing once currentLogin
        /// is null.
        /// </summary>
        private void textBoxLogin_TextChanged(object sender, EventArgs e)
        {
            if (tableInfo.Items.Count > 0)
            {
                tableInfo.Items = new List<KeyValue>();
                tableInfo.Refresh();
            }
            buttonQuery.Enabled = StringUtil.IsNotEmpty(textBoxLogin.Text);
            buttonRemoveChatBan.Enabled = false;
            buttonRemoveCommentBan.Enabled = false;
            currentLogin = null;
        }

        private void buttonQuery_Click(object sender, EventArgs e)
        {
            string login = textBoxLogin.Text.Trim();
            if (login == "") return;
            // Adds the prefix when it is missing: "123" becomes "avi123", while "AVI123" is left
            // as is because the check ignores case.
            if (!login.ToLower().StartsWith("avi")) login = "avi" + login;

            AdminAccountInfo account = null;
            // If the call throws, Run shows the error first, account stays null, and the table
            // then shows "Account not found."
            Run(delegate()
            {
                using (RpcClient client = new RpcClient(RpcClient.ServerType.Admin))
                {
                    account = client.GetAccount(login);
                }
            });

            List<KeyValue> items = new List<KeyValue>();

            if (account == null)
            {
                Add(items, "Error", "Account not found.");
                currentLogin = null;
                uploadEnabled = false;
                buttonRemoveChatBan.Enabled = false;
                buttonRemoveCommentBan.Enabled = false;
                buttonToggleUpload.Enabled = false;
            }
            else
            {
                currentLogin = account.Login;
                uploadEnabled = account.UploadEnabled;

                Add(items, "Login", account.Login);
                Add(items, "FoundDatabase", account.FoundDatabase);
                Add(items, "AllowRename", account.AllowRenameFilegroups);
                Add(items, "AllowThumbnails", account.AllowThumbnails);
                Add(items, "ChatBanned", account.ChatBanned);
                Add(items, "Role", account.Role);
                Add(items, "PPType", account.PPType);
                Add(items, "PP", account.PP);
                Add(items, "OS", account.OS);
                Add(items, "Version", account.Version);
                Add(items, "TrialExpired", account.TrialExpired);
                Add(items, "FoundRadius", account.FoundRadius);
                Add(items, "RadiusEnabled", account.RadiusEnabled);
                Add(items, "Flatrate", account.Flatrate);
                // Integer division by 10^9 truncates to decimal gigabytes; 1,999,999,999 bytes
                // shows as "1 GB".
                Add(items, "Downloaded", (account.BytesDownloaded / 1000000000L) + " GB");
                Add(items, "Remaining", (account.BytesRemaining / 1000000000L) + " GB");
                Add(items, "Uploaded", (account.BytesUploaded / 1000000000L) + " GB");
                Add(items, "UploadEnabled", account.UploadEnabled);

                // Enabled when renaming is not allowed; removing the ban sets AllowRename back to
                // true.
                buttonRemoveCommentBan.Enabled = !account.AllowRenameFilegroups;
                buttonRemoveChatBan.Enabled = account.ChatBanned;
                // Toggling upload is offered only when the account was found in RADIUS.
                buttonToggleUpload.Enabled = account.FoundRadius;
                buttonToggleUpload.Text = account.UploadEnabled ? "Disable Upload" : "Enable Upload";
            }

            tableInfo.Items = items;
            tableInfo.Refresh();
        }

        /// <summary>
        /// Clears the busy state in finally even when run throws. Returns false after showing and
        /// logging the error, so callers update buttons only on success.
        /// </summary>
        private bool Run(ThreadStart run)
        {
            try
            {
                WinUtil.SetBusy(this, true);
                try
                {
                    run();
                }
                finally
                {
                    WinUtil.SetBusy(this, false);
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message);
                AppLog.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// These overloads turn bools into "true"/"false" and longs into their digits before adding
        /// a row.
        /// </summary>
        private void Add(List<KeyValue> list, string key, bool value)
        {
            Add(list, key, value ? "true" : "false");
        }

        private void Add(List<KeyValue> list, string key, long value)
        {
            Add(list, key, value.ToString());
        }

        private void Add(List<KeyValue> list, string key, string value)
        {
            list.Add(new KeyValue(key, value));
        }

        /// <summary>
        /// Uses an Admin-type client, while the chat-ban and upload handlers use RpcClient.Edit().
        /// </summary>
        private void buttonRemoveCommentBan_Click(object sender, EventArgs e)
        {
            if (currentLogin == null)
                return;

            bool ok = Run(delegate()
            {
                using (RpcClient client = new RpcClient(RpcClient.ServerType.Admin))
                {
                    client.SetAccountAllowRename(currentLogin, true);
                }
            });
            if (ok)
                buttonRemoveCommentBan.Enabled = false;
        }

        private void buttonRemoveChatBan_Click(object sender, EventArgs e)
        {
            if (currentLogin == null)
                return;

            bool ok = Run(delegate()
            {
                using (RpcClient client = RpcClient.Edit())
                {
                    client.SetAccountRemoveChatBan(currentLogin);
                }
            });
            if (ok)
                buttonRemoveChatBan.Enabled = false;
        }

        private void buttonToggleUpload_Click(object sender, EventArgs e)
        {
            if (currentLogin == null)
                return;

            bool ok = Run(delegate()
            {
                using (RpcClient client = RpcClient.Edit())
                {
                    client.SetAccountUploadEnabled(currentLogin, !uploadEnabled);
                }
            });
            // uploadEnabled and the button text are not refreshed, so the new state only shows
            // after another Query.
            if (ok)
                buttonToggleUpload.Enabled = false;
        }

        /// <summary>
        /// Escape closes the form even though no cancel button is set.
        /// </summary>
        protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
        {
            if (keyData == System.Windows.Forms.Keys.Escape)
            {
                Close();
                return true;
            }

            return base.ProcessDialogKey(keyData);
        }
    }
}
