/*
 * Info dialog shown before uploads, with a title and three paragraphs taken from the "Upload Info"
 * resources after the app name is substituted. Show and IsConfirmed both use the key "UploadInfo",
 * so the confirmation they share is tracked under that one key.
 */
using NntpApp.forms;
using NntpApp.util;

namespace NntpApp.nntp.upload {
	public class InfoUploadForm : InfoMsgForm {
		public InfoUploadForm(bool isModal, bool confirmChecked)	: base(isModal, true, confirmChecked) {}

		protected override void Init() {
			Text = resources.Title;
			AddPara(resources.TranslateAppName(resources["info1"]));
			AddPara(resources.TranslateAppName(resources["info2"]));
			AddPara(resources.TranslateAppName(resources["info3"]));
		}

		public static void Show(bool isModal, bool showAlways, bool confirmChecked) {
      Show("UploadInfo", isModal, showAlways,
        null,
			  delegate(bool translate) {
			    return new InfoUploadForm(isModal, confirmChecked);
			  });
		}

    public static bool IsConfirmed() {
      return IsConfirmed("UploadInfo");
    }
    static XResource resources = new XResource("Upload Info");
	}
}
