/*
 * Base page of the multi-step new-upload form. Subclasses override the empty hooks to load an
 * upload, react to activation, validate, and update Next.
 */
using System.Drawing;
using System.Windows.Forms;
using NntpApp.util;

namespace NntpApp.nntp.upload
{
	public class NewUploadPanel : UserControl
	{
		protected static XResource resources = new XResource("New Upload");

		public NewUploadForm Parent;

		void InitializeComponent()
		{
			SuspendLayout();
			// 
			// NewUploadPanel
			// 
			Name = "NewUploadPanel";
			Size = new Size(446, 294);
			ResumeLayout(false);

		}

		public NewUploadPanel()
		{
		}

		public virtual void CheckNextButtonEnabled()
		{
		}

		public virtual void Init(Upload upload)
		{
		}

		public virtual void PanelActivated()
		{
		}

		public virtual bool Verify()
		{
			return true;
		}
	}
}
