using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Tells the user that no program is registered to open files of a type.
	/// </summary>
	public static class FiletypeInfo
	{
		private static XResource resources = new XResource("File Type Info");

		public static void ShowFileTypeInfo(string extension)
		{
			MessageBox.Show(ZalraDor.Instance, resources["text", extension], resources.Title,
				MessageBoxButtons.OK, MessageBoxIcon.Information);
		}
	}
}
