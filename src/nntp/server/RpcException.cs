using System;

namespace NntpApp.nntp.server
{
	/// <summary>
	/// Carries a numeric ErrorCode next to the message so callers can branch on the kind of RPC
	/// failure without parsing text.
	/// </summary>
	public class RpcException : Exception
	{
		// Error codes
		public const int ErrGeneral = 1;
		/// <summary>
		/// Codes run from 1 to 12; ErrorCode itself is not checked against this range in the
		/// constructor.
		/// </summary>
		public const int ErrLoginFailed = 2;
		public const int ErrFileNotFound = 3;
		public const int ErrUpdateRequired = 4;
		public const int ErrNoPermission = 5;
		public const int ErrThreadNotFound = 6;
		public const int ErrGroupNotFound = 7;
		public const int ErrChatNickAlreadyUsed = 8;
		public const int ErrChatNickNotSet = 9;
		public const int ErrChatLocked = 10;
		public const int ErrMaintenance = 11;
		public const int ErrTrial = 12;
		
		public int ErrorCode; //--- Integer describing the type of error
		
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="msg">Error message</param>
		/// <param name="errorCode">The error code</param>
		public RpcException(string msg, int errorCode) : base(msg)
		{
			ErrorCode = errorCode;
		}
	}
}
