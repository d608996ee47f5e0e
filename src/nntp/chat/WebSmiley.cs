/*
 * Maps smiley text codes to image names of the form "smiley_N.gif" and finds the first smiley in a
 * text. Codes are indexed by their first two characters. FindSmiley walks the text left to right,
 * looks up that two-character prefix at each position and returns the first listed code that
 * matches there. The reported length also covers repeated trailing brackets. One shared instance
 * is filled in the constructor.
 */
using System;
using System.Collections.Generic;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
  public class WebSmiley
  {
    public readonly static WebSmiley Instance = new WebSmiley();


    List<string> imgList = new List<string>();
    /// <summary>
    /// Codes grouped by their first two characters, kept in the order they were added, so earlier
    /// codes are tried first.
    /// </summary>
    Map<string, List<string>> prefixToList = new Map<string, List<string>>();
    Map<string, string> codeToImage = new Map<string, string>();
    Map<string, string> imageToCode = new Map<string, string>();

    private WebSmiley()
    {
      Init();
    }

    private void Init()
    {
      // Order matters within a prefix: ":?:" is added before ":?", so in "x:?:" the longer code
      // matches first instead of ":?" .
      Add(1, ":D :-D");
      Add(2, ":) :-)");
      Add(3, ":( :-(");
      Add(11, ":oops:");
      Add(4, ":o");
      Add(5, ":shock:");
      Add(7, "8) 8-)");
      Add(8, ":lol:");
      Add(9, ":x :-x");
      Add(10, ":P :p :q");
      Add(12, ":cry: ;-( ;(");
      Add(13, ":evil:");
      Add(14, ":twisted:");
      Add(15, ":roll:");
      Add(16, ":wink: ;-) ;)");
      Add(17, ":!:");
      Add(18, ":?:");
      Add(6, ":? :-?");
      Add(19, ":idea:");
      Add(20, ":arrow:");
    }

    private void Add(int imgID, string codes)
    {
      string img = "smiley_" + imgID + ".gif";
      foreach(string code in codes.Split(' '))
      {
        codeToImage[code] = img;
        // One-character codes get an image but are never indexed, so FindSmiley cannot find them.
        if (code.Length >= 2)
        {
          string prefix = code.Substring(0, 2);
          // A missing prefix is read here as null and starts a new list.
          List<string> list = prefixToList[prefix];
          if (list == null)
            prefixToList[prefix] = list = new List<string>();

          list.Add(code);
        }

        // Only the first code of each image is kept for the reverse mapping, e.g. ":D" rather than
        // ":-D".
        if (!imageToCode.ContainsKey(img))
          imageToCode[img] = code;
      }
    }

    /// <summary>
    /// The first code of each image, in the order they were added.
    /// </summary>
    public List<string> GetCodes()
    {
      return new List<string>(imageToCode.Values);
    }

    public string FindSmiley(string text, out int off, out int len)
    {
      off = 0;
      len = 0;

      if (text == null)
        return null;

      // Stops one character early so the two-character prefix always fits; texts shorter than two
      // characters return null.
      for (int i = 0; i < text.Length - 1; i++)
      {
        string prefix = text.Substring(i, 2);
        List<string> list = prefixToList[prefix];
        if (list != null)
        {
          foreach(string code in list)
          {
            if (Matches(text, i, code))
            {
              off = i;
              // Example: in "hi :-)))" the code ":-)" matches at 3 with length 3, and the two
              // extra ')' make the length 5.
              len = GetLength(text, i, code);
              return codeToImage[code];
            }
          }
        }
      }

      return null;
    }

    private static bool Matches(string text, int idx, string code)
    {
      return text.Substring(idx).StartsWith(code);
    }

    /// <summary>
    /// Only codes ending in a bracket are extended, and only by more of that same bracket
    /// character.
    /// </summary>
    private static int GetLength(string text, int idx, string code)
    {
      int len = code.Length;

      if (code.EndsWith(")") || code.EndsWith("("))
      {
        char c = code[code.Length - 1];
        for (idx += len; idx < text.Length && text[idx] == c; idx++)
        {
          len++;
        }
      }

      return len;
    }
  }
}
