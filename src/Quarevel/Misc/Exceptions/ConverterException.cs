/*
 * Processing exception that reads the inherited integer code a second way. When the base enum
 * calls it Unknown, the same number is matched against converter codes for a dedicated text.
 * Otherwise the ProcessException message is used.
 */
using System;

namespace Quarevel.Misc.Exceptions
{
	/// <summary>
	/// Summary description for ConverterException.
	/// </summary>
	public class ConverterException : ProcessException
	{
		public override string Message
		{
			get
			{
				// Taken only when retCode equals the numeric value of EReturnCode.Unknown, and
				// that same number is then matched against the converter cases below.
				if (ReturnCode == EReturnCode.Unknown) 
				{
					string msg = string.Empty;
					switch (ConvertReturnCode) 
					{
						case EConvertReturnCode.InconsistentValues: 
						{
							msg = "Inconsistent values calculated - Can not perform final tone mapping";
							break;
						}
						case EConvertReturnCode.BadBitDepth: 
						{
							msg = "Bit-depth different from 16 - Can not tone map tiff file";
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
				else 
				{
					return base.Message;
				}
			}
		}

		public EConvertReturnCode ConvertReturnCode {
			// An int-to-enum cast keeps any value, including unnamed ones, so unmatched codes
			// print as the raw number.
			get {try {return (EConvertReturnCode) retCode;} catch (InvalidCastException) {return EConvertReturnCode.Unknown;}}
			set { retCode = (int) value;}
		}

		public ConverterException(int retCode) : base(retCode)
		{
		}
	}
}
