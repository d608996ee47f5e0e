/*
 * Holds a named folder path. Two targets are equal only when both name and path match, and the
 * hash XORs both hashes so equal targets hash alike.
 */
namespace NntpApp.nntp.autodl
{
	public class FolderTarget
	{
		public string Name;
		public string Path;
		public override string ToString()
		{
			return this.Name;
		}
		public override bool Equals(object obj)
		{
			FolderTarget folderTarget = obj as FolderTarget;
			return folderTarget != null && folderTarget.Name == this.Name && folderTarget.Path == this.Path;
		}
		public override int GetHashCode()
		{
			return this.Name.GetHashCode() ^ this.Path.GetHashCode();
		}
	}
}
