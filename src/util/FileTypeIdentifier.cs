/*
 * Recognizes JPEG, PNG, GIF and BMP from the first bytes of the content, without looking at the
 * file name. The path overload reads up to 256 bytes, opening the file with read-write sharing so
 * a file still being written can be checked, and passes the bytes to the byte overload.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Microsoft.Win32;

namespace NntpApp.util {
public class FileTypeIdentifier {
	public enum FileType {
		Jpg, Gif, Png, Bmp, Unknown
	}

	private FileTypeIdentifier() { }

	public static FileType GetFileType(byte[] header, int len) {
		// Fewer than four bytes always give Unknown, even when a two-byte BMP marker is present.
		if (len < 4) {
			return FileType.Unknown;
		}
		// Packs the first four bytes big-endian, so bytes 89 50 4E 47 give 0x89504E47, the PNG
		// signature.
		long l = (((header[0] & 0xFFL)<<24) |
			((header[1] & 0xFFL) << 16) |
			((header[2] & 0xFFL) << 8) |
			(header[3] & 0xFFL) );
		// JPEG is matched on its first three bytes only, and the fourth may be anything.
		if ((l & 0xFFFFFF00L) == 0xFFD8FF00L) {
			return FileType.Jpg;
		}
		if (l == 0x89504E47L) {
			return FileType.Png;
		}
		if (l == 0x47494638L) {
			return FileType.Gif;
		}
		if (header[0] == 'B' && header[1] == 'M') {
			return FileType.Bmp;
		}
		return FileType.Unknown;
	}

	public static FileType GetFileType(String path) {
		if (StringUtil.IsEmpty(path)) {
			return FileType.Unknown;
		}
		Stream fin = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		try {
			byte[] header = new byte[256];
			int len = fin.Read(header, 0, header.Length);
			return GetFileType(header, len);
		} finally {
			fin.Close();
		}
	}

	public static bool IsImageType(FileType type) {
		return type == FileType.Jpg || type == FileType.Gif || type == FileType.Png || type == FileType.Bmp;
	}
}
}
