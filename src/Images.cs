using System;
using System.Drawing;
using NntpApp.util;
using NntpApp.nntp;

namespace NntpApp {
	#region public static class Images

	/// <summary>
	/// contains all images, also for thumbnails,
	/// refer to the images through Images.ImageName
	/// </summary>
	public static class Images {
		/// <summary>
		/// Get image with respective graphics format by name
		/// </summary>
		public static ImageObject Get(string name) {
			// Each call builds a new ImageObject, so every field below holds its own instance even
			// when two fields name the same file.
			return new ImageObject(name);
		}

		/// <summary>
		/// include Incomplete icon
		/// </summary>
		public static Image GetIncomplete(Image img) {
			// The overlay is drawn over the given image; the result is a new combined image, not
			// the cached field.
			return GraphicsUtil.CombineImages(img, Images.Incomplete);
		}

		/// <summary>
		/// include downloaded icon
		/// </summary>
		public static Image GetDownloaded(Image img) {
			return GraphicsUtil.CombineImages(img, Images.Downloaded2);
		}

		/// <summary>
		/// include requested icon
		/// </summary>
		public static Image GetRequested(Image img) {
			return GraphicsUtil.CombineImages(img, Images.Requested2);
		}

		/// <summary>
		/// include working icon
		/// </summary>
		public static Image GetWorking(Image img) {
			// The passed image is ignored: "working" items show only the small refresh icon, with
			// no overlay combined.
			return Images.ArrowRefreshSmall;
		}

		/// <summary>
		/// include downloaded incomplete icon
		/// </summary>
		public static Image GetDownloadedIncomplete(Image img) {
			return GraphicsUtil.CombineImages(img, Images.DownloadedIncomplete2);
		}

		public static Image GetUpload(Image img) {
			return GraphicsUtil.CombineImages(img, Images.UploadOverlay);
		}

		/// <summary>
		/// construct images by XImage specification
		/// </summary>
		public static Image Get(XImage image) {
			// Values from 0 up to the table length (48 entries, 0 to 47) map straight to
			// XImageLookup. Anything else is read as a base image in the low 8 bits plus one
			// overlay flag.
			int i = (int)image;
			// The table order must match the numeric XImage values. Inserting or removing an entry
			// shifts every later mapping, and index 0 deliberately yields null for XImage.X.
			if (i >= 0 && i < XImageLookup.Length) {
				//Just a direct hit.
				return XImageLookup[i];
			}

			//Compound image
			if ((image & XImage.Incomplete) != 0)
				return GetIncomplete(Get((XImage)(i & 0xFF)));

			// Flags are tested in a fixed order and the first match wins, so a value carrying
			// several flags gets only one overlay. Incomplete takes precedence over Downloaded,
			// Downloaded over Requested, and so on.
			if ((image & XImage.Downloaded) != 0)
				return GetDownloaded(Get((XImage)(i & 0xFF)));

			if ((image & XImage.Requested) != 0)
				return GetRequested(Get((XImage)(i & 0xFF)));

			// The base image is resolved here even though GetWorking discards it.
			if ((image & XImage.Working) != 0)
				return GetWorking(Get((XImage)(i & 0xFF)));

			if ((image & XImage.DownloadedIncomplete) != 0)
				return GetDownloadedIncomplete(Get((XImage)(i & 0xFF)));

			// The base is i & 0xFF, so only table indexes 0 to 255 can carry an overlay. A low
			// byte of 48 or more, or of 0, gives a null base, because the recursive call finds no
			// flag in it and returns null.
			if ((image & XImage.Upload) != 0)
				return GetUpload(Get((XImage)(i & 0xFF)));

			// Reached for a negative value or any out-of-range value with no known flag set.
			return null;
		}

		/// <summary>
		/// All fields are created during type initialization, in textual order, on first use of
		/// Images.
		/// </summary>
		public static readonly ImageObject Search = Get("search2.gif");

		public static readonly ImageObject SearchSmall = Get("search_small.gif");

		public static readonly ImageObject Info = Get("info.gif");

		public static readonly ImageObject InfoSmall = Get("info_small.gif");

		public static readonly ImageObject Newsgroup = Get("type_newsgroup.gif");
		public static readonly ImageObject PAR = Get("type_par.gif");
		public static readonly ImageObject NZB = Get("documents2.gif");
		public static readonly ImageObject Audio = Get("type_audio.gif");
		/// <summary>
		/// Audio and AudioPar load the same file, so PAR audio is not visually distinguished.
		/// </summary>
		public static readonly ImageObject AudioPar = Get("type_audio.gif");
		public static readonly ImageObject Compressed = Get("type_compressed.gif");
		public static readonly ImageObject CompressedPar = Get("type_compressed_par.gif");
		public static readonly ImageObject TypeText = Get("type_text.gif");
		public static readonly ImageObject TypeUnknown = Get("type_unknown.gif");
		public static readonly ImageObject TypeBook = Get("type_book.gif");
		public static readonly ImageObject TypeApplication = Get("type_app.gif");
		public static readonly ImageObject Game = Get("type_game.gif");
		public static readonly ImageObject Image = Get("type_image.gif");
		public static readonly ImageObject Movie = Get("type_movie.gif");
		public static readonly ImageObject MovieErotic = Get("type_movie_xxx.gif");

		/// <summary>
		/// green comments word balloon
		/// </summary>
		public static readonly ImageObject Comments = Get("comments2.gif");

		public static readonly ImageObject Wizard = Get("wizard.gif");
		public static readonly ImageObject Refresh = Get("refresh.gif");

		public static readonly ImageObject Notification = Get("notification.png");

		/// <summary>
		/// blue small arrow facing to the right
		/// </summary>
		public static readonly ImageObject ArrowRightBlue = Get("arrow_right_blue.gif");

		/// <summary>
		/// red small arrow facing to the right
		/// </summary>
		public static readonly ImageObject ArrowRightRed = Get("arrow_right_red.gif");

		/// <summary>
		/// small refresh icon (for site news)
		/// </summary>
		public static readonly ImageObject ArrowRefreshSmall = Get("arrow_refresh_small.gif");

		/// <summary>
		/// Standard Orange RSS icon
		/// </summary>
		public static readonly ImageObject RSS_Orange = Get("rss_orange.png");

		/// <summary>
		/// Standard Blue RSS icon
		/// </summary>
		public static readonly ImageObject RSS_Blue = Get("rss_blue.png");

		/// <summary>
		/// icon representing german language 
		/// </summary>
		public static readonly ImageObject FlagDE = Get("flag_de.gif");

		/// <summary>
		/// icon representing english language 
		/// </summary>
		public static readonly ImageObject FlagEN = Get("flag_en.gif");

		/// <summary>
		/// icon representing french language 
		/// </summary>
		public static readonly ImageObject FlagFR = Get("flag_fr.gif");

		/// <summary>
		/// icon representing spanish language 
		/// </summary>
		public static readonly ImageObject FlagES = Get("flag_es.gif");

		/// <summary>
		/// small icon representing german language 
		/// </summary>
		public static readonly ImageObject FlagDE_Small = Get("flag_de_small.png");

		/// <summary>
		/// small icon representing french language 
		/// </summary>
		public static readonly ImageObject FlagFR_Small = Get("flag_fr_small.png");

		/// <summary>
		/// small icon representing dutch language
		/// </summary>
		public static readonly ImageObject FlagNL_Small = Get("flag_nl_small.png");

		/// <summary>
		/// small icon representing italian language 
		/// </summary>
		public static readonly ImageObject FlagIT_Small = Get("flag_it_small.png");

		/// <summary>
		/// small icon representing spanish language 
		/// </summary>
		public static readonly ImageObject FlagES_Small = Get("flag_es_small.png");

		/// <summary>
		/// is checkbox checked
		/// </summary>
		public static readonly ImageObject CheckboxOn = Get("checkbox_on.gif");
		/// <summary>
		/// is checkbox not checked
		/// </summary>
		public static readonly ImageObject CheckboxOff = Get("checkbox_off.gif");

		/// <summary>
		/// web chat icon
		/// </summary>
		public static readonly ImageObject ToolbarChat = Get("toolbar_chat.png");
		/// <summary>
		/// web files icon
		/// </summary>
		public static readonly ImageObject ToolbarFiles = Get("toolbar_files.png");
		public static readonly ImageObject ToolbarNewsgroups = Get("toolbar_newsgroups.png");
		public static readonly ImageObject ToolbarPause = Get("toolbar_pause.png");
		public static readonly ImageObject ToolbarSearch = Get("toolbar_search.png");
		public static readonly ImageObject ToolbarSettings = Get("toolbar_settings.png");
		public static readonly ImageObject ToolbarTransferlist = Get("toolbar_transferlist.png");
		public static readonly ImageObject ToolbarWizard = Get("toolbar_wizard.png");
		public static readonly ImageObject ToolbarOrder = Get("toolbar_order.png");
		public static readonly ImageObject ToolbarUpload = Get("toolbar_freezone.png");

		/// <summary>
		/// paper texture
		/// </summary>
		public static readonly ImageObject Background1 = Get("background1.gif");
		/// <summary>
		/// paper texture
		/// </summary>
		public static readonly ImageObject Background1Dark = Get("background1_dark.gif");
		/// <summary>
		/// paper texture
		/// </summary>
		public static readonly ImageObject Background2 = Get("background2.gif");
		/// <summary>
		/// paper texture
		/// </summary>
		public static readonly ImageObject Background3 = Get("background3.gif");
		/// <summary>
		/// containing moon and stars
		/// </summary>
		public static readonly ImageObject BackgroundChat = Get("background_chat.gif");

		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject RatingX = Get("rating_x.gif");
		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject Rating1 = Get("rating_1.gif");
		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject Rating2 = Get("rating_2.gif");
		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject Rating3 = Get("rating_3.gif");
		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject Rating4 = Get("rating_4.gif");
		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject Rating5 = Get("rating_5.gif");
		/// <summary>
		/// small comments icon
		/// </summary>
		public static readonly ImageObject RatingComments = Get("rating_comments.gif");
		/// <summary>
		/// small thumbs up with a smile
		/// </summary>
		public static readonly ImageObject RatingGood = Get("rating_good.gif");
		/// <summary>
		/// small thumps down, with a smile
		/// </summary>
		public static readonly ImageObject RatingBad = Get("rating_bad.gif");
		/// <summary>
		/// small thumps sideways, plain
		/// </summary>
		public static readonly ImageObject RatingNeutral = Get("rating_neutral.gif");

		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject RatingX_S = Get("rating_x_s.gif");
		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject Rating1_S = Get("rating_1_s.gif");
		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject Rating2_S = Get("rating_2_s.gif");
		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject Rating3_S = Get("rating_3_s.gif");
		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject Rating4_S = Get("rating_4_s.gif");
		/// <summary>
		/// small icon
		/// </summary>
		public static readonly ImageObject Rating5_S = Get("rating_5_s.gif");
		/// <summary>
		/// small comments icon
		/// </summary>
		public static readonly ImageObject RatingComments_S = Get("rating_comments_s.gif");

		/// <summary>
		/// requested downloaded group
		/// </summary>
		public static readonly ImageObject Requested2 = Get("requested2.gif");
		/// <summary>
		/// downloaded group
		/// </summary>
		public static readonly ImageObject Downloaded = Get("downloaded.gif");
		/// <summary>
		/// downloaded group, with neat border
		/// </summary>
		public static readonly ImageObject Downloaded2 = Get("downloaded2.gif");
		/// <summary>
		/// combined icon of Downloaded2 and Incomplete
		/// </summary>
		public static readonly ImageObject DownloadedIncomplete2 = Get("downloaded_incomplete2.gif");
		/// <summary>
		/// share falling into the square
		/// </summary>
		public static readonly ImageObject Incomplete = Get("incomplete3.gif");

		/// <summary>
		/// file document, displayed in Favourites
		/// </summary>
		public static readonly ImageObject File = Get("file.gif");
		/// <summary>
		/// just great dot, used as separated between category name and NZB name
		/// </summary>
		public static readonly ImageObject Dot = Get("grey_dot.gif");
		/// <summary>
		/// indicate that filter is applied
		/// </summary>
		public static readonly ImageObject Checked = Get("check.gif");

		/// <summary>
		/// pausing downloaded group
		/// </summary>
		public static readonly ImageObject Pause = Get("pause.gif");
		/// <summary>
		/// pause toolbar button
		/// </summary>
		public static readonly ImageObject PauseSmall = Get("pause_small.gif");

		/// <summary>
		/// preferences icons
		/// </summary>
		public static readonly ImageObject Preferences = Get("preferences.png");
		/// <summary>
		/// delete icon
		/// </summary>
		public static readonly ImageObject Delete = Get("delete2.gif");

		/// <summary>
		/// representing newsgroups
		/// </summary>
		public static readonly ImageObject Scroll = Get("scroll.png");
		/// <summary>
		/// representing newsgroups (adding)
		/// </summary>
		public static readonly ImageObject ScrollAdd = Get("scroll_add.png");
		/// <summary>
		/// representing newsgroups (refresh)
		/// </summary>
		public static readonly ImageObject ScrollRefresh = Get("scroll_refresh.png");
		/// <summary>
		/// representing newsgroups (run wizard)
		/// </summary>
		public static readonly ImageObject ScrollRun = Get("scroll_run.png");
		/// <summary>
		/// working
		/// </summary>
		public static readonly ImageObject Working = Get("working.gif");

		public static readonly ImageObject DiskBlue = Get("disk_blue.png");
		public static readonly ImageObject Check = Get("check.png");
		public static readonly ImageObject Folder = Get("folder.gif");
		/// <summary>
		/// Taken from ImagesControls instead of loading the file again, so both classes share the
		/// same object.
		/// </summary>
		public static readonly ImageObject ArrowLeftGreen = ImagesControls.ArrowLeftGreen;
		public static readonly ImageObject ArrowRightGreen = ImagesControls.ArrowRightGreen;
		public static readonly ImageObject ArrowLeftGreen24 = Get("arrow_left_green_24x24.png");
		public static readonly ImageObject ArrowRightGreen24 = Get("arrow_right_green_24x24.png");
		public static readonly ImageObject Documents = Get("documents.png");
		public static readonly ImageObject MagicWand = Get("magic-wand2.png");
		public static readonly ImageObject MediaPlay = Get("media_play.png");
		public static readonly ImageObject MediaPause = Get("media_pause.png");
		public static readonly ImageObject QuestionAnswer = Get("question_and_answer.png");
		public static readonly ImageObject DocumentDelete = Get("document_delete.png");
		public static readonly ImageObject FolderDocument = Get("folder_document.png");
		public static readonly ImageObject HelpEarth = Get("help_earth.png");
		public static readonly ImageObject Window = Get("window.png");
		public static readonly ImageObject Progress = Get("progress.gif");
		public static readonly ImageObject ArrowUpGreen = Get("arrow_up_green.png");
		public static readonly ImageObject ArrowDownGreen = Get("arrow_down_green.png");
		public static readonly ImageObject FolderInto = Get("folder_into.png");
		public static readonly ImageObject Bookmark = Get("bookmark.png");
		public static readonly ImageObject Edit = Get("edit.png");
		public static readonly ImageObject Copy = Get("copy.png");
		public static readonly ImageObject Add = Get("add.png");
		public static readonly ImageObject Notebook = Get("notebook.png");
		public static readonly ImageObject GearWarning = Get("gear_warning.png");
		public static readonly ImageObject Text = Get("text.png");
		/// <summary>
		/// icon representing history
		/// </summary>
		public static readonly ImageObject History = Get("history.png");
		/// <summary>
		/// folder folded away
		/// </summary>
		public static readonly ImageObject FolderUp = Get("folder_up.png");
		/// <summary>
		/// new folder
		/// </summary>
		public static readonly ImageObject FolderNew = Get("folder_new.png");
		/// <summary>
		/// file in folder, with pen above
		/// </summary>
		public static readonly ImageObject FolderEdit = Get("folder_edit.png");
		public static readonly ImageObject Freezone = Get("freezone.png");
		/// <summary>
		/// message symbol ((!))
		/// </summary>
		public static readonly ImageObject Warning = Get("warning.gif");
		/// <summary>
		/// bullets (rot, grün, blau, gelb)
		/// </summary>
		public static readonly ImageObject BulletRed = Get("bullet_red.gif");
		public static readonly ImageObject BulletGreen = Get("bullet_green.gif");
		public static readonly ImageObject BulletBlue = Get("bullet_blue.gif");
		public static readonly ImageObject BulletYellow = Get("bullet_yellow.gif");
		public static readonly ImageObject HybridFree = Get("hybrid_free.gif");
		public static readonly ImageObject HybridHighspeed = Get("hybrid_highspeed.gif");
		public static readonly ImageObject Computer = Get("mycomputer.png");
		public static readonly ImageObject Import = Get("import1.png");
		public static readonly ImageObject Harddisk = Get("harddisk.png");
		public static readonly ImageObject Gear = Get("gear.png");
		public static readonly ImageObject DocumentInto = Get("document_into.png");
		public static readonly ImageObject About = Get("about.png");
		public static readonly ImageObject BookmarkAdd = Get("bookmark_add.png");

		/// <summary>
		/// Overlay used by GetUpload for XImage.Upload.
		/// </summary>
		public static readonly ImageObject UploadOverlay = Get("up.png");

		/// <summary>
		/// Transparent placeholder that keeps columns aligned where no icon is shown.
		/// </summary>
		public static readonly ImageObject InvisibleIconSpacer = Get("invisible_icon_spacer.png");

		/// <summary>
		/// media player controls (normal, white, active)
		/// </summary>
		public static readonly ImageObject ControlPlay = Get("control_play.png");
		public static readonly ImageObject ControlPlayWhite = Get("control_play_white.png");
		public static readonly ImageObject ControlPlayActive = Get("control_play_red.png");
		public static readonly ImageObject ControlPause = Get("control_pause.png");
		public static readonly ImageObject ControlPauseWhite = Get("control_pause_white.png");
		public static readonly ImageObject ControlPauseActive = Get("control_pause_red.png");
		public static readonly ImageObject ControlStop = Get("control_stop.png");
		public static readonly ImageObject ControlStopWhite = Get("control_stop_white.png");
		public static readonly ImageObject ControlStopActive = Get("control_stop_red.png");
		public static readonly ImageObject ControlPrevious = Get("control_previous.png");
		public static readonly ImageObject ControlPreviousWhite = Get("control_previous_white.png");
		public static readonly ImageObject ControlPreviousActive = Get("control_previous_red.png");
		public static readonly ImageObject ControlNext = Get("control_next.png");
		public static readonly ImageObject ControlNextWhite = Get("control_next_white.png");
		public static readonly ImageObject ControlNextActive = Get("control_next_red.png");

		/// <summary>
		/// volume icons
		/// </summary>
		public static readonly ImageObject Sound = Get("sound.png");
		public static readonly ImageObject SoundLow = Get("sound_low.png");
		public static readonly ImageObject SoundNone = Get("sound_none.png");
		public static readonly ImageObject SoundMute = Get("sound_mute.png");

		/// <summary>
		/// large icons (32x32)
		/// </summary>
		public static readonly ImageObject FormBlue_32x32 = Get("32_form_blue.png");
		public static readonly ImageObject Window_32x32 = Get("32_window.png");
		public static readonly ImageObject Identity_32x32 = Get("32_identity.png");
		public static readonly ImageObject ToggleLog_32x32 = Get("32_toggle_log.png");
		public static readonly ImageObject MailGeneric_32x32 = Get("32_mail_generic.png");
		public static readonly ImageObject Browser_32x32 = Get("32_browser.png");
		public static readonly ImageObject Warning_32x32 = Get("32_warning.png");

		/// <summary>
		/// images by their purpose
		/// </summary>
		public static readonly ImageObject SubscribeNewsgroups = ScrollAdd;
		/// <summary>
		/// These aliases copy references to fields initialized above. Static initializers run top
		/// to bottom, so an alias moved above its source field would be null. The same holds for
		/// XImageLookup, which must stay after every field it lists.
		/// </summary>
		public static readonly ImageObject ImageSlideshow = Image;
		public static readonly ImageObject SelectSeries = Preferences;
		public static readonly ImageObject SelectAll = Check;
		public static readonly ImageObject DownloadWizard = MagicWand;
		/// <summary>
		/// Several actions share one icon, so changing the source field changes all of its aliases.
		/// </summary>
		public static readonly ImageObject Download = DiskBlue;
		public static readonly ImageObject Preview = MediaPlay;
		public static readonly ImageObject Rename = Edit;
		public static readonly ImageObject New = Add;
		public static readonly ImageObject NewsgroupWizard = ScrollRun;
		public static readonly ImageObject Settings = Gear;
		public static readonly ImageObject ManageNewsgroups = ScrollAdd;
		public static readonly ImageObject Upload = Freezone;
		public static readonly ImageObject MyUploads = FolderEdit;
		public static readonly ImageObject NewUpload = FolderNew;
		/// <summary>
		/// AdminDelete, not Delete, is what XImageLookup uses for XImage.Delete; both refer to the
		/// same object.
		/// </summary>
		public static readonly ImageObject AdminDelete = Delete;

		/// <summary>
		/// images, array allows us to lookup equivalent images to XImage enumeration
		/// </summary>
		private static readonly ImageObject[] XImageLookup = new ImageObject[] {
			null,					//XImage.X
			CheckboxOn,				//XImage.CheckboxOn
			Folder,					//XImage.Folder
			Text,					//XImage.TEXT
			Audio,					//XImage.Audio
			Movie,					//XImage.Movie
			Image,					//XImage.Image
			Compressed,				//XImage.Compressed
			Game,					//XImage.Game
            Scroll,					//XImage.Generic
			TypeApplication,		//XImage.Application
			TypeBook,				//XImage.Book
			MovieErotic,			//XImage.XxxMovie
			FlagDE_Small,			//XImage.FlagGermany
			FlagFR_Small,			//XImage.FlagFrance
			FlagNL_Small,			//XImage.FlagNetherlands
			FlagIT_Small,			//XImage.FlagItaly
			FlagES_Small,			//XImage.FlagSpain
			AdminDelete,			//XImage.Delete
			PAR,					//XImage.PAR
			Info,					//XImage.Info
			TypeText,				//XImage.TXT
			TypeUnknown,			//XImage.TypeUnknown
			NZB,					//XImage.NZB
			FolderUp,				//XImage.FolderUp
			AudioPar,				//XImage.AudioPar
			CompressedPar,			//XImage.CompressedPar
			Newsgroup,				//XImage.Newsgroup

			RatingX,				//XImage.RatingNotification
			RatingComments,			//XImage.RatingComments
			Rating1,				//XImage.Rating0
			Rating2,				//XImage.Rating20
			Rating3,				//XImage.Rating40
			Rating4,				//XImage.Rating60
			Rating5,				//XImage.Rating80
			RatingX_S,				//XImage.RatingNotification (small)
			RatingComments_S,		//XImage.RatingComments (small)
			Rating1_S,				//XImage.Rating0(14)
			Rating2_S,				//XImage.Rating20(14)
			Rating3_S,				//XImage.Rating40(14)
			Rating4_S,				//XImage.Rating60(14)
			Rating5_S,				//XImage.Rating80(14)
			RatingBad,				//XImage.Rating0(smiley)
			RatingNeutral,			//XImage.Rating20(smiley)
			RatingGood,				//XImage.Rating80(smiley)
			ArrowRightBlue,			//XImage.ArrowRightBlue
			ArrowRightRed,			//XImage.ArrowRightRed
			Search					//XImage.Search
		};
	}

	#endregion

}
