/*
 * Delegate returning text fitted to a given width with a Graphics and Font; XTabControl calls it
 * per tab when one is set.
 */
using System.Drawing;

namespace NntpApp.util
{
    public delegate string TableShortenAlgorithm(Graphics g, Font font, int width, string text);
}
