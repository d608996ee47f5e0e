/*
 * Table specialised for KeyValue rows. KeyValue itself is a plain mutable pair of key and value
 * strings, set by its constructor.
 */
using System.Windows.Forms;

namespace NntpApp.controls
{
    public class TableKeyValue : Table<KeyValue>
    {
        public TableKeyValue()
            : base()
        {
        }
    }
    public class KeyValue
    {
        public string Key;
        public string Value;

        public KeyValue(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }
    }
}
