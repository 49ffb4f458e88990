/*
 * Base exception for the application, derived from SystemException. GetFullErrorMessage returns
 * Message and ignores the file name unless a subclass overrides it.
 */
using System;

namespace Quarevel.Misc.Exceptions
{
	/// <summary>
	/// Summary description for QuarevelException.
	/// </summary>
	public class QuarevelException : SystemException
	{
		public QuarevelException()
		{
		}

		public QuarevelException(string message):base(message)
		{
		}

		public QuarevelException(string message, Exception innerException):base(message, innerException)
		{
		}

		public virtual string GetFullErrorMessage(string fileName) 
		{
			return Message;
		}
	}
}
