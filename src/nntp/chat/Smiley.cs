using System.Drawing;
using NntpApp.util;

namespace NntpApp.nntp.chat
{
	/// <summary>
	/// The smiley images of the chat; the codes and their image names come from WebSmiley.
	/// </summary>
	public class Smiley
	{
		public static readonly Smiley Instance = new Smiley();

		private Map<string, ImageObject> images = new Map<string, ImageObject>();

		/// <summary>
		/// The image of the first smiley code in text, or null (start and len 0) when there is none.
		/// </summary>
		public Image FindSmiley(string text, out int start, out int len)
		{
			string name = WebSmiley.Instance.FindSmiley(text, out start, out len);
			if (name == null)
				return null;

			lock (images)
			{
				ImageObject image = images[name];
				if (image == null)
					images[name] = image = new ImageObject(name);
				return image.Image;
			}
		}
	}
}
