using System;
using System.Windows.Forms;

namespace NntpApp.nntp.config {
	/// <summary>A setting that cannot be saved; Control is focused when the error is shown.</summary>
	public class ConfigException : Exception {
		public Control Control;
		
		public ConfigException() : base("") {
		}
		public ConfigException(String message) : base(message) {
		}
		public ConfigException(String message, Control control) : base(message) {
			this.Control = control;
		}
	} //class
} //namespace
