/*
 * Holds the shared string resources for PAR handling, plus exception types that carry the name of
 * the file whose rename, read or write failed.
 */
using System;
using NntpApp.util;

namespace NntpApp.par
{
	public class Resources
	{
		public Resources()
		{
		}
		/// <summary>
		/// One static instance shared by all callers; the constructor sets no state.
		/// </summary>
		public static XResource Instance = new XResource("PAR");
	}

	public class Errors
	{
		private Errors() {}

		public class RenameFileException : Exception
		{
			/// <summary>
			/// Holds the same file name that is also used as the exception message.
			/// </summary>
			public string File;
			public RenameFileException(string file) : base (file)
			{
				this.File = file;
			}

			public RenameFileException(string file, Exception e) : base (file, e)
			{
				this.File = file;
			}
		}

		public class ReadFileException : Exception
		{
			public string File;

			public ReadFileException(string file, Exception e) : base (file, e)
			{
				this.File = file;
			}
		}
		public class WriteFileException : Exception
		{
			public string File;

			public WriteFileException(string file, Exception e) : base (file, e)
			{
				this.File = file;
			}
		}
	}
}
