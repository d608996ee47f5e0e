// Stand-in for the Windows Media Player ActiveX interop assemblies (AxWMPLib, WMPLib), which exist
// only on Windows: the members MediaPlayerForm uses, so that it compiles; it plays nothing.
// MediaPlayerRegCheck finds no player here, so the form is never opened.
using System.ComponentModel;
using System.Windows.Forms;

namespace WMPLib
{
	public interface IWMPControls
	{
		void stop();
	}
}

namespace AxWMPLib
{
	public class AxWindowsMediaPlayer : Control, ISupportInitialize, WMPLib.IWMPControls
	{
		public string URL { get; set; }
		public AxHost.State OcxState { get; set; }
		public WMPLib.IWMPControls Ctlcontrols { get { return this; } }

		public void stop()
		{
			URL = null;
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}
	}
}
