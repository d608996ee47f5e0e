using System;
using NntpApp.util;

namespace NntpApp.nntp.server
{
  public static class PartnerUtil
  {
    public static string ReplaceAppName(string str, bool removeName, string search)
    {
      if (StringUtil.IsEmpty(str) || Partner.Instance == null)
        return str;

      string newAppName = Partner.Instance.GetAppName();
      if (StringUtil.IsEmpty(newAppName))
        return str;

      int pos = 0;
      while (pos < str.Length)
      {
        pos = str.IndexOf(search, pos);
        if (pos == -1)
          break;

        if (pos - 4 >= 0 && str.Substring(pos - 4, 4).ToLower() == "www.")
        {
          pos += search.Length;
          continue;
        }

        if (removeName)
        {
          // pos is not advanced after a removal because the following text has shifted into pos.
          str = str.Substring(0, pos) + str.Substring(pos + search.Length);
          // Example: removing "App" from "Get App now" gives "Get  now" with pos 4; the spaces at
          // 3 and 4 collapse to "Get now". Leading or trailing leftover spaces are trimmed
          // instead.
          if (pos - 1 >= 0 && pos < str.Length && str[pos - 1] == ' ' && str[pos] == ' ')
          {
            str = str.Substring(0, pos) + str.Substring(pos + 1);
          }
          else if (pos == 0 && str.Length >= 1 && str[0] == ' ')
          {
            str = str.Substring(1);
          }
          else if (pos == str.Length && str.Length >= 1 && str[str.Length - 1] == ' ')
          {
            str = str.Substring(0, str.Length - 1);
          }
        }
        else
        {
          str = str.Substring(0, pos) + newAppName + str.Substring(pos + search.Length);
          // Skips past the inserted name so a name that contains the search text is not replaced
          // again.
          pos += newAppName.Length;
        }
      }

      return str;
    }
  }
}
