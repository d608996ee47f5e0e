/*
 * Mirrors BASS numeric constants as enums and lays out the callback table for user file streams;
 * the enum values go to the native library as they stand, so they keep these numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace NntpApp.util.bass
{
	/// <summary>
	/// The codes of BASS_ErrorGetCode.
	/// </summary>
	public enum BassErrorCode
	{
		No = 0,
		FileOpen = 2,
		Handle = 5,
		Position = 7,
		Init = 8,
		Already = 14,
		IllParam = 20,
		NoPlay = 24,
		NotAvail = 37,
		FileForm = 41,
		Unknown = -1
	}

	public enum BassActive
	{
		Stopped = 0,
		Playing = 1,
		Stalled = 2,
		Paused = 3
	}

	public enum BassAttribute: uint
	{
		Volume = 2
	}

	public enum BassFilePos
	{
		Current = 0,
		Download = 1,
		End = 2
	}

	public enum BassStreamFileSystem
	{
		NoBuffer = 0,
		Buffer = 1,
		BufferPush = 2
	}

	/// <summary>
	/// The callbacks of BASS_StreamCreateFileUser, in the order BASS expects them.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct BassFileProcs
	{
		public delegate void CloseProc(IntPtr user);
		public delegate long LengthProc(IntPtr user);
		public delegate int ReadProc(IntPtr buffer, int length, IntPtr user);
		public delegate bool SeekProc(long offset, IntPtr user);

		/// <summary>
		/// Sequential layout marshals the fields in declaration order, so reordering them changes
		/// which native slot each delegate lands in.
		/// </summary>
		public CloseProc Close;
		public LengthProc GetLength;
		public ReadProc Read;
		public SeekProc Seek;
	}
}
