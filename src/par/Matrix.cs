/*
 * Dense matrix of 16-bit values stored as one array per row, addressed row first, then column.
 */
using System.Text;

using NntpApp.util;

namespace NntpApp.par 
{
	public class Matrix 
	{

		private int width;
		private int height;
		private ushort[][] rows;

		public int Width { get { return width; } }
		public int Height { get { return height; } }

		public Matrix(int height, int width)
		{
			this.height = height;
			this.width = width;
			this.rows = new ushort[height][];
			for (int i = 0; i < height; i++) 
			{
				rows[i] = new ushort[width];
			}
		}

		public ushort Get(int i, int j) 
		{
			return rows[i][j];
		}

		public void Set(int i, int j, ushort value) 
		{
			rows[i][j] = value;
		}

		public ushort[] GetRow(int i) 
		{
			return rows[i];
		}

		/// <summary>
		/// Once a row is dropped, Get and Set on it throw and GetRow returns null, while Height
		/// stays the same.
		/// </summary>
		public void DeleteRow(int row) 
		{
			rows[row] = null;
		}

		/// <summary>
		/// Writes each nonzero cell as a Set statement to a fixed file path.
		/// </summary>
		public void Print() 
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < Height; i++) 
			{
				for (int a = 0; a < Width; a++) 
				{
					ushort v = Get(i, a);
					if (v != 0) 
					{
						sb.Append("m.Set("+i+","+a+",  (ushort) " + v + ");\r\n");
					}
				}
			}
			FileUtil.SaveStringToFile(sb.ToString(), "c:\\matrix.txt");
		}

		public bool IsSquare 
		{
			get { return Width == Height; }
		}

	}


}
