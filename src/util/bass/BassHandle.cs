/*
 * Wraps integer handles from bass.dll in distinct types, and turns a BASS error code into an
 * exception whose message comes from Bass.GetErrorDescription.
 */
namespace NntpApp.util.bass
{
	/// <summary>
	/// A handle returned by bass.dll.
	/// </summary>
	public class BassHandle
	{
		public readonly int Value;

		public BassHandle(int value)
		{
			this.Value = value;
		}
	}

	public class BassPlugin
	{
		public readonly int Handle;

		public BassPlugin(int handle)
		{
			this.Handle = handle;
		}
	}

	public class BassException: System.Exception
	{
		public readonly BassErrorCode ErrorCode;

		public BassException(BassErrorCode errorCode)
			: base("BASS error: " + Bass.GetErrorDescription(errorCode))
		{
			this.ErrorCode = errorCode;
		}
	}
}
