/*
 * Reports a failure to load XMP settings from a negative return code, the file name and a
 * tone-mapping method number. The message picks a localized detail text for the code and formats
 * the file name and method name into it. That detail is then wrapped in the general load-error
 * text.
 */
using System;
using Quarevel.Misc;

namespace Quarevel.Misc.Exceptions
{
	/// <summary>
	/// Summary description for XmpSettingsException.
	/// </summary>
	public class XmpSettingsException : QuarevelException
	{
		/// <summary>
		/// Values are the negative codes passed to the constructor; 0 stands for an unspecified
		/// failure.
		/// </summary>
		public enum EXmpSettingsException 
		{	
			Unknown			 =    0,
			NoFile			 =   -1,
			InvalidFile		 =  -10,	
			WrongMethod		 =   -5
		}
	
		private int returnCode;
		private string fileName;
		private int method;
		
		public override string Message 
		{
			get 
			{
				string msg = string.Empty;
				// A code outside the named values, such as -3, matches no case, so msg stays empty
				// and only the outer load-error text remains.
				switch (ExceptionType)
				{
					case EXmpSettingsException.NoFile:
					{
						msg = LocalText.TextXmpNoFileError;
						break;
					}
					case EXmpSettingsException.InvalidFile:
					{
						msg = LocalText.TextXmpInvalidFileError;
						break;
					}
					case EXmpSettingsException.WrongMethod:
					{
						msg = LocalText.TextXmpWrongMethodError;
						break;
					}
					case EXmpSettingsException.Unknown:
					{
						msg = LocalText.TextXmpUnknownError;
						break;
					}
				}
				// Two-stage formatting: in the detail text {0} is the file name and {1} is the
				// method's display name, and the result fills the outer TextXmpLoadError text.
				return string.Format(LocalText.TextXmpLoadError, string.Format(msg, fileName, LocalText.GetMethodName(method)));
			}
		}

		public EXmpSettingsException ExceptionType
		{
			get {try {return (EXmpSettingsException) returnCode;} catch (InvalidCastException) {return EXmpSettingsException.Unknown;}}
			set { returnCode = (int) value;}
		}

		public XmpSettingsException(int returnCode, string fileName, int method) 
		{
			this.returnCode = returnCode;
			this.fileName = fileName;
			this.method = method;
		}

		/// <summary>
		/// Accepts the method as an enum and stores its integer value through the main constructor.
		/// </summary>
		public XmpSettingsException(int returnCode, string fileName, EToneMappingMethod method) : this(returnCode, fileName, (int)method)
		{

		}
	}
}
