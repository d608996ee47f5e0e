using System;
using System.Windows.Forms;

namespace NntpApp.controls   
{
    /// <summary>
    /// Text box that reverts any edit leaving a character other than an ASCII digit.
    /// </summary>
    public class NumericTextBox : TextBox 
    {
        string lastText = "";

        public NumericTextBox() 
        {
            TextChanged += new EventHandler(this.NumericTextBox_TextChanged);
        }

        private void NumericTextBox_TextChanged(object sender, EventArgs e)
        {
            String newText = this.Text;
            // An invalid change reverts to the last accepted value, which starts out empty.
            // The caret is then moved to the end.
            if (!IsValid(newText) && lastText != null)
            {
                this.Text = lastText;
                this.Select(lastText.Length, 0);
            }
            else
            {
                lastText = this.Text;
            }
        }

        protected bool IsValid(String str)
        {
            // An empty string counts as valid.
            if (str == null) return false;
            
            foreach (char chr in str)
            {
                if (chr < '0' || chr > '9') return false;
            }
            
            return true;
        }
    }
}
