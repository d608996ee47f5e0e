using System;
using NntpApp.util;

namespace NntpApp.nntp
{
	/// <summary>
	/// An error with a code. Without a message, the text comes from the resources (section "Errors",
	/// the code's name as key).
	/// </summary>
	public class AppException : Exception
	{
		public readonly ErrorCode Code;

		public AppException(ErrorCode code) : this(code, XResource.Section("Errors").GetString(code.ToString()))
		{
		}

		public AppException(ErrorCode code, string message) : base(message)
		{
			this.Code = code;
		}

		public static bool IsCode(Exception e, ErrorCode code)
		{
			AppException ae = e as AppException;
			return ae != null && ae.Code == code;
		}
	}
}
