/*
 * Rough syntactic check of an email address.
 */
using System;

namespace NntpApp.util
{
  public class MailUtil
  {
    private MailUtil()
    {
    }

    public static bool IsValidAddress(string addr)
    {
      if (StringUtil.IsEmpty(addr))
        return false;

      // Splits at the first '@'; name and domain must both be non-empty.
      int pos = addr.IndexOf('@');
      if (pos == -1) return false;

      string name = addr.Substring(0, pos);
      string domain = addr.Substring(pos + 1);

      if (StringUtil.IsEmpty(name))
        return false;
      if (StringUtil.IsEmpty(domain))
        return false;

      int pos2 = domain.LastIndexOf('.');
      if (pos2 == -1) return false;
      if (pos2 >= domain.Length - 2) return false; 

      foreach (char c in name)
      {
        // The name allows only printable ASCII; the domain only rejects spaces and control
        // characters.
        if (c > 127 || c <= ' ') return false;
      }
      foreach (char c in domain)
      {
        if (c <= ' ') return false;
      }

      return true;
    }
  }
}
