/*
 * Maps a file name to a MIME type by testing its lowercased ending against a fixed table of type
 * and extension pairs, and returns a generic binary type when nothing matches or the name is null.
 */
using System;
using Microsoft.Win32;

namespace NntpApp.util
{
	public class MimeType
	{
		/// <summary>
		/// Flat pair layout: each even index holds a type and the next odd index holds its
		/// extension.
		/// </summary>
		static private string[] List = {
	                    "text/html",".html" ,
	                    "text/html",  ".htm" ,
	                    "text/plain",  ".txt" ,
	                    "text/plain",  ".nfo" ,
	                    "image/jpeg",  ".jpg" ,
	                    "image/jpeg",  ".jpeg" ,
	                    "image/jpeg",  ".jpe" ,
	                    "image/gif",  ".gif" ,
	                    "application/zip",  ".zip" ,
	                    "application/rar",  ".rar" ,
	                    "audio/mpeg",  ".mp3" ,
	                    "video/quicktime",  ".mov",
	                    "video/quicktime",  ".qt",
	                    "video/mpeg"  ,  ".mpg" ,
	                    "video/mpeg"  ,  ".mpeg" ,
	                    "audio/wav"  ,  ".wav" ,
	                    "audio/flac"  ,  ".flac" ,
	                    "audio/ogg"  ,  ".ogg" ,
	                    "audio/ape"  ,  ".ape" ,
	                    "audio/x-ms-wma"  ,  ".wma" ,
				"audio/x-ms-wmv"  ,  ".wmv"
			};

		private MimeType()
		{
		}
		/// <summary>
		/// Get the mime type for the filename
		/// For example: MimeType.GetByFilename("hello.txt") == "text/plain"
		/// </summary>
		public static string GetByFilename(string filename)
		{
			if (filename != null)
			{
				// Lowercasing first lets "A.TXT" match ".txt".
				filename = filename.ToLower();
				// Pairs are tested in table order and the first suffix match wins.
				for (int i = 0; i < List.Length - 1; i += 2)
				{
					string mime = List[i];
					string extension = List[i + 1];
					if (filename.EndsWith(extension))
						return mime;
				}
			}
			return "application/octet-stream";
		}
	}
}
