using System.Windows.Forms;
using NntpApp.nntp;
using NntpApp.util;

namespace NntpApp.forms
{
	/// <summary>
	/// File > Open link: a pasted zalrador: link is opened as if it had been clicked.
	/// </summary>
	public class OpenZalradorLinkForm : InputTextForm
	{
		static XResource resources = new XResource("Open Link");

		public OpenZalradorLinkForm()
			: base(resources.Title, resources["labelLink"], "", OpenLink)
		{
			this.Name = "OpenZalradorLinkForm";
		}

		/// <summary>
		/// An invalid link keeps the dialog open; a valid one is opened and closes it.
		/// </summary>
		private static bool OpenLink(string link)
		{
			if (!ZalradorLinkUtil.IsValidLink(link))
			{
				MessageBox.Show(resources["invalid_link"], resources.Title, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			ZalradorLinkUtil.OpenLink(ZalraDor.Instance, link, true);
			return true;
		}
	}
}
