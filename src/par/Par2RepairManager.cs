using System;
using System.Collections.Generic;
using NntpApp.nntp;
using NntpApp.nntp.verify;
using NntpApp.util;

namespace NntpApp.par
{
    /// <summary>
    /// Keeps one repair window per verify set: opening a file of a set whose window is open brings
    /// that window to the front.
    /// </summary>
    public class Par2RepairManager
    {
        public static readonly Par2RepairManager Instance = new Par2RepairManager();

        private Map<string, Par2RepairForm> forms = new Map<string, Par2RepairForm>();

        private Par2RepairManager()
        {
        }

        /// <summary>
        /// False when path is no readable verify file.
        /// </summary>
        public bool Open(string path, List<Article> articles)
        {
            try
            {
                if (!VerifyUtil.IsVerifyFile(path) || !FileUtil.ExistsFile(path))
                {
                    return false;
                }
                string key = VerifyUtil.GetFileHash(path);
                Par2RepairForm form = forms[key];
                if (form == null || form.IsDisposed)
                {
                    form = new Par2RepairForm(path, articles);
                    forms[key] = form;
                    form.Show();
                }
                form.Activate();
                return true;
            }
            catch (Exception e)
            {
                AppLog.Log(e);
                return false;
            }
        }

        public void Closed(Par2RepairForm form)
        {
            foreach (KeyValuePair<string, Par2RepairForm> entry in new List<KeyValuePair<string, Par2RepairForm>>(forms))
            {
                if (entry.Value == form)
                {
                    forms.Remove(entry.Key);
                }
            }
        }
    }
}
