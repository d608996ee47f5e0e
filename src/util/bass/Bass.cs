/*
 * Wraps the native bass.dll audio library so that callers get exceptions instead of status values.
 * Each public method calls a private P/Invoke entry point, compares the result with that call's
 * failure value (false, 0 or -1), and on failure calls ThrowBassException, which fetches the
 * library's last error code. Integer handles from stream and plugin creation are wrapped in
 * BassStream and BassPlugin, and their Value or Handle is passed back into the stream, channel and
 * plugin calls. All positions and lengths are in bytes, and ChannelBytesToSeconds and
 * ChannelSecondsToBytes convert between bytes and seconds.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;

namespace NntpApp.util.bass
{
	/// <summary>
	/// Thin wrapper over bass.dll that turns failure return values into BassException.
	/// </summary>
	public static class Bass
	{
		/// <summary>
		/// Every DllImport below names this library, and it is loaded by name the first time any of
		/// these imports is called.
		/// </summary>
		private const string BASS_DLL = "bass.dll";
		/// <summary>
		/// UnmanagedType.LPStruct passes the Guid value as a pointer to a GUID structure.
		/// </summary>
		[DllImport(BASS_DLL, EntryPoint = "BASS_Init")]
		private static extern bool _Init(int device, int freq, int flags, IntPtr handle, [MarshalAs(UnmanagedType.LPStruct)] Guid clsID);
		/// <summary>
		/// This overload lets a null CLSID be passed as a null pointer, which a Guid value cannot
		/// express.
		/// </summary>
		[DllImport(BASS_DLL, EntryPoint = "BASS_Init")]
		private static extern bool _Init(int device, int freq, int flags, IntPtr handle, IntPtr clsID);
		[DllImport(BASS_DLL, EntryPoint = "BASS_Free")]
		private static extern bool _Free();
		[DllImport(BASS_DLL, EntryPoint = "BASS_ErrorGetCode")]
		private static extern BassErrorCode _ErrorGetCode();
		/// <summary>
		/// CharSet.Unicode marshals file as UTF-16, which is why PluginLoad always ORs in
		/// BASS_UNICODE.
		/// </summary>
		[DllImport(BASS_DLL, EntryPoint = "BASS_PluginLoad", CharSet=CharSet.Unicode)]
		private static extern int _PluginLoad(string file, uint flags);
		[DllImport(BASS_DLL, EntryPoint = "BASS_PluginFree")]
		private static extern bool _PluginFree(int handle);
		[DllImport(BASS_DLL, EntryPoint = "BASS_GetVolume")]
		private static extern float _GetVolume();
		[DllImport(BASS_DLL, EntryPoint = "BASS_SetVolume")]
		private static extern bool _SetVolume(float volume);
		/// <summary>
		/// The path is marshalled as UTF-16 here as well, so StreamCreateFile must keep adding
		/// BASS_UNICODE to the caller's flags.
		/// </summary>
		[DllImport(BASS_DLL, EntryPoint = "BASS_StreamCreateFile", CharSet=CharSet.Unicode)]
		private static extern int _StreamCreateFile(bool mem, string file, long offset, long length, uint flags);
		/// <summary>
		/// procs is passed by ref, so the native side receives a pointer to the struct of callback
		/// delegates.
		/// </summary>
		[DllImport(BASS_DLL, EntryPoint = "BASS_StreamCreateFileUser")]
		private static extern int _StreamCreateFileUser(
			int system, uint flags,
			ref BassFileProcs procs, IntPtr user
			);
		[DllImport(BASS_DLL, EntryPoint = "BASS_StreamCreateURL")]
		private static extern int _StreamCreateURL(string url, int offset, uint flags, IntPtr downloadProc, IntPtr user);
		[DllImport(BASS_DLL, EntryPoint = "BASS_StreamFree")]
		private static extern bool _StreamFree(int handle);
		[DllImport(BASS_DLL, EntryPoint = "BASS_StreamGetFilePosition")]
		private static extern long _StreamGetFilePosition(int handle, int mode);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelPlay")]
		private static extern bool _ChannelPlay(int handle, bool restart);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelPause")]
		private static extern bool _ChannelPause(int handle);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelStop")]
		private static extern bool _ChannelStop(int handle);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelSetAttribute")]
		private static extern bool _ChannelSetAttribute(int handle, uint attrib, float value);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelGetAttribute")]
		private static extern bool _ChannelGetAttribute(int handle, uint attrib, out float value);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelIsActive")]
		private static extern int _ChannelIsActive(int handle);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelGetLength")]
		private static extern long _ChannelGetLength(int handle, uint mode);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelGetPosition")]
		private static extern long _ChannelGetPosition(int handle, uint mode);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelBytes2Seconds")]
		private static extern double _ChannelBytes2Seconds(int handle, long position);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelSeconds2Bytes")]
		private static extern long _ChannelSeconds2Bytes(int handle, double seconds);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelSetPosition")]
		private static extern bool _ChannelSetPosition(int handle, long position, uint mode);
		[DllImport(BASS_DLL, EntryPoint = "BASS_ChannelSlideAttribute")]
		private static extern bool _ChannelSlideAttribute(int handle, uint attrib, float value, int time);

		/// <summary>
		/// The high bit of a flags word, OR-ed into the caller's flags without clearing any other
		/// bits.
		/// </summary>
		private const uint BASS_UNICODE = 0x80000000;
		/// <summary>
		/// Mode value passed to the length, position and set-position calls, so every one of them
		/// works in bytes.
		/// </summary>
		private const uint BASS_POS_BYTE = 0;

		public static void Init(
			int device, int freq, int flags, IntPtr handle, Guid clsID)
		{
			// The Guid overload binds here; the IntPtr overload below is the one Init() uses.
			if (!_Init(device, freq, flags, handle, clsID))
				ThrowBassException();
		}
		public static void Init(
			int device, int freq, int flags, IntPtr handle, IntPtr clsID)
		{
			if (!_Init(device, freq, flags, handle, clsID))
				ThrowBassException();
		}
		public static void Init()
		{
			// Default device (-1) at 44100 Hz, with no window handle and a null CLSID.
			Init(-1, 44100, 0, IntPtr.Zero, IntPtr.Zero);
		}
		/// <summary>
		/// Throws only when BASS reports an error code; with code "No" it returns and the caller
		/// goes on with the failed value.
		/// </summary>
		public static void ThrowBassException()
		{
			// The code is read straight after the failed native call, before any other BASS call
			// can replace it.
			BassErrorCode errorCode = _ErrorGetCode();
			if (errorCode != BassErrorCode.No)
				throw new BassException(errorCode);
		}
		public static string GetErrorDescription(BassErrorCode errorCode)
		{
			// Returns only the enum member name, e.g. BassErrorCode.No gives "No", not a longer
			// description.
			return errorCode.ToString();
		}
		public static void Free()
		{
			if (!_Free()) ThrowBassException();
		}
		public static void SetVolume(float volume)
		{
			if (!_SetVolume(volume)) ThrowBassException();
		}
		public static float GetVolume()
		{
			float result = _GetVolume();
			// -1 is the failure value for the volume getter.
			if (result == -1.0f) ThrowBassException();
			return result;
		}
		public static BassStream StreamCreateFile(
			string file, long offset, long length, uint flags)
		{
			// The Unicode flag is required because the path is marshalled as UTF-16.
			flags |= BASS_UNICODE;
			// mem is false, so file is treated as a path rather than a memory block.
			int resultValue = _StreamCreateFile(
				false, file, offset, length, flags);
			if (resultValue == 0) ThrowBassException();
			return new BassStream(resultValue);
			
		}
		public static BassStream StreamCreateFile(string file)
		{
			// An offset and length of 0 play the whole file.
			return StreamCreateFile(file, 0, 0, 0);
		}
		public static BassStream StreamCreateFileUser(
			BassStreamFileSystem system, uint flags, BassFile file)
		{
			// procs holds delegates that BASS calls later, so BassFile must keep them alive for
			// the whole life of the stream.
			BassFileProcs procs = file.GetFileProcs();
			// user is IntPtr.Zero, so the callbacks receive no user data pointer.
			int resultValue = _StreamCreateFileUser(
				(int)system, flags, ref procs, IntPtr.Zero);
			if (resultValue == 0) ThrowBassException();
			return new BassStream(resultValue);
		}
		public static BassStream StreamCreateURL(string url)
		{
			return StreamCreateURL(url, 0, 0);
		}
		public static BassStream StreamCreateURL(string url, int offset, uint flags)
		{
			// The URL string is passed without the Unicode flag, so it is marshalled as ANSI.
			int resultValue = _StreamCreateURL(url, offset, flags, IntPtr.Zero, IntPtr.Zero);
			if (resultValue == 0) ThrowBassException();
			return new BassStream(resultValue);
		}
		public static void StreamFree(BassChannel stream)
		{
			// Takes the broader BassChannel type and frees it through its Value.
			if (!_StreamFree(stream.Value)) ThrowBassException();
		}
		public static long StreamGetFilePosition(
			BassStream stream, BassFilePos mode)
		{
			// mode is cast to int because the import declares the mode parameter as int.
			long result = _StreamGetFilePosition(stream.Value, (int)mode);
			if (result == -1) ThrowBassException();
			return result;
		}
		public static void ChannelPlay(BassHandle handle, bool restart)
		{
			if (!_ChannelPlay(handle.Value, restart)) ThrowBassException();
		}
		public static void ChannelPlay(BassHandle handle)
		{
			ChannelPlay(handle, false);
		}
		public static void ChannelPause(BassHandle handle)
		{
			if (!_ChannelPause(handle.Value)) ThrowBassException();
		}
		public static void ChannelStop(BassHandle handle)
		{
			if (!_ChannelStop(handle.Value)) ThrowBassException();
		}
		public static void ChannelSetAttribute(
			BassHandle handle, BassAttribute attrib, float value)
		{
			// The attribute enum is cast to its raw uint value for the native call.
			if (!_ChannelSetAttribute(handle.Value, (uint)attrib, value))
				ThrowBassException();
		}
		public static float ChannelGetAttribute(
			BassHandle handle, BassAttribute attrib)
		{
			float result;
			// result holds the value written by the native call, and it is only checked through
			// the bool return.
			if (!_ChannelGetAttribute(handle.Value, (uint)attrib, out result))
				ThrowBassException();
			return result;
		}
		public static void ChannelSetVolume(
			BassHandle handle, float volume)
		{
			// The channel's own volume attribute, separate from the global SetVolume.
			ChannelSetAttribute(handle, BassAttribute.Volume, volume);
		}
		public static float ChannelGetVolume(BassHandle handle)
		{
			return ChannelGetAttribute(handle, BassAttribute.Volume);
		}
		public static BassActive ChannelIsActive(BassHandle handle)
		{
			// No error check: 0 is a valid "stopped" state as well as the failure value.
			return (BassActive)_ChannelIsActive(handle.Value);
		}
		public static long ChannelGetLength(BassHandle handle)
		{
			// Bytes, not time; e.g. a 44100 Hz 16-bit stereo stream has 44100 × 2 × 2 = 176400
			// bytes per second, so 352800 here is two seconds.
			long result = _ChannelGetLength(handle.Value, BASS_POS_BYTE);
			if (result == -1) ThrowBassException();
			return result;
		}
		public static long ChannelGetPosition(BassHandle handle)
		{
			long result = _ChannelGetPosition(handle.Value, BASS_POS_BYTE);
			// -1 is the failure value; any other result, including 0 at the start, is returned as
			// a byte offset.
			if (result == -1) ThrowBassException();
			return result;
		}
		public static double ChannelBytesToSeconds(BassHandle handle, long position)
		{
			double result = _ChannelBytes2Seconds(handle.Value, position);
			// Any negative value counts as failure here, not just -1.
			if (result < 0) ThrowBassException();
			return result;
		}
		public static long ChannelSecondsToBytes(BassHandle handle, double seconds)
		{
			// The reverse of ChannelBytesToSeconds, so a seek target in seconds can be turned into
			// a byte position for ChannelSetPosition.
			long result = _ChannelSeconds2Bytes(handle.Value, seconds);
			if (result == -1) ThrowBassException();
			return result;
		}
		public static void ChannelSetPosition(BassHandle handle, long position)
		{
			// Uses the same byte mode as ChannelGetPosition, so a value read there can be passed
			// back unchanged.
			if (!_ChannelSetPosition(handle.Value, position, BASS_POS_BYTE))
				ThrowBassException();
		}
		public static void ChannelSlideAttribute(
			BassHandle handle, BassAttribute attrib, float value, TimeSpan time)
		{
			// The duration is truncated to whole milliseconds, e.g. 1.5009 s gives (int)1500.9 =
			// 1500.
			if (!_ChannelSlideAttribute(
				handle.Value, (uint)attrib, value, (int)time.TotalMilliseconds))
				ThrowBassException();
		}
		public static BassPlugin PluginLoad(string file)
		{
			// The Unicode flag matches the UTF-16 marshalling of file.
			int result = _PluginLoad(file, BASS_UNICODE);
			// A zero handle means failure; any other value becomes the BassPlugin handle.
			if (result == 0) ThrowBassException();
			return new BassPlugin(result);
		}
		/// <summary>
		/// Returns null on any failure; PluginFree accepts that null.
		/// </summary>
		public static BassPlugin TryPluginLoad(string file)
		{
			// The bare catch also swallows exceptions raised while loading bass.dll itself, so a
			// missing library gives null just as a bad plugin file does.
			try { return PluginLoad(file); }
			catch { return null; }
		}
		public static void PluginFree(BassPlugin plugin)
		{
			// A null plugin, such as one from a failed TryPluginLoad, is skipped and no native
			// call is made.
			if (plugin != null && !_PluginFree(plugin.Handle))
				ThrowBassException();
		}
	}
}
