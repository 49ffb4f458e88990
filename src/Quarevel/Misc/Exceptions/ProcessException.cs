/*
 * Wraps an integer return code from processing and builds a message with a fixed processing-error
 * prefix.
 */
using System;

namespace Quarevel.Misc.Exceptions
{
	/// <summary>
	/// Summary description for ProcessException.
	/// </summary>
	public class ProcessException : QuarevelException
	{
		/// <summary>
		/// Protected so subclasses can read the same integer as their own code enum.
		/// </summary>
		protected int retCode;
		public override string Message 
		{
			get
			{
				string msg = string.Empty;
				// OutOfMemory gets localized text; any other code, named or not, is shown as its
				// raw number.
				switch (ReturnCode)
				{
					case EReturnCode.OutOfMemory: 
					{
						msg = LocalText.TextMsgNotEnoughMemory;
						break;
					}
					default:
					{
						msg = retCode.ToString();
						break;
					}
				}
				return string.Format("An error occured during processing:\n{0}", msg);
			}
		}

		public EReturnCode ReturnCode 
		{
			get {try {return (EReturnCode) retCode;} catch (InvalidCastException) {return EReturnCode.Unknown;}}
			set { retCode = (int) value;}
		}

		public ProcessException(int retCode) 
		{
			this.retCode = retCode;
		}
	}
}
