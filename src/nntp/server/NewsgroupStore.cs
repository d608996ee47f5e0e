/*
 * Declares the delegate type for notifying that a Filegroup thread received a new title.
 */
using NntpApp.util;

namespace NntpApp.nntp.server
{
  public delegate void ThreadRenamedDlg(Filegroup thread, string newTitle);
}
