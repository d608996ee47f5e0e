/*
 * Static helpers that sort Usenet articles, filegroups, newsgroups and file names into kinds, and
 * turn them into display text, colors and icons for the UI. Most kinds are decided by lowercase
 * substring or extension tests on the subject, combined with size windows in bytes. The extension
 * arrays at the top feed IsAnyExtension, which both the image checks and the icon choosers use.
 * Adult-newsgroup checks go through IsEroticNewsgroup, which caches each answer in a locked
 * dictionary that later icon, filter and file-list calls reuse. DownloadFile decodes an article
 * twice: once to learn its file name, then again into a ".tmp" path built from that name.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Threading;
using NntpApp.nntp;
using NntpApp.nntp.codec;
using NntpApp.nntp.server;
using NntpApp.nntp.verify;

namespace NntpApp.util
{
  public static class NntpUtil
  {
    /// <summary>
    /// Shared lookup of resource strings by key, used for the date format entries and the yes/no
    /// thumbnail text.
    /// </summary>
    private static readonly XResource resources = new XResource();

    /// <summary>
    /// IsAnyExtension matches these arrays character by character, so entries must stay lowercase
    /// and callers must lowercase the text they test.
    /// </summary>
    public static readonly string[] ExtensionAudio = new string[] { "mp3", "ogg", "wma", "ape", "aac", "flac", "wav", "shn", "wv" };

    public static readonly string[] ExtensionImage = new string[] { "jpg", "gif", "jpeg", "jpe", "png", "bmp" };

    public static readonly string[] ExtensionMovie = new string[] { "avi", "mpeg", "mpg2", "mpe", "mpg", "wmv", "mov", "vob" };

    /// <summary>
    /// "txt" is also in ExtensionDOC, so the order of checks picks the icon: GetArticleIconBase
    /// tests this list first, while _GetFileIcon tests DOC first.
    /// </summary>
    public static readonly string[] ExtensionNFO = new string[] { "nfo", "txt" };

    // Better not use ppt for now, since it's also the extension for MicrosoftPowerPoint
    public static readonly string[] ExtensionDOC = new string[] { "txt", "pdf", "rtf", "lit", "pdb", "htm", "html" };

    /// <summary>
    /// Matched by IsAnyExtension in the image check and the icon choosers, where a match marks an
    /// article or file as an nzb.
    /// </summary>
    public static readonly string[] ExtensionNZB = new string[] { "nzb" };

    /// <summary>
    /// Read only by _GetFileIcon, which tests it after the archive check and before the media
    /// lists.
    /// </summary>
    public static readonly string[] ExtensionOtherCompressed = new string[] { "zip", "arj", "tar", "gzip", "7z" };

    /// <summary>
    /// Binary step between the K, M and G units in FormatSizeStyle.
    /// </summary>
    private const long SizeFactor = 1024;

    /// <summary>
    /// Single-part articles under 15 KiB (15360 bytes) may be text; multipart articles never count.
    /// </summary>
    public static bool IsMaybeTextMessage(Article article)
    {
      return !article.IsMultipart() && article.Size < 15 * 1024;
    }

    /// <summary>
    /// Accepts everything IsMaybeImageMessage accepts, plus any article in the size window larger
    /// than 15 KiB whose subject lacks the listed non-image markers. Example: 20000 bytes with
    /// subject "holiday 01" has no image extension and no marker, and 20000 &gt; 15360, so the
    /// result is true.
    /// </summary>
    public static bool IsMaybeImageMessageRelaxed(Article article)
    {
      // Both bounds are inclusive here but exclusive in IsMaybeImageMessage. At exactly 10240
      // bytes this test passes, the strict call returns false, and the final test 10240 > 15360
      // returns false.
      if (article.Size < 10 * 1024 || article.Size > 5 * 1024 * 1024)
      {
        return false;
      }

      if (IsMaybeImageMessage(article))
      {
        return true;
      }

      string subjectLC = article.Subject.ToLower();
      // The markers match anywhere in the subject, so ".par" also hits ".par2" and ".rar" also
      // hits ".rar5".
      if (
        subjectLC.IndexOf(".par") != -1 ||
        subjectLC.IndexOf(".csv") != -1 ||
        subjectLC.IndexOf(".mp3") != -1 ||
        subjectLC.IndexOf(".rar") != -1 ||
        subjectLC.IndexOf(".avi") != -1 ||
        subjectLC.IndexOf(".zip") != -1 ||
        subjectLC.IndexOf(".mpeg") != -1 ||
        subjectLC.IndexOf(".shn") != -1 ||
        subjectLC.IndexOf(".wv") != -1
      )
      {
        return false;
      }

      return article.Size > 15 * 1024;
    }

    public static bool IsMaybeMp3(Article article)
    {
      // Needs more than 75 KiB (76800 bytes) and ".mp3" anywhere in the lowercase subject.
      return article.Size > 75 * 1024 && article.Subject.ToLower().IndexOf(".mp3") != -1;
    }

    public static bool IsMaybeImageMessage(Article article)
    {
      // Both bounds are exclusive: 10240 < size < 5242880.
      if (article.Size > 10 * 1024 && article.Size < 5 * 1024 * 1024)
      {
        string subjectLC = article.Subject.ToLower();
        if (
          subjectLC.IndexOf(".jpg") != -1 ||
          subjectLC.IndexOf(".jpeg") != -1 ||
          subjectLC.IndexOf(".gif") != -1 ||
          subjectLC.IndexOf(".bmp") != -1 ||
          subjectLC.IndexOf(".png") != -1)
        {
          return true;
        }

        // Without an image extension, an article posted to an image newsgroup still counts as an
        // image unless its subject marks it as verification, archive, audio, movie, nfo/txt or
        // nzb.
        if (StringUtil.IsNotEmpty(article.Newsgroup))
        {
          if (IsImageNewsgroup(article.Newsgroup))
          {
            if (VerifyUtil.IsVerifyArticle(article) || FileNameUtil.IsArchiveArticle(article))
            {
              return false;
            }

            if (IsAnyExtension(subjectLC, ExtensionAudio))
            {
              return false;
            }

            if (IsAnyExtension(subjectLC, ExtensionMovie))
            {
              return false;
            }

            if (IsAnyExtension(subjectLC, ExtensionNFO))
            {
              return false;
            }

            if (IsAnyExtension(subjectLC, ExtensionNZB))
            {
              return false;
            }

            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Only requested or already downloaded articles are refused. Every other state, Error
    /// included, may be downloaded.
    /// </summary>
    public static bool CanDownload(Article article)
    {
      ViewState state = article.GetState();
      if (state == ViewState.Requested || state == ViewState.Download)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Tries three methods in falling order of confidence: the last quoted text, a split-archive or
    /// numbered extension, then the text after a bracket or dash. Any of them may also yield an
    /// empty or space-led result. If all three fail, the whole subject is returned, so a non-null
    /// subject never yields null.
    /// </summary>
    public static string GetFilenameFromSubject(string subject)
    {
      string s = FindQuoted(subject);
      if (s != null)
      {
        return s;
      }

      s = FindKnownExtension(subject);
      if (s != null)
      {
        return s;
      }

      s = FindDashed(subject);
      if (s != null)
      {
        return s;
      }

      return subject;
    }

    /// <summary>
    /// Unlike GetFilenameFromSubject there is no fallback: a subject without a pair of quotes gives
    /// null.
    /// </summary>
    public static string GetFilenameFromSubject_QuotedOnly(string subject)
    {
      return FindQuoted(subject);
    }

    /// <summary>
    /// Takes the text between the last two double quotes. Example: 'x "a.rar" yEnc (1/5)' gives
    /// "a.rar". An empty pair "" gives "", and a single quote gives null.
    /// </summary>
    private static string FindQuoted(string subject)
    {
      int index2 = subject.LastIndexOf('"');
      // A quote only at position 0 must return here, because LastIndexOf with a start of -1 would
      // throw.
      if (index2 == -1 || index2 == 0)
      {
        return null;
      }

      int index1 = subject.LastIndexOf('"', index2 - 1);
      if (index1 == -1)
      {
        return null;
      }

      return subject.Substring(index1 + 1, index2 - index1 - 1).Trim();
    }

    /// <summary>
    /// The precedence is fixed: the last ']' beats the last '--', which beats the last ' - ',
    /// whatever their positions. Example: "[12/40] - movie.avi" cuts to " - movie.avi", which trims
    /// to "- movie.avi". Removing the dash leaves " movie.avi", with the space kept because nothing
    /// trims after that step.
    /// </summary>
    private static string FindDashed(string subject)
    {
      int idx = subject.LastIndexOf("]");
      if (idx != -1)
      {
        idx += 1;
      }
      else
      {
        idx = subject.LastIndexOf("--");
        if (idx != -1)
        {
          idx += 2;
        }
        else
        {
          idx = subject.LastIndexOf(" - ");
          if (idx != -1)
          {
            idx += 3;
          }
          else
          {
            return null;
          }
        }
      }

      subject = subject.Substring(idx, subject.Length - idx).Trim();
      if (subject.StartsWith("-"))
      {
        subject = subject.Substring(1);
      }

      // A result under three characters counts as no name, so the caller falls back to the whole
      // subject.
      if (subject.Length < 3)
      {
        return null;
      }

      return subject;
    }

    /// <summary>
    /// Fires only when everything after the last dot passes FindIsKnownExtension. The name runs
    /// from the last space before that dot through three characters after it. Example: 'x a.rar
    /// (1/3)' gives the extension "rar (1/3)", which starts with "rar" and so is known. The space
    /// sits at index 1, so the result is " a.rar", with the leading space included.
    /// </summary>
    private static string FindKnownExtension(string subject)
    {
      int i = subject.LastIndexOf('.');
      if (i == -1)
      {
        return null;
      }

      string ext = subject.Substring(i + 1, subject.Length - i - 1).ToLower();
      if (!FindIsKnownExtension(ext))
      {
        return null;
      }

      int i1 = subject.LastIndexOf(' ', i);
      if (i1 == -1)
      {
        i1 = 0;
      }

      int i2 = i + 3 + 1;
      return subject.Substring(i1, i2 - i1);
    }

    /// <summary>
    /// Input is already lowercase. Accepts a "rar" prefix, exactly three leading digits ("001"), or
    /// 'r' followed by two digits ("r05").
    /// </summary>
    private static bool FindIsKnownExtension(string ext)
    {
      if (ext.StartsWith("rar"))
      {
        return true;
      }

      // A fourth digit rejects the extension: "0001" is refused, while "001" and "001x" pass.
      if (ext.Length >= 3 && Char.IsDigit(ext, 0) && Char.IsDigit(ext, 1) && Char.IsDigit(ext, 2))
      {
        if (ext.Length >= 4 && Char.IsDigit(ext, 3))
        {
          return false;
        }

        return true;
      }

      if (ext.Length >= 3 && ext[0] == 'r' && Char.IsDigit(ext, 1) && Char.IsDigit(ext, 2))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Tests each listed extension at every '.' that is followed by a letter, so "set.part1.mp3"
    /// matches audio at its second dot. The comparison is case-sensitive, so the text must already
    /// be lowercase.
    /// </summary>
    public static bool IsAnyExtension(string subject, string[] extensions)
    {
      for (int i = 0; i < subject.Length - 1; i++)
      {
        if (subject[i] == '.' && Char.IsLetter(subject[i + 1]))
        {
          foreach (string ext in extensions)
          {
            if (IsExtension(subject, i + 1, ext))
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Compares the extension exactly at idx and then needs the end of the string or a non-letter
    /// after it. So "nfo" matches "x.nfo" and "x.nfo)" but not "x.nfoqwe", and "mpg" matches
    /// "x.mpg2" because a digit may follow.
    /// </summary>
    private static bool IsExtension(string subject, int idx, string ext)
    {
      // Check if it leads to a string index start
      if (idx + ext.Length > subject.Length)
      {
        return false;
      }

      // Check for substring
      for (int i = 0; i < ext.Length; i++)
      {
        if (subject[idx + i] != ext[i])
        {
          return false;
        }
      }

      // Check that behind that letter is not a letter to prevent e.g. "nfoqwe"
      idx += ext.Length;
      return idx >= subject.Length || !Char.IsLetter(subject, idx);
    }

    /// <summary>
    /// Sorts in place with the comparer for the named column, then reverses when down is false. A
    /// null column returns at once. An unknown name skips the sort but still reverses the list when
    /// down is false.
    /// </summary>
    public static void SortArticles(List<Article> list, string column, bool down)
    {
      if (column == null)
      {
        return;
      }

      if (column == "author")
      {
        list.Sort(new Article.SortAuthor());
      }
      else if (column == "size")
      {
        list.Sort(new Article.SortSize());
      }
      else if (column == "parts")
      {
        list.Sort(new Article.SortParts());
      }
      else if (column == "date")
      {
        list.Sort(new Article.SortDate());
        // Date flips the flag, so the same value of down gives the opposite final order from the
        // other columns.
        down = !down;
      }
      else if (column == "subject")
      {
        Article.SortBySubject(list);
      }
      else if (column == "status")
      {
        // The status comparer gets down as well, and the list is still reversed afterwards when
        // down is false.
        list.Sort(new Article.SortState(down));
      }
      else if (column == "audio")
      {
        list.Sort(new Article.SortAudio());
      }

      if (!down)
      {
        list.Reverse();
      }
    }

    /// <summary>
    /// Same scheme as SortArticles, but through up = !down, and the list is reversed when up is
    /// true. Date, size and count flip up, so with down=true those three lists are reversed while
    /// the others keep their comparer order.
    /// </summary>
    public static void SortFilegroups(List<Filegroup> list, string sort, bool down)
    {
      if (sort == null)
      {
        return;
      }

      bool up = !down;
      if (sort == "date")
      {
        list.Sort(new Filegroup.SortLastDate());
        up = !up;
      }
      else if (sort == "size")
      {
        list.Sort(new Filegroup.SortSize());
        up = !up;
      }
      else if (sort == "count")
      {
        list.Sort(new Filegroup.SortCount());
        up = !up;
      }
      else if (sort == "rating")
      {
        list.Sort(new Filegroup.SortRating());
      }
      else if (sort == "renamed")
      {
        list.Sort(new Filegroup.SortRenamed());
      }
      else if (sort == "info")
      {
        list.Sort(new Filegroup.SortNFO());
      }
      else if (sort == "title")
      {
        list.Sort(new Filegroup.SortTitle());
      }
      else if (sort == "newsgroup")
      {
        list.Sort(new Filegroup.SortNewsgroup());
      }
      else if (sort == "status")
      {
        list.Sort(new Filegroup.SortType());
      }
      else if (sort == "audio")
      {
        list.Sort(new Filegroup.SortAudio());
      }

      if (up)
      {
        list.Reverse();
      }
    }

    /// <summary>
    /// Maps a newsgroup name, exactly as passed in and so case-sensitive, to its classification.
    /// Nothing here removes entries, so the cache grows by one entry per distinct name. It is
    /// always accessed under a lock on itself.
    /// </summary>
    private static Dictionary<string, bool> isEroticNewsgroupCache = new Dictionary<string, bool>();

    /// <summary>
    /// Empty names return false without touching the cache. The lock also covers the computation,
    /// so concurrent callers wait and each name is computed once.
    /// </summary>
    public static bool IsEroticNewsgroup(string newsgroup)
    {
      if (StringUtil.IsEmpty(newsgroup))
      {
        return false;
      }

      lock (isEroticNewsgroupCache)
      {
        if (!isEroticNewsgroupCache.TryGetValue(newsgroup, out bool isEroticNewsgroup))
        {
          isEroticNewsgroup = _IsEroticNewsgroup(newsgroup);
          isEroticNewsgroupCache[newsgroup] = isEroticNewsgroup;
        }
        return isEroticNewsgroup;
      }
    }

    /// <summary>
    /// Builds a new filtered list and leaves the input unchanged; a null list gives null.
    /// </summary>
    public static List<Newsgroup> RemoveEroticNewsgroups(List<Newsgroup> list)
    {
      if (list == null)
      {
        return null;
      }

      List<Newsgroup> newList = new List<Newsgroup>(list.Count);
      foreach (Newsgroup ng in list)
      {
        if (!IsEroticNewsgroup(ng.Name))
        {
          newList.Add(ng);
        }
      }
      return newList;
    }

    /// <summary>
    /// "Mainly" means strictly more erotic names than other names, so a tie such as 2 to 2 returns
    /// false, as does an empty or null category.
    /// </summary>
    public static bool ContainsMainlyEroticNewsgroups(NewsgroupList.Category category)
    {
      if (category == null || category.Newsgroups == null || category.Newsgroups.Count == 0)
      {
        return false;
      }

      int eroticCount = 0;
      int otherCount = 0;
      foreach (string ng in category.Newsgroups)
      {
        if (IsEroticNewsgroup(ng))
        {
          eroticCount++;
        }
        else
        {
          otherCount++;
        }
      }
      return eroticCount > 0 && eroticCount > otherCount;
    }

    /// <summary>
    /// For each path, finds the first "alt." and tests every prefix that ends at a directory
    /// separator after it. Example: "dl/alt.binaries.x/sub/f.jpg" tests "alt.binaries.x", then
    /// "alt.binaries.x/sub". Paths without "alt.", or with no separator after it, are kept.
    /// </summary>
    public static List<string> RemoveEroticFiles(List<string> files)
    {
      if (files == null)
      {
        return null;
      }

      List<string> newList = new List<string>(files.Count);
      foreach (string file in files)
      {
        bool erotic = false;
        const string alt = @"alt.";
        int idx = file.IndexOf(alt);
        if (idx != -1)
        {
          for (int i = idx + alt.Length; i < file.Length; i++)
          {
            if (file[i] == Path.DirectorySeparatorChar || file[i] == Path.AltDirectorySeparatorChar)
            {
              if (IsEroticNewsgroup(file.Substring(idx, i - idx)))
              {
                erotic = true;
                break;
              }
            }
          }
        }
        if (!erotic)
        {
          newList.Add(file);
        }
      }
      return newList;
    }

    /// <summary>
    /// First checks the category IDs of the matching entry in the full newsgroup list. If no erotic
    /// category is found there, it falls back to substring tests on the lowercase name.
    /// </summary>
    private static bool _IsEroticNewsgroup(string newsgroup)
    {
      Newsgroup ng = NewsgroupList.AllGroups.Find(newsgroup);
      if (ng != null && ng.CategoryIDs != null)
      {
        foreach (int catID in ng.CategoryIDs)
        {
          if (catID == PresetGroupCategory.BinaryEroticImage.ID)
          {
            return true;
          }

          if (catID == PresetGroupCategory.BinaryEroticVideo.ID)
          {
            return true;
          }
        }
      }

      newsgroup = newsgroup.ToLower();

      if (newsgroup.IndexOf("erotic") != -1)
      {
        return true;
      }
      if (newsgroup.IndexOf(".nude") != -1)
      {
        return true;
      }
      if (newsgroup.IndexOf(".female") != -1)
      {
        return true;
      }
      if (newsgroup.IndexOf(".pictures") != -1)
      {
        return true;
      }
      if (newsgroup.IndexOf(".sex") != -1)
      {
        return true;
      }
      if (newsgroup.IndexOf("sexual") != -1)
      {
        return true;
      }
      if (newsgroup.IndexOf(".xxx") != -1)
      {
        return true;
      }
      if (newsgroup.IndexOf(".nospam") != -1)
      {
        return true;
      }
      if (newsgroup.IndexOf("porn") != -1)
      {
        return true;
      }
      if (newsgroup.IndexOf(".fuck") != -1)
      {
        return true;
      }
      // Catches names that start with "sex" and have no leading dot, which the ".sex" test would
      // miss.
      if (newsgroup.StartsWith("sex"))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// True for names classified as erotic and for names that contain ".pictures" in any case.
    /// </summary>
    public static bool IsImageNewsgroup(string newsgroup)
    {
      if (StringUtil.IsEmpty(newsgroup))
      {
        return false;
      }

      if (IsEroticNewsgroup(newsgroup))
      {
        return true;
      }

      newsgroup = newsgroup.ToLower();
      if (newsgroup.IndexOf(".pictures") != -1)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Runs only when the config shows visited filegroups. It writes back only when the state
    /// actually changes. Any exception is logged and swallowed, so marking a filegroup never breaks
    /// the caller.
    /// </summary>
    public static void MarkFilegroupAsSeen(Filegroup filegroup)
    {
      try
      {
        if (filegroup != null && StringUtil.IsNotEmpty(filegroup.MessageID) && AppConfig.Instance.GetShowVisitedFilegroups())
        {
          ArticleStatus.Status status = ArticleStatus.Instance.Get(filegroup.MessageID, true);
          if (status != null && status.ThreadState != ViewState.Seen)
          {
            status.ThreadState = ViewState.Seen;
            ArticleStatus.Instance.Set(filegroup.MessageID, status);
          }
        }
      }
      catch (Exception exc)
      {
        AppLog.Log(exc);
      }
    }

    /// <summary>
    /// With freezone off the answer is always false. With it on, a null or empty list returns true,
    /// since no article contradicts it.
    /// </summary>
    public static bool OnlyUploadArticles(List<Article> articles)
    {
      if (!Settings.FreezoneEnabled)
      {
        return false;
      }

      if (articles != null)
      {
        foreach (Article article in articles)
        {
          if (!article.IsUploadFile)
          {
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Same rule as OnlyUploadArticles, applied to the upload flag of each filegroup.
    /// </summary>
    public static bool OnlyUploadFilegroups(List<Filegroup> filegroups)
    {
      if (!Settings.FreezoneEnabled)
      {
        return false;
      }

      if (filegroups != null)
      {
        foreach (Filegroup filegroup in filegroups)
        {
          if (!filegroup.FlagUpload)
          {
            return false;
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Offset ln(400), so any activity of 400 or less scores 0.
    /// </summary>
    private static readonly double newsgroupSizeLogDelta = Math.Log(400);

    /// <summary>
    /// Score = 10 * (ln(activity) - ln(400)), clamped to 0..100. Example: activity 4000 gives 10 *
    /// ln(10) ≈ 23.0, so 23. An activity of 0 gives negative infinity, which clamps to 0. Reaching
    /// 100 needs an activity of about 400 * e^10, roughly 8.8 million.
    /// </summary>
    public static int GetNewsgroupSize(Newsgroup group)
    {
      if (group == null)
      {
        return 0;
      }

      return (int)Math.Min(100, Math.Max(0, (Math.Log(group.Activity) - newsgroupSizeLogDelta)*10));
    }

    /// <summary>
    /// Looks in the subscribed groups first, then in all groups, then builds a new Newsgroup, so a
    /// non-empty name never yields null.
    /// </summary>
    public static Newsgroup GetNewsgroup(string groupName)
    {
      if (StringUtil.IsEmpty(groupName))
      {
        return null;
      }

      Newsgroup group = NewsgroupList.Subscribed.Find(groupName);
      if (group == null)
      {
        group = NewsgroupList.AllGroups.Find(groupName);
      }

      if (group == null)
      {
        group = new Newsgroup(groupName);
      }

      return group;
    }

    public static string GetShortenedGroupName(string groupName)
    {
      if (groupName != null)
      {
        // Replace changes every occurrence, not only a leading prefix.
        groupName = groupName.Replace("alt.binaries.", "a.b.");
      }
      return groupName;
    }

    /// <summary>
    /// Wraps the name in quotes when it contains whitespace, '(', ')' or '!'. Example: "a b" gives
    /// uploader:"a b". Quotes inside the name are not escaped.
    /// </summary>
    public static string GetUploaderQuery(string uploader)
    {
      bool needQuotes = false;
      foreach (char c in uploader)
      {
        if (Char.IsWhiteSpace(c) || "()!".IndexOf(c) != -1)
        {
          needQuotes = true;
          break;
        }
      }
      return "uploader:" + (needQuotes ? "\"" : "") + uploader + (needQuotes ? "\"" : "");
    }

    /// <summary>
    /// Takes an array of article lines, consisting of header and body, and
    /// removes the header leaving only the body.
    /// </summary>
    public static string[] RemoveArticleHeader(string[] lines)
    {
      if (lines == null)
      {
        return null;
      }

      // The header ends at the first empty line. If there is none, offset stays 0 and every line
      // is returned as body. Example: ["From: x", "", "body"] gives offset 2 and the result
      // ["body"].
      int offset = 0;
      for (int i = 0; i < lines.Length; i++)
      {
        if (lines[i].Length == 0)
        {
          offset = i + 1;
          break;
        }
      }

      int len = lines.Length - offset;
      // A blank line as the last element leaves no body, so an empty array is returned.
      if (len <= 0)
      {
        return new string[0];
      }

      string[] ret = new string[len];
      Array.Copy(lines, offset, ret, 0, len);

      return ret;
    }

    /// <summary>
    /// Counts characters, not encoded bytes, plus two per line for the CRLF. Example: ["ab", ""]
    /// gives (2+2) + (0+2) = 6.
    /// </summary>
    public static int GetArticleSize(string[] lines)
    {
      int size = 0;
      if (lines != null)
      {
        foreach (string line in lines)
        {
          size += line.Length + "\r\n".Length;
        }
      }

      return size;
    }

    /// <summary>
    /// Rejects empty names and names that contain either posting-tool marker, ignoring case.
    /// </summary>
    public static bool IsValidAuthor(string author)
    {
      if (StringUtil.IsEmpty(author))
      {
        return false;
      }

      author = author.ToLower();

      if (author.Contains("yenc-pp"))
      {
        return false;
      }

      if (author.Contains("powerpost"))
      {
        return false;
      }

      return true;
    }

    public static string FormatTime(DateTime date)
    {
      return _FormatDateTime(date, "formatTime");
    }

    public static string FormatDate(DateTime date)
    {
      return _FormatDateTime(date, "formatDateTime");
    }

    public static string FormatDateSeconds(DateTime date)
    {
      return _FormatDateTime(date, "formatDateTimeLong");
    }

    public static string FormatDateShort(DateTime date)
    {
      return _FormatDateTime(date, "formatDate");
    }

    /// <summary>
    /// MinValue and MaxValue mean no date and give null. If the resource entry is missing, the
    /// default culture format from ToString is used.
    /// </summary>
    private static string _FormatDateTime(DateTime date, string formatEntry)
    {
      if (date == DateTime.MinValue || date == DateTime.MaxValue)
      {
        return null;
      }

      string format = resources.GetStringNull(formatEntry);
      if (format == null)
      {
        return date.ToString();
      }

      return date.ToString(format);
    }

    /// <summary>
    /// Creates the target folder as a side effect. The returned path is the cleaned-up file name
    /// with ".tmp" appended.
    /// </summary>
    public static string GetDownloadPath(Article article, string groupName, string filename, string threadName)
    {
      filename = FileNameUtil.FixDownloadFilename(filename);
      string folder = AppConfig.Instance.GetDownloadFolder(article, groupName, threadName);
      FileUtil.CreateFolder(folder);
      return Path.Combine(folder, filename + ".tmp");
    }

    /// <summary>
    /// Downloads a filegroup and returns the local file name.
    /// </summary>
    public static string DownloadFile(Article article, Filegroup filegroup, NntpClient.Priority prio)
    {
      // A file that already exists is returned at once. Otherwise the first Decode, with a null
      // target, tells whether the article holds a file and what its name is. The second Decode
      // writes into the folder chosen from that name. The decoder then reports the final path,
      // which must exist on disk. Any exception returns null, like every other failure.
      try
      {
        if (article == null || filegroup == null)
        {
          return null;
        }

        if (FileUtil.ExistsFile(article.DownloadFile))
        {
          return article.DownloadFile;
        }

        ArticleDecoder decoder = new ArticleDecoder();

        string newsgroup = article.GetNewsgroup(filegroup.Newsgroup);
        if (StringUtil.IsEmpty(newsgroup))
        {
          return null;
        }

        decoder.Decode(newsgroup, article, prio, null);
        if (!decoder.IsFile)
        {
          return null;
        }

        string downloadPath = GetDownloadPath(article, newsgroup, decoder.FileName, filegroup.NiceTitle);
        decoder.Decode(newsgroup, article, prio, downloadPath);
        downloadPath = decoder.GetDownloadPath();
        if (StringUtil.IsEmpty(downloadPath) || !FileUtil.ExistsFile(downloadPath))
        {
          return null;
        }

        return downloadPath;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Translates a size in bytes to a displayable text, e.g. 109298734 => 104 M
    /// </summary>
    public static string FormatSize(long size)
    {
      return FormatSizeStyle(size).Text;
    }

    /// <summary>
    /// Rounds down to whole KiB, with a minimum of 1 K for any non-zero size. Below 10 MiB the M
    /// value has one decimal, up to 1000 MiB it is a whole number, and above that G has one
    /// decimal. Example: 109298734 bytes gives k = 106737, and 106737/1024 = 104, so "104 M".
    /// Example: 5000000 bytes gives k = 4882, and 48820/1024 = 47, which divides to 4.7, so "4.7
    /// M".
    /// </summary>
    public static XTextStyle FormatSizeStyle(long size)
    {
      XTextStyle style = new XTextStyle();
      style.Align = XTextStyle.Alignment.Center;

      long k = size / SizeFactor;
      if (k == 0 && size > 0)
      {
        k = 1;
      }

      if (k < SizeFactor)
      {
        style.Text = k + " K";
        // Sizes under 10 K are dimmed; 0 bytes shows "0 K".
        style.Color = k < 10 ? XColor.DimGray : XColor.Black;
      }
      else if (k < 10 * SizeFactor)
      {
        style.Text = (k * 10 / SizeFactor / 10.0) + " M";
        style.Color = XColor.DarkSlateBlue;
      }
      else if (k < 1000 * SizeFactor)
      {
        style.Text = (k / SizeFactor) + " M";
        style.Color = XColor.DarkSlateBlue;
      }
      else
      {
        // The integer division truncates before the decimal: 2 GiB gives k = 2097152 and the text
        // "2 G", because the double 2.0 prints without a decimal.
        style.Text = (k * 10 / SizeFactor / SizeFactor / 10.0) + " G"; // G
        style.Color = XColor.GreenGB;
      }
      return style;
    }

    /// <summary>
    /// Translates an author name, i.e. mail address + user name, to a displayable text.
    /// </summary>
    public static string FormatAuthor(string author)
    {
      if (StringUtil.IsEmpty(author))
      {
        return "";
      }

      // Uses the display name when there is one. Otherwise it uses the part of the address before
      // '@', or the whole address when '@' is missing or comes first. Spaces are then condensed
      // and encoded header words decoded.
      MailAddress addr = MailAddress.Parse(author);
      string text;
      if (StringUtil.IsNotEmpty(addr.Username))
      {
        text = addr.Username;
      }
      else
      {
        text = addr.EMail;
        int pos = text.IndexOf('@');
        if (pos != -1 && pos != 0)
        {
          text = addr.EMail.Substring(0, pos);
        }
      }

      text = StringUtil.CondenseSpaces(text);
      text = MailHeaderCharset.Decode(text);
      return text;
    }

    /// <summary>
    /// Formats the article subject to a user displayable text.
    /// </summary>
    public static XTextStyle FormatSubject(Article article)
    {
      XTextStyle style = new XTextStyle(article.Subject);
      // The dark blue for requested or downloaded articles takes precedence over the gray used for
      // verification articles.
      ViewState state = article.GetState();
      if (state == ViewState.Download || state == ViewState.Requested)
      {
        style.Color = XColor.DarkBlue;
      }
      else if (VerifyUtil.IsVerifyArticle(article))
      {
        style.Color = XColor.DimGray;
      }
      return style;
    }

    /// <summary>
    /// Formats the newsgroups number of articles to a user displayable text.
    /// </summary>
    public static string FormatNewsgroupSize(long size)
    {
      // Zero and negative counts both show "0".
      if (size > 0)
      {
        return size.ToString();
      }

      return "0";
    }

    public static XTextStyle FormatNewsgroupThumbnails(bool thumbnails)
    {
      // The text is the localized yes or no from the resources; only yes is colored.
      XTextStyle style = new XTextStyle((thumbnails ? resources["yes"] : resources["no"]));
      if (thumbnails)
      {
        style.Color = XColor.DarkBlue;
      }
      return style;
    }

    public static XImage GetArticleIcon(Article article, bool useArticleStatus, Filegroup filegroup)
    {
      // Admin deletion overrides every other icon and flag.
      if (AdminDeleteFileStatus.Instance.IsFileDeleted(article))
      {
        return XImage.AdminDelete;
      }

      // Each state flag is ORed onto the icon from a recursive call with useArticleStatus false.
      // That call can still add FlagUpload, so flag bits combine with the type image. Download
      // wins over Requested, which wins over the incomplete and error cases.
      if (useArticleStatus)
      {
        ViewState state = article.GetState();
        if (state == ViewState.Download)
        {
          return GetArticleIcon(article, false, filegroup) | XImage.FlagDownloaded;
        }

        if (state == ViewState.Requested)
        {
          return GetArticleIcon(article, false, filegroup) | XImage.FlagRequested;
        }

        // An incomplete or failed article shows as working while it is recent or its filegroup is
        // updating; otherwise it shows as incomplete.
        if (!article.IsComplete() || state == ViewState.Error)
        {
          if (IsArticleNewIncomplete(article, filegroup))
          {
            return GetArticleIcon(article, false, filegroup) | XImage.FlagWorking;
          }
          else
          {
            return GetArticleIcon(article, false, filegroup) | XImage.FlagIncomplete;
          }
        }
      }

      if (Settings.FreezoneEnabled && article.IsUploadFile)
      {
        return GetArticleIconBase(article) | XImage.FlagUpload;
      }

      return GetArticleIconBase(article);
    }

    private static XImage GetArticleIconBase(Article article)
    {
      // Thresholds here are decimal (10 * 1000), not the 1024-based sizes used elsewhere in this
      // class.
      string subjectLC = article.Subject.ToLower();

      // Small replies (under 3000 bytes, with "re:" in the subject) skip type detection. Example:
      // "Re: a.jpg" at 2000 bytes falls through to TypeText, because it is under 10000.
      if (article.Size >= 3 * 1000 || !IsReplySubject(subjectLC))
      {
        if (VerifyUtil.IsVerifyArticle(article))
        {
          return XImage.PAR;
        }

        if (FileNameUtil.IsArchiveArticle(article) && article.Size >= 10*1000)
        {
          return XImage.Compressed;
        }

        if (IsAnyExtension(subjectLC, ExtensionAudio) && article.Size >= 10*1000)
        {
          return XImage.Audio;
        }

        if (IsAnyExtension(subjectLC, ExtensionImage) && article.Size >= 10*1000)
        {
          return XImage.Image;
        }

        if (IsAnyExtension(subjectLC, ExtensionMovie) && article.Size >= 10*1000)
        {
          return XImage.Movie;
        }

        if (IsAnyExtension(subjectLC, ExtensionNFO))
        {
          if (article.Size >= 10 * 1000)
          {
            return XImage.TypeText;
          }
          else
          {
            return XImage.Info;
          }
        }

        if (IsAnyExtension(subjectLC, ExtensionDOC))
        {
          return XImage.TypeText;
        }

        if (IsAnyExtension(subjectLC, ExtensionNZB))
        {
          return XImage.NZB;
        }
      }

      // Anything that reaches here under 10000 bytes counts as text, including files too small for
      // their typed check.
      if (article.Size < 10*1000)
      {
        return XImage.TypeText;
      }

      // A large untyped article posted to an image newsgroup, up to 5,000,000 bytes, counts as an
      // image.
      if (StringUtil.IsNotEmpty(article.Newsgroup) && IsImageNewsgroup(article.Newsgroup) &&
          article.Size >= 10 * 1000 && article.Size <= 5 * 1000 * 1000)
      {
        return XImage.Image;
      }

      return XImage.TypeUnknown;
    }

    private const string replySubject = "re:";

    private static bool IsReplySubject(string subject)
    {
      // Matches "re:" anywhere in the subject, so a subject containing "score:" also counts as a
      // reply.
      return subject.IndexOf(replySubject) != -1;
    }

    private static bool IsArticleNewIncomplete(Article article, Filegroup filegroup)
    {
      // A complete article is never newly incomplete. Age uses the absolute difference, so dates
      // up to 1.5 days in the future also count as recent.
      if (!article.IsComplete())
      {
        if (filegroup == null || !filegroup.FlagUpdating)
        {
          return Math.Abs((DateTime.Now - article.Date).TotalDays) < 1.5;
        }

        return true;
      }

      return false;
    }

    public static XImage GetThreadIcon(Filegroup thread, bool useRequestStatus, bool useCompleteStatus)
    {
      // Order of precedence: admin deletion first, then download progress (finished gives
      // downloaded, active gives requested), then deleting or updating, then upload. Each adds
      // exactly one flag to the type icon.
      if (thread == null)
      {
        return XImage.None;
      }

      if (AdminDeleteFileStatus.Instance.IsFilegroupDeleted(thread))
      {
        return XImage.AdminDelete;
      }

      if (useRequestStatus && thread.MessageID != null)
      {
        DownloadProgress.ProgressEntry entry = DownloadProgress.GetEntry(thread.MessageID);
        if (entry != null)
        {
          if (entry.IsFinished)
          {
            return _GetThreadIcon(thread) | XImage.FlagDownloaded;
          }
          else if (entry.IsActive)
          {
            return _GetThreadIcon(thread) | XImage.FlagRequested;
          }
        }
      }

      if (useCompleteStatus)
      {
        if (thread.FlagDeleting)
        {
          return _GetThreadIcon(thread) | XImage.FlagIncomplete;
        }
        else if (thread.FlagUpdating)
        {
          return _GetThreadIcon(thread) | XImage.FlagWorking;
        }
      }

      if (Settings.FreezoneEnabled && thread.FlagUpload)
      {
        return _GetThreadIcon(thread) | XImage.FlagUpload;
      }

      return _GetThreadIcon(thread);
    }

    private static XImage _GetThreadIcon(Filegroup thread)
    {
      if (thread == null)
      {
        return XImage.None;
      }

      // Bit 1024 marks par and the low ten bits select the icon: 1 image, 2 audio, 3 movie, 4
      // compressed. Example: 1026 gives par = true and t = 2, so AudioPar. Other codes give PAR
      // when the par bit is set; otherwise they fall through to the thumbnail and NZB defaults.
      if (thread.ThreadType != 0)
      {
        int t = thread.ThreadType;
        bool par = ((t & 1024) != 0);
        t &= 1023;

        if (t == 1)
        {
          return XImage.Image;
        }
        else if (t == 2)
        {
          if (!par)
          {
            return XImage.Audio;
          }
          else
          {
            return XImage.AudioPar;
          }
        }
        else if (t == 3)
        {
          return XImage.Movie;
        }
        else if (t == 4)
        {
          if (!par)
          {
            return XImage.Compressed;
          }
          else
          {
            return XImage.CompressedPar;
          }
        }
        else
        {
          if (par)
          {
            return XImage.PAR;
          }
        }
      }

      if (thread.FlagContainsThumbnails)
      {
        return XImage.Image;
      }

      return XImage.NZB;
    }

    public static XImage GetNewsgroupIcon(string groupName)
    {
      // GetNewsgroup builds a placeholder for unknown names, so only an empty name reaches the
      // None branch.
      Newsgroup group = GetNewsgroup(groupName);
      if (group == null)
      {
        return XImage.None;
      }
      else
      {
        return GetNewsgroupIcon(group);
      }
    }

    /// <summary>
    /// Category pseudo-groups get the generic icon. Otherwise an explicit NewsgroupType decides the
    /// icon. Under EROTIC or IMG, a group in the erotic video category gets the erotic movie icon.
    /// </summary>
    public static XImage GetNewsgroupIcon(Newsgroup ng)
    {
      if (ng is CategoryNewsgroup)
      {
        return XImage.Newsgroup;
      }

      string type = ng.NewsgroupType;
      if (StringUtil.IsNotEmpty(type))
      {
        if (type == "MOVIE")
        {
          if (!IsEroticNewsgroup(ng.Name))
          {
            return XImage.Movie;
          }
          else
          {
            return XImage.MovieErotic;
          }
        }
        else if (type == "GAME")
        {
          return XImage.Game;
        }
        else if (type == "APP")
        {
          return XImage.TypeApplication;
        }
        else if (type == "BOOK")
        {
          return XImage.TypeBook;
        }
        else if (type == "MUSIC")
        {
          return XImage.Audio;
        }
        else if (type == "EROTIC" || type == "IMG")
        {
          if (ng.CategoryIDs != null)
          {
            foreach (int catID in ng.CategoryIDs)
            {
              if (catID == PresetGroupCategory.BinaryEroticVideo.ID)
              {
                return XImage.MovieErotic;
              }
            }
          }
          return XImage.Image;
        }
      }

      // With no known type, the filters are tried in this fixed order and the first match wins, so
      // a group matching both Text and Movies shows as text. If none match, the icon is Folder.
      if (NewsgroupFilter.Text.Filter(ng, false))
      {
        return XImage.Text;
      }

      if (NewsgroupFilter.Movies.Filter(ng, false))
      {
        return XImage.Movie;
      }

      if (NewsgroupFilter.Pictures.Filter(ng, false))
      {
        return XImage.Image;
      }

      if (NewsgroupFilter.Music.Filter(ng, false))
      {
        return XImage.Audio;
      }

      if (NewsgroupFilter.Games.Filter(ng, false))
      {
        return XImage.Game;
      }

      if (NewsgroupFilter.Applications.Filter(ng, false))
      {
        return XImage.Compressed;
      }

      return XImage.Folder;
    }

    public static XImage GetFileIcon(string filename)
    {
      // Lowercasing first lets the lowercase extension lists match. Files judged incomplete get
      // the incomplete flag on their type icon.
      filename = filename.ToLower();

      if (task.TaskDownloadUtil.IsIncompleteFile(filename))
      {
        return _GetFileIcon(filename) | XImage.FlagIncomplete;
      }

      return _GetFileIcon(filename);
    }

    private static XImage _GetFileIcon(string filename)
    {
      if (VerifyUtil.IsVerifyFile(filename))
      {
        return XImage.PAR;
      }

      // Note: After verifying that it's not a PAR2 file, because it may contain a rar extension.
      if (FileNameUtil.IsArchiveFile(filename))
      {
        return XImage.Compressed;
      }

      // Tried in this order: archive, other compressed, audio, image, movie, document, nfo, nzb.
      // Because DOC comes before NFO, ".txt" gives TypeText and only ".nfo" gives Info.
      if (IsAnyExtension(filename, ExtensionOtherCompressed))
      {
        return XImage.Compressed;
      }

      if (IsAnyExtension(filename, ExtensionAudio))
      {
        return XImage.Audio;
      }

      if (IsAnyExtension(filename, ExtensionImage))
      {
        return XImage.Image;
      }

      if (IsAnyExtension(filename, ExtensionMovie))
      {
        return XImage.Movie;
      }

      if (IsAnyExtension(filename, ExtensionDOC))
      {
        return XImage.TypeText;
      }

      if (IsAnyExtension(filename, ExtensionNFO))
      {
        return XImage.Info;
      }

      if (IsAnyExtension(filename, ExtensionNZB))
      {
        return XImage.NZB;
      }

      return XImage.TypeUnknown;
    }

    public static XImage GetThreadRatingStars(Filegroup filegroup)
    {
      if (filegroup == null)
      {
        return XImage.None;
      }

      // Filegroups and uploads share the same bucket scale through the overload taking counts.
      return GetThreadRatingStars(filegroup.NumComments, filegroup.AvgRating);
    }

    public static XImage GetUploadRatingStars(nntp.upload.Upload upload)
    {
      if (upload == null)
      {
        return XImage.None;
      }

      return GetThreadRatingStars(upload.NumComments, upload.AvgRating);
    }

    public static XImage GetThreadRatingStars(int numComments, int avgRating)
    {
      // A negative average means no rating: the comment icon appears if there are comments, and
      // otherwise none.
      if (avgRating < 0)
      {
        return numComments > 0 ? XImage.RatingComments : XImage.None;
      }

      // Buckets: under 45 is X, 45–54 comments only, 55–63 one star, 64–72 two, 73–81 three, 82–90
      // four, 91 and up five. Example: 70 gives Rating2.
      if (avgRating < 45)
      {
        return XImage.RatingX;
      }
      else if (avgRating < 55)
      {
        return XImage.RatingComments;
      }
      else if (avgRating < 64)
      {
        return XImage.Rating1;
      }
      else if (avgRating < 73)
      {
        return XImage.Rating2;
      }
      else if (avgRating < 82)
      {
        return XImage.Rating3;
      }
      else if (avgRating < 91)
      {
        return XImage.Rating4;
      }
      else
      {
        return XImage.Rating5;
      }
    }

    public static XImage GetThreadRatingStarsSmall(int numComments, int avgRating)
    {
      // Same thresholds as GetThreadRatingStars with the small images; change both together.
      if (avgRating < 0)
      {
        return numComments > 0 ? XImage.RatingComments_S : XImage.None;
      }

      if (avgRating < 45)
      {
        return XImage.RatingX_S;
      }
      else if (avgRating < 55)
      {
        return XImage.RatingComments_S;
      }
      else if (avgRating < 64)
      {
        return XImage.Rating1_S;
      }
      else if (avgRating < 73)
      {
        return XImage.Rating2_S;
      }
      else if (avgRating < 82)
      {
        return XImage.Rating3_S;
      }
      else if (avgRating < 91)
      {
        return XImage.Rating4_S;
      }
      else
      {
        return XImage.Rating5_S;
      }
    }

    public static XImage GetRatingIcon(int rating)
    {
      // Negative means no rating. Under 25 is bad, 25–74 neutral, 75 and up good.
      if (rating < 0)
      {
        return XImage.None;
      }

      if (rating < 25)
      {
        return XImage.RatingBad;
      }
      else if (rating < 75)
      {
        return XImage.RatingNeutral;
      }
      else
      {
        return XImage.RatingGood;
      }
    }

    public static XTextStyle GetThreadTitle(Filegroup thread)
    {
      if (thread == null)
      {
        return null;
      }

      XTextStyle style = new XTextStyle(thread.Title);
      // Threads with a message ID whose status is Seen are shown in dark blue; all others keep the
      // default color.
      if (StringUtil.IsNotEmpty(thread.MessageID))
      {
        ArticleStatus.Status status = ArticleStatus.Instance.Get(thread.MessageID, false);
        if (status != null && status.ThreadState == ViewState.Seen)
        {
          style.Color = XColor.DarkBlue;
        }
      }
      return style;
    }

    public static XTextStyle FormatNewsgroup(string newsgroup)
    {
      // Shortening follows the newsgroup algorithm and is applied by whatever renders the style.
      return new XTextStyle(newsgroup) { Shorten = TextShortenAlgorithm.Newsgroup };
    }
  }
}
