/*
 * Maps image names to the icon file names of the current theme. The constants name single files
 * directly. Get turns an XImage value into a file name: values in range index a lookup table, and
 * others are read as status flags. A Static flag falls back to the table for the low byte. Get
 * returns null when nothing matches.
 */
namespace NntpApp.web {
  using System;

  using nntp;

  using util;
  using util.httpd;

  //----

  public class WebImages {

    /// <summary>
    /// Values are bare file names with no directory; WebUtil.Image is one place that puts the
    /// resource path and theme ID in front of such a name.
    /// </summary>
    public const string Downloaded = "downloaded.gif";
    public const string Incomplete = "incomplete3.gif";
    public const string Refresh = "arrow_refresh_small.gif";
    public const string Requested = "requested2.gif";
    public const string Folder = "folder.gif";
    public const string PauseSmall = "pause_small.gif";
    public const string Pause = "pause.gif";
    public const string Delete = "delete2.gif";
    public const string Comments = "comments2.gif";
    public const string PAR = "type_par.gif";
    public const string NZB = "type_nzb.gif";
    public const string Audio = "audio.gif";
    public const string Compressed = "compress.gif";
    /// <summary>
    /// Several names share one file, e.g. Compressed and CompressedPar, or Delete and AdminDelete,
    /// so they show the same icon.
    /// </summary>
    public const string CompressedPar = "compress.gif";
    public const string Game = "type_game.gif";
    public const string Image = "picture.gif";
    public const string Movie = "film.gif";
    public const string Newsgroup = "type_newsgroup.gif";
    public const string Info = "comment.gif";
    public const string TypeText = "type_text.gif";
    public const string TypeUnknown = "type_unknown.gif";
    public const string TypeApplication = "type_app.gif";
    public const string TypeBook = "type_book.gif";
    public const string TypeMovieErotic = "type_movie_xxx.gif";

    public const string RatingX = "rating_x.gif";
    public const string Rating1 = "rating_1.gif";
    public const string Rating2 = "rating_2.gif";
    public const string Rating3 = "rating_3.gif";
    public const string Rating4 = "rating_4.gif";
    public const string Rating5 = "rating_5.gif";
    public const string RatingComments = "rating_comments.gif";
    public const string RatingGood = "rating_good.gif";
    public const string RatingBad = "rating_bad.gif";
    public const string RatingNeutral = "rating_neutral.gif";

    public const string Search = "search2.gif";
    public const string SearchSmall = "search_small.gif";
    public const string ArrowLeftGreen = "arrow_left_green.gif";
    public const string ArrowRightGreen = "arrow_right_green.gif";
    public const string ArrowUpGreen = "arrow_up_green.gif";
    public const string ArrowDownGreen = "arrow_down_green.gif";
    public const string SelectAll = "check2.gif";
    public const string SelectRange = "nav_down_green.gif";
    public const string Download = "disk_blue.gif";
    /// <summary>
    /// Scroll and the small flags are PNG files, unlike most icons here, so the extension must stay
    /// part of each value.
    /// </summary>
    public const string Scroll = "scroll.png";
    public const string ScrollAdd = "scroll_add.gif";
    public const string ScrollRun = "scroll_run.gif";
    public const string Wizard = "wizard.gif";

    /// <summary>
    /// The same file as table entry 1 in XImageLookup.
    /// </summary>
    public const string CheckBoxOn = "checkbox_on.gif";

    public const string NewsgroupBBooks = "nw_b_books.gif";
    public const string NewsgroupBXXXImages = "nw_b_xxximages.gif";
    public const string NewsgroupBXXXMovies = "nw_b_xxxmovies.gif";
    public const string NewsgroupBGames = "nw_b_games.gif";
    public const string NewsgroupBMusic = "nw_b_music.gif";
    public const string NewsgroupBSoftware = "nw_b_software.gif";
    public const string NewsgroupBMovies = "nw_b_movies.gif";
    public const string NewsgroupBGerman = "nw_b_german.gif";
    public const string NewsgroupBFrench = "nw_b_french.gif";
    public const string NewsgroupBDutch = "nw_b_dutch.gif";
    public const string NewsgroupBItalian = "nw_b_italian.gif";
    public const string NewsgroupBSpanish = "nw_b_spanish.gif";

    public const string NewsgroupTEconomy = "nw_t_economy2.gif";
    public const string NewsgroupTComputer = "nw_t_computer2.gif";
    public const string NewsgroupTCulture = "nw_t_culture.gif";
    public const string NewsgroupTGerman = "nw_t_german.gif";
    public const string NewsgroupTPolitics = "nw_t_politics.gif";
    public const string NewsgroupTRecreation = "nw_t_recreation.gif";
    public const string NewsgroupTScience = "nw_t_science2.gif";
    public const string NewsgroupTSports = "nw_t_sports2.gif";

    /// <summary>
    /// Each of these also appears in XImageLookup, at indexes 13 through 17.
    /// </summary>
    public const string FlagDE_Small = "flag_de_small.png";
    public const string FlagFR_Small = "flag_fr_small.png";
    public const string FlagNL_Small = "flag_nl_small.png";
    public const string FlagIT_Small = "flag_it_small.png";
    public const string FlagES_Small = "flag_es_small.png";

    /// <summary>
    /// These repeat files named above: AudioPar is the Audio icon, and each _S rating is the same
    /// file as the plain rating.
    /// </summary>
    public const string AdminDelete = "delete2.gif";
    public const string FolderUp = "folder_up.png";
    public const string AudioPar = "audio.gif";
    public const string RatingX_S = "rating_x.gif";
    public const string RatingComments_S = "rating_comments.gif";
    public const string Rating1_S = "rating_1.gif";
    public const string Rating2_S = "rating_2.gif";
    public const string Rating3_S = "rating_3.gif";
    public const string Rating4_S = "rating_4.gif";
    public const string Rating5_S = "rating_5.gif";
    public const string ArrowRightBlue = "arrow_right_blue.gif";
    public const string ArrowRightRed = "arrow_right_red.gif";

    /// <summary>
    /// Position i holds the file for the XImage whose integer value is i, so entries must keep
    /// their order; the 48 entries cover 0 through 47, and index 0 is null.
    /// </summary>
    private static readonly String[] XImageLookup = new String[] {
      null,                     // XImage_None (Invalid)
      "checkbox_on.gif",        // XImage_CheckBox_On
      "folder.gif",             // XImage_Folder_File
      "type_text.gif",          // XImage_Other_Text
      "audio.gif",              // XImage_Other_Audio
      "film.gif",               // XImage_Other_Video
      "picture.gif",            // XImage_Other_Img
      "compress.gif",           // XImage_Other_Archive
      "type_game.gif",          // XImage_Other_Game
      "scroll.png",             // XImage_Other_Scripts
      "type_app.gif",           // XImage_Other_App
      "type_book.gif",          // XImage_Other_Book
      "type_movie_xxx.gif",     // XImage_Other_MovieErotic
      "flag_de_small.png",      // XImage_Lang_De
      "flag_fr_small.png",      // XImage_Lang_Fr
      "flag_nl_small.png",      // XImage_Lang_Nl
      "flag_it_small.png",      // XImage_Lang_It
      "flag_es_small.png",      // XImage_Lang_Es
      "delete2.gif",            // XImage_Admin_Delete
      "type_par.gif",           // XImage_Other_Par
      "comment.gif",            // XImage_Other_Info
      "type_text.gif",          // XImage_Other_Nfo
      "type_unknown.gif",       // XImage_Folder_File_Unknown
      "type_nzb.gif",           // XImage_Folder_Nzb
      "folder_up.png",          // XImage_Folder_Up
      "audio.gif",              // XImage_Folder_Audio
      "compress.gif",           // XImage_Folder_Archive
      "type_newsgroup.gif",     // XImage_Folder_Newsgroup
      "rating_x.gif",           // XImage_Rating_X
      "rating_comments.gif",    // XImage_Rating_Comments
      "rating_1.gif",           // XImage_Rating_1
      "rating_2.gif",           // XImage_Rating_2
      "rating_3.gif",           // XImage_Rating_3
      "rating_4.gif",           // XImage_Rating_4
      "rating_5.gif",           // XImage_Rating_5
      "rating_x.gif",           // XImage_Rating_X_S
      "rating_comments.gif",    // XImage_Rating_Comments_S
      "rating_1.gif",           // XImage_Rating_1_S
      "rating_2.gif",           // XImage_Rating_2_S
      "rating_3.gif",           // XImage_Rating_3_S
      "rating_4.gif",           // XImage_Rating_4_S
      "rating_5.gif",           // XImage_Rating_5_S
      "rating_bad.gif",         // XImage_RatingStat_Bad
      "rating_neutral.gif",     // XImage_RatingStat_Neutral
      "rating_good.gif",        // XImage_RatingStat_Good
      "arrow_right_blue.gif",   // XImage_RightArrowBlue
      "arrow_right_red.gif",    // XImage_RightArrowRed
      "search2.gif",            // XImage_Search
    };

    public static string Get(XImage image) {
      // The int cast lets one range check reject both negative values and values past the table
      // end.
      int val = (int)image;
      // e.g. value 5 returns "film.gif" without any flag being examined.
      if (val >= 0 && val < XImageLookup.Length) {
        return XImageLookup[val];
      }

      // Flags are tested in a fixed order, so a value carrying both Incomplete and Downloaded gets
      // the incomplete icon.
      if ((image & XImage.Incomplete) != 0) {
        return Incomplete;
      }

      if ((image & XImage.Downloaded) != 0) {
        return Downloaded;
      }

      if ((image & XImage.Requested) != 0) {
        return Requested;
      }

      if ((image & XImage.Refresh) != 0) {
        return Refresh;
      }

      // PauseSmall returns the Incomplete file here, not the PauseSmall constant.
      if ((image & XImage.PauseSmall) != 0) {
        return Incomplete;
      }

      // Static keeps only the low eight bits and looks again; e.g. a value whose low byte is 6
      // resolves to "picture.gif", provided no earlier flag matched.
      if ((image & XImage.Static) != 0) {
        return Get(image & (XImage)0xFF);
      }

      // Returned for values that are out of range and match none of the flags above.
      return null;
    }


  }

}
