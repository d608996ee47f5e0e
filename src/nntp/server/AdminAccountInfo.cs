/*
 * Plain field container for account details such as login, role, permission flags and byte
 * counters. It has no behaviour, so the code that fills and reads it decides what each value
 * means.
 */
using System;

namespace NntpApp.nntp.server
{
    public class AdminAccountInfo
    {
        public string Login;
        public bool FoundDatabase;
        public bool AllowRenameFilegroups;
        public bool AllowThumbnails;
        public bool ChatBanned;
        public string Role;
        public string PPType;
        public string PP;
        public string OS;
        public string Version;
        public bool TrialExpired;
        public bool FoundRadius;
        public bool RadiusEnabled;
        public bool Flatrate;
        public long BytesDownloaded;
        public long BytesRemaining;
        public long BytesUploaded;
        public bool UploadEnabled;
        public int Flags;
    }
}
