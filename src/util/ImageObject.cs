using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;

using NntpApp.nntp;

namespace NntpApp.util
{
	/// <summary>
	/// An image named by its file, loaded from the program's resources on first use. Where no such
	/// resource exists, a blank (transparent) bitmap of the size the name implies stands in:
	/// "32_*" is 32x32, "*_WxH.*" is W by H, anything else 16x16.
	/// </summary>
	public class ImageObject
	{
		private static readonly Regex sizeInName = new Regex(@"_(\d+)x(\d+)\.\w+$");

		private string fileName;
		private Image image;

		public ImageObject(string fileName)
		{
			this.fileName = fileName;
		}

		public Image Image
		{
			get
			{
				if (image == null)
				{
					image = Load(fileName);
				}
				return image;
			}
		}

		public static implicit operator Image(ImageObject obj)
		{
			return obj == null ? null : obj.Image;
		}

		private static Image Load(string fileName)
		{
			try
			{
				byte[] data = ResourceData.Instance.GetData(fileName);
				if (data != null && data.Length > 0)
				{
					return new Bitmap(new MemoryStream(data));
				}
			}
			catch (Exception e)
			{
				AppLog.Log(e);
			}
			Size size = GetPlaceholderSize(fileName);
			Bitmap placeholder = new Bitmap(size.Width, size.Height);
			// Backgrounds are drawn over the control without clearing it first, so theirs is opaque.
			if (fileName.StartsWith("background"))
			{
				using (Graphics g = Graphics.FromImage(placeholder))
				{
					g.Clear(SystemColors.Control);
				}
			}
			return placeholder;
		}

		private static Size GetPlaceholderSize(string fileName)
		{
			Match m = sizeInName.Match(fileName);
			if (m.Success)
			{
				return new Size(int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value));
			}
			if (fileName.StartsWith("32_"))
			{
				return new Size(32, 32);
			}
			return new Size(16, 16);
		}
	}
}
