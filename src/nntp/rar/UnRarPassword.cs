/*
 * Supplies passwords to an Unrar instance through its PasswordRequired event. Archives are
 * identified by an MD5-based hash of the archive's leading bytes and its length. For each request,
 * candidates come from the shared local cache, then from the password service (queried once per
 * hash per process), then from the user. A candidate is never repeated within one session. Callers
 * construct the object for a file, call AddHandler before extracting, and call OnUncompressSuccess
 * after a successful extraction. That last call caches the working password and may submit it to
 * the service.
 */
using System;
using System.IO;

using NntpApp.util;
using NntpApp.nntp.server;

namespace NntpApp.nntp.rar
{
    public class UnRarPassword
    {
        /// <summary>
        /// Null when the file is missing or hashing failed. Local and service lookups are then
        /// skipped, and only the user can supply a password.
        /// </summary>
        private string hash;
        private bool askUser;
        private string lastPassword = null;
        private string allowSubmitPassword;
        private Set<string> triedPasswords = new Set<string>();


        #region STATIC
        /// <summary>
        /// These maps are shared by all instances and each is guarded by locking on itself.
        /// localPasswords maps an archive hash to its candidate passwords.
        /// </summary>
        private static Map<string, string[]> localPasswords = new Map<string, string[]>();
        private static Set<string> queriedServerForHashes = new Set<string>();
        #endregion


        #region INIT
        public UnRarPassword(string rarFile, bool askUser)
        {
            hash = GetFileHash(rarFile);
            this.askUser = askUser;
        }

        /// <summary>
        /// Starts a fresh session: the last password and the tried set are cleared, and a new
        /// handler is attached to this Unrar instance.
        /// </summary>
        public void AddHandler(Unrar unrar)
        {
            lastPassword = null;
            triedPasswords.Clear();
            unrar.PasswordRequired += new PasswordHandler(this).PasswordRequired;
        }

        public void OnUncompressSuccess()
        {
            // Nothing is cached unless a password was actually handed out and the archive hash is
            // known. The cache entry is then replaced by this single working password.
            if (hash != null && lastPassword != null)
            {
                lock (localPasswords)
                {
                    localPasswords[hash] = new string[] { lastPassword };
                }
                // Only a password marked for submission goes to the service. That is either one
                // the user agreed to share or one that came from the service. A failed send is
                // logged and does not affect the extraction result.
                if (lastPassword != null && allowSubmitPassword != null && allowSubmitPassword == lastPassword)
                {
                    // Send password to server
                    try
                    {
                        RpcClient rpc = new RpcClient();
                        try
                        {
                            rpc.SendRarPassword(hash, lastPassword);
                        }
                        finally
                        {
                            rpc?.Dispose();
                        }
                    }
                    catch (Exception ee)
                    {
                        AppLog.Log("Send rar password", ee);
                    }
                }
            }
            lastPassword = null;
        }
        #endregion

        #region UTIL
        private string GetFileHash(string path)
        {
            try
            {
                if (FileUtil.ExistsFile(path))
                {
                    // The key combines the MD5 of the start of the file with the file length.
                    // Example: two archives with the same start but different lengths get
                    // different keys.
                    return MD5Util.GetMD5String(GetFileStartHash(path) + "|" + new FileInfo(path).Length);
                }
            }
            catch (Exception ee)
            {
                AppLog.Log(ee);
            }

            return null;
        }

        private string GetFileStartHash(string path)
        {
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            Stream s = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            try
            {
                MemoryStream mem = new MemoryStream();
                StreamUtil.Copy(s, mem, 100 * 1000);
                return MD5Util.GetMD5String(mem.ToArray());
            }
            finally
            {
                s.Close();
            }
        }
        #endregion

        #region PASSWORD
        private string[] GetLocalPassword()
        {
            if (hash == null)
            {
                return null;
            }
            string[] ret;
            lock (localPasswords)
            {
                ret = localPasswords[hash];
            }
            return ret;
        }

        /// <summary>
        /// Each hash is sent to the service at most once per process. The hash is marked as queried
        /// only after the call returns, so a call that threw can be repeated later. A non-null
        /// answer also replaces the local cache entry. Later calls return null, but FindPassword
        /// still reaches those passwords through the local cache.
        /// </summary>
        public string[] GetServerPassword()
        {
            if (hash == null)
            {
                return null;
            }
            lock (queriedServerForHashes)
            {
                if (queriedServerForHashes.Contains(hash))
                {
                    return null;
                }
            }
            try
            {
                RpcClient rpc = new RpcClient();
                try
                {
                    string[] passwords = rpc.QueryRarPassword(hash);
                    if (passwords != null)
                    {
                        lock (localPasswords)
                        {
                            localPasswords[hash] = passwords;
                        }
                    }
                    lock (queriedServerForHashes)
                    {
                        queriedServerForHashes.Add(hash);
                    }
                    return passwords;
                }
                finally
                {
                    rpc?.Dispose();
                }
            }
            catch (Exception ee)
            {
                AppLog.Log("Query rar password", ee);
            }
            return null;
        }

        /// <summary>
        /// A password is marked for submission only when the user chose to submit. An empty answer
        /// is later treated by FindPassword as no password.
        /// </summary>
        private string AskUserForPassword()
        {
            if (!askUser)
            {
                return null;
            }
            bool submit;
            string password = AppCommands.Instance.AskRarArchivePassword(out submit);
            if (password != null)
            {
                if (submit)
                {
                    allowSubmitPassword = password;
                }
            }
            return password;
        }
        #endregion


        #region DELEGATE
        private class PasswordHandler
        {
            private UnRarPassword main;

            public PasswordHandler(UnRarPassword main)
            {
                this.main = main;
            }

            /// <summary>
            /// Returning null stops the extraction and resets the session. Otherwise the chosen
            /// password is remembered for OnUncompressSuccess and added to the tried set, so the
            /// next request for this archive gets the next candidate. Example: with cached
            /// passwords ["a", "b"], the first request gets "a", the second gets "b", and the third
            /// falls through to the service.
            /// </summary>
            public void PasswordRequired(object sender, PasswordRequiredEventArgs e)
            {
                string pwd = FindPassword();

                if (pwd == null)
                {
                    e.ContinueOperation = false;
                    main.lastPassword = null;
                    main.triedPasswords = new Set<string>();
                }
                else
                {
                    e.ContinueOperation = true;
                    e.Password = pwd;
                    main.lastPassword = pwd;
                    main.triedPasswords.Add(pwd);
                }
            }

            private string FindPassword()
            {
                string password;

                if (main.hash != null)
                {
                    // Check if password already exists
                    password = FindPassword(main.GetLocalPassword());
                    if (password != null)
                    {
                        return password;
                    }

                    // Try to find password on server
                    password = FindPassword(main.GetServerPassword());
                    if (password != null)
                    {
                        // Passwords found through the service lookup are marked as allowed to
                        // submit.
                        main.allowSubmitPassword = password;
                        return password;
                    }
                }

                // Ask the user
                password = main.AskUserForPassword();
                if (StringUtil.IsNotEmpty(password))
                {
                    return password;
                }

                return null;
            }

            private string FindPassword(string[] pwds)
            {
                // A password this returns is not marked as allowed to submit; the caller marks
                // passwords that came from the service.
                bool local = true;
                if (pwds != null)
                {
                    foreach (string p in pwds)
                    {
                        if (StringUtil.IsNotEmpty(p) && !main.triedPasswords.Contains(p))
                        {
                            main.allowSubmitPassword = local ? null : p;
                            return p;
                        }
                    }
                }
                return null;
            }
        }
        #endregion
    }
}
