/*
 * Thin wrapper over a string map of HTTP parameters. Setting a null value removes the key.
 */
using System.Collections.Generic;

namespace NntpApp.util.httpd
{
  public class HttpParams
  {
    Map<string, string> values;

    public HttpParams(Map<string, string> values)
    {
      // Wraps the given map itself, so changes show in the caller's map and the reverse.
      this.values = values;
    }
    public HttpParams()
    {
      values = new Map<string, string>();
    }

    public string Get(string name)
    {
      // Returns whatever the map indexer gives for a missing name; Set and Remove do not check it.
      return values[name];
    }
    public void Set(string name, string value)
    {
      if (value != null)
      {
        values[name] = value;
      }
      else
      {
        Remove(name);
      }
    }
    public void Remove(string name)
    {
      values.Remove(name);
    }

    public string this[string name]
    {
      get { return Get(name); }
      set { Set(name, value); }
    }
  }
}
