/*
 * Holds one category's download folder and two subfolder flags.
 */
namespace NntpApp.nntp.config
{
    public class GroupTypeConfig
    {
        public string Folder;
        public bool SubFilegroup;
        public bool SubNewsgroup;

        public GroupTypeConfig()
        {
        }
    }
}
