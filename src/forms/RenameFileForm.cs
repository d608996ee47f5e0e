using System;
using System.IO;
using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// Renames a downloaded file in its folder. The Files tab drops the old name through the
	/// FileDeleted event.
	/// </summary>
	public class RenameFileForm : InputTextForm
	{
		static XResource resources = new XResource("Rename File");

		public RenameFileForm(string path)
			: base(resources.Title, resources["labelName"], FileNameUtil.GetFilenameWithoutFolder(path),
				delegate(string name) { return Rename(path, name); })
		{
			this.Name = "RenameFileForm";
		}

		/// <summary>
		/// The file keeps its folder; an unchanged name just closes, a taken one keeps the dialog open.
		/// </summary>
		private static bool Rename(string path, string name)
		{
			if (name == FileNameUtil.GetFilenameWithoutFolder(path))
				return true;
			string newPath = Path.Combine(FileNameUtil.GetFolder(path), name);
			try
			{
				if (File.Exists(newPath))
				{
					MessageBox.Show(resources["file_exists"], resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return false;
				}
				File.Move(path, newPath);
				AppEvents.FireFileDeleted(path);
				return true;
			}
			catch (Exception ex)
			{
				AppLog.Log(ex);
				MessageBox.Show(name + ": " + ex.Message, resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
		}
	}
}
