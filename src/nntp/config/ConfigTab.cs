using System;
using System.Windows.Forms;

namespace NntpApp.nntp.config {
	/// <summary>
	/// A page of the settings dialog. ConfigForm calls CfgLoad when the page is first opened,
	/// CfgValidate, CfgSave and CfgFinished on OK, and CfgSwitch before another page is shown.
	/// </summary>
	public class ConfigTab : UserControl {
		public virtual void CfgLoad() {
		}
		public virtual void CfgValidate() {
		}
		public virtual void CfgSave() {
		}
		public virtual void CfgFinished() {
		}
		public virtual void CfgSwitch() {
		}
		public virtual void CfgSelected() {
		}
	} //class
} //namespace
