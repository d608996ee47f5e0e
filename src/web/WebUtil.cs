/*
 * HTML helpers for image tags, links and shortened text, plus a cache of parsed templates keyed by
 * theme and name. WebRpcUtil fetches file group comments from WebCache and falls back to one RPC
 * call on a miss.
 */
namespace NntpApp.web {
  using System;
  using System.Text;
  using System.Collections.Generic;

  using util;
  using nntp;
  using nntp.server;
  using nntp.autodl;

  //----------------------------------------------------------------------------

  public class WebUtil {

    private static Dictionary<string, Template> templateCache = new Dictionary<string, Template>();

    /// <summary>
    /// The src is built from the resource path, the current theme ID and the file name; an empty
    /// name gives an empty string rather than a tag.
    /// </summary>
    public static string Image(string imgFile) {
      if (StringUtil.IsEmpty(imgFile)) {
        return "";
      }
      return "<img src=\"" + ResourceServlet.PathPrefix + WebTheme.Current.ID + "/" + imgFile + "\" border=\"0\"/>";
    }

    public static string Image(string imgFile, string altText) {
      if (StringUtil.IsEmpty(imgFile)) {
        return "";
      }
      return "<img src=\"" + ResourceServlet.PathPrefix + WebTheme.Current.ID + "/" + imgFile + "\" alt=\"" + HttpUtil.Escape(altText) + "\" title=\"" + HttpUtil.Escape(altText) + "\" border=\"0\"/>";
    }

    /// <summary>
    /// Without text nothing is shown, and without a link the text stays plain; neither argument is
    /// escaped here.
    /// </summary>
    public static string Link(string link, string txt) {
      if (StringUtil.IsEmpty(txt)) {
        return "";
      }
      if (StringUtil.IsEmpty(link)) {
        return txt;
      }
      return "<a href=\"" + link + "\">" + txt + "</a>";
    }

    /// <summary>
    /// Text at most 25% longer than len is kept whole. Longer text is cut at len, or one character
    /// before the first whitespace or punctuation found from len up to that limit, and ".." is
    /// appended. e.g. with len 10, a space at index 10 keeps 9 characters; with no break before
    /// index 12, 10 are kept.
    /// </summary>
    public static string LimitLength(string txt, int len) {
      if (StringUtil.IsEmpty(txt)) {
        return txt;
      }
      if (txt.Length <= len) {
        return txt;
      }
      // The int cast truncates: len 10 gives 12, and len 7 gives 8.
      int lenBreak1 = (int)(len * 1.25);
      if (txt.Length <= lenBreak1) {
        return txt;
      }
      int pos = len;
      int end = Math.Min(lenBreak1, txt.Length);
      for (int idx = len; idx < end; idx++) {
        char c = txt[idx];
        if (Char.IsWhiteSpace(c) || Char.IsPunctuation(c)) {
          pos = idx - 1;
          break;
        }
      }
      return txt.Substring(0, pos) + "..";
    }

    /// <summary>
    /// The cache is read and written under its lock, but loading and parsing happen outside it, so
    /// two threads may parse the same template and the later store wins.
    /// </summary>
    public static Template GetTemplate(string name, string themeName) {
      string cacheKey = themeName + "/" + name;
      lock (templateCache) {
        if (templateCache.ContainsKey(cacheKey)) {
          return templateCache[cacheKey];
        }
      }
      byte[] data = ResourceData.Instance.GetData(name + ".tpl", themeName);
      if (data != null) {
        string str = Encoding.UTF8.GetString(data);
        Template tpl = TemplateParser.ParseString(str, themeName);
        // A null parse result is returned without being cached.
        if (tpl != null) {
          lock (templateCache) {
            templateCache[cacheKey] = tpl;
          }
        }
        return tpl;
      }

      // Only a missing resource throws; the message names the template but not the theme.
      throw new Exception(String.Format("Template '{0}' not found", name));
    }

    public static string Nobr(string str) {
      return "<nobr>" + (str != null ? str : "") + "</nobr>";
    }

  }

  public class WebRpcUtil {
    private WebRpcUtil() {
    }

    public static List<Comment> GetCommentsForFilegroup(long filegroupID) {
      // A null from the cache means a miss; one RPC call fills it, and its result is stored back
      // as returned.
      List<Comment> list = WebCache.Instance.GetFilegroupComments(filegroupID);
      if (list == null) {
        // using disposes the client after the single call.
        using (RpcClient client = new RpcClient(RpcClient.ServerType.WebServer)) {
          list = client.GetComments(filegroupID);
        }
        WebCache.Instance.SetFilegroupComments(filegroupID, list);
      }
      return list;
    }
  }

}
