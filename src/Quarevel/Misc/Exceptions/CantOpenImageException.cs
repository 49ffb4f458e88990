/*
 * Describes why an image could not be opened, as a reason code and an optional file name, and
 * turns them into localized text. Message picks a detail text for each reason. GetFullErrorMessage
 * puts a file-specific headline above that detail, separated by a blank line.
 */
using System;

namespace Quarevel.Misc.Exceptions
{
	/// <summary>
	/// Summary description for CantOpenImageException.
	/// </summary>
	public class CantOpenImageException : QuarevelException
	{
		public enum ELoadingImageError
		{
			NoFile = 0, 
			InvalidFile,
			Unknown,
			Reading,
			PsdNotRgb,
			TiffIsZip,
			RawConversionFailed
		}

		private string mainErroMessage = LocalText.TextMsgErrOpen;
		private ELoadingImageError	reason;
		private string fileName;

		public override string Message
		{
			get 
			{
				// NoFile and InvalidFile format the stored fileName into the text; without one,
				// Format inserts nothing. Reading and Unknown fall to the default case and give an
				// empty string.
				switch (reason)
				{
					case ELoadingImageError.NoFile:
					{
						return string.Format(LocalText.TextMsgErrOpen, fileName);
					}
					case ELoadingImageError.InvalidFile:
					{
						return string.Format(LocalText.TextMsgErrOpen, fileName);
					}
					case ELoadingImageError.PsdNotRgb:
					{
						return (LocalText.MsgPsdNotRgb);
					}
					case ELoadingImageError.TiffIsZip:
					{
						return (LocalText.TextMsgErrTifComp2);
					}
					case ELoadingImageError.RawConversionFailed:
					{
						return (LocalText.TextMsgErrRawConversion);
					}
					default:
						return string.Empty;
				}
			}
		}
		/// <summary>
		/// Uses the fileName argument, not the stored field. For TiffIsZip the result is the
		/// TextMsgErrTifComp1 headline with the name, a blank line, then TextMsgErrTifComp2; other
		/// reasons use the generic open-error headline.
		/// </summary>
		public override string GetFullErrorMessage(string fileName) 
		{
			string mainTextError = LocalText.TextMsgErrOpen;
			switch (reason) 
			{
				case ELoadingImageError.TiffIsZip:
				{
					mainTextError = LocalText.TextMsgErrTifComp1;
					break;
				}
			} 
			return string.Format("{1}\n\n{0}",Message, string.Format(mainTextError, fileName));
		}
		public CantOpenImageException(ELoadingImageError reason) 
		{
			this.reason = reason;
		}
		public CantOpenImageException(ELoadingImageError reason, string fileName) : this(reason)
		{
			this.fileName = fileName;
		}

		/// <summary>
		/// The base gets an empty message and keeps the inner exception; fileName stays null here.
		/// </summary>
		public CantOpenImageException(ELoadingImageError reason, SystemException innerException) : base(string.Empty, innerException)
		{
			this.reason = reason;
		}
	}
}
