/*
 * Adapts a subclass's Close, Seek, GetLength and Read to the callback set held in BassFileProcs.
 * The constructor wraps each abstract method in a delegate, and GetFileProcs hands out the filled
 * table. The user pointer passed to each callback is ignored.
 */
using System;
using System.Runtime.InteropServices;

namespace NntpApp.util.bass
{
	public abstract class BassFile
	{
		public BassFile()
		{
			// Every wrapper swallows exceptions and returns 0 or false, so no managed exception
			// escapes a callback.
			procs.Close = delegate(IntPtr user) { try { Close(); } catch {}};
			procs.GetLength = delegate (IntPtr user) 
			{ 
				try 
				{
					return GetLength();
				} 
				catch (Exception)
				{
					return 0;
				}
			};
			procs.Seek = delegate (long offset, IntPtr user) 
			{
				try 
				{ 
					return Seek(offset); 
				} 
				catch  (Exception)
				{
					return false; 
				}
			};
			procs.Read = delegate (IntPtr buffer, int length, IntPtr user) 
			{
				try 
				{
					// Reads into a managed array first, then copies only the bytes actually read
					// into the caller's unmanaged buffer.
					byte[]	data	= new byte[length];
					int	read	= Read(data, length);
					if (read <= 0)
						return 0;
					Marshal.Copy(data, 0, buffer, read);
					return read;
				}
				catch (Exception)
				{
					return 0;
				}
			};
		}

		public abstract void Close();
		public abstract bool Seek(long offset);
		public abstract long GetLength();
		public abstract int Read(byte[] data, int length);

		private BassFileProcs	procs	= new BassFileProcs();

		public BassFileProcs GetFileProcs()
		{
			return procs;
		}
	}
}
